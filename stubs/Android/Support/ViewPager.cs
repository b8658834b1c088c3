// Stand-in for Android.Support.V4.View (Xamarin.Android.Support.Core.UI): PagerAdapter and ViewPager showing the current page.
using System;
using Android.Content;
using Android.Views;

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            throw new NotSupportedException("Required method InstantiateItem was not overridden");
        }

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            throw new NotSupportedException("Required method DestroyItem was not overridden");
        }

        /// <summary>
        /// Does nothing here, so the pager keeps its current page; Android's pager re-reads the
        /// adapter.
        /// </summary>
        public virtual void NotifyDataSetChanged()
        {
        }
    }

    // The current page is instantiated into the pager; changing CurrentItem swaps it.
    public class ViewPager : ViewGroup
    {
        PagerAdapter _adapter;
        int _current;
        Java.Lang.Object _page;

        public ViewPager(Context context) : base(context)
        {
        }

        public PagerAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                Drop();
                _adapter = value;
                _current = 0;
                Fill();
            }
        }

        public int CurrentItem
        {
            get { return _current; }
            set
            {
                // Out-of-range values are ignored here, while Android's pager clamps them to the
                // first or last page.
                if (_adapter == null || value < 0 || value >= _adapter.Count || value == _current && _page != null)
                    return;
                Drop();
                _current = value;
                Fill();
                PageScrolled?.Invoke(this, new PageScrolledEventArgs(value, 0f, 0));
                PageSelected?.Invoke(this, new PageSelectedEventArgs(value));
            }
        }

        public event EventHandler<PageScrolledEventArgs> PageScrolled;
        public event EventHandler<PageSelectedEventArgs> PageSelected;

        void Drop()
        {
            if (_adapter != null && _page != null)
                _adapter.DestroyItem(this, _current, _page);
            _page = null;
        }

        void Fill()
        {
            if (_adapter != null && _adapter.Count > 0)
                _page = _adapter.InstantiateItem(this, _current);
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
            {
                Position = position;
                PositionOffset = positionOffset;
                PositionOffsetPixels = positionOffsetPixels;
            }

            public int Position { get; private set; }
            public float PositionOffset { get; private set; }
            public int PositionOffsetPixels { get; private set; }
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; private set; }
        }
    }
}
