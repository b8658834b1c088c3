/*
 * Runs the app's main menu screen. OnCreate wires the title, the buttons and the crash handler,
 * and starts BuildMenu to load the root tiles into the first grid. It hands logging, database
 * choice, the flow tile, the favourite tiles and the banners or logo to a Common.ThreadPool
 * callback, which polls until BuildMenu has created _gridAdapter1. A root tile opens a URL, the
 * flow screen, a program through OpenProgram, or a second level that Build2 loads into the second
 * grid, with rank and btnReturn tracking which grid shows. Lists changed off the UI thread are
 * followed by a posted NotifyDataSetChanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Android.Graphics;
using Android.Content.PM;
using Android.Support.V4.View;
using Android.Support.V4.App;
using Path = System.IO.Path;

namespace TalreVio
{
    [Activity(LaunchMode = LaunchMode.SingleTop)]
    public class MenuGrid : Activity
    {
        /// <summary>
        /// Shared across instances. OnCreate empties it, and ReturnToTop finishes every entry after
        /// index 0 and clicks the btnReturn of entry 0.
        /// </summary>
        public static List<Activity> Activitys = new List<Activity>();
        /// <summary>
        /// When set, OnResume clears it, relaunches Activity1 and finishes this screen.
        /// </summary>
        public static bool RequestRefresh = false;
        private Button btnReturn;
        private ImageView imageView;
        private Handler handler = new Handler();
        /// <summary>
        /// True only after the footer logo download succeeded; the title tap and btnReturn_Click
        /// re-show imageView only when it is set.
        /// </summary>
        private bool _hasLogo;
        /// <summary>
        /// Set when a USERDBS row exists for this company and user; passed to MainMenu.ShowMenu.
        /// </summary>
        private bool _changeDataBase;
        /// <summary>
        /// Banner rows from SP_ShowAD. ShowAD reads GN_URL from the row whose index matches the
        /// downloaded image.
        /// </summary>
        private List<Dictionary<string, string>> _ADList;
        private GridView gridView1, gridView2;
        private GridViewIconAdapter _gridAdapter1, _gridAdapter2;
        /// <summary>
        /// 1 while the root grid shows, 2 while the second-level grid shows; OnResume picks the
        /// adapter to refresh from it.
        /// </summary>
        private int rank = 1;
        /// <summary>
        /// The list _gridAdapter1 reads. Flow and favourite tiles are inserted at the front of this
        /// same list.
        /// </summary>
        private List<Dictionary<string, string>> _mainDatas;
        /// <summary>
        /// Second-level rows. GridView2_ItemClick indexes into this list, so Build2 refills it in
        /// place after the first load.
        /// </summary>
        private List<Dictionary<string, string>> _childDatas;
        /// <summary>
        /// Time of the last accepted second-level tap, used to drop taps less than 3 seconds apart.
        /// </summary>
        private DateTime _clickTime;
        private Dictionary<string, string> _flowDatas;
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Entries from an earlier instance are dropped, so ReturnToTop only sees screens added
            // after this one started.
            Activitys.Clear();
            Common.CurrentActivity = this;
            try
            {
                // Unhandled Android-side exceptions go to UnhandledExceptionHandler, which logs
                // them and restarts the app.
                AndroidEnvironment.UnhandledExceptionRaiser += UnhandledExceptionHandler;
                // OffLine.Init runs before BuildMenu, which takes its tiles from OffLine.Menus
                // when OffLine.Check is set.
                if (HttpRequest.IsOffLine) { OffLine.Init(); }
                this.SetContentView(Resource.Layout.gridContainer);                
                Common.Init(this);
                var tvTitle = FindViewById<TextView>(Resource.Id.tv_Title);
                tvTitle.Text = Common.UD.NM_CMPS;
                // Tapping the title brings back a logo that a tap on the logo had hidden.
                tvTitle.Click += (s, e) =>
                {
                    if (_hasLogo) { imageView.Visibility = ViewStates.Visible; }
                };
                Common.AutoUpdate(this);
                
                #region GridLayout Icon 
                Common.ThreadPool(() =>
                {                
                    // An empty .nomedia marker in this folder keeps Android's media scanner from
                    // indexing its files. It is written even offline, because the offline return
                    // comes after it.
                    string tempFile = Path.Combine(Settings.FilePath(this), ".nomedia");
                    if (!File.Exists(tempFile)) { File.WriteAllText(tempFile, string.Empty); }
                    // Offline mode stops here, with no log, flow tile, favourites or banners.
                    if (OffLine.Check) { return; }
                    Aid.BadgeNumber(this, null);
                    var dic = new Dictionary<string, string>();
                    dic.Add("NO_USER", Common.UD.NO_USER);
                    dic.Add("NO_COMP", Common.UD.NO_COMP);
                    dic.Add("other", Common.SimInfo(this));
                    // The same user, company and SIM dictionary is later passed to Flow for the
                    // waiting-items request.
                    HttpRequest.Request(HttpRequestMode.Log, dic);
                    // TOP 1 with YN_Default DESC returns the default database row first when one
                    // exists.
                    var _dataBases = DBHelper.GetData(@"
                        SELECT TOP 1 * FROM USERDBS 
                        WHERE NO_COMP='{0}' AND USERID='{1}' 
                        ORDER BY YN_Default DESC ", SqlText(Common.UD.NO_COMP), SqlText(Common.UD.NO_USER));
                    if (_dataBases != null)
                    {
                        _changeDataBase = true;
                        // A DataBaseID that is already set is kept. An empty one takes this row's
                        // ID only when the row is marked Y.
                        if (string.IsNullOrWhiteSpace(HttpRequest.DataBaseID) && _dataBases["YN_Default"] == "Y") { HttpRequest.DataBaseID = _dataBases["ID"]; }
                    }
                    Flow(dic);
                    var commonMenu = Settings.GetSetting("UserCommonMenu", string.Empty);
                    if (commonMenu != string.Empty)
                    {
                        // Common-menu tiles are inserted in query order at the front, pushing the
                        // root menu right, once BuildMenu (on its own thread) has built the menu;
                        // on the UI thread, where the grid reads the list.
                        for (int i = 0; _gridAdapter1 == null && i < 300; i++) { System.Threading.Thread.Sleep(100); }
                        // The wait above lasts at most 300 × 100 ms, about 30 seconds.
                        var tiles = new List<Dictionary<string, string>>();
                        // The setting is a '|'-separated list of ProIDs; for example "A|B" becomes
                        // IN ('A','B').
                        foreach (var d in DBHelper.GetDataList(string.Format("SELECT ProID,ProName,ProType,Icon FROM dbo.Mobile_ProgramSettings WHERE ProID IN ('{0}')", string.Join("','", SqlText(commonMenu).Split('|')))))
                        {
                            var d2 = new Dictionary<string, string>();
                            d2["MenuID"] = d["ProID"];
                            d2["Name"] = d["ProName"];
                            d2["ProType"] = d["ProType"];
                            // Each tile gets a zero Count and a fixed BackgroundColor. A blank
                            // ProType would send a click to Build2 as a submenu.
                            d2["Count"] = "0";
                            d2["Icon"] = d["Icon"];
                            d2["BackgroundColor"] = "80,200,36,72";
                            tiles.Add(d2);
                        }
                        handler.Post(() => { _mainDatas.InsertRange(0, tiles); _gridAdapter1.NotifyDataSetChanged(); });
                    }
                    // Banners take the place of the footer logo. The company code is quoted
                    // through SqlText.
                    _ADList = DBHelper.GetDataList("EXEC SP_ShowAD '{0}'", SqlText(Common.UD.NO_COMP));
                    // When banners exist, the logo is never loaded; images are shown after every
                    // download has called back, each in its banner's place, a failed one left out.
                    if (_ADList != null && _ADList.Count != 0)
                    {
                        // One slot per banner row, so image i matches _ADList[i] even when
                        // downloads finish out of order.
                        var images = new Bitmap[_ADList.Count];
                        int done = 0;
                        for (int i = 0; i < images.Length; i++)
                        {
                            // A copy of i, so each callback writes its own slot.
                            var n = i;
                            Action finished = () =>
                            {
                                // done counts every finished download, successful or not, and
                                // Interlocked keeps the count right when callbacks race. For
                                // example, with three banners and one failure, the third callback
                                // sees 3 and posts ShowAD with one null slot.
                                if (System.Threading.Interlocked.Increment(ref done) == images.Length && images.Any(b => b != null)) handler.Post(() => { ShowAD(images.ToList()); });
                            };
                            // The third argument, finished, also ends the count for a download
                            // that does not reach the success callback.
                            FileManage.Download(_ADList[n]["GN_FILE1"], (p) =>
                            {
                                images[n] = BitmapFactory.DecodeFile(p);
                                finished();
                            }, finished, handler, FileSqlTable.UploadFile);
                        }
                    }
                    else
                    {
                        // imageView is looked up only on this branch; ShowAD looks it up itself
                        // when it is still null.
                        imageView = FindViewById<ImageView>(Resource.Id.iv_GridLogo);
                        // Only the first row returned by SP_GetAppImg is downloaded.
                        var foot = DBHelper.GetDataList("exec SP_GetAppImg '{0}','06'", SqlText(Common.UD.NO_COMP));
                        if (foot != null && foot.Count > 0)
                        {
                            FileManage.Download(foot[0]["GN_PATH"], (p) =>
                            {
                                _hasLogo = true;
                                handler.Post(() =>
                                {
                                    // Tapping the logo hides it. A title tap or a return to the
                                    // root grid shows it again.
                                    imageView.Click += (s, e) => { imageView.Visibility = ViewStates.Gone; };
                                    imageView.Visibility = ViewStates.Visible;
                                    var bp = BitmapFactory.DecodeFile(p);
                                    imageView.SetImageBitmap(bp);
                                });
                            }, null, handler, FileSqlTable.UploadFile);
                        }
                    }
                });
                #endregion
                btnReturn = FindViewById<Button>(Resource.Id.btnReturn);
                btnReturn.Click += btnReturn_Click;
                FindViewById<Button>(Resource.Id.btnMenu).Click += btnMenu_Click;
                // BuildMenu creates _gridAdapter1, which the thread-pool work above waits up to 30
                // s for.
                BuildMenu();
                // Polling runs on its own thread for as long as the server keeps returning a
                // positive interval and the menu is open.
                Common.Thread(IntervalCheck);
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(this, ex);
            }
        }
        
        private void btnMenu_Click(object sender, EventArgs e)
        {
            // _changeDataBase can still be false if the USERDBS query has not finished yet.
            new Code.Menu.MainMenu(this).ShowMenu(sender, _changeDataBase);
        }

        /// <summary>
        /// 回前一頁
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnReturn_Click(object sender, EventArgs e)
        {
            // Also reached from OnKeyDown and ReturnToTop. It restores the root grid and the
            // company name, and sets rank back to 1 so OnResume refreshes the root adapter.
            btnReturn.Visibility = ViewStates.Gone;
            gridView1.Visibility = ViewStates.Visible;
            gridView2.Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.tv_Title).Text = Common.UD.NM_CMPS;
            if (_hasLogo) imageView.Visibility = ViewStates.Visible;
            rank = 1;
            // Guarded because BuildMenu may not have created the root adapter yet.
            if (_gridAdapter1 != null) { _gridAdapter1.RefreshCurrentCorner(); }
        }

        /// <summary>
        /// 建立根、第二層、第三層 使用者選單
        /// </summary>
        private void BuildMenu()
        {
            // The progress dialog opened here is closed inside the thread body, after the adapter
            // assignment is posted.
            MessageBox.OpenProgress(this);
            Common.Thread(this, handler, () =>
            {
                // Online, GetMenuSql with an empty menuid asks for the root level.
                if (OffLine.Check)
                {
                    _mainDatas = OffLine.Menus;
                }
                else
                {
                    _mainDatas = DBHelper.GetDataList(GetMenuSql(Common.UD.NO_COMP, Common.UD.NO_USER));                    
                }
                // If waiting items are already loaded, for example by OnActivityResult, a flow
                // tile is added now. Flow later replaces it at index 0 rather than adding a second
                // one.
                if (FlowActivity.Datas != null && FlowActivity.Datas.Count > 0)
                {
                    InsertFlowIcon();
                }
                // _gridAdapter1 is created here, before being posted to the grid, so the waiting
                // thread-pool work sees it non-null and can insert into _mainDatas.
                gridView1 = FindViewById<GridView>(Resource.Id.GridView1);
                gridView1.ItemClick += GridView1_ItemClick;
                _gridAdapter1 = new GridViewIconAdapter(this, handler, _mainDatas) { GridView = gridView1 };
                gridView1.SetColumnWidth(_gridAdapter1.IconWidth);
                handler.Post(() => { gridView1.Adapter = _gridAdapter1; });
                MessageBox.CloseProgress();

                gridView2 = FindViewById<GridView>(Resource.Id.GridView2);
                gridView2.SetColumnWidth(_gridAdapter1.IconWidth);
               
                // Starting at now means second-level taps within 3 seconds of the menu loading are
                // ignored.
                _clickTime = DateTime.Now;
                gridView2.ItemClick += GridView2_ItemClick;
            });
        }

        void GridView1_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // A row with a non-blank ClickUrl opens that URL and returns before the Position
            // update below.
            var d = _mainDatas[e.Position];
            if (d.ContainsKey("ClickUrl") && !string.IsNullOrWhiteSpace(d["ClickUrl"]))
            {
                Control.iUrlButton.ShowUrl(this, d["ClickUrl"]);
                return;
            }
            var menuid = d["MenuID"];
            // The flow tile opens FlowActivity. Only the non-RoadFlow path asks for a result, with
            // request code 1, which OnActivityResult uses to refresh the tile's count.
            if (menuid == "Sys_Flow_Spec")
            {
                if (HttpRequest.IsRoadFlow) { StartActivity(new Intent(this, typeof(FlowActivity))); }
                else { StartActivityForResult(new Intent(this, typeof(FlowActivity)), 1); }
            }
            else if (!string.IsNullOrWhiteSpace(d["ProType"]))
            {
                // A row with a ProType is a program. A blank ProType marks a folder whose children
                // Build2 loads.
                OpenProgram(d);
            }
            else
            {
                Build2(menuid, d["Name"]);
                if (imageView != null) { imageView.Visibility = ViewStates.Gone; }
                rank = 2;
            }
            _gridAdapter1.Position = e.Position;
        }

        /// <summary>
        /// 建立第二層選單
        /// </summary>
        /// <param name="menuid"></param>
        private void Build2(string menuid, string menuName)
        {
            // The views switch at once, and the rows arrive after the background query, behind a
            // progress dialog.
            btnReturn.Visibility = ViewStates.Visible;
            gridView1.Visibility = ViewStates.Gone;
            gridView2.Visibility = ViewStates.Visible;
            FindViewById<TextView>(Resource.Id.tv_Title).Text = menuName;

            MessageBox.OpenProgress(this);
            Common.Thread(this, handler, () =>
            {
                // When SingleLogin returns false, a message is shown whose callback deletes the
                // saved user data, restarts at Activity1 and finishes. Loading continues in the
                // meantime.
                if (!HttpRequest.SingleLogin(this, Common.UD.NO_USER, false))
                {
                    MessageBox.Show(this, null, Resource.String.AccountRepeat,
                        (s, e) =>
                        {
                            UserDatas.Delete();
                            StartActivity(new Intent(this, typeof(Activity1)));
                            Finish();
                        });
                }
                var dt = DBHelper.GetDataList(GetMenuSql(Common.UD.NO_COMP, Common.UD.NO_USER, menuid));
                // On the first load dt becomes _childDatas and is also the list handed to
                // _gridAdapter2. Later loads refill that same list, so the adapter shows the new
                // rows after NotifyDataSetChanged.
                if (_childDatas == null)
                {
                    _childDatas = dt;
                }
                else
                {
                    _childDatas.Clear();
                    foreach (var d in dt)
                    {
                        _childDatas.Add(d);
                    }
                }
                handler.Post(() =>
                {
                    if (_gridAdapter2 == null)
                    {
                        _gridAdapter2 = new GridViewIconAdapter(this, handler, dt) { GridView = gridView2 };
                        gridView2.Adapter = _gridAdapter2;
                    }
                    else
                    {
                        _gridAdapter2.NotifyDataSetChanged();
                    }
                });
                MessageBox.CloseProgress();
            });
        }
         
        void GridView2_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Taps closer than 3 seconds apart are dropped; a tap 2.5 s after the last accepted
            // one does nothing.
            if ((DateTime.Now - _clickTime).TotalSeconds < 3) { return; }
            _clickTime = DateTime.Now;
            // _childDatas is the list _gridAdapter2 shows, so e.Position points at the tapped row.
            var d = _childDatas[e.Position];
            OpenProgram(d);
            _gridAdapter2.Position = e.Position;
        }

        /// <summary>
        /// 開啟程式
        /// </summary>
        /// <param name="d">程式資料</param>
        internal void OpenProgram(Dictionary<string, string> d)
        {
            // GridView1_ItemClick checks ClickUrl before calling here, so this check matters
            // mainly for second-level rows.
            if (d.ContainsKey("ClickUrl") && !string.IsNullOrWhiteSpace(d["ClickUrl"]))
            {
                Control.iUrlButton.ShowUrl(this, d["ClickUrl"]);
                return;
            }
            MessageBox.OpenProgress(this);
            Common.Thread(() =>
            {
                // ListIcon and CurrentPro are shared statics, set before the chosen activity is
                // started.
                ListViewAdapter.ListIcon = d.ContainsKey("ListIcon") ? d["ListIcon"] : null;
                Common.CurrentPro = new ProgramSettings(d["MenuID"]);
                Common.CurrentPro.PageID = "Head";
                Intent intent;
                // Both report kinds go to ReportActivity and charts to ChartActivity. HtmlView
                // gets a page URL built from company, program and user, MobileHtml and Order go to
                // CommonActivity, and any other type goes to ListViewActivity1.
                switch (Common.CurrentPro.ProType)
                {
                    case ProType.Report:
                    case ProType.SimpleReport:
                        intent = new Intent(this, typeof(ReportActivity)); break;
                    case ProType.Chart:
                        intent = new Intent(this, typeof(ChartActivity)); break;
                    case ProType.HtmlView:
                        var url = "https://www.portal.example/Login/Special/GDAppList.aspx?no_comp={0}&proid={1}&no_user={2}";
                        url = string.Format(url, Common.UD.NO_COMP, Common.CurrentPro.ProID, Common.UD.NO_USER);
                        intent = new Intent(this, typeof(CommonActivity));
                        intent.PutExtra("Type", "HtmlView");
                        intent.PutExtra("Url", url);
                        break;
                    case ProType.MobileHtml:
                    case ProType.Order:
                        intent = new Intent(this, typeof(CommonActivity));
                        intent.PutExtra("Type", "MobileHtml");
                        break;
                    default:
                        intent = new Intent(this, typeof(ListViewActivity1)); break;
                }
                StartActivity(intent);
                MessageBox.CloseProgress();
                // Each open is logged to SY0_LOG with action Click, except offline. The log is
                // written after the activity has been started.
                if (!OffLine.Check)
                    DBHelper.ExecuteSql("INSERT SY0_LOG(ProID,Action,UserID,NO_COMP,Log1) VALUES('{0}','Click','{1}','{2}','Android')", SqlText(Common.CurrentPro.ProID), SqlText(Common.UD.NO_USER), SqlText(Common.UD.NO_COMP));
            });
        }
        /// <returns>拚湊好的查詢語法</returns>
        private string GetMenuSql(string no_comp, string userid, string menuid = "")
        {
            // The four quoted arguments are company, user, menu id (empty for the root level) and
            // the current language.
            return string.Format("exec SP_Permission_Mobile_Lag '{0}','{1}','{2}','{3}'", SqlText(no_comp), SqlText(userid), SqlText(menuid), SqlText(Settings.Language));
        }

        private static string SqlText(string value)
        {
            // Doubles single quotes so a value stays inside its '...' literal; for example a'b
            // becomes a''b. Null stays null, and string.Format then writes nothing between the
            // quotes.
            return value == null ? null : value.Replace("'", "''");
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Back on the second level acts like the return button, and on the root level it asks
            // before finishing. Skipping base.OnKeyDown keeps the default back action from
            // running.
            if (keyCode == Keycode.Back)
            {
                if (btnReturn.Visibility == ViewStates.Visible)
                {
                    btnReturn_Click(null, null);
                }
                else
                    MessageBox.Confirm(this, GetString(Resource.String.ExitApp), GetString(Resource.String.Prompt), (s, e2) =>
                    {
                        Finish();
                    });
                return false;
            }
            return base.OnKeyDown(keyCode, e);
        }

        public static void ReturnToTop()
        {
            // Finishes every entry after the first and removes it even if Finish throws, then
            // clicks the first entry's return button. Activitys must hold at least one entry, and
            // that entry must have a btnReturn view.
            while (Activitys.Count > 1)
            {
                var item = Activitys[1];
                try { item.Finish(); }
                catch { }
                Activitys.Remove(item);
            }
            Activitys[0].FindViewById<Button>(Resource.Id.btnReturn).PerformClick();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Only request 1 is handled, and only once the root list exists. resultCode is not
            // checked.
            if (requestCode == 1 && _mainDatas != null)
            {
                try
                {
                    // The Handler is created here on the UI thread, so the refresh posted from the
                    // worker runs there.
                    var h = new Handler();
                    Common.Thread(() =>
                    {
                        var dic = new Dictionary<string, string>();
                        dic.Add("NO_USER", Common.UD.NO_USER);
                        dic.Add("NO_COMP", Common.UD.NO_COMP);
                        string response = HttpRequest.Flow("Waiting", dic);
                        // A reply of two characters or fewer, such as an empty JSON array "[]",
                        // counts as no waiting items.
                        if (response != null && response.Length > 2)
                            FlowActivity.Datas = DBHelper.JsonToList(response);
                        else
                            FlowActivity.Datas = new List<Dictionary<string, string>>();
                        // Loops over a copy so the flow tile can be removed from _mainDatas during
                        // the loop. With items, its Count becomes their number; with none, the
                        // tile is dropped.
                        foreach (var d in _mainDatas.ToArray())
                        {
                            // 移除簽核大類別
                            if (d["MenuID"] == "Sys_Flow_Spec" && d.ContainsKey("Count"))
                            {
                                if (FlowActivity.Datas.Count > 0)
                                    d["Count"] = FlowActivity.Datas.Count.ToString();
                                else
                                    _mainDatas.Remove(d);
                            }
                        }
                        h.Post(() =>
                        {
                            _gridAdapter1.NotifyDataSetChanged();
                        });
                    });
                }
                catch { }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // On every return, Common.Pros is emptied and this screen becomes CurrentActivity
            // again.
            Common.Pros.Clear();
            Common.CurrentActivity = this;
            // A changed user or a set RequestRefresh restarts from Activity1 instead of
            // refreshing.
            if (Common.UD.IsChanged || RequestRefresh)
            {
                RequestRefresh = false;
                StartActivity(new Intent(this, typeof(Activity1)));
                Finish();
                return;
            }
            // Only the adapter of the grid the user is on is refreshed.
            switch (rank)
            {
                case 1:
                    if (_gridAdapter1 != null) { _gridAdapter1.RefreshCurrentCorner(); }
                    break;
                case 2:
                    if (_gridAdapter2 != null) { _gridAdapter2.RefreshCurrentCorner(); }
                    break;
            }
        }

        private void ShowAD(List<Bitmap> images)
        {
            iPagerAdapter pa;
            ViewPager vp;
            try
            {
                // The container is resized to full width and 200 dp high. It gets a ViewPager of
                // the decoded banners and a row of dot buttons at its bottom centre.
                var layout = FindViewById<RelativeLayout>(Resource.Id.rl_container);
                imageView = imageView ?? FindViewById<ImageView>(Resource.Id.iv_GridLogo);
                imageView.Visibility = ViewStates.Gone;
                var rllp = new LinearLayout.LayoutParams(-1, Common.Dip2px(this, 200));
                layout.LayoutParameters = rllp;
                vp = new ViewPager(this);
                layout.AddView(vp);
                pa = new iPagerAdapter();
                int index = 0;
                foreach (var image in images)
                {
                    // Null slots from failed downloads get no page but still advance index, so
                    // each page's click reads its own _ADList row. For example, images [a,null,c]
                    // make two pages that open rows 0 and 2.
                    if (image == null) { index++; continue; }
                    var iv = new ImageView(this);
                    iv.SetScaleType(ImageView.ScaleType.FitXy);
                    iv.SetImageBitmap(image);
                    var _index = index++;
                    iv.Click += (s, e) =>
                    {
                        var url = _ADList[_index]["GN_URL"];
                        // A blank GN_URL makes the banner do nothing. Otherwise the URL goes
                        // through FormatFieldSign with the banner's own row and opens in
                        // CommonActivity.
                        if (string.IsNullOrWhiteSpace(url)) return;
                        url = ProgramSettings.FormatFieldSign(url, _ADList[_index]);
                        var intent = new Intent(this, typeof(CommonActivity));
                        intent.PutExtra("Type", "HtmlView");
                        intent.PutExtra("Url", url);
                        intent.PutExtra("Title", " ");
                        StartActivity(intent);
                    };
                    pa.Items.Add(iv);
                }
                vp.Adapter = pa;
                vp.PageScrolled += (s, e) =>
                {
                    // On each PageScrolled event every dot is reset, then the dot at e.Position is
                    // highlighted.
                    foreach (var btn in pa.Buttons) { btn.SetBackgroundResource(Resource.Drawable.dot1); }
                    pa.Buttons[e.Position].SetBackgroundResource(Resource.Drawable.dot2);
                };
                var rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                rlp.AddRule(LayoutRules.CenterHorizontal);
                rlp.AddRule(LayoutRules.AlignParentBottom);
                var llDot = new LinearLayout(this) { LayoutParameters = rlp };
                // Dots are 25 by 25 pixels, with 10-pixel right and bottom margins.
                var lpDot = new LinearLayout.LayoutParams(25, 25);
                lpDot.SetMargins(0, 0, 10, 10);
                // There is one dot per page, not per banner, so dots and pages stay in step after
                // a failed download. The first dot starts highlighted.
                for (int i = 0; i < pa.Items.Count; i++)
                {
                    var btn = new Button(this) { LayoutParameters = lpDot };
                    pa.Buttons.Add(btn);
                    btn.SetBackgroundResource(i == 0 ? Resource.Drawable.dot2 : Resource.Drawable.dot1);
                    var _index = i;
                    // A dot tap highlights that dot and moves the pager to its page.
                    btn.Click += (s, e) =>
                    {
                        foreach (var item in pa.Buttons) { item.SetBackgroundResource(Resource.Drawable.dot1); }
                        btn.SetBackgroundResource(Resource.Drawable.dot2);
                        vp.CurrentItem = _index;
                    };
                    llDot.AddView(btn);
                }
                layout.AddView(llDot);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        private void UnhandledExceptionHandler(object sender, RaiseThrowableEventArgs e)
        {
            try
            {
                // Logs the exception and shows a toast. After a 2 s pause it schedules Activity1
                // through AlarmManager 100 ms ahead, then exits the process with code 2.
                HttpRequest.WriteError(e.Exception.ToString());
                System.Threading.Tasks.Task.Run(() =>
                {
                    // Looper.Prepare lets the toast be shown from this pool thread.
                    Looper.Prepare();
                    MessageBox.Toast(this, Resource.String.AndroidSystemError, ToastLength.Long);
                    Looper.Loop();
                });
                System.Threading.Thread.Sleep(2000);
                var intent = new Intent(this, typeof(Activity1));
                var pendingIntent = PendingIntent.GetActivity(BaseContext, 0, intent, PendingIntentFlags.OneShot);
                var alarmManager = (AlarmManager)BaseContext.GetSystemService(Context.AlarmService);
                alarmManager.Set(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 100, pendingIntent);
                
                Java.Lang.JavaSystem.Exit(2);
                e.Handled = true;
            }
            catch { }
        }
        
        private void Flow(Dictionary<string, string> dic)
        {            
            // Called from the OnCreate thread-pool work, so the waits below block only that
            // thread. Any error is written to the console only.
            try
            {
                if (HttpRequest.IsRoadFlow)
                {
                   // Waits for BuildMenu's adapter, as below, and then shows the tile.
                   if(RoadFlowActivity.FlowCount() > 0)
                   {
                       for (int i = 0; _gridAdapter1 == null && i < 300; i++) { System.Threading.Thread.Sleep(100); }
                       InsertFlowIcon();
                       handler.Post(() => _gridAdapter1.NotifyDataSetChanged());
                   }
                }
                else
                {
                    // Reset to null first, so a reply with no items leaves no earlier list behind.
                    FlowActivity.Datas = null;
                    string response = HttpRequest.Flow("Waiting", dic);
                    if (response != null && response.Length > 2)
                    {
                        FlowActivity.Datas = DBHelper.JsonToList(response);
                        // Waits for BuildMenu's adapter, as the favourites do; a tile that BuildMenu
                        // already added from Datas is replaced, not doubled.
                        for (int i = 0; _gridAdapter1 == null && i < 300; i++) { System.Threading.Thread.Sleep(100); }
                        // The tile is added only if the adapter appeared within the wait.
                        if (_gridAdapter1 != null)
                        {
                            InsertFlowIcon();
                            handler.Post(() => _gridAdapter1.NotifyDataSetChanged());
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("Flow Error");
                System.Console.WriteLine(ex.ToString());
            }
        }

        private void InsertFlowIcon()
        {
            // Builds a fresh flow tile whose Count is RoadFlowActivity.FlowCount() or the size of
            // FlowActivity.Datas, which must then be non-null. Only index 0 is checked for an
            // older flow tile to replace.
            _flowDatas = new Dictionary<string, string>();
            _flowDatas.Add("MenuID", "Sys_Flow_Spec");
            _flowDatas.Add("Name", "Flow");
            _flowDatas.Add("Count", HttpRequest.IsRoadFlow ? RoadFlowActivity.FlowCount().ToString() : FlowActivity.Datas.Count.ToString());
            // Icon holds the drawable resource id as text.
            _flowDatas.Add("Icon", Resource.Drawable.flow.ToString());
            if (_mainDatas.Count > 0 && _mainDatas[0]["MenuID"] == "Sys_Flow_Spec")
            {
                _mainDatas.RemoveAt(0);
            }
            _mainDatas.Insert(0, _flowDatas);
        }

        /// <summary>
        /// 紀錄到時間要觸發的行為
        /// </summary>
        public void IntervalCheck()
        {
            // Nothing is polled offline.
            if (OffLine.Check) { return; }
            // The online state is read once; the loop ends when the server sends no positive
            // interval, throws before sending one, or the menu is closed.
            var oriOnline = Common.IsOnline;
            while (oriOnline && !IsFinishing && !IsDestroyed)
            {
                Dictionary<string, string> dic = null;
                try
                {
                    // A reply with a type is handled on the UI thread: 1 logs out and restarts at
                    // Activity1, 2 shows msg and then runs AutoUpdate, 3 shows msg, 4 opens
                    // program proid, and 5 opens url.
                    dic = DBCommon.IntervalCheck(this);
                    if (dic != null && dic.ContainsKey("type"))
                    {
                        handler.Post(() =>
                        {
                            var type = dic["type"];
                            switch (type)
                            {
                                case "1":
                                    HttpRequest.Request(HttpRequestMode.Logout, "NO_USER", Common.UD.NO_USER);
                                    UserDatas.Delete();
                                    StartActivity(new Intent(this, typeof(Activity1)));
                                    Finish();
                                    break;
                                case "2":
                                    MessageBox.Show(this, null, dic["msg"], (s, e) =>
                                    {
                                        Common.AutoUpdate(this);
                                    });
                                    break;
                                case "3":
                                    MessageBox.Show(this, null, dic["msg"]);
                                    break;
                                case "4":
                                    Common.OpenProgram(this, dic["proid"]);
                                    break;
                                case "5":
                                    Control.iUrlButton.ShowUrl(this, dic["url"]);
                                    break;
                            }
                        });
                    }
                }
                catch(Exception ex) {
                    // Errors are reported only after a reply that had a type, as type:message. A
                    // message longer than 1800 characters is sent as the type alone, followed by
                    // an empty text.
                    if (dic != null && dic.ContainsKey("type"))
                    {
                        string msg = ex.ToString();
                        if (msg.Length > 1800)
                        {
                            msg = string.Empty;
                        }
                        DBCommon.Error(dic["type"] + ":" + msg);
                    }
                }
                finally
                {
                    // interval is in seconds; "30" sleeps 30 000 ms before the next round. A null
                    // reply, or a zero, negative or non-numeric value, ends the loop.
                    int interval = 0;
                    if(dic != null)
                        int.TryParse(dic["interval"], out interval);
                    if (interval <= 0)
                    {
                        oriOnline = false;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(interval * 1000 );
                    }
                }
            }
        }
    }
}
