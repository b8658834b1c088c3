// Stand-in for Android.Net.Wifi WifiManager and WifiInfo (Mono.Android): the phone's Wi-Fi address.
namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        // what Context.GetSystemService(Context.WifiService) returns
        public WifiManager()
        {
        }

        public bool IsWifiEnabled { get { return Host.Phone.Online; } }
        public WifiInfo ConnectionInfo { get { return new WifiInfo(); } }
    }

    public class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo()
        {
        }

        // Android 6+ hides the real address and answers this constant
        public string MacAddress { get { return "02:00:00:00:00:00"; } }
    }
}
