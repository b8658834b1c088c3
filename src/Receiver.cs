/*
 * Forwards Scan and Vlc broadcasts to the page's JavaScript as an app_result call carrying the
 * type name and the Guid extra.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;

namespace TalreVio
{
    public class Receiver : BroadcastReceiver
    {
        public static string Action = "com.welretra.receiver";
        public Code.JavaScriptInterface JavaScript;

        public override void OnReceive(Context context, Intent intent)
        {
            var type = (ReceiverType)intent.GetIntExtra("ReceiverType", 0);
            if (type == ReceiverType.Scan || type == ReceiverType.Vlc)
            {
                if (JavaScript != null)
                {
                    // The Guid becomes an escaped, single-quoted JavaScript string. Scan with Guid
                    // abc yields app_result('Scan','abc').
                    var guid = JsonConvert.ToString(intent.GetStringExtra("Guid") ?? string.Empty, '\'');
                    var js = string.Format("app_result('{1}',{0})", guid, type.ToString());
                    JavaScript.CallJs(js);
                }
            }
        }
    }
}
