// Stand-in for Android.Views windows (Mono.Android): Window with its decor view and focus, WindowManager, Display, soft keys and touches.
using System;
using Android.Content;
using Android.Widget;

namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        readonly FrameLayout _decor;
        internal readonly Android.OS.IBinder Token = new Android.OS.Binder();
        internal View Focused;

        internal Window(Context context)
        {
            _decor = new FrameLayout(context);
            _decor.OwnerWindow = this;
            _decor.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        public View DecorView
        {
            get { return _decor; }
        }

        // the content view (the decor view's only child), or null
        internal View Content
        {
            get { return _decor.GetChildAt(0); }
        }

        internal void SetContent(View view)
        {
            _decor.RemoveAllViews();
            if (view != null)
            {
                (view.Parent as ViewGroup)?.RemoveView(view);
                _decor.AddView(view, view.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            }
        }

        internal void SetFocus(View v)
        {
            if (Focused == v)
                return;
            View old = Focused;
            Focused = v;
            old?.RaiseFocusChange(false);
            v?.RaiseFocusChange(true);
        }

        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        public IWindowManager WindowManager
        {
            get { return WindowManagerImpl.Instance; }
        }

        /// <summary>
        /// Ignored here; on Android this sets the soft input mode in the window's attributes, so
        /// Attributes keeps no trace of the call.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode)
        {
        }

        public void SetBackgroundDrawableResource(int resId)
        {
        }

        public void SetGravity(GravityFlags gravity)
        {
            Attributes.Gravity = gravity;
        }

        public void SetLayout(int width, int height)
        {
            Attributes.Width = width;
            Attributes.Height = height;
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        public int X { get; set; }
        public int Y { get; set; }
        public GravityFlags Gravity { get; set; }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManagerImpl Instance = new WindowManagerImpl();

        public Display DefaultDisplay
        {
            get { return Display.Default; }
        }
    }

    // A 1080x1920 phone at 480 dpi.
    public class Display : Java.Lang.Object
    {
        internal static readonly Display Default = new Display();

        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = 1080;
            outMetrics.HeightPixels = 1920;
            outMetrics.Density = 3f;
            outMetrics.ScaledDensity = 3f;
            outMetrics.DensityDpi = 480;
            outMetrics.Xdpi = 480f;
            outMetrics.Ydpi = 480f;
        }

        public int Width
        {
            get { return 1080; }
        }

        public int Height
        {
            get { return 1920; }
        }
    }

    public enum Keycode
    {
        Home = 3,
        Back = 4,
        Enter = 66,
        Menu = 82,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; private set; }
        public Keycode KeyCode { get; private set; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        float _x, _y;

        /// <summary>
        /// metaState is dropped, whereas on Android it becomes the event's meta state.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, _x = x, _y = y };
        }

        public MotionEventActions Action { get; private set; }
        public MotionEventActions ActionMasked { get { return Action; } }
        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        /// <summary>
        /// RawX and RawY give the same numbers as GetX and GetY, whereas on Android the raw values
        /// are screen coordinates and GetX/GetY are relative to the view receiving the event.
        /// </summary>
        public float RawX { get { return _x; } }
        public float RawY { get { return _y; } }

        public float GetX()
        {
            return _x;
        }

        public float GetY()
        {
            return _y;
        }

        public void Recycle()
        {
        }
    }

    public interface ISurfaceHolder
    {
        void SetFixedSize(int width, int height);
        void SetFormat(Android.Graphics.Format format);
    }

    public class SurfaceView : View
    {
        sealed class Holder_ : Java.Lang.Object, ISurfaceHolder
        {
            /// <summary>
            /// Both holder calls do nothing, whereas on Android they set the surface's buffer size
            /// and pixel format.
            /// </summary>
            public void SetFixedSize(int width, int height)
            {
            }

            public void SetFormat(Android.Graphics.Format format)
            {
            }
        }

        readonly ISurfaceHolder _holder = new Holder_();

        public SurfaceView(Context context) : base(context)
        {
        }

        public ISurfaceHolder Holder
        {
            get { return _holder; }
        }

        public void SetZOrderMediaOverlay(bool isMediaOverlay)
        {
        }
    }
}
