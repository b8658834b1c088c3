// Stand-in for Android.Content (Mono.Android): Context, Intent, IntentFilter, BroadcastReceiver and friends.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Host;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        ClearTask = 0x8000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string LocationService = "location";
        public const string InputMethodService = "input_method";
        public const string AlarmService = "alarm";
        public const string WifiService = "wifi";
        public const string TelephonyService = "phone";
        public const string ConnectivityService = "connectivity";
        public const string WindowService = "window";

        // the process's registered receivers and system services
        internal static readonly List<(Context Owner, BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        static readonly Dictionary<string, object> _services = new Dictionary<string, object>();

        internal static void ResetProcess()
        {
            lock (Receivers) Receivers.Clear();
            Android.Support.V4.Content.LocalBroadcastManager.Reset();
            lock (_services) _services.Clear();
            SharedPreferences.Reset();
        }

        public virtual string GetString(int resId)
        {
            return Phone.GetString(resId);
        }

        public virtual string PackageName
        {
            get { return AppResources.PackageName; }
        }

        public virtual Android.Content.PM.PackageManager PackageManager
        {
            get { return Android.Content.PM.PackageManager.Instance; }
        }

        public virtual Context ApplicationContext
        {
            get { return (Context)Application.Context ?? this; }
        }

        public virtual ContentResolver ContentResolver
        {
            get { return ContentResolver.Instance; }
        }

        public virtual Android.Content.Res.Resources Resources
        {
            get { return Android.Content.Res.Resources.Instance; }
        }

        public virtual Android.Content.Res.AssetManager Assets
        {
            get { return Android.Content.Res.AssetManager.Instance; }
        }

        public virtual void StartActivity(Intent intent)
        {
            ActivityStack.Start(this, intent, null, -1);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (_services)
            {
                if (_services.TryGetValue(name ?? string.Empty, out object found))
                    return (Java.Lang.Object)found;
                Java.Lang.Object service = null;
                switch (name)
                {
                    case NotificationService: service = new NotificationManager(); break;
                    case AlarmService: service = new AlarmManager(); break;
                    case InputMethodService: service = new Android.Views.InputMethods.InputMethodManager(); break;
                    case WindowService: service = Android.Views.WindowManagerImpl.Instance; break;
                    case LocationService: service = new Android.Locations.LocationManager(); break;
                    case WifiService: service = new Android.Net.Wifi.WifiManager(); break;
                    case TelephonyService: service = new Android.Telephony.TelephonyManager(); break;
                    case ConnectivityService: service = new Android.Net.ConnectivityManager(); break;
                }
                if (service != null)
                    _services[name] = service;
                return service;
            }
        }

        /// <summary>
        /// Receivers are matched by action alone, so filter categories, data types, Package and
        /// explicit components play no part, unlike Android. An intent with a null action reaches
        /// no receiver.
        /// </summary>
        public virtual void SendBroadcast(Intent intent)
        {
            string extras = string.Join(" ", intent.ExtraMap.Select(kv => kv.Key + "=" + Intent.Show(kv.Value)));
            Phone.Note("broadcast", (intent.Action + " " + extras).Trim());
            List<(Context Owner, BroadcastReceiver Receiver, IntentFilter Filter)> targets;
            lock (Receivers)
                targets = Receivers.Where(r => intent.Action != null && r.Filter.HasAction(intent.Action)).ToList();
            foreach (var t in targets)
            {
                Phone.Post(() =>
                {
                    bool still;
                    lock (Receivers) still = Receivers.Any(r => r.Receiver == t.Receiver);
                    if (still)
                        t.Receiver.OnReceive(t.Owner, intent);
                });
            }
        }

        /// <summary>
        /// Always returns null, while Android returns the current sticky broadcast matching the
        /// filter, if there is one.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers) Receivers.Add((this, receiver, filter));
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
            {
                // Throws System.ArgumentException here, while Android throws
                // Java.Lang.IllegalArgumentException with the same message for a receiver that is
                // not registered.
                if (Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new ArgumentException("Receiver not registered: " + receiver);
            }
        }

        public virtual Java.IO.File FilesDir
        {
            get { return new Java.IO.File(Phone.FilePath("files")); }
        }

        public virtual Java.IO.File CacheDir
        {
            get { return new Java.IO.File(Phone.FilePath("cache")); }
        }

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            string rel = System.IO.Path.Combine("sdcard", "Android", "data", PackageName, "files");
            if (!string.IsNullOrEmpty(type))
                rel = System.IO.Path.Combine(rel, type);
            return new Java.IO.File(Phone.FilePath(rel));
        }

        /// <summary>
        /// The mode is ignored here, while Android throws SecurityException for the world-readable
        /// and world-writeable modes from API 24 on.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferences.Get(name);
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; private set; }
        public string ClassName { get; private set; }
    }

    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionSend = "android.intent.action.SEND";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        // the explicit target (Intent(Context, Type)), or null for an implicit intent
        internal Type ComponentType;
        internal readonly Dictionary<string, object> ExtraMap = new Dictionary<string, object>();
        readonly List<string> _categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(Context packageContext, Java.Lang.Class cls)
        {
            ComponentType = cls?.Type;
        }

        public Intent(Intent o)
        {
            Action = o.Action;
            Data = o.Data;
            Type = o.Type;
            Package = o.Package;
            Flags = o.Flags;
            ComponentType = o.ComponentType;
            foreach (var kv in o.ExtraMap)
                ExtraMap[kv.Key] = kv.Value;
            _categories.AddRange(o._categories);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public string Package { get; set; }
        public ActivityFlags Flags { get; set; }

        public ICollection<string> Categories
        {
            get { return _categories; }
        }

        public ComponentName Component
        {
            get { return ComponentType == null ? null : new ComponentName(AppResources.PackageName, ComponentType.FullName); }
        }

        public Intent PutExtra(string name, string value) { ExtraMap[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { ExtraMap[name] = value; return this; }
        public Intent PutExtra(string name, int value) { ExtraMap[name] = value; return this; }
        public Intent PutExtra(string name, long value) { ExtraMap[name] = value; return this; }
        public Intent PutExtra(string name, double value) { ExtraMap[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { ExtraMap[name] = value; return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable value) { ExtraMap[name] = value; return this; }

        public bool HasExtra(string name)
        {
            return ExtraMap.ContainsKey(name);
        }

        public string GetStringExtra(string name)
        {
            return ExtraMap.TryGetValue(name, out object v) ? v as string : null;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return ExtraMap.TryGetValue(name, out object v) && v is int i ? i : defaultValue;
        }

        public long GetLongExtra(string name, long defaultValue)
        {
            return ExtraMap.TryGetValue(name, out object v) && v is long l ? l : defaultValue;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return ExtraMap.TryGetValue(name, out object v) && v is bool b ? b : defaultValue;
        }

        public string[] GetStringArrayExtra(string name)
        {
            return ExtraMap.TryGetValue(name, out object v) ? v as string[] : null;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return ExtraMap.TryGetValue(name, out object v) ? v as Java.Lang.Object : null;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!_categories.Contains(category))
                _categories.Add(category);
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            ComponentType = type;
            return this;
        }

        // Every intent finds a handler here: the app's activity, or the device for an implicit one.
        public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm)
        {
            if (ComponentType != null)
                return Component;
            // An implicit intent with an action resolves to a component named "android" with the
            // action as class, while Android returns null when no installed activity matches.
            return Action == null ? null : new ComponentName("android", Action);
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.ExtraMap[ExtraIntent] = target;
            chooser.ExtraMap[ExtraTitle] = title;
            return chooser;
        }

        internal static string Show(object value)
        {
            if (value is string[] a)
                return "[" + string.Join(",", a) + "]";
            if (value is bool b)
                return b ? "true" : "false";
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "")
                + (ComponentType != null ? "cmp=" + ComponentType.FullName + " " : "") + "}";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> _actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action)
        {
            if (action != null && !_actions.Contains(action))
                _actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return _actions.Contains(action);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; private set; }
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        static readonly string[] ImageColumns = { "_id", "_data", "_display_name", "date_modified" };
        static readonly string[] ImageTypes = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

        // The media provider: the pictures in the phone's storage (sdcard/Pictures and sdcard/DCIM, with their
        // sub-folders) are the rows of MediaStore.Images.Media.ExternalContentUri (or of .../<_id>), _id numbered
        // in path order, date_modified in seconds. A selection "column=?" and a sortOrder "column [ASC|DESC]"
        // apply. No other provider holds rows.
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            string images = "content://media/external/images/media", address = uri == null ? string.Empty : uri.ToString().TrimEnd('/');
            if (address != images && !address.StartsWith(images + "/"))
                return null;
            string root = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            IEnumerable<object[]> rows = new[] { "Pictures", "DCIM" }.Select(d => System.IO.Path.Combine(root, d)).Where(System.IO.Directory.Exists)
                .SelectMany(d => System.IO.Directory.GetFiles(d, "*", System.IO.SearchOption.AllDirectories))
                .Where(f => ImageTypes.Contains(System.IO.Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select((f, i) => new object[] { (long)(i + 1), f, System.IO.Path.GetFileName(f),
                    new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(f)).ToUnixTimeSeconds() });
            if (address != images)
                rows = rows.Where(r => r[0].ToString() == address.Substring(images.Length + 1));
            // Only one "column=?" test bound to the first argument is applied, and any other
            // selection is ignored so every row is kept. A selection that ends in "=?" but is not
            // a single known column drops every row: "_id=? AND _data=?" trims to "_id=?AND_data",
            // IndexOf gives -1, and no row passes. The media provider would evaluate the selection
            // as SQL.
            if (selection != null && selection.Replace(" ", "").EndsWith("=?") && selectionArgs != null && selectionArgs.Length > 0)
            {
                int column = Array.IndexOf(ImageColumns, selection.Replace(" ", "").TrimEnd('?', '='));
                rows = rows.Where(r => column >= 0 && Convert.ToString(r[column]) == selectionArgs[0]);
            }
            if (!string.IsNullOrWhiteSpace(sortOrder))
            {
                // A sort column outside the four image columns leaves the rows in path order, and
                // any word after the column other than DESC sorts ascending. The media provider
                // applies the sortOrder as an SQL ORDER BY instead.
                string[] order = sortOrder.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                int column = Array.IndexOf(ImageColumns, order[0]);
                if (column >= 0)
                    rows = order.Length > 1 && order[1].ToUpperInvariant() == "DESC"
                        ? rows.OrderByDescending(r => r[column]) : rows.OrderBy(r => r[column]);
            }
            string[] names = projection ?? ImageColumns;
            var cursor = new Android.Database.MatrixCursor(names);
            foreach (object[] r in rows)
                cursor.AddRow(names.Select(n => Array.IndexOf(ImageColumns, n)).Select(i => i >= 0 ? r[i] : null).ToArray());
            return cursor;
        }
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id)
        {
            return Android.Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
        }
    }
}
