// Stand-in for Android.App.Activity and Application (Mono.Android): lifecycle driven by the phone's activity stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    public class Application : Context
    {
        static Application _context;

        public Application()
        {
        }

        protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public static Context Context
        {
            get { return _context; }
        }

        internal static void SetContext(Application app)
        {
            _context = app;
        }

        public override Context ApplicationContext
        {
            get { return this; }
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }
    }

    public class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class Activity : Context
    {
        // lifecycle state kept by ActivityStack
        internal bool Started, Resumed, Stopped, Destroyed;
        internal Activity ResultTo;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal readonly List<(int Code, Result Result, Intent Data)> PendingResults = new List<(int, Result, Intent)>();
        bool _backTracked;
        Window _window;
        string _title;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed
        {
            get { return Destroyed; }
        }

        public string Title
        {
            get
            {
                if (_title != null)
                    return _title;
                var attr = GetType().GetCustomAttribute<ActivityAttribute>(false);
                var app = Phone.App?.GetTypes().Where(t => typeof(Application).IsAssignableFrom(t))
                    .Select(t => t.GetCustomAttribute<ApplicationAttribute>(false)).FirstOrDefault(a => a != null);
                return AppResources.Text(attr?.Label ?? app?.Label) ?? GetType().Name;
            }
            set { _title = value; }
        }

        public void SetTitle(int titleId)
        {
            Title = GetString(titleId);
        }

        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }

        public Window Window
        {
            get { return _window ?? (_window = new Window(this)); }
        }

        public IWindowManager WindowManager
        {
            get { return WindowManagerImpl.Instance; }
        }

        public Application Application
        {
            get { return (Application)Application.Context; }
        }

        public Context BaseContext
        {
            // Returns the activity itself here, unlike Android, where BaseContext is the context
            // the activity wraps, a separate object.
            get { return this; }
        }

        public MenuInflater MenuInflater
        {
            get { return new MenuInflater(this); }
        }

        public View CurrentFocus
        {
            get { return Window.DecorView.FindFocus(); }
        }

        #region lifecycle

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        // for ActivityStack (the On* methods are protected)
        internal void Call(string what, Intent intent = null, (int Code, Result Result, Intent Data) result = default)
        {
            switch (what)
            {
                // OnCreate always gets a null Bundle here, so no saved state is restored, unlike
                // Android when an activity is recreated.
                case "create": OnCreate(null); break;
                case "start": OnStart(); break;
                case "restart": OnRestart(); break;
                case "resume": OnResume(); break;
                case "pause": OnPause(); break;
                case "stop": OnStop(); break;
                case "destroy": OnDestroy(); break;
                case "newintent": OnNewIntent(intent); break;
                case "result": OnActivityResult(result.Code, result.Result, result.Data); break;
            }
        }

        #endregion

        #region content

        public void SetContentView(int layoutResID)
        {
            Window.SetContent(Inflater.Inflate(this, layoutResID));
        }

        public void SetContentView(View view)
        {
            Window.SetContent(view);
        }

        public void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            view.LayoutParameters = @params;
            Window.SetContent(view);
        }

        public View FindViewById(int id)
        {
            return Window.DecorView.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public void RunOnUiThread(Action action)
        {
            if (Phone.IsMainThread)
                action();
            else
                Phone.Post(action);
        }

        #endregion

        #region starting and finishing

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityStack.Start(this, intent, requestCode >= 0 ? this : null, requestCode);
        }

        public void SetResult(Result resultCode)
        {
            ResultCode = resultCode;
            ResultData = null;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Phone.Post(() => ActivityStack.Remove(this, true));
        }

        #endregion

        #region keys

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                _backTracked = true;
                return true;
            }
            return false;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        // A key press: Back reaches OnBackPressed only when the base OnKeyDown tracked it and the
        // result was true (Android's KeyEvent tracking); returning false swallows it.
        internal void DispatchKey(Keycode code)
        {
            _backTracked = false;
            bool handled = OnKeyDown(code, new KeyEvent(KeyEventActions.Down, code));
            // One call stands for the whole key press: no KeyUp is dispatched, and OnBackPressed
            // follows OnKeyDown directly, whereas Android calls it from OnKeyUp.
            if (code == Keycode.Back && handled && _backTracked)
                OnBackPressed();
            _backTracked = false;
        }

        #endregion
    }

    // The phone's activity stack: explicit starts, launch modes, results and finishing.
    internal static class ActivityStack
    {
        static List<Activity> Stack
        {
            get { return Phone.Stack; }
        }

        static Activity Top
        {
            get { return Phone.Top; }
        }

        internal static Type LauncherType()
        {
            return Phone.App?.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes<ActivityAttribute>(false).Any(a => a.MainLauncher));
        }

        // startActivity: the launch happens on the main looper after the caller's code.
        internal static void Start(Context from, Intent intent, Activity resultTo, int requestCode)
        {
            if (intent == null)
                throw new ArgumentNullException(nameof(intent));
            Phone.Post(() =>
            {
                if (intent.ComponentType != null)
                    Launch(intent, resultTo, requestCode);
                else
                    ImplicitIntents.Start(from, intent, resultTo, requestCode);
            });
        }

        static void Launch(Intent intent, Activity resultTo, int requestCode)
        {
            Type type = intent.ComponentType;
            var attr = type.GetCustomAttribute<ActivityAttribute>(false);
            var mode = attr?.LaunchMode ?? Android.Content.PM.LaunchMode.Multiple;
            bool singleTop = mode == Android.Content.PM.LaunchMode.SingleTop || intent.Flags.HasFlag(ActivityFlags.SingleTop);
            // SingleInstance is treated like SingleTask within the one stack here, unlike Android,
            // which keeps such an activity alone in its own task.
            bool singleTask = mode == Android.Content.PM.LaunchMode.SingleTask || mode == Android.Content.PM.LaunchMode.SingleInstance;
            Activity existing = Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (existing != null && (singleTask || intent.Flags.HasFlag(ActivityFlags.ClearTop)))
            {
                foreach (Activity above in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList())
                    Remove(above, false);
                if (singleTask || singleTop)
                {
                    NewIntent(existing, intent);
                    return;
                }
                Remove(existing, false);
            }
            else if (existing != null && singleTop && existing == Top)
            {
                NewIntent(existing, intent);
                return;
            }

            Activity prev = Top;
            if (prev != null)
                Pause(prev);
            var act = (Activity)Activator.CreateInstance(type, true);
            act.Intent = intent;
            act.ResultTo = resultTo;
            act.RequestCode = requestCode;
            Stack.Add(act);
            act.Call("create");
            if (!act.IsFinishing && Stack.Contains(act))
            {
                act.Started = true;
                act.Call("start");
                act.Resumed = true;
                act.Call("resume");
            }
            if (prev != null && Stack.Contains(prev) && prev != Top)
                Stop(prev);
        }

        // An intent for an existing instance: OnPause, (OnRestart, OnStart,) OnNewIntent, OnResume.
        internal static void NewIntent(Activity a, Intent intent)
        {
            Pause(a);
            if (!a.Started)
            {
                a.Stopped = false;
                a.Started = true;
                a.Call("restart");
                a.Call("start");
            }
            a.Call("newintent", intent);
            Bring(a);
        }

        internal static void Pause(Activity a)
        {
            if (!a.Resumed)
                return;
            a.Resumed = false;
            a.Call("pause");
        }

        internal static void Stop(Activity a)
        {
            if (!a.Started)
                return;
            a.Started = false;
            a.Stopped = true;
            a.Call("stop");
        }

        // The activity comes to the front: OnRestart/OnStart if stopped, results, OnResume.
        internal static void Bring(Activity a)
        {
            if (a.Destroyed || a.IsFinishing)
                return;
            if (!a.Started)
            {
                a.Started = true;
                if (a.Stopped)
                    a.Call("restart");
                a.Stopped = false;
                a.Call("start");
            }
            while (a.PendingResults.Count > 0)
            {
                var r = a.PendingResults[0];
                a.PendingResults.RemoveAt(0);
                a.Call("result", null, r);
            }
            if (!a.Resumed)
            {
                a.Resumed = true;
                a.Call("resume");
            }
        }

        // Finishing: OnPause, the result to the caller, the one below resumes, OnStop, OnDestroy.
        internal static void Remove(Activity a, bool resumeBelow)
        {
            if (a.Destroyed || !Stack.Contains(a))
                return;
            bool wasTop = a == Top;
            Pause(a);
            Stack.Remove(a);
            if (a.ResultTo != null && a.RequestCode >= 0)
                a.ResultTo.PendingResults.Add((a.RequestCode, a.ResultCode, a.ResultData));
            if (wasTop && resumeBelow && Top != null && ImplicitIntents.Waiting(Top) == false)
                Bring(Top);
            Stop(a);
            a.Destroyed = true;
            a.Call("destroy");
            // Dialogs, the popup and receivers still attached to the activity are removed silently
            // here, whereas Android also logs them as leaked.
            foreach (Dialog d in Phone.AllDialogs.Where(d => d.Context == a))
                Phone.HideDialog(d);
            if (Phone.Popup != null && Phone.Popup.Context == a)
                Phone.HidePopup(Phone.Popup);
            lock (Context.Receivers)
                Context.Receivers.RemoveAll(r => r.Owner == a);
        }
    }

    // Implicit intents: other apps on a phone answer them; here the device (the person) does.
    internal static class ImplicitIntents
    {
        const string ImageCapture = "android.media.action.IMAGE_CAPTURE";
        const string ExtraOutput = "output";
        static readonly List<Activity> _waiting = new List<Activity>();

        // true while the activity waits for another app's result
        internal static bool Waiting(Activity a)
        {
            return _waiting.Contains(a);
        }

        internal static void Start(Context from, Intent intent, Activity resultTo, int requestCode)
        {
            Intent target = intent;
            string title = null;
            if (intent.Action == Intent.ActionChooser && intent.GetParcelableExtra(Intent.ExtraIntent) is Intent inner)
            {
                target = inner;
                title = intent.ExtraMap.TryGetValue(Intent.ExtraTitle, out object t) ? t as string : null;
            }
            string action = target.Action ?? string.Empty;
            string data = target.Data?.ToString();
            switch (action)
            {
                case ImageCapture:
                    var output = target.GetParcelableExtra(ExtraOutput) as Android.Net.Uri;
                    string dest = output == null ? null : UriPath(output);
                    Ask(resultTo, requestCode, "photo", "camera: picture to " + (dest ?? "(no output)"), file =>
                    {
                        if (dest != null)
                        {
                            string dir = System.IO.Path.GetDirectoryName(dest);
                            if (!string.IsNullOrEmpty(dir))
                                System.IO.Directory.CreateDirectory(dir);
                            System.IO.File.Copy(file, dest, true);
                        }
                        return null;
                    });
                    break;
                case Intent.ActionGetContent:
                    Ask(resultTo, requestCode, "file", (title ?? "choose a file") + " (" + (target.Type ?? "*/*") + ")", file =>
                        new Intent().SetData(Android.Net.Uri.Parse("file://" + System.IO.Path.GetFullPath(file))));
                    break;
                case Intent.ActionCall:
                case Intent.ActionDial:
                    Phone.Note("call", data);
                    break;
                case Intent.ActionView:
                    Phone.Note("open", (data + (target.Type != null ? " " + target.Type : "")).Trim());
                    break;
                default:
                    Phone.Note("open", action.StartsWith("android.settings.") ? action : (action + " " + data).Trim());
                    break;
            }
        }

        // The path a file: or FileProvider uri stands for.
        internal static string UriPath(Android.Net.Uri uri)
        {
            return uri.Path;
        }

        // Asks the person; the caller (if it wants a result) is paused and stopped until the answer, or Back (null).
        static void Ask(Activity resultTo, int requestCode, string kind, string text, Func<string, Intent> answer)
        {
            if (resultTo != null)
            {
                ActivityStack.Pause(resultTo);
                ActivityStack.Stop(resultTo);
                _waiting.Add(resultTo);
            }
            Phone.Ask(new Phone.Request
            {
                Kind = kind,
                Text = text,
                ForResult = resultTo != null,
                Answer = arg =>
                {
                    Result code = Result.Canceled;
                    Intent data = null;
                    if (arg != null)
                    {
                        if (System.IO.File.Exists(arg))
                        {
                            data = answer(arg);
                            code = Result.Ok;
                        }
                        else
                            Console.Error.WriteLine("no such file: " + arg);
                    }
                    if (resultTo == null)
                        return;
                    _waiting.Remove(resultTo);
                    if (resultTo.Destroyed || resultTo.IsFinishing)
                        return;
                    resultTo.PendingResults.Add((requestCode, code, data));
                    if (resultTo == Phone.Top)
                        ActivityStack.Bring(resultTo);
                },
            });
        }
    }
}
