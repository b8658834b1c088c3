/*
 * Keeps the server's copy of this device's Firebase push token current. When Firebase issues a new
 * token, it is logged and, if a user is signed in (Common.UD with a non-blank NO_USER), stored as
 * REGID on that user's row in USERS. With no user, the token is only logged.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;
using Firebase.Iid;

namespace TalreVio
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            // The new token is read from the Firebase instance inside the refresh callback.
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Android.Util.Log.Debug("FcmDService", "Refreshed token: " + refreshedToken);
            if (Common.UD != null && !String.IsNullOrWhiteSpace(Common.UD.NO_USER))
                HttpRequest.ExecuteCommand("UPDATE USERS SET REGID=@p2 WHERE USERID=@p1", new[] { Common.UD.NO_USER, refreshedToken });
        }

        public override void OnCreate()
        {
            base.OnCreate();
        }
    }
}
