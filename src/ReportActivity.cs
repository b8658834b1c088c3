/*
 * Shows a query form built from the current program's query fields and runs a report from it. When
 * the program type is Report, the query button adds company, user, token, program ID and each
 * query field's URL-encoded value to a query string. It does this on a pool thread, appends the
 * string to the LinkUrl read from Mobile_Settings, and opens the result through iUrlButton. Other
 * program types start CommonActivity on the SimpleReport page instead. Those types also get a menu
 * for choosing a database, which is kept in the static DataBaseID and sent with later queries.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Http;
using Newtonsoft.Json;
using System.Linq;
using TalreVio.Control;
using Android.Support.V4.Widget;
using System.Data;
using Android.Content.Res;
using Android.Webkit;
using Android.Graphics;


namespace TalreVio
{
    /// <summary>
    /// 报表查询
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, WindowSoftInputMode = SoftInput.StateHidden)]
    public class ReportActivity : Activity, PopupMenu.IOnMenuItemClickListener
    {
        /// <summary>
        /// Static, so the choice outlives this activity instance. It stays null until a database is
        /// submitted, and the selector treats null as "0".
        /// </summary>
        static string DataBaseID;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ReportActivity);
            Common.Init(this);
            Button btn = FindViewById<Button>(Resource.Id.ReportQeury);
            btn.Click += delegate
            {               
                // The program type is checked on each click rather than once at creation.
                if (Common.CurrentPro.ProType == ProType.Report)
                {
                    MessageBox.OpenProgress(this);
                    Common.ThreadPool(() =>
                    {
                        string linkpath = "";
                        // Dictionary.Add throws on a repeated key, so a query field named cid,
                        // uid, token or ProID would fail here.
                        Dictionary<string, string> paras = new Dictionary<string, string>();
                        paras.Add("cid", Common.UD.NO_COMP);
                        paras.Add("uid", Common.UD.NO_USER);
                        paras.Add("token", Common.Token(false));
                        paras.Add("ProID", Common.CurrentPro.ProID);
                        foreach (FieldSettings fs in Common.CurrentPro.Fields["Query"].Values)
                        {
                            paras.Add(fs.Field, fs.Control.Value);
                        }
                        List<string> plist = new List<string>();
                        foreach (string key in paras.Keys)
                        {
                            // Only values are encoded, not keys. For example, a value "a b&c"
                            // becomes "a+b%26c".
                            plist.Add(string.Format("{0}={1}", key, System.Web.HttpUtility.UrlEncode(paras[key])));
                        }
                        // Uses the first row only, so an empty Mobile_Settings table makes the
                        // indexer throw.
                        Dictionary<string, string> dr = DBHelper.GetDataList("SELECT LinkUrl FROM Mobile_Settings")[0];
                        linkpath = dr["LinkUrl"] + "/MyWebs/Spec/Link.aspx";
                        iUrlButton.ShowUrl(this, linkpath + "?" + string.Join("&", plist));
                        MessageBox.CloseProgress();
                    });
                }
                else
                {
                    Intent intent = new Intent(this, typeof(TalreVio.CommonActivity));
                    intent.PutExtra("Type", "SimpleReport");
                    intent.PutExtra("Url", HttpRequest.GetUrl(string.Empty) + "Mobile/SimpleReport.html");
                    intent.PutExtra("Title", Common.CurrentPro.ProName);
                    // May pass null when no database has been chosen yet.
                    intent.PutExtra("DataBaseID", DataBaseID);
                    this.StartActivity(intent);
                }
            };

            Button btnmenu = FindViewById<Button>(Resource.Id.Menu);
            // Report programs never get the menu handler, so the database choice is reachable only
            // for other types.
            if (Common.CurrentPro.ProType == ProType.Report)
            {
                btnmenu.Visibility = ViewStates.Gone;
            }
            else
            {
                btnmenu.Click += btnMenu_Click;
            }


            var LinearQuery = FindViewById<LinearLayout>(Resource.Id.LinearQuery);
            // PageID is set before BuildForm so the form is built for the query page.
            Common.CurrentPro.PageID = "Query";
            Common.CurrentPro.BuildForm(LinearQuery, this, Common.CurrentPro.QueryFields, 1);
            // Defaults are assigned after BuildForm, because the controls exist only once the form
            // is built.
            foreach (FieldSettings fs in Common.CurrentPro.QueryFields.Values)
            {
                fs.Control.Value = fs.DefaultValue;
            }

        }
        void btnMenu_Click(object sender, EventArgs e)
        {
            // The popup is anchored to the clicked button.
            Android.Widget.PopupMenu popupMenu = new Android.Widget.PopupMenu(this, sender as View);
            popupMenu.MenuInflater.Inflate(Resource.Menu.popup, popupMenu.Menu);
            popupMenu.SetOnMenuItemClickListener(this);
            popupMenu.Show();
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.DataBase)
            {
                // The list is prefixed with an entry of ID "0" for all databases, so the default
                // "0" matches a row.
                List<Dictionary<string, string>> dblist = DBHelper.GetDataList("SELECT ID,Name FROM SY0_DataBase WHERE NO_COMP='{0}'", Common.UD.NO_COMP);
                Dictionary<string, string> RootDict = new Dictionary<string, string>();
                RootDict.Add("ID", "0");
                RootDict.Add("Name", GetString(Resource.String.AllDataBase));
                dblist.Insert(0, RootDict);
                FieldSettings fs = new FieldSettings() { ValueField = "ID", DisplayField = "Name" };
                // AllowCount 1 limits the selector to a single database.
                iMultiSelector ms = new iMultiSelector(this, fs, dblist) { AllowCount =  1, Value = DataBaseID ?? "0" };
                fs.Control = ms;
                ms.ShowDialog().Submit += (s, e) =>
                {
                    // DataBaseID changes only on Submit, so a cancelled dialog keeps the earlier
                    // choice.
                    DataBaseID = ms.Value;
                };
            }
            // Returns true for every item, marking the click as handled.
            return true; 
        }
    }
}
