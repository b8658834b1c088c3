/*
 * Turns each incoming Firebase message that carries a notification part into a local notification
 * through FCM.SendNotification. Messages with only a data part show nothing here.
 */
using Android.App;
using Firebase.Messaging;

namespace TalreVio
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);
            RemoteMessage.Notification notification = message.GetNotification();
            // GetNotification returns null for data-only messages, so those are skipped.
            if (notification != null)
                FCM.SendNotification(this, notification.Title, notification.Body);
        }

        public override void OnDeletedMessages()
        {
            base.OnDeletedMessages();
        }
    }
}
