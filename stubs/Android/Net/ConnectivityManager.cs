// Stand-in for Android.Net ConnectivityManager and NetworkInfo (Mono.Android): connectivity is the device's Phone.Online.
namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        // what Context.GetSystemService(Context.ConnectivityService) returns
        public ConnectivityManager()
        {
        }

        public NetworkInfo ActiveNetworkInfo { get { return new NetworkInfo(); } }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo()
        {
        }

        public bool IsConnected { get { return Host.Phone.Online; } }
        public bool IsAvailable { get { return Host.Phone.Online; } }
        public bool IsConnectedOrConnecting { get { return Host.Phone.Online; } }
        public string TypeName { get { return "WIFI"; } }
    }
}
