// Stand-in for Firebase.Messaging and Firebase.Iid (Xamarin.Firebase bindings): pushes come from the device, the token from the device's identity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnDeletedMessages()
        {
        }

        // stand-in only: a push arrives. The app's service (from Phone.App) is created and receives
        // it on the main thread; false when the app has no messaging service.
        public static bool Deliver(RemoteMessage message)
        {
            var type = Android.Host.Phone.App?.GetTypes()
                .FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null)
            {
                return false;
            }
            Android.Host.Phone.Post(() =>
            {
                var service = (FirebaseMessagingService)Activator.CreateInstance(type);
                service.OnCreate();
                service.OnMessageReceived(message);
            });
            return true;
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        // stand-in only: a message with a notification part
        public RemoteMessage(string title, string body)
        {
            notification = new Notification(title, body);
            MessageId = Guid.NewGuid().ToString("N");
        }

        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
        public string MessageId { get; }

        public Notification GetNotification()
        {
            return notification;
        }

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }
            public string Body { get; }
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }

    public class FirebaseInstanceId : Java.Lang.Object
    {
        FirebaseInstanceId()
        {
        }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        // the same for one device (data folder) every time
        public string Token
        {
            get { return "fcm:" + Convert.ToHexString(Android.Telephony.DeviceIdentity.Hash("fcm")).ToLowerInvariant(); }
        }

        public string Id
        {
            get { return Convert.ToHexString(Android.Telephony.DeviceIdentity.Hash("iid"), 0, 8).ToLowerInvariant(); }
        }
    }
}
