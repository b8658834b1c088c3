/*
 * Hosts several unrelated screens in one Android activity and picks which one to build from the
 * "Type" string extra of the launching intent. Each screen method sets its own layout, usually
 * through Common.Init, and reads more extras such as Url, Title or Restart. The web-based screens
 * embed a WebView and expose a JavaScriptInterface to page script under the name "CSharp". The
 * company selector, agreement and database selector run DBHelper queries whose quoted values pass
 * through SqlText, and they share state through static members such as Common.UD and
 * HttpRequest.DataBaseID. StartHtmlView and StartVideoActivity build the intents that select the
 * HtmlView and Video screens.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using System.Collections.Generic;
using System.Linq;
using ZXing.Mobile;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using TalreVio.Code;
using System.Text.RegularExpressions;
using TalreVio.Control;
using Android.Media;
using Android.Runtime;
using Java.Lang;

namespace TalreVio
{
	/// <summary>
	/// AdjustResize makes the window shrink when the soft keyboard opens, so inputs such as the
	/// company search box stay in view instead of being panned under the keyboard.
	/// </summary>
	[Activity (WindowSoftInputMode = SoftInput.AdjustResize)]
	public class CommonActivity : Activity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
            var act=Intent.GetStringExtra("Type");

            // A missing Type extra gives null and an unknown one matches no case, so either way
            // the activity stays open with no content view.
            switch (act) {
                case "MobileHtml":
                    MobileHtml ();
                    break;
                case "PayCode":
                    PayCode ();
                    break;
                case "HtmlView":
                    HtmlView ();
                    break;
                case "SimpleReport":
                    SimpleReport ();
                    break;
            case "ImageSelector":
                ImageSelector();
                break;
            case "Agreement":
                Agreement();
                break;
            case "CompSelector":
                CompSelector();
                break;
            case "ChangeDataBase":
                ChangeDataBase();
                break;
            case "Video":
                Video();
                break;

            }
            
		}
        private void MobileHtml()
        {
            // Set as soon as the screen is built, before the page loads; OnResume sets it again
            // each time the activity returns to the foreground.
            Common.CurrentActivity = this;
            var webparam=new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent,RelativeLayout.LayoutParams.MatchParent);
            webparam.TopMargin=0;

            WebView web = new WebView (this) { LayoutParameters = webparam };
            web.Settings.JavaScriptEnabled = true;
            web.Settings.CacheMode = CacheModes.NoCache;
            web.Settings.UseWideViewPort=false;
            web.Settings.SetSupportZoom(true);
            web.Settings.AllowContentAccess=true;
            web.Settings.AllowFileAccess=true;
            JavaScriptInterface JSI = new JavaScriptInterface (this){
                View = web,
            };

            web.AddJavascriptInterface(JSI,"CSharp");
            web.SetWebViewClient (new iWebViewClient());

            var url=Intent.GetStringExtra("Url");
            // URL resolution order: an explicit Url extra wins, otherwise the current project's
            // Path is used when a project is set.
            if (string.IsNullOrWhiteSpace(url)&&Common.CurrentPro!=null){
                url = Common.CurrentPro.Path;
            }
            if (string.IsNullOrEmpty(url)) {
                // With no URL at all the error dialog is shown and the activity only finishes once
                // the dialog is dismissed; the early return skips building the WebView.
                MessageBox.Show (this, string.Empty, "Error Url", (s, e) => 
                   {
                        Finish();
                    });
                return;
            }
            // The comparison is case-insensitive and a plain prefix test, so both "http" and
            // "https" addresses are left as they are, while a relative path gets
            // HttpRequest.UrlLocal in front.
            if (!url.ToLower().StartsWith("http")) {
                url = HttpRequest.UrlLocal + url;
            }
            // Picks the separator from whether a query string already exists: "page.aspx" becomes
            // "page.aspx?ProID=7", while "page.aspx?x=1" becomes "page.aspx?x=1&ProID=7".
            url +=url.IndexOf("?")==-1? "?":"&";
            // When no project is current, ProID is still appended, with no value.
            url = url + "ProID=" + (Common.CurrentPro != null ? Common.CurrentPro.ProID : string.Empty);

			var token = Common.Token(true);
			url = url + "&ud=" + token;
			// The token is replaced by *** in the console line so the logged URL does not carry
			// it, while the loaded URL still does.
			System.Console.WriteLine("MobileHtml:" + url.Replace("&ud=" + token, "&ud=***"));
            web.LoadUrl (url);
            var title = Intent.GetStringExtra("Title");
            // With a title the Main layout and the shared top bar from Common.Init are used;
            // without one the Video layout serves only as a bare full-screen container for the
            // WebView.
            if (!string.IsNullOrWhiteSpace(title)) {
                SetContentView(Resource.Layout.Main);
                Common.Init(this,title);
                FindViewById<RelativeLayout>(Resource.Id.layMain).AddView (web);
            }else{
                SetContentView(Resource.Layout.Video);
                FindViewById<RelativeLayout>(Resource.Id.layContent).AddView (web);
            }
            var receiver = Intent.GetStringExtra("Receiver");
            // The receiver is handed to the JavaScript bridge only after the WebView has been
            // placed in the layout.
            if (!string.IsNullOrWhiteSpace(receiver)) {
               JSI.SetReceiver(receiver);
           }
        }
        private void PayCode()
        {
            try{
            // The "as" cast gives null when Common.Temp is not a FieldSettings, and the
            // dereference on the next line then throws into the catch below, which logs the error
            // and shows the error dialog.
            var fs = Common.Temp as FieldSettings;
            string tpname = fs.Name;

            string script = fs.SqlScript;
            Dictionary<string,string> parameters;
            // The "datas" extra, when present, is a JSON object of string pairs; otherwise the
            // current project's form values supply the parameters.
            string parastring = Intent.GetStringExtra("datas");
            if (string.IsNullOrWhiteSpace(parastring)) {
                parameters = Common.CurrentPro.GetFormDatas ();
            } else {
                parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string,string>> (parastring);
            }

            SetContentView (Resource.Layout.PayCode);
            Common.Init (this, tpname);
            LinearLayout layNote=new LinearLayout(this){Orientation=Orientation.Vertical};
            layNote.SetBackgroundResource(Resource.Drawable.boxshape);
            LinearLayout.LayoutParams lnote=new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent,LinearLayout.LayoutParams.WrapContent);
            // This one LayoutParams object is shared by every code view created in the loop below.
            lnote.TopMargin=20;lnote.BottomMargin=20;lnote.Gravity=GravityFlags.Center;

            LinearLayout lay = FindViewById<LinearLayout>(Resource.Id.lay);


            // FormatFieldSign fills the script from the parameters before it runs; only the first
            // returned row is rendered.
            var dt = DBHelper.GetDataList(script.FormatFieldSign(parameters));
            // An empty result closes the screen without any message.
            if(dt.Count==0){Finish();return;}
            var row = dt [0];

            Typeface tf = Typeface.CreateFromAsset(this.Assets, "fonts/IDAutomationHC39M_0.ttf");
            Color txtcolor = Color.Black;
            MatchEvaluator replaceEnter = m => "\n";
            // Column names decide the layout. Each name's prefix, compared case-insensitively,
            // picks how its value is shown, in column order. For example "TitleMain" becomes
            // 20-point text, "CODE1" becomes 15-point text in the asset font, centred with
            // 20-pixel margins, and "memo_x" goes into the note box. Columns matching none of the
            // three prefixes are skipped.
            foreach (var key in row.Keys) {
                string k=key.ToLower ();
                if (k.StartsWith ("title")) {
                    TextView txtview = new TextView (this);
                    txtview.Text = row [key];
                    txtview.TextSize = 20;
                    txtview.SetTextColor (txtcolor);
                    lay.AddView (txtview);
                    continue;
                }
                if (k.StartsWith ("code")) {
                    TextView txtview = new TextView (this);
                    txtview.Text = row [key];
                    txtview.TextSize = 15;
                    txtview.SetTextColor (txtcolor);
                    txtview.Typeface=tf;
                    txtview.LayoutParameters=lnote;
                    lay.AddView (txtview);
                    continue;
                }
                if (k.StartsWith ("memo")) {
                    LinearLayout lay1 = new LinearLayout(this);
                    
                    TextView txtview = new TextView (this);
                    // The pattern matches a literal backslash followed by n, so a stored value
                    // "Line1\nLine2" written with those two characters is shown on two lines.
                    txtview.Text=System.Text.RegularExpressions.Regex.Replace(row [key], @"\\n", replaceEnter);
                    txtview.TextSize = 20;
                    txtview.SetTextColor (txtcolor);
                    lay1.AddView (txtview);
                    layNote.AddView(lay1);
                    continue;
                }
            }
            // The note box is added only if at least one memo column existed, and always after
            // every title and code view, whatever the column order.
            if(layNote.ChildCount!=0)
                lay.AddView(layNote);
            }catch(System.Exception ee){
                Android.Util.Log.Error("PayCode Error",ee.ToString());
                MessageBox.Show (this, string.Empty, "PayCode Error,Please Contact The Administrator.", (EventHandler<DialogClickEventArgs>)null);
            }
		}
        private void HtmlView ()
        {
            SetContentView (Resource.Layout.GeneralView);
            try {
                try{
                // A failure in Common.Init is ignored so the page still loads without the top bar
                // setup.
                Common.Init(this, null); 
                }catch{
                }
                // HideTopBar defaults to false, so callers that do not pass it keep the bar.
                if (Intent.GetBooleanExtra ("HideTopBar", false)) {
                    FindViewById (Resource.Id.topbar).Visibility = ViewStates.Gone;
                }
                FindViewById (Resource.Id.layContent).SetBackgroundColor (Color.Argb (255, 255, 255, 255));
                TextView title = FindViewById<TextView> (Resource.Id.title);
                title.Text = Intent.GetStringExtra ("Title");
                // An empty or missing Title falls back to the current project's name when a
                // project is set.
                if (string.IsNullOrEmpty (title.Text) && Common.CurrentPro != null) {
                    title.Text = Common.CurrentPro.ProName;
                }
                LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,LinearLayout.LayoutParams.MatchParent);
                param.TopMargin = 0;
                LinearLayout lay = FindViewById<LinearLayout> (Resource.Id.lay);
                WebView web = new WebView (this) { LayoutParameters = param };
                web.Settings.JavaScriptEnabled = true;
                // Zoom travels as a string; StartHtmlView writes bool.ToString(), which gives
                // "True" or "False", so only a true flag enables zoom and a wide viewport.
                if (Intent.GetStringExtra("Zoom")=="True") {
                    web.Settings.SetSupportZoom(true);
                    web.Settings.BuiltInZoomControls = true;
                    web.Settings.UseWideViewPort=true;
                    web.Settings.LoadWithOverviewMode = true;
                }
                JavaScriptInterface JSI=new JavaScriptInterface(this){
                    View=web,
                };
                web.AddJavascriptInterface(JSI, "CSharp");
                web.SetWebViewClient (new iWebViewClient ());
                var url=Intent.GetStringExtra("Url");
                System.Console.WriteLine("HtmlView:"+url);
                web.LoadUrl (url);
                lay.AddView (web);
            } catch (System.Exception ee) {
                MessageBox.Show (this, string.Empty, ee.Message, (EventHandler<DialogClickEventArgs>)null);
                Android.Util.Log.Error("HtmlView Error",ee.ToString());
            }
        }

        private void SimpleReport ()
        {
            SetContentView (Resource.Layout.Main);
            try {
                // The ?? only replaces a missing Title; if there is no Title and no current
                // project, the null dereference is caught below and its message shown.
                Common.Init (this, Intent.GetStringExtra("Title")??Common.CurrentPro.ProName);
                FindViewById (Resource.Id.layContent).SetBackgroundColor (Color.Argb (255, 255, 255, 255));
                RelativeLayout.LayoutParams param=new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent,RelativeLayout.LayoutParams.MatchParent);
                param.TopMargin=0;
                var layMain=FindViewById<RelativeLayout> (Resource.Id.layMain);
				WebView web = new WebView(this) { LayoutParameters = param };
                web.Settings.CacheMode = CacheModes.NoCache;
                web.Settings.JavaScriptEnabled = true;
                JavaScriptInterface JSI=new JavaScriptInterface(this){
                    View=web,
                };
                // The DataBaseID extra is placed under the key "db" in the bridge's Parameters
                // before the page loads, so it is available as soon as page script runs.
                JSI.Parameters.Add("db",Intent.GetStringExtra("DataBaseID"));
                web.AddJavascriptInterface(JSI, "CSharp");

                web.SetWebViewClient (new iWebViewClient ());
                web.LoadUrl (Intent.GetStringExtra("Url"));
                layMain.AddView (web);
            } catch (System.Exception ee) {
                MessageBox.Show (this, string.Empty, ee.Message, (EventHandler<DialogClickEventArgs>)null);
                Android.Util.Log.Error("SimpleReport Error",ee.ToString());
            }
		}
        private void ImageSelector(){
            try{
            SetContentView (Resource.Layout.ImageSelector);
            GridView gd = FindViewById<GridView> (Resource.Id.gridView);
            // The adapter holds the selection state and the paging state (Page, LoadImages) used
            // by the handlers below.
            GridViewImageAdapter ada = new GridViewImageAdapter (this, gd);
            gd.Adapter = ada;
            FindViewById<Button> (Resource.Id.btnCancel).Click += (s, e) => {
                Finish ();
            };
            FindViewById<Button> (Resource.Id.btnFinish).Click += (s, e) => {
                // With nothing selected no result is set, so the caller receives the default
                // cancelled result just as with the Cancel button.
                if (ada.SelectedPaths.Count > 0) {
                    Intent intent = new Intent ();
                    intent.PutExtra ("paths", ada.SelectedPaths.ToArray ());
                    SetResult (Result.Ok, intent);
                }
                Finish ();
            };
            gd.ScrollStateChanged+=(s,e)=>{
                try{
                    // More images are loaded only when paging is not switched off (Page of -1),
                    // scrolling has stopped and the last item is visible; with 30 items that means
                    // LastVisiblePosition is 29.
                    if(ada.Page==-1|| e.ScrollState!=ScrollState.Idle||e.View.LastVisiblePosition!=e.View.Count-1) return;
                    MessageBox.OpenProgress(this,null,null);
                    Common.ThreadPool(()=>{
                        // The next page is loaded on a background work item through
                        // Common.ThreadPool; both callbacks passed to it close the progress dialog
                        // opened just above.
                        ada.Page++; 
                        ada.LoadImages();
                        ada.NotifyDataSetChanged();
                        MessageBox.CloseProgress();
                        
                    },()=>{
                        MessageBox.CloseProgress();
                    });
                 }catch(System.Exception ee){
                    System.Console.WriteLine(ee.ToString());
                }
            };
            }catch(System.Exception ee){
                System.Console.WriteLine(ee.ToString());
            }    
        }

        private void Agreement()
        {
            try{
            SetContentView(Resource.Layout.Agreement);
            FindViewById<TextView>(Resource.Id.title).Text=GetString(Resource.String.TreatyTitle);
            string content = Intent.GetStringExtra("GN_MEMO");
            LinearLayout.LayoutParams param=new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,LinearLayout.LayoutParams.WrapContent);
            WebView txt=new WebView(this){LayoutParameters=param};
            txt.Settings.DefaultTextEncodingName="UTF-8";
            // The agreement text from the GN_MEMO extra is rendered as UTF-8 HTML with no base
            // URL.
            txt.LoadDataWithBaseURL(string.Empty,content,"text/html","UTF-8",string.Empty);
            FindViewById<LinearLayout>(Resource.Id.lay).AddView(txt);
                        
            FindViewById<Button>(Resource.Id.btnFinish).Click+=(s,e)=>{
                                 
                // Stamps the agreement time with the database server's clock for the user and
                // company currently in Common.UD, which the company selector sets before starting
                // this screen.
                DBHelper.ExecuteSql("UPDATE SY0_USERD3 SET DT_AGREE=GETDATE() WHERE NO_USER='{0}' AND NO_COMP='{1}'",SqlText(Common.UD.NO_USER),SqlText(Common.UD.NO_COMP));
                Common.UD.Save();
                Common.UD.LoadDatas();
                Intent i=new Intent(this,typeof(MenuGrid));
                this.StartActivity(i);
                // Finish only schedules closing, so the account record and optional restart below
                // still run in this handler.
                Finish();

                Activity1.AddAccountRecord(Common.UD.NO_USER,Common.UD.Password);
                // Restart is passed through from the company selector; when set, the app's launch
                // intent is started with ClearTop.
                if(Intent.GetBooleanExtra("Restart",false)){
                    Intent mStartActivity = this.PackageManager.GetLaunchIntentForPackage(this.PackageName);
                    mStartActivity.AddFlags(ActivityFlags.ClearTop);
                    this.StartActivity(mStartActivity);
                }
            };
            FindViewById<Button>(Resource.Id.agreeCancel).Click+=(s,e)=>{
                // Declining returns to Activity1 and saves nothing.
                Intent i=new Intent(this,typeof(Activity1));
                this.StartActivity(i);
                Finish();
            };
            }catch(System.Exception ee){
                MessageBox.ShowError(this,ee,"Error:");
            }
        }
		private void CompSelector()
		{
			SetContentView(Resource.Layout.Main);

			Common.Init(this, GetString(Resource.String.SelectCompany));
			FindViewById(Resource.Id.layContent).SetBackgroundColor(Color.Argb(255, 255, 255, 255));

			RelativeLayout layMain = FindViewById<RelativeLayout>(Resource.Id.layMain);

            // Declared null here but assigned before the list is shown; the search button's
            // handler uses this captured variable, and it can only be clicked after that
            // assignment.
            ArrayAdapter<string> adp = null;
            var userid = Intent.GetStringExtra("Userid");
            var password = Intent.GetStringExtra("Password");
            // SqlText doubles single quotes so the id fits inside the '{0}' literal of the query
            // strings.
            var useridSql = SqlText(userid);
            ListView lvc;
            List<string> nm_cmps = new List<string>();
            var dt = DBHelper.GetDataList(@"select U.NO_COMP,C.NM_CMPS from SY0_USERD3 U left join CO1_CMP C on C.NO_COMP=U.NO_COMP where U.NO_USER ='{0}'",useridSql);
            foreach (var item in dt)
            {
                // Each list entry is "code name", in the same order as the rows of dt, so a list
                // position indexes straight into dt.
                nm_cmps.Add(item["NO_COMP"]+" "+item["NM_CMPS"]);
            }
            // The fixed Id lets the list below be placed under this search row through the Below
            // rule.
            var lay=new RelativeLayout(this){Id=20004,LayoutParameters=new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent,RelativeLayout.LayoutParams.WrapContent)};
            var param=new RelativeLayout.LayoutParams (RelativeLayout.LayoutParams.MatchParent,120);
            param.SetMargins(10,10,90,10);
            EditText tv=new EditText(this){Id=20003,LayoutParameters=param};
            tv.SetBackgroundResource(Resource.Drawable.bordershape);
             var param1=new RelativeLayout.LayoutParams(80,120);
            param1.AddRule(LayoutRules.AlignParentRight);
            param1.SetMargins(10,10,10,10);
            var ibtn=new Button(this){LayoutParameters=param1};
            ibtn.SetBackgroundResource(Resource.Drawable.button_selector);
            ibtn.Click+=(s,e)=>{
                // Replaces the captured dt with the filtered rows and refills the adapter in the
                // same order, so item clicks keep indexing the rows now on screen. The search text
                // matches anywhere in the company code or name, with quotes doubled inline.
                dt=DBHelper.GetDataList(@"
                    select U.NO_COMP,C.NM_CMPS 
                    from SY0_USERD3 U 
                    left join CO1_CMP C on C.NO_COMP=U.NO_COMP 
                    where U.NO_USER ='{0}' and (c.NO_COMP like '%{1}%' or c.NM_CMPS like '%{1}%')",useridSql,(tv.Text ?? string.Empty).Replace("'","''"));
                adp.Clear();
                foreach (var item in dt)
                {
                    adp.Add(item["NO_COMP"]+" "+item["NM_CMPS"]);
                }
                adp.NotifyDataSetChanged();
            };
            lay.AddView(tv);lay.AddView(ibtn);
            layMain.AddView(lay);
 
			RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            lp.AddRule(LayoutRules.Below,lay.Id);
            lp.SetMargins(10,10,10,10);

            adp=new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, nm_cmps);
            lvc = new ListView(this)
			{
				LayoutParameters=lp,
				CacheColorHint = Color.White,
				Adapter = adp
			};
            lvc.ItemClick += (s,e) => { 
                var comp = dt[e.Position]["NO_COMP"];
                // Loads the user's details for the chosen company; only the first returned row is
                // used.
                var row= DBHelper.GetDataList(@"
                        SELECT t2.NO_EMP,t2.NO_UNIT,t2.NO_BUILD,t2.NO_ARCH,
                            t2.NO_HOUSE,t2.NO_CUST,t3.NO_NOD,t1.USERNAME,
                            t1.USERID,c1.GN_MEMO,t2.DT_AGREE,t2.YN_OFFLINE 
                        FROM USERS t1
                        left join SY0_USERD3 t2 on t1.USERID=t2.NO_USER AND t2.NO_COMP='{1}'
                        left join CO1_CMP t3 on t2.NO_COMP=t3.NO_COMP 
						LEFT JOIN dbo.CO1_LAWB c1 ON c1.NO_COMP = t3.NO_COMP AND c1.SC_DCTP='law'
                        WHERE t2.NO_COMP='{1}' AND t1.USERID='{0}'",useridSql,SqlText(comp))[0];

                Activity1.Logo(this,comp);
                // Common.UD is replaced before the agreement check because the Agreement screen
                // reads NO_USER and NO_COMP from it.
                Common.UD = new UserDatas()
                {
                    NO_USER = userid, NO_COMP = comp, NM_CMPS = dt[e.Position]["NM_CMPS"], NM_USER = row["USERNAME"], NO_EMP = row["NO_EMP"]
                    , NO_UNIT = row["NO_UNIT"]
                    , NO_BUILD = row["NO_BUILD"]
                    , NO_ARCH = row["NO_ARCH"]
                    , NO_HOUSE = row["NO_HOUSE"]
                    , NO_CUST = row["NO_CUST"]
                    , NO_NOD = row["NO_NOD"],
                    Password=password
                    };

				Settings.SetXml("YN_OFFLINE", row["YN_OFFLINE"], true);
                // Offline use is allowed only for an exact "Y"; any other value, including an
                // empty one, turns it off.
                OffLine.AllowOffLine = row["YN_OFFLINE"] == "Y"? true:false;
                var mode=Intent.GetStringExtra("Mode");
                var IsChangeComp=mode=="ChangeComp";
                // An unsigned agreement with text to show opens the Agreement screen instead of
                // finishing the login, except in company-change mode; saving then happens in that
                // screen's confirm handler.
                if (string.IsNullOrWhiteSpace(row["DT_AGREE"])&&!string.IsNullOrWhiteSpace(row["GN_MEMO"])&&!IsChangeComp) {
                    var intent=new Intent(this,typeof(CommonActivity));
                    intent.PutExtra("Type","Agreement");
                    intent.PutExtra("GN_MEMO",row["GN_MEMO"]);
                    intent.PutExtra("Restart",Intent.GetBooleanExtra("Restart",false));
                    StartActivity(intent);
                    Finish();
                    return;
                }
                // Reached only when no agreement is pending, so the user data is saved and
                // reloaded here.
                Common.UD.Save();
                Common.UD.LoadDatas();
                if (IsChangeComp) {
                    // In company-change mode the data is flagged as changed after the save.
                    Common.UD.IsChanged=true;
                }
                Activity1.AddAccountRecord(userid,password);
                Finish();
                if(Intent.GetBooleanExtra("Restart",false)){
                    Intent mStartActivity = this.PackageManager.GetLaunchIntentForPackage(this.PackageName);
                    mStartActivity.AddFlags(ActivityFlags.ClearTop);
                    this.StartActivity(mStartActivity);
                }
                };
            layMain.AddView(lvc);
		}
		private void ChangeDataBase()
		{
			SetContentView(Resource.Layout.Main);

			Common.Init(this, GetString(Resource.String.SelectDataBase));
			FindViewById(Resource.Id.layContent).SetBackgroundColor(Color.Argb(255, 255, 255, 255));
			// The layout's back button is hidden on this screen, so leaving it goes through
			// choosing an entry.
			FindViewById<Button>(Resource.Id.back).Visibility = ViewStates.Gone;

			RelativeLayout layMain = FindViewById<RelativeLayout>(Resource.Id.layMain);

            ListView lvc;
            ArrayAdapter<string> adp = null;
			List<string> fnames = new List<string>();
			// Placeholders are passed in the order company, user, so {0} is the company and {1} is
			// the user.
			var dt = DBHelper.GetDataList(@"SELECT T1.ID,T2.Name
                  FROM USERDBS T1
                  LEFT JOIN SY0_DATABASE T2 ON T1.NO_COMP=T2.NO_COMP AND T1.ID=T2.ID
                  WHERE ISNULL(T1.USERID,'')='{1}' AND T1.NO_COMP='{0}' AND T1.YN_USE='Y'",SqlText(Common.UD.NO_COMP),SqlText(Common.UD.NO_USER));
            var YN_NSHOW=DBHelper.ExecuteScalar(@"SELECT YN_NSHOW FROM SY0_USERD3 WHERE NO_USER='{1}' AND NO_COMP='{0}'",SqlText(Common.UD.NO_COMP),SqlText(Common.UD.NO_USER));
            // Unless YN_NSHOW is exactly "Y", an extra entry with the WithoutLocalDataBase name
            // and an empty ID is placed first; inserting it into dt keeps list positions and rows
            // aligned.
            if(YN_NSHOW==null || YN_NSHOW.ToString()!="Y"){
                var j=new Dictionary<string, string>();
                j["Name"]=GetString(Resource.String.WithoutLocalDataBase);
                j["ID"]=string.Empty;
                dt.Insert(0,j);
            }
            foreach (var item in dt)
            {
                // The entry whose ID equals the current HttpRequest.DataBaseID gets a "·" prefix;
                // names are copied afterwards so the mark shows in the list.
                if(item["ID"]==HttpRequest.DataBaseID){
                    item["Name"]="·"+item["Name"];
                }
            }
			foreach (var item in dt)
			{
				fnames.Add(item["Name"]);
			}

			RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			lp.SetMargins(10, 10, 10, 10);

			adp = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, fnames);
			lvc = new ListView(this)
			{
				LayoutParameters = lp,
				CacheColorHint = Color.White,
				Adapter = adp
			};
			lvc.ItemClick += (s, e) => { 

                // Selecting an entry only sets HttpRequest.DataBaseID and closes; choosing the
                // inserted first entry sets it to an empty string.
                HttpRequest.DataBaseID=dt[e.Position]["ID"];
                Finish();
            };
			layMain.AddView(lvc);
		}
        /// <summary>
        /// Returns the value ready to go between single quotes in a DBHelper SQL string: null
        /// becomes empty and each quote is doubled, so "O'Neil" becomes "O''Neil".
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }
        /// <summary>
        /// Builds the intent read by HtmlView; Zoom is stored as "True" or "False" because HtmlView
        /// compares it to the string "True".
        /// </summary>
        public static void StartHtmlView(Activity c,string url,string title=null,bool hideTopBar=false,bool zoom=false){
            var t=new Intent(c,typeof(CommonActivity));
            t.PutExtra("Type","HtmlView");
            t.PutExtra("Title",title);
            t.PutExtra("HideTopBar",hideTopBar);
            t.PutExtra("Url",url);
            t.PutExtra("Zoom",zoom.ToString());
            c.StartActivity(t);
        }
        /// <summary>
        /// Builds the intent read by Video, carrying only the media URL.
        /// </summary>
        public static void StartVideoActivity(Context c, string url)
        {
            var t = new Intent(c, typeof(CommonActivity));
            t.PutExtra("Type", "Video");
            t.PutExtra("Url", url);
            c.StartActivity(t);
        }


        Handler handler = new Handler();
        private void Video()
        {
           
            SetContentView(Resource.Layout.Video);

            // An empty title is passed to Common.Init before the try block, so a failure there is
            // not caught by the handler below.
            Common.Init(this, string.Empty);
            try
            {
                RelativeLayout videoV = base.FindViewById<RelativeLayout>(Resource.Id.layContent);
                var param = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                var vv = new iVideoView(this) { LayoutParameters = param };
                // Tapping the video asks for confirmation; on confirm the video is stopped and the
                // activity closed, and an exception from either call is ignored.
                vv.ClickAction = () =>
                {
                    MessageBox.Confirm(this, string.Empty, this.GetString(Resource.String.VideoCloseTips), (s, e) =>
                    {
                        try{
                            vv.Stop();
                            Finish();
                       
                        }catch{
                            
                        }},null);
                };
                videoV.AddView(vv);
                
                // The view is attached and initialised before the URL is assigned to Value.
                vv.Init();
                vv.Value = this.Intent.GetStringExtra("Url");
			}
			catch (System.Exception ee)
			{
				MessageBox.Show(this, string.Empty, ee.ToString(), (EventHandler<DialogClickEventArgs>)null);
			}
        }
        public override void Finish()
        {
            base.Finish();
        }
        /// <summary>
        /// Keeps Common.CurrentActivity pointing at this activity whenever it returns to the
        /// foreground, for example after the Agreement or another screen started from it has
        /// closed.
        /// </summary>
        protected override void OnResume()
        {
			base.OnResume();
			Common.CurrentActivity = this;
		}
	}
}
