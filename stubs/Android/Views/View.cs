// Stand-in for Android.Views.View and ViewGroup (Mono.Android): objects holding properties, children, listeners and events; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        FillHorizontal = 7,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        FillVertical = 112,
        Fill = 119,
        Start = 8388611,
        End = 8388613,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateUnchanged = 1,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustUnspecified = 0,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48,
    }

    public enum WindowFeatures
    {
        OptionsPanel = 0,
        NoTitle = 1,
        Progress = 2,
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        TextStart = 2,
        TextEnd = 3,
        Center = 4,
        ViewStart = 5,
        ViewEnd = 6,
    }

    public interface IViewParent
    {
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        readonly Context _context;
        internal ViewGroup ParentGroup;
        // set on a window's decor view
        internal Window OwnerWindow;
        ViewStates _visibility;
        bool _focusable, _focusableInTouchMode;
        IOnClickListener _clickListener;
        EventHandler _click;
        internal int BackgroundResource;
        internal Color? BackgroundColor;

        public View(Context context)
        {
            _context = context;
        }

        public View(Context context, Android.Util.IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public Context Context
        {
            get { return _context; }
        }

        public int Id { get; set; } = NoId;

        public ViewStates Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                if (value != ViewStates.Visible)
                    DropFocus();
            }
        }

        public virtual bool Enabled { get; set; } = true;

        public bool Focusable
        {
            get { return _focusable; }
            set
            {
                _focusable = value;
                if (!value)
                {
                    _focusableInTouchMode = false;
                    DropFocus();
                }
            }
        }

        public bool FocusableInTouchMode
        {
            get { return _focusableInTouchMode; }
            set
            {
                _focusableInTouchMode = value;
                if (value)
                    _focusable = true;
            }
        }

        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public bool KeepScreenOn { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public int MinimumHeight { get; private set; }
        public int MinimumWidth { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int MeasuredWidth { get; private set; }

        // Nothing is laid out: a size only when one was asked for in pixels.
        public int Width
        {
            get { return LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : 0; }
        }

        public int Height
        {
            get { return LayoutParameters != null && LayoutParameters.Height > 0 ? LayoutParameters.Height : 0; }
        }

        public int MeasuredHeight { get; private set; }

        public IViewParent Parent
        {
            get { return ParentGroup; }
        }

        public View RootView
        {
            get
            {
                View v = this;
                while (v.ParentGroup != null)
                    v = v.ParentGroup;
                return v;
            }
        }

        internal Window GetWindow()
        {
            return RootView.OwnerWindow;
        }

        public Android.OS.IBinder WindowToken
        {
            get { return GetWindow()?.Token; }
        }

        // Nothing is laid out: the measured size is the size asked for, or the minimum.
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasuredWidth = Math.Max(LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : 0, MinimumWidth);
            MeasuredHeight = Math.Max(LayoutParameters != null && LayoutParameters.Height > 0 ? LayoutParameters.Height : 0, MinimumHeight);
        }

        /// <summary>
        /// Empty in this stub, where Android schedules a redraw; no drawing takes place.
        /// </summary>
        public void Invalidate()
        {
        }

        public void RequestLayout()
        {
        }

        #region focus

        public bool IsFocused
        {
            get { Window w = GetWindow(); return w != null && w.Focused == this; }
        }

        public bool HasFocus
        {
            get { View f = GetWindow()?.Focused; return f != null && f.IsInside(this); }
        }

        internal bool IsInside(View ancestor)
        {
            for (View v = this; v != null; v = v.ParentGroup)
                if (v == ancestor)
                    return true;
            return false;
        }

        // Touch mode: only views focusable in touch mode, visible and enabled, in a window, take focus.
        internal bool CanTakeFocus
        {
            get { return _focusableInTouchMode && _visibility == ViewStates.Visible && Enabled; }
        }

        public virtual bool RequestFocus()
        {
            Window w = GetWindow();
            if (w == null || !CanTakeFocus)
                return false;
            w.SetFocus(this);
            return true;
        }

        public bool RequestFocusFromTouch()
        {
            return RequestFocus();
        }

        public void ClearFocus()
        {
            Window w = GetWindow();
            if (w != null && w.Focused == this)
                w.SetFocus(null);
        }

        // The focused view inside this one (or this one), else null.
        public View FindFocus()
        {
            View f = GetWindow()?.Focused;
            return f != null && f.IsInside(this) ? f : null;
        }

        internal void DropFocus()
        {
            Window w = GetWindow();
            if (w?.Focused != null && w.Focused.IsInside(this))
                w.SetFocus(null);
        }

        internal void RaiseFocusChange(bool hasFocus)
        {
            FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
        }

        #endregion

        public View FindViewById(int id)
        {
            // Android returns null for an id of NoId, but here NoId matches the first view that
            // has no id set.
            return FindViewTraversal(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return id == Id ? this : null;
        }

        public void SetBackgroundColor(Color color)
        {
            // The color is only recorded and Background stays as it was, whereas Android installs
            // a ColorDrawable that Background would then return.
            BackgroundColor = color;
        }

        public void SetBackgroundResource(int resid)
        {
            // Only the id is recorded; Android loads the drawable and makes it the Background.
            BackgroundResource = resid;
        }

        public void SetBackgroundDrawable(Drawable d)
        {
            Background = d;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetMinimumHeight(int minHeight)
        {
            MinimumHeight = minHeight;
        }

        public void SetMinimumWidth(int minWidth)
        {
            MinimumWidth = minWidth;
        }

        public bool Post(Action action)
        {
            Phone.Post(action);
            return true;
        }

        #region clicks and touches

        public void SetOnClickListener(IOnClickListener l)
        {
            _clickListener = l;
            if (l != null)
                Clickable = true;
        }

        public event EventHandler Click
        {
            add { _click += value; Clickable = true; }
            remove { _click -= value; }
        }

        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>
        /// In Xamarin.Android the Click event is carried by the one listener set with
        /// SetOnClickListener, so setting either replaces the other; here both are kept and both
        /// run.
        /// </summary>
        public virtual bool PerformClick()
        {
            bool any = _click != null || _clickListener != null;
            _click?.Invoke(this, EventArgs.Empty);
            _clickListener?.OnClick(this);
            return any;
        }

        // stand-in: a long press
        public bool PerformLongClick()
        {
            var handler = LongClick;
            if (handler == null)
                return false;
            var args = new LongClickEventArgs(true);
            handler(this, args);
            return args.Handled;
        }

        // Touch listeners first, then OnTouchEvent (Android's order).
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var handler = Touch;
            if (handler != null && Enabled)
            {
                var args = new TouchEventArgs(true, e);
                handler(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        // A tap (down, up) on a clickable view: an unfocused view that is focusable in touch
        // mode takes focus, else it is clicked.
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!Clickable && !_focusableInTouchMode)
                return false;
            if (!Enabled)
                return true;
            // An Up alone counts as a tap here: there is no pressed state from Down, no long-press
            // timing, and LongClickable is not consulted, unlike Android's View.
            if (e.Action == MotionEventActions.Up)
            {
                bool tookFocus = _focusableInTouchMode && !IsFocused && RequestFocus();
                if (!tookFocus)
                    PerformClick();
            }
            return true;
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        #endregion

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; private set; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; private set; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        public int ChildCount
        {
            get { return _children.Count; }
        }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        public int IndexOfChild(View child)
        {
            return _children.IndexOf(child);
        }

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            AddView(child, -1, @params);
        }

        public virtual void AddView(View child, int width, int height)
        {
            var p = GenerateDefaultLayoutParams();
            p.Width = width;
            p.Height = height;
            AddView(child, -1, p);
        }

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child), "Cannot add a null child view to a ViewGroup");
            if (child.ParentGroup != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params;
            child.ParentGroup = this;
            // An index past the end appends here, while Android throws IndexOutOfBoundsException
            // for it.
            if (index < 0 || index > _children.Count)
                _children.Add(child);
            else
                _children.Insert(index, child);
        }

        public virtual void RemoveView(View view)
        {
            int i = _children.IndexOf(view);
            if (i >= 0)
                RemoveViewAt(i);
        }

        public virtual void RemoveViewAt(int index)
        {
            View v = _children[index];
            v.DropFocus();
            _children.RemoveAt(index);
            v.ParentGroup = null;
        }

        public virtual void RemoveAllViews()
        {
            while (_children.Count > 0)
                RemoveViewAt(_children.Count - 1);
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        internal override View FindViewTraversal(int id)
        {
            if (id == Id)
                return this;
            foreach (View c in _children.ToArray())
            {
                View hit = c.FindViewTraversal(id);
                if (hit != null)
                    return hit;
            }
            return null;
        }

        // itself when it takes focus, else the first descendant that does
        public override bool RequestFocus()
        {
            if (base.RequestFocus())
                return true;
            if (Visibility != ViewStates.Visible)
                return false;
            foreach (View c in _children.ToArray())
                if (c.RequestFocus())
                    return true;
            return false;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>
            /// Only width and height are copied, even from a MarginLayoutParams source, while
            /// Android's constructor for a MarginLayoutParams source also copies its margins.
            /// </summary>
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}
