// Stand-in for Android.Support.V4.Content (Xamarin.Android.Support.Compat): FileProvider, ContextCompat and
// LocalBroadcastManager.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public class FileProvider : Java.Lang.Object
    {
        // The file's own address: the device opens files by path.
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.FromFile(file);
        }
    }

    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Permission.Granted;
        }
    }

    // Broadcasts inside the app's process: its receivers get only what the app sends here, never what other
    // apps (or Context.SendBroadcast) send; each delivered on the main looper, as Android does.
    public class LocalBroadcastManager : Java.Lang.Object
    {
        static readonly LocalBroadcastManager _Instance = new LocalBroadcastManager();
        readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _Receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public static LocalBroadcastManager GetInstance(Context context)
        {
            return _Instance;
        }

        internal static void Reset()
        {
            lock (_Instance._Receivers) _Instance._Receivers.Clear();
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_Receivers) _Receivers.Add((receiver, filter));
        }

        public bool SendBroadcast(Intent intent)
        {
            Android.Host.Phone.Note("local broadcast", (intent.Action + " " + string.Join(" ", intent.ExtraMap.Select(kv => kv.Key + "=" + Intent.Show(kv.Value)))).Trim());
            List<BroadcastReceiver> targets;
            lock (_Receivers)
                targets = _Receivers.Where(r => intent.Action != null && r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();
            foreach (var receiver in targets)
            {
                Android.Host.Phone.Post(() => receiver.OnReceive(Android.App.Application.Context, intent));
            }
            return targets.Count > 0;
        }
    }
}
