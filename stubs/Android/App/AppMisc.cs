// Stand-in for Android.App (Mono.Android): attributes, PendingIntent, notifications and alarms.
using System;
using System.Threading;
using Android.Content;
using Android.Host;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; private set; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        NoCreate = 536870912,
        CancelCurrent = 268435456,
        UpdateCurrent = 134217728,
        Immutable = 67108864,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly Context _context;
        readonly Intent _intent;

        PendingIntent(Context context, Intent intent)
        {
            _context = context;
            _intent = intent;
        }

        // stand-in: what the pending intent starts
        public Intent Intent
        {
            get { return _intent; }
        }

        /// <summary>
        /// Ignores requestCode and flags and builds a new object on each call; on Android an equal
        /// intent with the same request code gives the same pending intent, and flags such as
        /// NoCreate or UpdateCurrent change what is returned.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent);
        }

        public void Send()
        {
            var i = new Intent(_intent);
            i.AddFlags(ActivityFlags.NewTask);
            (Application.Context ?? _context).StartActivity(i);
        }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    // What NotificationCompat.Builder.Build() makes; the stand-in fields hold what the phone shows.
    public class Notification : Java.Lang.Object
    {
        public string ContentTitle;
        public string ContentText;
        public string TickerText;
        public PendingIntent ContentIntent;
        public string ChannelId;
        public bool AutoCancel;
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public NotificationImportance Importance { get; private set; }
        public string Description { get; set; }
        public int LightColor { get; set; }

        /// <summary>
        /// Empty here and in the two setters below, while Android stores these light and vibration
        /// settings on the channel.
        /// </summary>
        public void EnableLights(bool lights)
        {
        }

        public void EnableVibration(bool vibration)
        {
        }

        public void SetVibrationPattern(long[] pattern)
        {
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Empty in this stub, so no channel is registered; Android creates the channel on the
        /// device.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        // stand-in: the notifications in the shade, by id (a new one with the same id replaces the old)
        public static readonly System.Collections.Generic.Dictionary<int, Notification> Shown = new System.Collections.Generic.Dictionary<int, Notification>();

        // The phone shows "title: text".
        public void Notify(int id, Notification notification)
        {
            string text = notification?.ContentText ?? notification?.TickerText;
            Phone.Note("notification", (notification?.ContentTitle ?? string.Empty) + (text != null ? ": " + text : string.Empty));
            lock (Shown) Shown[id] = notification;
        }

        public void Cancel(int id)
        {
            lock (Shown) Shown.Remove(id);
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3,
    }

    public class AlarmManager : Java.Lang.Object
    {
        static readonly System.Collections.Generic.HashSet<Timer> _timers = new System.Collections.Generic.HashSet<Timer>();

        // The alarm fires at the time given (a real timer), sending the pending intent on the main looper.
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            // The alarm type is ignored and the trigger time is always read as wall-clock
            // milliseconds, whereas on Android the ElapsedRealtime types count from boot.
            long delay = Math.Max(0, triggerAtMillis - Java.Lang.JavaSystem.CurrentTimeMillis());
            Timer timer = null;
            lock (_timers)
            {
                timer = new Timer(_ =>
                {
                    lock (_timers) _timers.Remove(timer);
                    timer.Dispose();
                    Phone.Post(operation.Send);
                }, null, Timeout.Infinite, Timeout.Infinite);
                _timers.Add(timer);
                timer.Change(delay, Timeout.Infinite);
            }
        }
    }
}
