// Stand-in for Android.Widget adapters and adapter views (Mono.Android): rows are made from the adapter on the main looper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<AdapterView> _observers = new List<AdapterView>();

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual bool IsEmpty
        {
            get { return Count == 0; }
        }

        internal void Observe(AdapterView view, bool on)
        {
            if (on)
            {
                if (!_observers.Contains(view))
                    _observers.Add(view);
            }
            else
                _observers.Remove(view);
        }

        // the adapter views showing it lay out their rows again
        public virtual void NotifyDataSetChanged()
        {
            foreach (AdapterView v in _observers.ToArray())
                v.DataChanged();
        }

        /// <summary>
        /// On Android this calls each observer's onInvalidated, a different signal from a change;
        /// here it is handled exactly as NotifyDataSetChanged.
        /// </summary>
        public virtual void NotifyDataSetInvalidated()
        {
            NotifyDataSetChanged();
        }
    }

    // Rows are TextViews showing each item's text (simple_list_item_1, simple_spinner_item).
    public class ArrayAdapter : BaseAdapter
    {
        internal readonly List<object> Items;
        readonly Context _context;

        /// <summary>
        /// textViewResourceId is ignored in both constructors: rows are bare TextViews made in
        /// code, not views inflated from that layout as on Android.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId)
        {
            _context = context;
            Items = new List<object>();
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            _context = context;
            Items = objects == null ? new List<object>() : objects.Cast<object>().ToList();
        }

        public Context Context
        {
            get { return _context; }
        }

        public override int Count
        {
            get { return Items.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            object item = Items[position];
            return item as Java.Lang.Object ?? (item == null ? null : new Java.Lang.String(item.ToString()));
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var tv = convertView as TextView ?? new TextView(_context);
            tv.Text = Items[position]?.ToString();
            return tv;
        }

        public void Clear()
        {
            Items.Clear();
            NotifyDataSetChanged();
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId)
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects?.ToList())
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects)
        {
        }

        public void Add(T @object)
        {
            Items.Add(@object);
            NotifyDataSetChanged();
        }

        public void Insert(T @object, int index)
        {
            Items.Insert(index, @object);
            NotifyDataSetChanged();
        }

        public void Remove(T @object)
        {
            Items.Remove(@object);
            NotifyDataSetChanged();
        }

        public new T GetItem(int position)
        {
            return (T)Items[position];
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        IAdapter _adapter;
        bool _layoutPosted;
        int _selected = -1;

        protected AdapterView(Context context) : base(context)
        {
        }

        // the adapter, whatever the subclass calls it
        public IAdapter Adapter
        {
            get { return _adapter; }
            set { SetAdapterCore(value); }
        }

        internal virtual void SetAdapterCore(IAdapter adapter)
        {
            (_adapter as BaseAdapter)?.Observe(this, false);
            _adapter = adapter;
            (_adapter as BaseAdapter)?.Observe(this, true);
            DataChanged();
        }

        public int Count
        {
            get { return _adapter?.Count ?? 0; }
        }

        public virtual int SelectedItemPosition
        {
            get { return _selected; }
        }

        public Java.Lang.Object SelectedItem
        {
            get { return _selected >= 0 && _selected < Count ? _adapter.GetItem(_selected) : null; }
        }

        public virtual void SetSelection(int position)
        {
            _selected = position;
        }

        internal void SetSelectedInt(int position)
        {
            _selected = position;
        }

        // Data changed: the rows are made again on the main looper (Android's next layout pass).
        internal void DataChanged()
        {
            if (_layoutPosted)
                return;
            _layoutPosted = true;
            Phone.Post(() =>
            {
                _layoutPosted = false;
                LayoutRows();
            });
        }

        internal virtual void LayoutRows()
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NothingSelectedEventArgs> NothingSelected;

        // A tap on the row at position (view: the row, or null for the row shown at that position).
        public bool PerformItemClick(View view, int position, long id)
        {
            var handler = ItemClick;
            if (handler == null)
                return false;
            handler(this, new ItemClickEventArgs(this, view ?? GetChildAt(position), position, id));
            return true;
        }

        // stand-in: a long press on the row at position
        public bool PerformItemLongClick(View view, int position, long id)
        {
            var handler = ItemLongClick;
            if (handler == null)
                return false;
            var args = new ItemLongClickEventArgs(true, this, view ?? GetChildAt(position), position, id);
            handler(this, args);
            return args.Handled;
        }

        /// <summary>
        /// Spinner adds no child views because it keeps the empty base LayoutRows, so the view
        /// passed with ItemSelected is whatever GetChildAt(0) gives for a spinner with no children,
        /// not the selected row's view as on Android.
        /// </summary>
        internal void RaiseItemSelected(int position)
        {
            if (position < 0)
                NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
            else
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), position, _adapter?.GetItemId(position) ?? position));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }
            public View View { get; private set; }
            public int Position { get; private set; }
            public long Id { get; private set; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            {
                Handled = handled;
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public bool Handled { get; set; }
            public AdapterView Parent { get; private set; }
            public View View { get; private set; }
            public int Position { get; private set; }
            public long Id { get; private set; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }
            public View View { get; private set; }
            public int Position { get; private set; }
            public long Id { get; private set; }
        }

        public class NothingSelectedEventArgs : EventArgs
        {
            public NothingSelectedEventArgs(AdapterView parent)
            {
                Parent = parent;
            }

            public AdapterView Parent { get; private set; }
        }
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1,
        Fling = 2,
    }

    // Nothing scrolls: after a layout pass every row is a child view, all of them visible.
    public abstract class AbsListView : AdapterView
    {
        protected AbsListView(Context context) : base(context)
        {
        }

        public new IListAdapter Adapter
        {
            get { return base.Adapter as IListAdapter; }
            set { base.Adapter = value; }
        }

        public int FirstVisiblePosition
        {
            get { return 0; }
        }

        public int LastVisiblePosition
        {
            get { return ChildCount - 1; }
        }

        /// <summary>
        /// Each row is made with a null convertView, so an adapter's view-reuse branch never runs
        /// here, unlike Android's lists, which recycle rows that scroll out of view.
        /// </summary>
        internal override void LayoutRows()
        {
            RemoveAllViews();
            IAdapter adapter = base.Adapter;
            int count = adapter?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                View row = adapter.GetView(i, null, this);
                if (row == null)
                    continue;
                (row.Parent as ViewGroup)?.RemoveView(row);
                AddView(row, row.LayoutParameters ?? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
            }
        }

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        // stand-in: the person scrolled the list (e.g. ScrollState.Idle after reaching the end)
        public void RaiseScrollStateChanged(ScrollState state)
        {
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, state));
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState)
            {
                View = view;
                ScrollState = scrollState;
            }

            public AbsListView View { get; private set; }
            public ScrollState ScrollState { get; private set; }
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h)
            {
            }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        public Color CacheColorHint { get; set; }
        public int DividerHeight { get; set; }
    }

    public class GridView : AbsListView
    {
        int _columns = 1;

        public GridView(Context context) : base(context)
        {
        }

        public GridView(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        public int NumColumns
        {
            get { return _columns; }
        }

        /// <summary>
        /// The count is only stored; LayoutRows still adds one child per item with no arrangement
        /// into columns, unlike Android's GridView.
        /// </summary>
        public void SetNumColumns(int numColumns)
        {
            _columns = numColumns;
        }

        /// <summary>
        /// Ignored, whereas on Android this sets the width of each column.
        /// </summary>
        public void SetColumnWidth(int columnWidth)
        {
        }
    }

    // Setting an adapter selects row 0 and, on the next layout pass, reports ItemSelected (Android does).
    public class Spinner : AdapterView
    {
        int _reported = -1;
        bool _checkPosted;

        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        public new ISpinnerAdapter Adapter
        {
            get { return base.Adapter as ISpinnerAdapter; }
            set { base.Adapter = value; }
        }

        internal override void SetAdapterCore(IAdapter adapter)
        {
            base.SetAdapterCore(adapter);
            _reported = -1;
            SetSelectedInt((adapter?.Count ?? 0) > 0 ? 0 : -1);
            CheckSelection();
        }

        // The person picks row position; ItemSelected follows on the main looper if it changed.
        public override void SetSelection(int position)
        {
            base.SetSelection(position);
            CheckSelection();
        }

        void CheckSelection()
        {
            if (_checkPosted)
                return;
            _checkPosted = true;
            Phone.Post(() =>
            {
                _checkPosted = false;
                int now = SelectedItemPosition;
                if (now == _reported)
                    return;
                _reported = now;
                RaiseItemSelected(now);
            });
        }
    }

    public class PopupMenu : Java.Lang.Object
    {
        internal readonly Context Context;
        readonly IMenu _menu = new Android.Views.Menu();
        IOnMenuItemClickListener _listener;

        public PopupMenu(Context context, View anchor)
        {
            Context = context;
            Anchor = anchor;
        }

        // stand-in: the view the popup hangs from
        public View Anchor { get; private set; }

        public IMenu Menu
        {
            get { return _menu; }
        }

        public MenuInflater MenuInflater
        {
            get { return new MenuInflater(Context); }
        }

        public void Inflate(int menuRes)
        {
            MenuInflater.Inflate(menuRes, _menu);
        }

        public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener)
        {
            _listener = listener;
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Show()
        {
            Phone.ShowPopup(this);
        }

        public void Dismiss()
        {
            Phone.HidePopup(this);
        }

        // stand-in: the person taps a menu item; the popup closes after the handlers ran
        public void PerformItemClick(IMenuItem item)
        {
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
            _listener?.OnMenuItemClick(item);
            Dismiss();
        }

        public interface IOnMenuItemClickListener
        {
            bool OnMenuItemClick(IMenuItem item);
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; private set; }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    // Show() notes the text (its own, or that of the TextViews in its View) as a "toast".
    public class Toast : Java.Lang.Object
    {
        string _text;

        public Toast(Context context)
        {
        }

        public ToastLength Duration { get; set; }
        public View View { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(context) { _text = text, Duration = duration };
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return MakeText(context, context.GetString(resId), duration);
        }

        public void SetText(string s)
        {
            _text = s;
        }

        /// <summary>
        /// Ignored, whereas on Android it sets where on the screen the toast appears.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        public void Show()
        {
            string text = _text;
            if (text == null && View != null)
            {
                var parts = new List<string>();
                Collect(View, parts);
                text = string.Join(" ", parts);
            }
            // With neither text nor a View, an empty string is noted, whereas Android's Show
            // throws in that case.
            Phone.Note("toast", text ?? string.Empty);
        }

        static void Collect(View v, List<string> parts)
        {
            if (v is TextView tv && !string.IsNullOrEmpty(tv.Text))
                parts.Add(tv.Text);
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    Collect(g.GetChildAt(i), parts);
        }
    }
}
