/*
 * Builds and handles the app's overflow popup menu, and hosts the user-settings screen with its
 * JavaScript bridge. ShowMenu inflates the MainMenu resource on the given anchor, rewrites the
 * first four item titles with user, version, screen and orientation details, and may append an
 * offline-settings item and a database item. Popup_MenuItemClick then dispatches on the item id to
 * log out, toggle orientation, open other activities or show a code dialog. UserSettings loads a
 * local HTML page into a WebView, and UserSettingsInterface lets that page read and save settings
 * through Settings, changing UI only through View.Post.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Java.Interop;
using TalreVio.Control;

namespace TalreVio.Code.Menu
{
    /// <summary>
    /// Holds one Activity, used both to build the menu and, by every click branch, to start or
    /// finish screens.
    /// </summary>
    class MainMenu
    {
        Activity Context;
        public MainMenu(Activity c)
        {
            Context = c;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside the quoted '{0}' literals of the SQL
        /// below; for example ab'c becomes ab''c. Null comes back as null.
        /// </summary>
        static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public void ShowMenu(object sender, bool changeDataBase)
        {
            var popup = new PopupMenu(Context, sender as View);
            popup.MenuInflater.Inflate(Resource.Menu.MainMenu, popup.Menu);
            popup.MenuItemClick += Popup_MenuItemClick;
            popup.Show();


            // Titles are set by position, so the MainMenu resource must keep at least four items
            // in this order or GetItem fails.
            popup.Menu.GetItem(0).SetTitle(Context.GetString(Resource.String.Mobile008) + ":" + Common.UD.NM_USER);

            popup.Menu.GetItem(1).SetTitle(Context.GetString(Resource.String.Menu202) + ":" + Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionName);

            DisplayMetrics dm = new DisplayMetrics();
            Context.WindowManager.DefaultDisplay.GetMetrics(dm);

            int width = dm.WidthPixels;
            int height = dm.HeightPixels;

            // The value shown is pixel width plus height, not a density; a 1080 x 1920 screen
            // shows Density:3000.
            popup.Menu.GetItem(2).SetTitle("Density:" + (width + height).ToString());

            // Only the exact stored value Landscape picks Mobile010; an unset or any other value
            // shows Mobile011.
            popup.Menu.GetItem(3).SetTitle(Context.GetString(Resource.String.Menu207) + ":" + Context.GetString((Settings.GetSetting("ScreenOrientation") == "Landscape" ? Resource.String.Mobile010 : Resource.String.Mobile011)));

            if (HttpRequest.IsOffLine && OffLine.AllowOffLine)
            {
                // Id 201 in group 233 is the one matched by the last case of the click handler.
                popup.Menu.Add(233, 201, 8, "更新離線設定");
            }
            if (changeDataBase)
            {
                // Uses Resource.Id.DataBase, so it reaches the DataBase branch of the click
                // handler.
                popup.Menu.Add(0, Resource.Id.DataBase, 9, Context.GetString(Resource.String.SelectDataBase));
            }
        }

        /// <summary>
        /// Chooses the action by item id; ids with no case, such as the info items retitled above,
        /// do nothing.
        /// </summary>
        private void Popup_MenuItemClick(object sender, PopupMenu.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.Logout:

                    MessageBox.Confirm(Context, Context.GetString(Resource.String.Mobile003), Context.GetString(Resource.String.Mobile014), (s2, e2) =>
                    {
                        // The login-log insert and the server logout run on a pool thread, so the
                        // local sign-out below does not wait for them.
                        Common.ThreadPool(() =>
                        {
                            DBHelper.ExecuteSql("INSERT INTO UserLoginLog(UserID,Type) VALUES('{0}','MobileLogout')", SqlEscape(Common.UD.NO_USER));
                            HttpRequest.Request(HttpRequestMode.Logout, new string[] { "NO_USER", Common.UD.NO_USER });
                        });
                        // Clears the stored user data, then reopens Activity1 and finishes this
                        // activity so Back does not return to it.
                        UserDatas.Delete();
                        Context.StartActivity(new Intent(Context, typeof(Activity1)));
                        Context.Finish();
                    });

                    break;

                case Resource.Id.Orientation:
                    {
                        // Missing settings count as Portrait, so the first toggle stores
                        // Landscape; each later toggle flips the stored value back.
                        string value = Settings.GetSetting("ScreenOrientation", "Portrait");
                        Settings.SaveSetting("ScreenOrientation", value == "Portrait" ? "Landscape" : "Portrait");
                        Context.RequestedOrientation = Settings.ScreenOrientation;
                        break;
                    }

                case Resource.Id.Password:
                    Aid.ChangePassword(Context);
                    break;

                case Resource.Id.ChangeCompany:
                    {
                        // Passes the current user id and password with mode ChangeComp so the
                        // selector can switch company without a new login.
                        Intent cpmpSelector = new Intent(Context, typeof(CommonActivity));
                        cpmpSelector.PutExtra("Type", "CompSelector");
                        cpmpSelector.PutExtra("Userid", Common.UD.NO_USER);
                        cpmpSelector.PutExtra("Password", Common.UD.Password);
                        cpmpSelector.PutExtra("Mode", "ChangeComp");
                        Context.StartActivity(cpmpSelector);
                    }
                    break;

                case Resource.Id.DataBase:
                    {
                        Intent intent = new Intent(Context, typeof(CommonActivity));
                        intent.PutExtra("Type", "ChangeDataBase");
                        Context.StartActivity(intent);
                    }
                    break;

                case Resource.Id.Menu:
                    // Reopens Activity1 without touching user data, unlike the logout branch.
                    Context.StartActivity(new Intent(Context, typeof(Activity1)));
                    Context.Finish();
                    break;

                case Resource.Id.PrintQRCode:
                    {
                        iDialog dialog = new iDialog(Context, Resource.Layout.Dialog);

                        LinearLayout layout = dialog.FindViewById<LinearLayout>(Resource.Id.container);
                        Android.Graphics.Typeface typeface = Android.Graphics.Typeface.CreateFromAsset(Context.Assets, "fonts/IDAutomationHC39M_0.ttf");
                        LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                        layoutParams.Gravity = GravityFlags.Center;
                        // Takes the first ST1_HS row for the current company where the current
                        // customer is either NO_CUSTO or NO_CUSTR, then fetches a non-stopped card
                        // for the same company, build and arch whose customer is NO_CUSTO when
                        // SC_WHOPAY is '1', NO_CUSTR when '2', and '' otherwise.
                        string qr_code = DBHelper.ExecuteScalar(@" SELECT TOP 1
                       (SELECT TOP 1 NO_CARD FROM ST1_DRCARD 
                         WHERE NO_COMP=H.NO_COMP 
	                     AND NO_BUILD=H.NO_BUILD 
	                     AND NO_ARCH=H.NO_ARCH 
	                     AND NO_CUST=CASE H.SC_WHOPAY WHEN '1' THEN H.NO_CUSTO WHEN '2' THEN H.NO_CUSTR ELSE '' END  AND ISNULL(YN_STOP,'N')='N') AS QR_CODE  
                     FROM ST1_HS H 
                     WHERE H.NO_COMP='{0}' 
                     AND (h.NO_CUSTO='{1}' OR h.NO_CUSTR='{1}')", SqlEscape(Common.UD.NO_COMP), SqlEscape(Common.UD.NO_CUST));
                        // No row or a blank card number shows a message and returns before the
                        // dialog is shown.
                        if (string.IsNullOrWhiteSpace(qr_code))
                        {
                            MessageBox.Show(Context, string.Empty, "Not Code!");
                            return;
                        }
                        // The code is rendered as large black text in the asset font loaded above,
                        // centered in the dialog container.
                        TextView textView = new TextView(Context)
                        {
                            Text = qr_code,
                            TextSize = 30,
                            Typeface = typeface,
                            LayoutParameters = layoutParams
                        };
                        textView.SetTextColor(Android.Graphics.Color.Black);
                        layout.AddView(textView);
                        // Hides the OK button, so the dialog holds only the code text.
                        dialog.FindViewById<Button>(Resource.Id.okButton).Visibility = ViewStates.Gone;

                        dialog.Show();
                    }
                    break;
                case Resource.Id.UserSettings:
                    {
                        Intent intent = new Intent(Context, typeof(UserSettings));
                        Context.StartActivity(intent);
                    }
                    break;
                case Resource.Id.PrivacyPolicy:
                    {
                        Intent intent = new Intent(Intent.ActionView,
                                      Android.Net.Uri.Parse("https://www.portal.example/login/PrivacyPolicy.html"));
                        Context.StartActivity(intent);
                    }
                    break;
                case 201:
                    // Clears the offline state before downloading settings again.
                    OffLine.Reset();
                    OffLine.DownloadSettings();
                    break;
            }
        }
    }

    /// <summary>
    /// SingleTop means a launch while this screen is already on top reuses it rather than stacking
    /// a second copy.
    /// </summary>
    [Activity(LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    class UserSettings : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Common.Init(this, "設定");
            Common.CurrentActivity = this;
            SetContentView(Resource.Layout.UserSettings);


            // -1 is MatchParent for both sizes, so the WebView fills layoutMenu.
            RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams(-1, -1);
            param.TopMargin = 0;
            Android.Webkit.WebView webViewMenu = new Android.Webkit.WebView(this)
            {
                LayoutParameters = param
            };
            webViewMenu.Settings.JavaScriptEnabled = true;
            webViewMenu.Settings.UseWideViewPort = false;

            webViewMenu.Settings.SetSupportZoom(true);
            webViewMenu.Settings.AllowContentAccess = true;
            webViewMenu.Settings.AllowFileAccess = true;

            // The page calls these methods through the global name CSharp; View is set so the
            // bridge can post UI work to this WebView.
            webViewMenu.AddJavascriptInterface(new UserSettingsInterface(this)
            {
                View = webViewMenu
            }, "CSharp");
            webViewMenu.SetWebViewClient(new iWebViewClient());

            string url = HttpRequest.UrlLocal + "Template/MobileUserSettings.html";


            webViewMenu.LoadUrl(url);

            RelativeLayout layoutMenu = FindViewById<RelativeLayout>(Resource.Id.layoutMenu);
            layoutMenu.AddView(webViewMenu);

           
        }
    }

    /// <summary>
    /// Methods marked JavascriptInterface are called by the WebView on a background thread, which
    /// is why UI changes below go through View.Post.
    /// </summary>
    class UserSettingsInterface : Java.Lang.Object
    {
        Activity Context;
        public Android.Webkit.WebView View;
        public UserSettingsInterface(Activity context)
        {
            Context = context;
        }
        /// <summary>
        /// 顯示後臺文字
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export]
        public void Message(string msg)
        {
            MessageBox.Show(Context, string.Empty, msg);
        }

        [Android.Webkit.JavascriptInterface]
        [Export]
        public string GetSettings()
        {
            // Both values default to "true", so with nothing saved the page gets
            // {"IsShowBackground":"true","KeepScreenOn":"true"}.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict["IsShowBackground"] = Settings.GetSetting("IsShowBackground", "true");
            dict["KeepScreenOn"] = Settings.GetSetting("KeepScreenOn", "true");
            return Newtonsoft.Json.JsonConvert.SerializeObject(dict);
        }

        [Android.Webkit.JavascriptInterface]
        [Export]
        public void Return()
        {
            Context.Finish();
        }
        [Android.Webkit.JavascriptInterface]
        [Export]
        public void ChanegSetting(string id,string value)
        {
            switch(id)
            {
                case "IsShowBackground":
                    Settings.SaveSetting("IsShowBackground", value);
                    // 顯示背景圖
                    {
                        // Works on the first entry of MenuGrid.Activitys; the image branch runs
                        // only if that entry is a MenuGrid.
                        Activity act = MenuGrid.Activitys[0];
                        View ml = act.FindViewById(Resource.Id.layoutMenu);
                        string bg_img = Settings.GetSetting("sys_bg");

                        Console.WriteLine((act is MenuGrid).ToString());
                        // The image is used only when the setting is exactly "true" and sys_bg
                        // names a file; otherwise the theme color is applied.
                        if (act is MenuGrid && !string.IsNullOrWhiteSpace(bg_img) && value == "true")
                        {
                            FileManage.Download(bg_img, (p) =>
                            {
                                var d = Android.Graphics.Drawables.Drawable.CreateFromPath(p);
                                // The drawable is built in the download callback but set on
                                // layoutMenu through View.Post, on the UI thread.
                                View.Post(() =>
                                {
                                    act.FindViewById(Resource.Id.layoutMenu).Background = d;
                                });
                            }, null, null, FileSqlTable.UploadFile);
                        }
                        else
                        {
                            View.Post(() =>
                            {
                                // With no AppThemeColor saved, the default string
                                // "255,255,255,255" is used.
                                ml.SetBackgroundColor(Settings.GetColor("AppThemeColor", "255,255,255,255"));
                            });
                        }
                    }
                    break;

                case "KeepScreenOn":
                    // Only stored; nothing here applies it to any screen.
                    Settings.SaveSetting("KeepScreenOn", value);
                    break;
            }
        }

        [Android.Webkit.JavascriptInterface]
        [Export]
        public void SetFace()
        {
            // Runs face enrollment on the UI thread, since this bridge call arrives on a WebView
            // thread.
            View.Post(() => {
                Face face = new Face();
                face.AddFace(null);
            });
        }
    }
}
