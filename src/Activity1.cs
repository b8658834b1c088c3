/*
 * Runs the login screen and the account shortcuts that feed it. OnCreate opens the local database
 * and loads settings. It then either signs in silently with stored user data and jumps to the main
 * menu, or shows the form over a downloaded background image. OnResume repeats the silent sign-in
 * each time the screen comes back. Login is shared by both paths and by the sign-in button; a
 * server answer of "single" hands the retry to a confirm callback steered by the clicked and tc
 * fields. The static helpers keep up to five accounts with encrypted passwords and pull
 * per-company date format, theme colors and images into Settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Util;

using System.Xml.XPath;
using Android.Runtime;
using Android.Preferences;

using System.Data;
using Newtonsoft.Json;

namespace TalreVio
{
    /// <summary>
    /// SingleTask launch mode keeps one instance of this launcher screen in its task, so starting
    /// it again brings the existing instance forward and runs OnResume instead of a second
    /// OnCreate.
    /// </summary>
    [Activity(MainLauncher = true, WindowSoftInputMode = SoftInput.AdjustResize, LaunchMode = Android.Content.PM.LaunchMode.SingleTask, Icon = "@drawable/Icon")]
    public class Activity1 : Activity
    {

        #region Activity的生命週期

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Main);
            Common.CurrentActivity = this;
            Settings.PackageName = this.PackageName;

            DBHelper.InitDBLite(this, "welretra.db");
            Settings.Init(this);
            // Orientation comes from Settings, so it is read only after Settings.Init above.
            RequestedOrientation = Settings.ScreenOrientation;
            // With no network, and offline mode off, the user sees a message and the activity
            // finishes when it is dismissed; returning here also leaves both buttons without click
            // handlers.
            if (!Common.CheckNetwork(this, true) && !HttpRequest.IsOffLine)
            {
                MessageBox.Show(this, GetString(Resource.String.λnetworkNotAvailable), GetString(Resource.String.λnearlyExit), (s, e) => { Finish(); });
                return;
            }
            Button signinBtn = FindViewById<Button>(Resource.Id.SigninBtn);
            signinBtn.Click += new System.EventHandler(SigninBtn_Click);

            Button accountBtn = FindViewById<Button>(Resource.Id.AccountBtn);
            accountBtn.Click += new EventHandler(ShowAccountRecord);

            try
            {
                // Silent sign-in needs homepage mode off, stored user data that loads, and a
                // server that accepts the stored credentials. The checks short-circuit left to
                // right, so Login is not called when an earlier check fails. On success the app
                // opens the main menu and closes this screen.
                if (!HttpRequest.IsShowHomepage && UserDatas.Load() && Login(Common.UD.NO_USER, Common.UD.Password))
                {
                    StartMain();
                }
                else
                {
                    // Otherwise the login form stays: an update check runs, and the file named by
                    // SystemFile_Logo is downloaded, with a handler created here on the UI thread
                    // passed along with the callback.
                    Common.AutoUpdate(this);
                    Handler handler = new Handler();
                    //登入页背景
                    FileManage.Download(Settings.GetXml("SystemFile_Logo"), (filePath) =>
                    {
                        var WLB = FindViewById<RelativeLayout>(Resource.Id.bglayout);

                        // 獲取設備自身尺寸      
                        DisplayMetrics dm = new DisplayMetrics();

                        this.WindowManager.DefaultDisplay.GetMetrics(dm);

                        // The image is read scaled to the screen's pixel width and height from the
                        // display metrics, then set as the background of the layout behind the
                        // form.
                        var bitmap = Common.ReadBitmapAutoSize(filePath, dm.WidthPixels, dm.HeightPixels);
                        Android.Graphics.Drawables.BitmapDrawable drawable = new Android.Graphics.Drawables.BitmapDrawable(this.Resources, bitmap);
                        WLB.Background = drawable;

                    }, null, handler, FileSqlTable.UploadFile);
                }

            }
            catch (Exception ex)
            {

                // Any failure during sign-in or background setup is shown as an error dialog, and
                // the screen stays open.
                MessageBox.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Returns true only when the server accepts the credentials or offline mode is on. A false
        /// result means either the user has already been shown a rejection, or a confirm dialog is
        /// still open and will continue the sign-in itself.
        /// </summary>
        private bool Login(string userid, string password)
        {
            try
            {
                // In offline mode no request is sent and any credentials pass.
                if (OffLine.Check)
                {
                    return true;
                }
                // Besides the credentials, the request carries device SIM info, the tc flag (false
                // until the user confirms a single-session prompt) and the user key saved by the
                // last successful sign-in.
                var header = new Dictionary<string, string>()
                {
                    {"userid",userid},
                    {"password",password},
                    {"other", Common.SimInfo(this) },
                    {"tc",tc.ToString() },
                    {"uk",Settings.GetXml("UserKey") }
                };
                var returnStr =HttpRequest.Request(HttpRequestMode.Login2, header);
                // The reply is read as a flat JSON object of string pairs: r holds the outcome,
                // msg the text to show and uk the user key.
                var isLogin = JsonConvert.DeserializeObject<Dictionary<string,string>>(returnStr);
                // r is compared to false without regard to case here, while single at the next
                // check must match exactly.
                if (isLogin["r"].ToLower() == "false")
                {
                    MessageBox.Show(this, GetString(Resource.String.λnetworkNotAvailable), isLogin["msg"]);
                    return false;
                }
                if (isLogin["r"] == "single")
                {
                    // On confirm, tc becomes true so the repeated request carries it. A sign-in
                    // started from the button is replayed through SigninBtn_Click; an automatic
                    // one calls Login again and opens the main menu on success.
                    MessageBox.Confirm(this, string.Empty, isLogin["msg"], (s, e) => {
                        tc = true;
                        if (clicked)
                        {
                            SigninBtn_Click(null, null);
                        }
                        else if (Login(userid, password))
                        {
                            StartMain();
                        }
                    });
                    // Returns false at once because the dialog does not block; the retry happens
                    // in its callback.
                    return false;
                }
                // The ?? turns a null uk value into an empty string before it is saved for the
                // next request.
                Settings.SetXml("UserKey", isLogin["uk"]??string.Empty);
                return true;
                
            }
            catch (Exception ex)
            {
                // Any exception, including a reply that is not valid JSON or lacks an expected
                // key, ends in a generic timeout message and false.
                MessageBox.Show(this, null, "登入錯誤，或者超時");
                Console.WriteLine(ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// After a successful Login, opens CommonActivity in company-selector mode with the typed
        /// credentials, marks verification as done, and empties both fields so they are blank when
        /// the user comes back.
        /// </summary>
        private void SigninBtn_Click(object Sender, System.EventArgs e)
        {
            var et_No = FindViewById<EditText>(Resource.Id.et_No);
            var et_psd = FindViewById<EditText>(Resource.Id.et_psd);
            // Set before Login so that a confirmed single-session prompt replays this handler
            // instead of the automatic path.
            clicked = true;
            try
            {
                if (!Login(et_No.Text, et_psd.Text))
                    return;
                var intent = new Intent(this, typeof(CommonActivity));
                intent.PutExtra("Type", "CompSelector");
                intent.PutExtra("Userid", et_No.Text);
                intent.PutExtra("Password", et_psd.Text);
                Settings.SetXml("hasVerification", "Y");
                this.StartActivity(intent);
                this.FindViewById<EditText>(Resource.Id.et_No).Text = string.Empty;
                this.FindViewById<EditText>(Resource.Id.et_psd).Text = string.Empty;
            }
            catch (Exception ex)
            {

                MessageBox.ShowError(this, ex);
            }
        }
        /// <summary>
        /// Loads per-company settings for NO_COMP: the date format on a background thread, then, on
        /// the calling thread, the theme colors, the background path and two images. Returns at
        /// once in HTML mode.
        /// </summary>
        public static void Logo(Context c,string NO_COMP)
        {
            if (HttpRequest.IsHtml) return;
            // Runs on a pool thread. When the code table has no DateFormat row for the company,
            // the format falls back to yyyy/MM/dd and date strings are not saved.
            Common.ThreadPool(() => {
                var dic = DBHelper.GetData("SELECT TOP 1 GN_CTRL,YN_FLAG FROM SY0_CODED WHERE NO_COMP='{0}' AND NO_CODE='DateFormat'", EscapeSql(NO_COMP));
                if (dic != null)
                {                   
                    Settings.DateFormat = dic["GN_CTRL"];
                    Settings.SaveSetting("DateFormat", Settings.DateFormat);
                    Settings.IsSaveDateString = dic["YN_FLAG"] == "Y";
                    Settings.SaveSetting("IsSaveDateString", Settings.IsSaveDateString.ToString());
                }
                else
                {
                    Settings.DateFormat = "yyyy/MM/dd";
                    Settings.SaveSetting("DateFormat", Settings.DateFormat);
                    Settings.IsSaveDateString = false;
                    Settings.SaveSetting("IsSaveDateString", Settings.IsSaveDateString.ToString());
                }
            });

            // Each theme column falls back to its own default when the procedure returns no row or
            // the column is empty, so all four color keys are written whether or not the company
            // has a theme row.
            var dicList = DBHelper.GetDataList("EXEC SP_Mobile_Theme '1','{0}'", EscapeSql(NO_COMP));
            var defaultAppTheme = "255,255,255,255";
            var defaultAppTitleTheme = "255,114,205,188";
            var defaultAppBtnTheme = "255,134,211,197";
            var defaultAppMenuFontTheme = "255,0,0,0";
            if (dicList.Count>0) {
                Settings.SetXml("AppThemeColor", String.IsNullOrEmpty(dicList[0]["AppTheme"]) ? defaultAppTheme : dicList[0]["AppTheme"]);
                Settings.SetXml("AppTitleThemeColor", String.IsNullOrEmpty(dicList[0]["AppTitleTheme"]) ? defaultAppTitleTheme : dicList[0]["AppTitleTheme"]);
                Settings.SetXml("AppBtnThemeColor", String.IsNullOrEmpty(dicList[0]["AppBtnTheme"]) ? defaultAppBtnTheme : dicList[0]["AppBtnTheme"]);
                Settings.SetXml("AppMenuFontColor", String.IsNullOrEmpty(dicList[0]["AppMenuFontTheme"]) ? defaultAppMenuFontTheme : dicList[0]["AppMenuFontTheme"]);
            } else {
                //default
                Settings.SetXml("AppThemeColor", defaultAppTheme);
                Settings.SetXml("AppTitleThemeColor", defaultAppTitleTheme);
                Settings.SetXml("AppBtnThemeColor", defaultAppBtnTheme);
                Settings.SetXml("AppMenuFontColor", defaultAppMenuFontTheme);
            }

            // GN_PATH of the same theme row is saved as sys_bg; with no row, sys_bg is saved as
            // empty.
            if (dicList != null && dicList.Count > 0)
            {
                var path = dicList[0]["GN_PATH"];
                Settings.SaveSetting("sys_bg", path);
            }
            else
            {
                Settings.SaveSetting("sys_bg", string.Empty);
            }
            // Image type 05 is saved as SystemFile_Logo, which OnCreate uses as the login
            // background, and is downloaded now. Type 06 is only downloaded. Both downloads start
            // with no callback.
            dicList = DBHelper.GetDataList("exec SP_GetAppImg '{0}','05'", EscapeSql(NO_COMP));
            if (dicList != null && dicList.Count > 0)
            {
                var path = dicList[0]["GN_PATH"];
                Settings.SetXml("SystemFile_Logo", path);
                FileManage.Download(path, null, null, null, FileSqlTable.UploadFile);
            }
            dicList = DBHelper.GetDataList("exec SP_GetAppImg '{0}','06'", EscapeSql(NO_COMP));
            if (dicList != null && dicList.Count > 0)
            {
                var path = dicList[0]["GN_PATH"];
                FileManage.Download(path, null, null, null, FileSqlTable.UploadFile);
            }

        }

        /// <summary>
        /// Doubles each single quote before the value is placed inside a quoted SQL literal, so A'B
        /// becomes A''B; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 帳號紀錄與使用者資訊的密碼加密保存，如同伺服器保存密碼；先前存的明文照原樣讀回
        /// </summary>
        internal static string SavedPassword(string saved)
        {
            // Decrypts with the fixed key; if decryption throws, the stored text is returned
            // unchanged.
            try
            {
                return Common.Decrypt(saved, "ENCRYPTION_KEY_PLACEHOLDER");
            }
            catch
            {
                return saved;
            }
        }

        /// <summary>
        /// Finishing after starting the menu removes the login screen from the back stack, so Back
        /// from the menu does not return here.
        /// </summary>
        private void StartMain()
        {
            this.StartActivity(new Intent(this, typeof(MenuGrid)));
            Finish();
        }

        /// <summary>
        /// Merges one account into the Accounts setting, stored as userid$encryptedPassword entries
        /// joined by |. An existing userid keeps its place and gets the new password. A new userid
        /// is appended, and when five are already stored the first (oldest) entry is dropped.
        /// Example: A|B|C|D|E plus F gives B|C|D|E|F, while adding C again keeps A|B|C|D|E and
        /// replaces C's password.
        /// </summary>
        public static void AddAccountRecord(string userid, string password)
        {
            List<string> userids = new List<string>();
            List<string> passwords = new List<string>();
            string strr = Settings.GetXml("Accounts");
            if (!String.IsNullOrWhiteSpace(strr))
            {
                // Every stored password is decrypted on load and the whole list is re-encrypted on
                // save below, so entries stored as plain text come out encrypted after the next
                // call.
                foreach (string u in strr.Split('|'))
                {
                    string[] us = u.Split('$');
                    userids.Add(us[0]); passwords.Add(SavedPassword(us[1]));
                }
            }
            int index = userids.IndexOf(userid);
            if (index != -1)
            {
                passwords[index] = password;
            }
            else
            {
                if (userids.Count >= 5)
                {
                    userids.RemoveAt(0);
                    passwords.RemoveAt(0);

                    userids.Add(userid);
                    passwords.Add(password);
                }
                else
                {
                    userids.Add(userid);
                    passwords.Add(password);
                }

            }
            List<string> str = new List<string>();
            for (int i = 0; i < userids.Count; i++)
            {
                str.Add(userids[i] + "$" + Common.Encrypt(passwords[i], "ENCRYPTION_KEY_PLACEHOLDER"));
            }

            Settings.SetXml("Accounts", string.Join("|", str));
        }

        /// <summary>
        /// Lists the stored accounts in a dialog. Picking one fills the user and password fields; a
        /// final None item clears the whole record after confirmation.
        /// </summary>
        private void ShowAccountRecord(object Sender, System.EventArgs e)
        {
            List<string> userids = new List<string>();
            List<string> passwords = new List<string>();
            string strr = Settings.GetXml("Accounts");
            if (!String.IsNullOrWhiteSpace(strr))
            {
                foreach (string u in strr.Split('|'))
                {
                    string[] us = u.Split('$');
                    userids.Add(us[0]); passwords.Add(SavedPassword(us[1]));
                }
            }
            // With no stored accounts the button does nothing.
            if (userids.Count == 0)
                return;

            string None = GetString(Resource.String.λNone);
            // None is appended after every user id and is recognised by its text.
            userids.Add(None);
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(Resource.String.selectAccount).SetItems(userids.ToArray()
            , (s2, e2) => {
                var i = e2.Which;
                if (userids.Count <= i)
                    return;
                if (userids[i] == None)
                {
                    MessageBox.Confirm(this, null, GetString(Resource.String.confirmClearAccount), (s3, e3) =>
                    {
                        Settings.DeleteXml("Accounts");
                    });

                }
                else
                {
                    // passwords keeps the same index order as userids, so item i fills both fields
                    // from the same account.
                    FindViewById<EditText>(Resource.Id.et_No).Text = userids[i];
                    FindViewById<EditText>(Resource.Id.et_psd).Text = passwords[i];
                }
            })
            ;
            builder.Show();
        }

        /// <summary>
        /// Runs after OnCreate and on every return to this screen. In homepage mode it opens the
        /// company's mobile index page in an HTML view. Otherwise, stored user data triggers the
        /// silent sign-in when online, or goes straight to the menu when offline with offline mode
        /// enabled.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (HttpRequest.IsShowHomepage)
            {
                CommonActivity.StartHtmlView(this, HttpRequest.GetUrl("") + "/Mobile/index.aspx?no_comp=" + HttpRequest.Default_COMP);
            }
            else if (UserDatas.Load())
            {
                if ((Common.IsOnline && Login(Common.UD.NO_USER, Common.UD.Password))
                    || (!Common.IsOnline && HttpRequest.IsOffLine))
                    StartMain();
            }
        }
        #endregion

        #region 欄位
        /// <summary>
        /// Set once the sign-in button is used; decides how a confirmed single-session prompt
        /// resumes.
        /// </summary>
        private bool clicked  = false;
        /// <summary>
        /// Sent as tc with each login request; becomes true after the user confirms the
        /// single-session prompt.
        /// </summary>
        private bool tc;
        #endregion

    }
}
