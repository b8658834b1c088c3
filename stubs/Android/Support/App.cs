// Stand-in for Android.Support.V4.App (Xamarin.Android.Support.Compat): NotificationCompat.Builder and ActivityCompat.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            string title, text, ticker;
            bool autoCancel;
            PendingIntent contentIntent;

            public Builder(Context context) : this(context, null)
            {
            }

            public Builder(Context context, string channelId)
            {
                ChannelId = channelId;
            }

            public string ChannelId { get; }

            public Builder SetContentTitle(string title) { this.title = title; return this; }
            public Builder SetContentText(string text) { this.text = text; return this; }
            public Builder SetTicker(string tickerText) { ticker = tickerText; return this; }
            // colour, icons and sound are not shown on this phone
            public Builder SetColor(int argb) { return this; }
            public Builder SetSmallIcon(int icon) { return this; }
            public Builder SetLargeIcon(Bitmap icon) { return this; }
            public Builder SetAutoCancel(bool autoCancel) { this.autoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { contentIntent = intent; return this; }
            public Builder SetSound(Android.Net.Uri sound) { return this; }

            public Notification Build()
            {
                return new Notification
                {
                    ContentTitle = title,
                    ContentText = text,
                    TickerText = ticker,
                    ContentIntent = contentIntent,
                    ChannelId = ChannelId,
                    AutoCancel = autoCancel
                };
            }
        }
    }

    public class ActivityCompat : Java.Lang.Object
    {
        // Every permission is granted on this phone, so there is never a rationale to show.
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
        {
            return false;
        }

        /// <summary>
        /// Nothing happens here and OnRequestPermissionsResult is never called, where Android asks
        /// the user and then reports the result to the activity.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
        }
    }
}
