// Stand-in host (no Mono.Android counterpart): the joint between the Android stand-in and the device program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Widget;

namespace Android.Host
{
    public static class Phone
    {
        // set by the device before Start()
        public static string DataDir;
        public static System.Reflection.Assembly App;

        static readonly object _gate = new object();
        static readonly Queue<Action> _queue = new Queue<Action>();
        static int _mainThreadId = -1;
        static int _working, _sleeping, _async;
        static readonly LooperContext _context = new LooperContext();

        #region main looper

        public static void Post(Action action)
        {
            if (action == null)
                return;
            lock (_gate)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_gate);
            }
        }

        public static bool IsMainThread
        {
            get { return System.Environment.CurrentManagedThreadId == _mainThreadId; }
        }

        public static bool RunUntilIdle(int timeoutMs = 30000)
        {
            _mainThreadId = System.Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(_context);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            long idleSince = -1;
            while (clock.ElapsedMilliseconds <= timeoutMs)
            {
                Action next = null;
                bool busy;
                lock (_gate)
                {
                    if (_queue.Count > 0)
                        next = _queue.Dequeue();
                    busy = _working - _sleeping > 0 || _async > 0 && Pending == null;
                }
                if (next != null)
                {
                    Run(next);
                    idleSince = -1;
                    continue;
                }
                if (busy)
                    idleSince = -1;
                else if (idleSince < 0)
                    idleSince = clock.ElapsedMilliseconds;
                else if (clock.ElapsedMilliseconds - idleSince >= 100)
                    return true;
                lock (_gate)
                {
                    if (_queue.Count == 0)
                        Monitor.Wait(_gate, 10);
                }
            }
            return false;
        }

        public static void BeginWork()
        {
            lock (_gate) _working++;
        }

        public static void EndWork()
        {
            lock (_gate) { _working--; Monitor.PulseAll(_gate); }
        }

        public static void BeginSleep()
        {
            lock (_gate) { _sleeping++; Monitor.PulseAll(_gate); }
        }

        public static void EndSleep()
        {
            lock (_gate) _sleeping--;
        }

        // The main looper's context, as on Android: an await begun on the main thread resumes there, and an
        // async void begun there is work until it ends, unless it waits for the person (a pending request).
        sealed class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Phone.Post(() => d(state));
            }

            public override void OperationStarted()
            {
                lock (_gate) _async++;
            }

            public override void OperationCompleted()
            {
                lock (_gate) { _async = Math.Max(0, _async - 1); Monitor.PulseAll(_gate); }
            }
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        // An exception nobody caught: AndroidEnvironment.UnhandledExceptionRaiser, else printed.
        public static void ReportException(Exception ex)
        {
            if (ex is System.Reflection.TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            bool handled = false;
            try
            {
                handled = Android.Runtime.AndroidEnvironment.Raise(ex);
            }
            catch (Exception inner)
            {
                Console.Error.WriteLine("Exception in UnhandledExceptionRaiser: " + inner);
            }
            if (!handled)
                Console.Error.WriteLine("Unhandled exception: " + ex);
        }

        #endregion

        #region the app

        internal static readonly List<Activity> Stack = new List<Activity>();
        static readonly List<Dialog> _dialogs = new List<Dialog>();
        static PopupMenu _popup;
        static readonly List<Request> _requests = new List<Request>();
        static readonly List<(string, string)> _notes = new List<(string, string)>();

        public static void Start()
        {
            _mainThreadId = System.Environment.CurrentManagedThreadId;
            lock (_gate) { _queue.Clear(); _async = 0; }
            Stack.Clear();
            _dialogs.Clear();
            _popup = null;
            lock (_requests) _requests.Clear();
            Android.Content.Context.ResetProcess();
            Post(() =>
            {
                Type appType = App.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t)
                    && t.GetCustomAttributes(typeof(ApplicationAttribute), false).Length > 0);
                Application app;
                if (appType == null)
                    app = new Application();
                else if (appType.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }) != null)
                    app = (Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                else
                    app = (Application)Activator.CreateInstance(appType, true);
                Application.SetContext(app);
                app.OnCreate();
                Type main = App.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                    && t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));
                if (main == null)
                    throw new InvalidOperationException("no [Activity(MainLauncher = true)] in " + App.GetName().Name);
                var intent = new Android.Content.Intent(app, main);
                intent.SetAction(Android.Content.Intent.ActionMain);
                intent.AddCategory(Android.Content.Intent.CategoryLauncher);
                intent.AddFlags(Android.Content.ActivityFlags.NewTask);
                app.StartActivity(intent);
            });
        }

        public static IReadOnlyList<Activity> Activities
        {
            get { return Stack.ToList(); }
        }

        public static Activity Top
        {
            get { return Stack.Count == 0 ? null : Stack[Stack.Count - 1]; }
        }

        // Back key (queued): a pending camera/file request is cancelled, else the popup or the top
        // cancelable dialog, else the top activity's OnKeyDown(Back) -> OnBackPressed when base tracked it.
        public static void Back()
        {
            Post(() =>
            {
                Request r = Pending;
                if (r != null && r.ForResult)
                {
                    lock (_requests) _requests.Remove(r);
                    r.Answer?.Invoke(null);
                }
                else if (_popup != null)
                    _popup.Dismiss();
                else if (Dialogs.Count > 0)
                {
                    Dialog d = Dialogs[Dialogs.Count - 1];
                    if (d.Cancelable)
                        d.Cancel();
                }
                else
                    Top?.DispatchKey(Android.Views.Keycode.Back);
            });
        }

        public static void MenuKey()
        {
            Post(() => Top?.DispatchKey(Android.Views.Keycode.Menu));
        }

        public static event Action<int> Exited;

        // JavaSystem.Exit: the process ends; the activity stack, windows and queued work are gone.
        internal static void Exit(int code)
        {
            lock (_gate) { _queue.Clear(); _async = 0; }
            Stack.Clear();
            _dialogs.Clear();
            _popup = null;
            lock (_requests) _requests.Clear();
            Android.Content.Context.ResetProcess();
            Exited?.Invoke(code);
        }

        #endregion

        #region windows

        public static IReadOnlyList<Dialog> Dialogs
        {
            // an activity's dialogs are in its window: on screen only while it is the top one
            get { Activity top = Top; return _dialogs.ToList().Where(d => !(d.Context is Activity) || d.Context == top).ToList(); }
        }

        internal static List<Dialog> AllDialogs
        {
            get { return _dialogs.ToList(); }
        }

        public static PopupMenu Popup
        {
            get { return _popup; }
        }

        public static void ShowDialog(Dialog d)
        {
            _dialogs.Remove(d);
            _dialogs.Add(d);
        }

        public static void HideDialog(Dialog d)
        {
            _dialogs.Remove(d);
        }

        public static void ShowPopup(PopupMenu p)
        {
            _popup = p;
        }

        public static void HidePopup(PopupMenu p)
        {
            if (_popup == p)
                _popup = null;
        }

        public static void Note(string kind, string text)
        {
            lock (_notes) _notes.Add((kind, text));
        }

        public static List<(string Kind, string Text)> TakeNotes()
        {
            lock (_notes)
            {
                var list = _notes.ToList();
                _notes.Clear();
                return list;
            }
        }

        #endregion

        #region requests

        public class Request
        {
            public string Kind;
            public string Text;
            public Action<string> Answer;
            // an activity waits for its result (Back cancels it with Answer(null))
            public bool ForResult;
        }

        public static void Ask(Request r)
        {
            lock (_requests) _requests.Add(r);
        }

        public static Request Pending
        {
            get { lock (_requests) return _requests.FirstOrDefault(); }
        }

        // Answers the pending request if its kind matches; the answer runs on the main looper.
        public static bool Answer(string kind, string argument)
        {
            Request r;
            lock (_requests)
            {
                r = _requests.FirstOrDefault();
                if (r == null || !string.Equals(r.Kind, kind, StringComparison.OrdinalIgnoreCase))
                    return false;
                _requests.Remove(r);
            }
            Post(() => r.Answer?.Invoke(argument));
            return true;
        }

        #endregion

        #region device state

        public static bool Online = true;
        public static event Action<double, double> LocationChanged;
        public static double? Latitude, Longitude;

        public static void SetLocation(double lat, double lng)
        {
            Latitude = lat;
            Longitude = lng;
            Post(() => LocationChanged?.Invoke(lat, lng));
        }

        // The phone's location setting (gps on|off): while off no provider is enabled and no position is given;
        // a change is broadcast as PROVIDERS_CHANGED, as Android does.
        public static bool LocationOn = true;

        public static void SetLocationOn(bool on)
        {
            LocationOn = on;
            Post(() => Application.Context?.SendBroadcast(new Android.Content.Intent("android.location.PROVIDERS_CHANGED")));
        }

        // An NFC tag: Android's foreground dispatch hands it to the top activity if that activity
        // enabled it (OnPause, OnNewIntent with ActionTagDiscovered and ExtraTag, OnResume).
        public static void DeliverNfc(byte[] id)
        {
            Post(() =>
            {
                Activity top = Top;
                if (top == null || Android.Nfc.NfcAdapter.DispatchActivity != top)
                {
                    Note("nfc", "no app reads the tag");
                    return;
                }
                ActivityStack.NewIntent(top, Android.Nfc.NfcAdapter.CreateTagIntent(id));
            });
        }

        #endregion

        #region resources

        public static string ResourceName(int id)
        {
            return AppResources.Name(null, id);
        }

        // The drawable a view was given with SetBackgroundResource, by name; null when none.
        public static string BackgroundName(Android.Views.View view)
        {
            return view.BackgroundResource == 0 ? null : ResourceName(view.BackgroundResource);
        }

        public static int ResourceId(string kind, string name)
        {
            return AppResources.Id(kind, name);
        }

        public static string GetString(int id)
        {
            return AppResources.String(AppResources.Name("string", id));
        }

        public static Stream OpenResource(string path)
        {
            return AppResources.Open(path);
        }

        // Path.Combine(DataDir, relative); the folder is created (the parent folder when the last
        // part has an extension, i.e. names a file).
        public static string FilePath(string relative)
        {
            string path = Path.Combine(DataDir ?? "device-data", relative ?? string.Empty);
            string dir = Path.HasExtension(path) ? Path.GetDirectoryName(path) : path;
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            return path;
        }

        #endregion
    }
}
