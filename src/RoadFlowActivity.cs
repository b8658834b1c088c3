/*
 * Hosts a RoadFlow web page in a WebView that calls back into the app through a
 * JavaScriptInterface named "CSharp". The "Mode" extra chooses the page: "Apply" loads
 * FlowApply.html, and any other value loads RoadFlow.aspx with a token. A broadcast Receiver
 * shares the same interface object and stays registered for Receiver.Action until OnDestroy. The
 * static FlowCount fetches flow data from the server into Datas and returns the entry count.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;
using TalreVio.Code;

namespace TalreVio
{
    [Activity]
    public class RoadFlowActivity : Activity
    {
        Receiver receiver = new Receiver();
        Handler handler = new Handler();
        public static List<Dictionary<string, string>> Datas;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            try
            {
                SetContentView (Resource.Layout.RoadFlow);
                // -1 is MatchParent, so the WebView fills the frame in both directions.
                RelativeLayout.LayoutParams a=new RelativeLayout.LayoutParams(-1, -1);
                a.TopMargin = 0;
                WebView item = new WebView(this) { LayoutParameters = a };
                WebSettings settings = item.Settings;
                settings.JavaScriptEnabled = true;
                //设置适应Html5 的一些方法  
                settings.CacheMode = CacheModes.NoCache;
                settings.UseWideViewPort = false;
                settings.SetSupportZoom(true);
                settings.AllowContentAccess = true;
                settings.AllowFileAccess = true;
                JavaScriptInterface jsInterface=new JavaScriptInterface(this) { View=item};
                item.AddJavascriptInterface(jsInterface, "CSharp");
                item.SetWebViewClient(new iWebViewClient());
                string Url;
                if (Intent.GetStringExtra("Mode") == "Apply")
                {
                    Url = HttpRequest.GetUrl("") + "Mobile/RoadFlow/FlowApply.html";
                }
                else
                {
                    Url = HttpRequest.GetUrl("") + "Mobile/RoadFlow/RoadFlow.aspx?Cipher=" + Common.Token(true);
                }
                item.LoadUrl(Url);
                var webViewFrame = FindViewById<RelativeLayout>(Resource.Id.frame);
                webViewFrame.AddView(item);
                // The receiver gets the interface before registration, so broadcasts can reach the
                // page through it.
                receiver.JavaScript = jsInterface;
                IntentFilter filter = new IntentFilter();
                filter.AddAction(Receiver.Action);
                RegisterReceiver(receiver, filter);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // Any setup failure shows the message and finishes the activity when it is
                // dismissed.
                MessageBox.Show(this, string.Empty, ex.Message, (s, e) => { Finish(); });
            }
        }

        protected override void OnDestroy()
        {
            if (receiver.JavaScript != null) // set just before the receiver is registered
                UnregisterReceiver(receiver);
            base.OnDestroy();
        }

        /// <summary>
        /// Replaces the static Datas with the server's list and returns its size; the request
        /// blocks the calling thread until the response arrives.
        /// </summary>
        public static int FlowCount()
        {
            string Url=HttpRequest.GetUrl("") + "Handler/RoadFlow.aspx";
            var json = HttpRequest.Request(Url, "method", "GetFlowDatas", "NO_COMP", Common.UD.NO_COMP, "NO_USER", Common.UD.NO_USER);
            Datas =JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json);
            return Datas.Count;
        }
    }
}
