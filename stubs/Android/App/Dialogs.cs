// Stand-in for Android.App dialogs (Mono.Android): Dialog, AlertDialog(+Builder), ProgressDialog, DatePickerDialog, TimePickerDialog as view trees.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        readonly Context _context;
        Window _window;
        bool _created, _shown;

        public Dialog(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// The theme is ignored here; Android styles the dialog with it.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context)
        {
        }

        public Context Context
        {
            get { return _context; }
        }

        public Window Window
        {
            get { return _window ?? (_window = new Window(_context)); }
        }

        // stand-in: the root of what the dialog shows
        public View ContentView
        {
            get { return Window.Content; }
        }

        public bool IsShowing { get; private set; }

        internal bool Cancelable = true;

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        /// <summary>
        /// Always true in this stub, whereas Android reports whether the feature was enabled and
        /// throws once the content has been set.
        /// </summary>
        public bool RequestWindowFeature(int featureId)
        {
            return true;
        }

        public void SetContentView(int layoutResID)
        {
            Window.SetContent(Inflater.Inflate(_context, layoutResID));
        }

        public void SetContentView(View view)
        {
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

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        /// <summary>
        /// Empty here, so a touch outside never cancels the dialog; Android cancels it on such a
        /// touch when this is set.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        /// <summary>
        /// Empty in this base class, while Android shows the title in the dialog's window; here
        /// only AlertDialog keeps and shows it.
        /// </summary>
        public virtual void SetTitle(string title)
        {
        }

        public void Create()
        {
            if (_created)
                return;
            _created = true;
            OnCreate(null);
        }

        public void Show()
        {
            if (_shown)
            {
                if (!IsShowing)
                {
                    IsShowing = true;
                    Phone.ShowDialog(this);
                }
                return;
            }
            Create();
            OnStart();
            _shown = true;
            IsShowing = true;
            Phone.ShowDialog(this);
            var handler = ShowEvent;
            if (handler != null)
                Phone.Post(() => handler(this, EventArgs.Empty));
        }

        public void Hide()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Phone.HideDialog(this);
        }

        public void Dismiss()
        {
            // as on Android: called off the main thread, the dismissal is posted to it
            if (!Phone.IsMainThread)
            {
                Phone.Post(Dismiss);
                return;
            }
            if (!_shown)
                return;
            _shown = false;
            IsShowing = false;
            Phone.HideDialog(this);
            OnStop();
            Phone.Post(() => DismissEvent?.Invoke(this, EventArgs.Empty));
        }

        public void Cancel()
        {
            if (_shown)
                Phone.Post(() => CancelEvent?.Invoke(this, EventArgs.Empty));
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        internal string TitleText, MessageText;
        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemsHandler;
        internal readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();
        internal View CustomView;

        protected AlertDialog(Context context) : base(context)
        {
        }

        public override void SetTitle(string title)
        {
            TitleText = title;
            if (ContentView != null)
                Build();
        }

        public void SetMessage(string message)
        {
            MessageText = message;
            if (ContentView != null)
                Build();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (ContentView == null)
                Build();
        }

        // An ordinary view tree: title, message, custom view, items, then the buttons (negative, positive).
        internal virtual void Build()
        {
            var root = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            if (!string.IsNullOrEmpty(TitleText))
                root.AddView(new TextView(Context) { Text = TitleText });
            if (!string.IsNullOrEmpty(MessageText))
                root.AddView(new TextView(Context) { Text = MessageText });
            if (CustomView != null)
            {
                (CustomView.Parent as ViewGroup)?.RemoveView(CustomView);
                root.AddView(CustomView);
            }
            if (Items != null)
            {
                var list = new ListView(Context);
                list.Adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleListItem1, Items);
                list.ItemClick += (s, e) =>
                {
                    ItemsHandler?.Invoke(this, new DialogClickEventArgs(e.Position));
                    Dismiss();
                };
                root.AddView(list);
            }
            AddExtraViews(root);
            if (Buttons.Count > 0)
            {
                var bar = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
                foreach (var b in Buttons)
                {
                    var btn = new Button(Context) { Text = b.Text };
                    var which = b.Which;
                    var handler = b.Handler;
                    btn.Click += (s, e) =>
                    {
                        handler?.Invoke(this, new DialogClickEventArgs(which));
                        Dismiss();
                    };
                    bar.AddView(btn);
                }
                root.AddView(bar);
            }
            SetContentView(root);
        }

        internal virtual void AddExtraViews(LinearLayout root)
        {
        }

        internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons.RemoveAll(b => b.Which == which);
            Buttons.Add((which, text, handler));
            Buttons.Sort((x, y) => x.Which.CompareTo(y.Which));
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;
            readonly AlertDialog _d;

            public Builder(Context context)
            {
                _context = context;
                _d = new AlertDialog(context);
            }

            /// <summary>
            /// The theme is ignored; Android applies it to the dialog it builds.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context)
            {
            }

            public Context Context
            {
                get { return _context; }
            }

            public Builder SetTitle(string title) { _d.TitleText = title; return this; }
            public Builder SetTitle(int titleId) { _d.TitleText = _context.GetString(titleId); return this; }
            public Builder SetMessage(string message) { _d.MessageText = message; return this; }
            public Builder SetMessage(int messageId) { _d.MessageText = _context.GetString(messageId); return this; }
            public Builder SetView(View view) { _d.CustomView = view; return this; }
            public Builder SetCancelable(bool cancelable) { _d.Cancelable = cancelable; return this; }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _d.Items = items;
                _d.ItemsHandler = handler;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _d.SetButton(-1, text, handler); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { return SetPositiveButton(_context.GetString(textId), handler); }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _d.SetButton(-2, text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { return SetNegativeButton(_context.GetString(textId), handler); }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _d.SetButton(-3, text, handler); return this; }
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) { return SetNeutralButton(_context.GetString(textId), handler); }

            /// <summary>
            /// Returns the same dialog on every call, so builder calls made afterwards write into a
            /// dialog already handed out; Android's Create builds a new dialog each time.
            /// </summary>
            public AlertDialog Create()
            {
                _d.Create();
                return _d;
            }

            public AlertDialog Show()
            {
                Create();
                _d.Show();
                return _d;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        readonly ProgressBar _bar;

        public ProgressDialog(Context context) : base(context)
        {
            _bar = new ProgressBar(context) { Indeterminate = true };
        }

        public int Max
        {
            get { return _bar.Max; }
            set { _bar.Max = value; }
        }

        public int Progress
        {
            get { return _bar.Progress; }
            set { _bar.Progress = value; }
        }

        public bool Indeterminate
        {
            get { return _bar.Indeterminate; }
            set { _bar.Indeterminate = value; }
        }

        public void SetMessage(Java.Lang.ICharSequence message)
        {
            SetMessage(message?.ToString());
        }

        internal override void AddExtraViews(LinearLayout root)
        {
            (_bar.Parent as ViewGroup)?.RemoveView(_bar);
            root.AddView(_bar);
        }

        public static ProgressDialog Show(Context context, Java.Lang.ICharSequence title, Java.Lang.ICharSequence message, bool indeterminate)
        {
            return Show(context, title?.ToString(), message?.ToString(), indeterminate);
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var d = new ProgressDialog(context) { TitleText = title, MessageText = message };
            d.Indeterminate = indeterminate;
            d.Show();
            return d;
        }

        public static ProgressDialog Show(Context context, string title, string message)
        {
            return Show(context, title, message, false);
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        readonly EventHandler<DateSetEventArgs> _callback;
        DateTime _date;

        /// <summary>
        /// Android shows a date picker; this stub shows only the date as the title, with Cancel and
        /// OK buttons.
        /// </summary>
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            _callback = callBack;
            _date = new DateTime(year, monthOfYear + 1, dayOfMonth);
            TitleText = _date.ToString("yyyy-MM-dd");
            SetButton(-2, "Cancel", null);
            SetButton(-1, "OK", (s, e) => _callback?.Invoke(this, new DateSetEventArgs(_date)));
        }

        public void UpdateDate(int year, int monthOfYear, int dayOfMonth)
        {
            _date = new DateTime(year, monthOfYear + 1, dayOfMonth);
            SetTitle(_date.ToString("yyyy-MM-dd"));
        }

        // stand-in: the person sets the date and confirms it
        public void Set(DateTime date)
        {
            _date = date.Date;
            _callback?.Invoke(this, new DateSetEventArgs(_date));
            Dismiss();
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; private set; }
            public int Year { get { return Date.Year; } }
            public int MonthOfYear { get { return Date.Month - 1; } }
            public int DayOfMonth { get { return Date.Day; } }
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        readonly EventHandler<TimeSetEventArgs> _callback;
        int _hour, _minute;

        /// <summary>
        /// is24HourView is ignored and the title always uses 24-hour digits, unlike Android, which
        /// shows a 12-hour clock with AM/PM when it is false.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            _callback = callBack;
            _hour = hourOfDay;
            _minute = minute;
            TitleText = string.Format("{0:00}:{1:00}", hourOfDay, minute);
            SetButton(-2, "Cancel", null);
            SetButton(-1, "OK", (s, e) => _callback?.Invoke(this, new TimeSetEventArgs(_hour, _minute)));
        }

        // stand-in: the person sets the time and confirms it
        public void Set(int hourOfDay, int minute)
        {
            _hour = hourOfDay;
            _minute = minute;
            _callback?.Invoke(this, new TimeSetEventArgs(hourOfDay, minute));
            Dismiss();
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; private set; }
            public int Minute { get; private set; }
        }
    }
}
