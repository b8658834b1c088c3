/*
 * Builds and posts the app's push notifications and checks whether Google Play Services is usable
 * on the device. IsPlayServicesAvailable returns a bool and leaves a readable status text in the
 * shared static msgText. From Android 8.0 on, a notification only shows if its channel exists, so
 * both CreateNotificationChannel and SendNotification register the channel named by CHANNEL_ID
 * before anything is posted. SendNotification builds a notification that opens the Push activity
 * when tapped and shows it through the system NotificationManager.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Support.V4.App;
using Android.Media;
using Android.OS;
using Android.Graphics;

namespace TalreVio
{
    public class FCM
    {
       
        /// <summary>
        /// The same channel ID is used when a channel is registered and when a notification is
        /// built, so every notification from this class lands in this one channel.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        /// <summary>
        /// Shared static status text, overwritten on every IsPlayServicesAvailable call; callers
        /// read it after the call to show the reason for the result.
        /// </summary>
        public static string msgText;
        public static bool IsPlayServicesAvailable(Activity a)
        {
            GoogleApiAvailability googleApiAvailability = GoogleApiAvailability.Instance;
            int resultCode = googleApiAvailability.IsGooglePlayServicesAvailable(a);
            if (resultCode != ConnectionResult.Success)
            {
                // A user-resolvable error gets the library's own description, while any other
                // failure gets a fixed message.
                if (googleApiAvailability.IsUserResolvableError(resultCode))
                    msgText = googleApiAvailability.GetErrorString(resultCode);
                else
                {
                    msgText = "This device is not supported";
                }
                return false;
            }
            else
            {
                msgText = "Google Play Services is available.";
                return true;
            }
        }

        /// <summary>
        /// Necessario para Android 8.0 Oreo(inicio)
        /// </summary>        

        public static NotificationManager CreateNotificationChannel(Activity a)
        {
            // Notification channels exist only from API 26 (Oreo). On older versions this returns
            // null, so callers must check for null before using the manager.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return null;
            }

            var channel = new NotificationChannel(CHANNEL_ID,
                                "FCM Notifications",
                                NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };
            var notificationManager = (NotificationManager)a.GetSystemService(Android.Content.Context.NotificationService);
            // Registering an existing channel ID again is allowed and does not create a duplicate.
            notificationManager.CreateNotificationChannel(channel);
            return notificationManager;
        }

        /// <summary>
        /// Necessario para Android 8.0 Oreo(fim)
        /// </summary>

        public static void SendNotification(Context cxt, String title,String content)
        {
            var manager = (NotificationManager)cxt.GetSystemService(Android.Content.Context.NotificationService);

           

            /// <summary>
            /// Necessario para Android 8.0 Oreo(inicio)
            /// </summary> 

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // If the channel already exists on the device, the system keeps the importance,
                // lights and vibration it was first created with. These settings therefore take
                // effect only if this is the first time the ID is registered.
                var channel = new NotificationChannel(CHANNEL_ID,
                "FCM Notifications", NotificationImportance.Default);

                // Configure the channel's initial settings
                channel.EnableLights(true);
                channel.LightColor = (int)Color.Red;
                channel.EnableVibration(true);
                // The first value is the delay before vibrating and the rest alternate between on
                // and off times in milliseconds: wait 100, vibrate 200, pause 300, vibrate 400,
                // and so on.
                channel.SetVibrationPattern(new long[] { 100, 200, 300, 400, 500, 400, 300, 200, 400 });
                manager.CreateNotificationChannel(channel);
            }

            /// <summary>
            /// Necessario para Android 8.0 Oreo(fim)
            /// </summary>

            

            Intent intent = new Intent(cxt, typeof(Push));
            // ClearTop makes a tap close any activities stacked above an existing Push instance
            // instead of opening a second copy on top.
            intent.AddFlags(ActivityFlags.ClearTop);

            // With request code 0 and OneShot, the pending intent can be fired only once.
            Android.App.PendingIntent pIntent =
                                            Android.App.PendingIntent.GetActivity(
                                            cxt,
                                            0,
                                            intent,
                                            PendingIntentFlags.OneShot
                                        );
            // Uses the user's chosen default notification sound rather than a bundled one.
            Android.Net.Uri dSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            NotificationCompat.Builder notification = new NotificationCompat.Builder(cxt, CHANNEL_ID ?? "Welretra For Null Package")
                                .SetContentTitle(title)
                                .SetContentText(content)
                                .SetColor((int)Color.White)
                                .SetContentIntent(pIntent)
                                .SetSound(dSoundUri)
                                .SetSmallIcon(Resource.Drawable.FCM)
                                .SetLargeIcon(BitmapFactory.DecodeResource(cxt.Resources, Resource.Drawable.logoto));
            // The fixed id 0 means each new message replaces the notification currently shown
            // rather than adding another.
            manager.Notify(0, notification.Build());
        }

    }
}
