/*
 * Shows one workflow item in a WebView and offers a popup menu of actions for it. OnCreate
 * replaces the layout's WebView with a new one that runs JavaScript and exposes a
 * JavaScriptInterface under the name "CSharp". It loads the FlowData page with ProID and CommentID
 * from the intent plus a Cipher parameter built from Common.UD.Datas. CommentID is kept in a field
 * so OnMenuItemClick can use it for the agree, trace and cancel items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System.Web;
using Android.Webkit;
using TalreVio.Code;
using TalreVio.Control;

namespace TalreVio
{
    [Activity]
    public class FlowContextActivity : Activity, PopupMenu.IOnMenuItemClickListener
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.FlowContent1);
            Common.Init(this, this.GetString(Resource.String.button_flow_details));
            var btnMenu = FindViewById(Resource.Id.btnMenu);
            btnMenu.Visibility = ViewStates.Visible;
            btnMenu.Click += btnMenu_Click;
            var webViewFrame = FindViewById<RelativeLayout>(Resource.Id.frame);
            //移除XMl中的WebView
            webViewFrame.RemoveViewAt(1);
            //获取布局参数
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            // The new WebView fills the frame below the view with id con, taking the place of the
            // one removed above.
            rlp.AddRule(LayoutRules.Below, Resource.Id.con);
            var wv = new WebView(this) { LayoutParameters = rlp };
            wv.Settings.JavaScriptEnabled = true;
            //添加脚本接口
            wv.AddJavascriptInterface(new JavaScriptInterface(this) { View = wv }, "CSharp");
            //通过布局把WebView设置到界面中
            webViewFrame.AddView(wv);
            wv.SetWebViewClient(new iWebViewClient());
            CommentID = Intent.GetStringExtra("CommentID");
            var postData = new Dictionary<string, string>();
            postData.Add("USERID", Common.UD.NO_USER);
            postData.Add("PASSWORD", Common.UD.Password);
            // Loaded before the URL is built, because Datas is serialized into the Cipher
            // parameter.
            Common.UD.LoadDatas();
            var Url = HttpRequest.GetUrl("FlowData");
            // The JSON is encrypted and then URL-encoded so any reserved characters in the result
            // survive the query string.
            Url += string.Format("?ProID={0}&CommentID={1}&NO_COMP={2}&Cipher={3}", Intent.GetStringExtra("ProID"), CommentID,
                Common.UD.NO_COMP, HttpUtility.UrlEncode(Common.Encrypt(JsonConvert.SerializeObject(Common.UD.Datas), "<encryption-key>")));
            wv.LoadUrl(Url);
        }

        /// <summary>
        /// Set in OnCreate from the intent extra and read by every menu action.
        /// </summary>
        private string CommentID;

        private void btnMenu_Click(object sender, EventArgs e)
        {
            // The popup is anchored to the tapped menu button, and this activity receives the item
            // clicks.
            PopupMenu popup = new PopupMenu(this, sender as View);
            popup.MenuInflater.Inflate(Resource.Menu.flowMenu, popup.Menu);
            popup.SetOnMenuItemClickListener(this);
            popup.Show();
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            // Returns true for every item, including IDs not listed, marking the click as handled.
            switch (item.ItemId)
            {
                case Resource.Id.agree:
                    // Finds the workflow definition path for this comment by joining WFlow to
                    // WFComment; quotes are doubled before the ID goes into the SQL literal.
                    string fileName = DBHelper.ExecuteScalar("SELECT f.path FROM dbo.WFlow f LEFT JOIN dbo.WFComment c ON f.id=c.flow_id WHERE c.id='{0}'", CommentID?.Replace("'", "''"));
                    FieldSettings fs = new FieldSettings();
                    // Strips the extension; for example "Approve.xaml" becomes "Approve".
                    fs.OriginalDefaultValue = fileName.Replace(".xaml", string.Empty);
                    // The button is created off-screen, given the comment ID, and its click
                    // handler is called directly with null sender and arguments.
                    iFlowButton btn = new iFlowButton(this, fs);
                    btn.Value = CommentID;
                    btn.iFlowButton_Click(null, null);
                    break;
                case Resource.Id.trace:
                    // Trace and cancel open the same FlowHistory page in CommonActivity as
                    // HtmlView; they differ only in Type (1 or 2) and title, and both use request
                    // code 5.
                    string Url = HttpRequest.GetUrl("FlowHistory");
                    Url += string.Format("?NO_COMP={0}&CommentID={1}&Type=1", Common.UD.NO_COMP, CommentID);
                    Intent intent = new Intent(this, typeof(CommonActivity));
                    intent.PutExtra("Type", "HtmlView");
                    intent.PutExtra("Url", Url);
                    intent.PutExtra("Title", this.GetString(Resource.String.flowItem_notifyDo));
                    StartActivityForResult(intent, 5);
                    break;
                case Resource.Id.cancel:
                    Url = HttpRequest.GetUrl("FlowHistory");
                    Url += string.Format("?NO_COMP={0}&CommentID={1}&Type=2", Common.UD.NO_COMP, CommentID);
                    intent = new Intent(this, typeof(CommonActivity));
                    intent.PutExtra("Type", "HtmlView");
                    intent.PutExtra("Url", Url);
                    intent.PutExtra("Title", this.GetString(Resource.String.flowItem_all));
                    StartActivityForResult(intent, 5);
                    break;
            }
            return true;
        }
    }
}
