// The device stand-in (stubs/Device): starts the app as Android would and carries out a person's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Host;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace DeviceStandIn
{
    public partial class Device
    {
        volatile bool _exited;
        int _exitCode;
        readonly List<Exception> _unhandled = new List<Exception>();

        // true once the app has ended or the person quit: no more commands
        public bool Ended { get; private set; }
        // true once an exception escaped the app (shown as a `!!` line)
        public bool Crashed { get; private set; }

        // Loads the app, starts it and returns the first screen.
        public string Start(string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            Phone.DataDir = Path.GetFullPath(dataDir);
            SetOnline(!File.Exists(Path.Combine(Phone.DataDir, "net-off")));
            Phone.App = typeof(TalreVio.Resource).Assembly;
            Phone.Exited += code =>
            {
                _exitCode = code;
                _exited = true;
            };
            // The device watches what the app leaves uncaught (its own handler, if any, still runs).
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (sender, e) =>
            {
                lock (_unhandled)
                {
                    _unhandled.Add(e.Exception);
                }
            };
            var output = new StringBuilder();
            Guard(Phone.Start);
            return Settle(output);
        }

        // Carries out one command line and returns what the person sees next.
        public string Run(string line)
        {
            var words = Split(line ?? string.Empty);
            if (words.Count == 0)
            {
                return string.Empty;
            }
            if (Ended)
            {
                return "the app has ended\n";
            }
            string command = words[0].ToLowerInvariant();
            if (command == "quit")
            {
                Ended = true;
                return string.Empty;
            }
            var output = new StringBuilder();
            Guard(() =>
            {
                string said = Do(command, words);
                if (said != null)
                {
                    output.AppendLine(said);
                }
            });
            return Settle(output);
        }

        // Runs the app until it is idle, then adds the screen (or how the app ended).
        string Settle(StringBuilder output)
        {
            Guard(() =>
            {
                if (!Phone.RunUntilIdle())
                {
                    output.AppendLine("!! the app is still busy after 30 s");
                }
            });
            lock (_unhandled)
            {
                foreach (var ex in _unhandled)
                {
                    Crashed = true;
                    output.AppendLine("!! unhandled exception: " + ex.GetType().FullName + ": " + Clean(ex.Message));
                }
                _unhandled.Clear();
            }
            if (_exited)
            {
                Ended = true;
                output.AppendLine("app ended (exit code " + _exitCode + ")");
            }
            else
            {
                output.Append(Screen());
            }
            return output.ToString();
        }

        // An exception that reaches the device goes where the looper sends the app's uncaught ones.
        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Phone.ReportException(ex);
            }
        }

        // One command; returns a line to show before the screen, or null.
        string Do(string command, List<string> w)
        {
            switch (command)
            {
                case "screen":
                    return null;
                case "tap":
                case "long":
                    return w.Count == 2 ? Tap(w[1], command == "long") : Usage(command + " T");
                case "type":
                    return w.Count >= 2 ? TypeText(w[1], string.Join(" ", w.Skip(2))) : Usage("type ID TEXT");
                case "item":
                    return w.Count == 3 && int.TryParse(w[2], out int n) ? Item(w[1], n) : Usage("item ID N");
                case "scroll":
                    return w.Count == 2 ? Scroll(w[1]) : Usage("scroll ID");
                case "back":
                    Phone.Back();
                    return null;
                case "menu":
                    Phone.MenuKey();
                    return null;
                case "swipe":
                    return w.Count == 6 ? Swipe(w[1], w.Skip(2).ToArray()) : Usage("swipe ID X1 Y1 X2 Y2");
                case "date":
                    return w.Count == 2 ? Date(w[1]) : Usage("date YYYY-MM-DD");
                case "time":
                    return w.Count == 2 ? Time(w[1]) : Usage("time HH:MM");
                case "photo":
                case "file":
                case "scan":
                    return w.Count == 2 ? Answer(command, w[1]) : Usage(command + " FILE");
                case "gps":
                    if (w.Count == 2 && (w[1] == "on" || w[1] == "off"))
                    {
                        Phone.SetLocationOn(w[1] == "on");
                        return null;
                    }
                    if (w.Count == 3 && TryNumber(w[1], out double lat) && TryNumber(w[2], out double lng))
                    {
                        Phone.SetLocation(lat, lng);
                        return null;
                    }
                    return Usage("gps LAT LNG|on|off");
                case "nfc":
                    return w.Count == 2 ? Nfc(w[1]) : Usage("nfc HEX");
                case "push":
                    return w.Count == 3 ? Push(w[1], w[2]) : Usage("push TITLE BODY");
                case "notification":
                    return w.Count == 2 ? Notification(w[1]) : Usage("notification TITLE");
                case "net":
                    if (w.Count == 2 && (w[1] == "on" || w[1] == "off"))
                    {
                        SetOnline(w[1] == "on");
                        return null;
                    }
                    return Usage("net on|off");
                case "js":
                    return w.Count >= 2 ? Js(w[1], w.Skip(2).ToList()) : Usage("js METHOD ARGS...");
                case "wait":
                    if (w.Count == 2 && int.TryParse(w[1], out int ms) && ms >= 0)
                    {
                        Thread.Sleep(ms);
                        return null;
                    }
                    return Usage("wait MS");
                default:
                    return "unknown command: " + w[0] + " (screen, tap, long, type, item, scroll, back, menu, swipe, date, time, "
                        + "photo, file, scan, gps, nfc, push, notification, net, js, wait, quit)";
            }
        }

        // Connectivity stays as the person set it across starts of the app; with it off, every request of
        // the app fails to connect, as on a phone with no network.
        static void SetOnline(bool on)
        {
            Phone.Online = on;
            string flag = Path.Combine(Phone.DataDir, "net-off");
            if (on) File.Delete(flag); else File.WriteAllText(flag, string.Empty);
            System.Net.Http.HttpClient.DefaultProxy = System.Net.WebRequest.DefaultWebProxy = new NoNetwork();
        }

        sealed class NoNetwork : System.Net.IWebProxy
        {
            public System.Net.ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) { return Phone.Online ? destination : new Uri("http://127.0.0.1:9"); }
            public bool IsBypassed(Uri host) { return Phone.Online; }
        }

        static string Usage(string form)
        {
            return "usage: " + form;
        }

        string Tap(string name, bool isLong)
        {
            var t = Find(name);
            if (t == null)
            {
                return "nothing to tap named " + Quote(name);
            }
            if (t.Item != null)
            {
                t.Menu.PerformItemClick(t.Item);
                return null;
            }
            if (t.Spinner != null)
            {
                t.Spinner.SetSelection(t.Position);
                return null;
            }
            if (t.ByText && Beside(t.View) is View field)
            {
                t.View = field;
                t.ByText = false;
            }
            if (!t.View.Enabled)
            {
                return Quote(name) + " is disabled";
            }
            if (t.ByText)
            {
                return Touch(t.View, isLong, name);
            }
            if (isLong)
            {
                t.View.PerformLongClick();
            }
            else
            {
                t.View.PerformClick();
            }
            return null;
        }

        // As a finger does: the touched view or the nearest one around it that takes the tap;
        // a row of a list that takes nothing itself is the list's item click.
        static string Touch(View view, bool isLong, string name)
        {
            // Unlike a real finger, no touch events are dispatched here: the click goes straight
            // to PerformClick or PerformLongClick, so touch listeners and parents that intercept
            // touches never see the tap.
            for (View at = view; at != null; at = at.Parent as View)
            {
                if (!isLong && at.Clickable)
                {
                    if (!at.Enabled)
                    {
                        return Quote(name) + " is disabled";
                    }
                    at.PerformClick();
                    return null;
                }
                if (isLong && at.PerformLongClick())
                {
                    return null;
                }
                if (at.Parent is AbsListView list)
                {
                    int position = list.IndexOfChild(at);
                    long id = list.Adapter?.GetItemId(position) ?? position;
                    if (isLong)
                    {
                        list.PerformItemLongClick(at, position, id);
                    }
                    else
                    {
                        list.PerformItemClick(at, position, id);
                    }
                    return null;
                }
            }
            return null;
        }

        string TypeText(string name, string text)
        {
            var t = Find(name);
            if (t == null || t.View == null)
            {
                return "no edit box named " + Quote(name);
            }
            var beside = t.ByText ? Beside(t.View) : null;
            if (beside != null && !(beside is EditText) && beside.Parent != t.View.Parent)
            {
                // a field made of views (a code with its scan button): its edit box
                beside = FindView((View)beside.Parent, v => v is EditText) ?? beside;
            }
            if (beside is EditText field)
            {
                t.View = field;
            }
            if (!(t.View is EditText box))
            {
                return Quote(name) + " is a " + t.View.GetType().Name + ", not an edit box";
            }
            if (!box.Enabled)
            {
                return Quote(name) + " is disabled";
            }
            // the finger touches the box first: it takes the focus, which a read-only box cannot
            if (!box.FocusableInTouchMode)
            {
                return Quote(name) + " is read-only";
            }
            box.RequestFocus();
            // The whole text replaces what the box held and is set in one go, so AfterTextChanged
            // fires once, whereas a keyboard on Android inserts at the cursor and fires text
            // watchers on each edit.
            box.Text = text;
            return null;
        }

        string Item(string name, int n)
        {
            var t = Find(name);
            if (t?.View is Spinner spinner)
            {
                if (n < 0 || n >= RowCount(spinner))
                {
                    return Quote(name) + " has no row " + n + " (" + RowCount(spinner) + " rows)";
                }
                spinner.SetSelection(n);
                return null;
            }
            if (t?.View is AbsListView list)
            {
                if (n < 0 || n >= list.ChildCount)
                {
                    return Quote(name) + " has no row " + n + " (" + list.ChildCount + " rows)";
                }
                return Touch(list.GetChildAt(n), false, name);
            }
            return "no list named " + Quote(name);
        }

        // A form's label names the field beside it: a plain label followed in its row by an edit box,
        // spinner, check box, button or picture (the form has no ids for the fields it builds).
        static View Beside(View label)
        {
            var row = label.Parent as ViewGroup;
            if (label.GetType() != typeof(TextView) || row == null || row.Clickable)
            {
                return null;
            }
            int i = row.IndexOfChild(label);
            var next = i + 1 < row.ChildCount ? row.GetChildAt(i + 1) : null;
            // a field made of views (a phone number with its call button, a signature's button): its first button,
            // else its picture (a photo field once it holds a photo)
            if (next is ViewGroup parts && !(next is AdapterView))
            {
                next = FindView(parts, v => v is Button) ?? FindView(parts, v => v is ImageView);
            }
            return next is EditText || next is Spinner || next is Button || next is ImageView ? next : null;
        }

        // The finger drags the list to its last row and lets go: Android reports a touch scroll, then idle
        // (the stand-in shows every row, so the last one is already the last visible).
        string Scroll(string name)
        {
            if (!(Find(name)?.View is AbsListView list))
            {
                return "no list named " + Quote(name);
            }
            list.RaiseScrollStateChanged(ScrollState.TouchScroll);
            list.RaiseScrollStateChanged(ScrollState.Idle);
            return null;
        }

        string Swipe(string name, string[] numbers)
        {
            var t = Find(name);
            if (t == null || t.View == null)
            {
                return "no view named " + Quote(name);
            }
            var p = new float[4];
            for (int i = 0; i < 4; i++)
            {
                if (!float.TryParse(numbers[i], NumberStyles.Float, CultureInfo.InvariantCulture, out p[i]))
                {
                    return Usage("swipe ID X1 Y1 X2 Y2");
                }
            }
            const int steps = 5;
            long down = Environment.TickCount64;
            // A real finger's events arrive over time; here all seven are dispatched at once: down
            // at the start, five moves at a fifth of the way each, then up at the end point. Their
            // event times are 20 ms apart, but the clock does not actually advance.
            for (int i = 0; i <= steps + 1; i++)
            {
                float f = Math.Min(i, steps) / (float)steps;
                var action = i == 0 ? MotionEventActions.Down : i <= steps ? MotionEventActions.Move : MotionEventActions.Up;
                var e = MotionEvent.Obtain(down, down + i * 20, action, p[0] + (p[2] - p[0]) * f, p[1] + (p[3] - p[1]) * f, 0);
                t.View.DispatchTouchEvent(e);
            }
            return null;
        }

        string Date(string text)
        {
            var picker = Phone.Dialogs.OfType<DatePickerDialog>().LastOrDefault(d => d.IsShowing);
            if (picker == null)
            {
                return "no date picker is open";
            }
            if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                return Usage("date YYYY-MM-DD");
            }
            picker.Set(date);
            return null;
        }

        string Time(string text)
        {
            var picker = Phone.Dialogs.OfType<TimePickerDialog>().LastOrDefault(d => d.IsShowing);
            if (picker == null)
            {
                return "no time picker is open";
            }
            var parts = text.Split(':');
            if (parts.Length != 2 || !int.TryParse(parts[0], out int h) || !int.TryParse(parts[1], out int m)
                || h < 0 || h > 23 || m < 0 || m > 59)
            {
                return Usage("time HH:MM");
            }
            picker.Set(h, m);
            return null;
        }

        static string Answer(string kind, string file)
        {
            string path = Path.GetFullPath(file);
            if (!File.Exists(path))
            {
                return "no file " + path;
            }
            return Phone.Answer(kind, path) ? null : "nothing is waiting for a " + kind;
        }

        static string Nfc(string hex)
        {
            hex = hex.Replace(":", string.Empty).Replace("-", string.Empty);
            try
            {
                Phone.DeliverNfc(Convert.FromHexString(hex));
                return null;
            }
            catch (FormatException)
            {
                return Usage("nfc HEX (e.g. nfc 04A2B3C4)");
            }
        }

        // A push message: Firebase creates the app's messaging service and hands it the message.
        static string Push(string title, string body)
        {
            var message = new Firebase.Messaging.RemoteMessage(title, body);
            return Firebase.Messaging.FirebaseMessagingService.Deliver(message) ? null : "the app has no push message service";
        }

        // Taps the notification in the shade with that title: as Android does, its content intent is sent (and an
        // auto-cancel one goes away); without one the tap does nothing.
        static string Notification(string title)
        {
            KeyValuePair<int, Notification> shown;
            lock (NotificationManager.Shown)
                shown = NotificationManager.Shown.LastOrDefault(kv => kv.Value?.ContentTitle == title);
            if (shown.Value == null)
                return "no notification \"" + title + "\"";
            if (shown.Value.ContentIntent == null)
                return "the notification has no tap action";
            if (shown.Value.AutoCancel)
                lock (NotificationManager.Shown) NotificationManager.Shown.Remove(shown.Key);
            Phone.Post(() => Guard(shown.Value.ContentIntent.Send));
            return null;
        }

        // The page in the visible web view calls a method of its "CSharp" interface.
        string Js(string method, List<string> args)
        {
            var view = Roots().Select(r => FindView(r, v => v is WebView)).FirstOrDefault(v => v != null) as WebView;
            if (view == null)
            {
                return "no web view is showing";
            }
            if (view.JavascriptInterfaces == null || !view.JavascriptInterfaces.TryGetValue("CSharp", out var target) || target == null)
            {
                return "the web view has no CSharp interface";
            }
            // a page reaches only the methods exported to Java ([Export])
            var candidates = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.GetParameters().Length == args.Count && m.IsDefined(typeof(Java.Interop.ExportAttribute), false)).ToList();
            // A case-insensitive match is accepted when no exact name matches, unlike JavaScript,
            // where method names are case-sensitive.
            var found = candidates.FirstOrDefault(m => m.Name == method)
                ?? candidates.FirstOrDefault(m => string.Equals(m.Name, method, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                return "the CSharp interface has no method " + method + " taking " + args.Count + " arguments";
            }
            var parameters = found.GetParameters();
            var values = new object[args.Count];
            for (int i = 0; i < args.Count; i++)
            {
                try
                {
                    values[i] = ConvertArgument(args[i], parameters[i].ParameterType);
                }
                catch (Exception)
                {
                    return "cannot pass " + Quote(args[i]) + " as " + parameters[i].ParameterType.Name;
                }
            }
            // The method runs on the calling thread, whereas Android calls a JavaScript interface
            // on a background thread of the WebView.
            object result = found.Invoke(target, values);
            if (found.ReturnType == typeof(void))
            {
                return null;
            }
            return "js returned: " + (result == null ? "null" : Clean(result.ToString()));
        }

        static object ConvertArgument(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            var inner = Nullable.GetUnderlyingType(type);
            if (inner != null)
            {
                return text == "null" ? null : ConvertArgument(text, inner);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static bool TryNumber(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        // Words of a command line; double quotes group words with spaces ("" is an empty word).
        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool inWord = false, quoted = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    inWord = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (inWord)
                    {
                        words.Add(word.ToString());
                        word.Clear();
                        inWord = false;
                    }
                }
                else
                {
                    word.Append(c);
                    inWord = true;
                }
            }
            if (inWord)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        static string Quote(string text)
        {
            return "\"" + text + "\"";
        }
    }
}
