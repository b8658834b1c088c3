using System;
using System.Globalization;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;

namespace TalreVio
{
    /// <summary>
    /// 設定: two key/value stores in the shared preferences ("Xml": account, theme and server values;
    /// "Setting": the user's choices), the app's folders on the device storage, and display settings.
    /// </summary>
    public static class Settings
    {
        private static Context _Context;

        public static string PackageName { get; set; }

        /// <summary>
        /// Keeps the application context for the stores and folders.
        /// </summary>
        public static void Init(Context context)
        {
            _Context = context.ApplicationContext ?? context;
            if (string.IsNullOrEmpty(PackageName))
            {
                PackageName = context.PackageName;
            }
        }

        private static Context Context
        {
            get { return _Context ?? Common.CurrentActivity ?? Application.Context; }
        }

        #region Xml / Setting
        private static ISharedPreferences Store(string name)
        {
            return Context.GetSharedPreferences(name, FileCreationMode.Private);
        }

        public static string GetXml(string key, string defaultValue = null)
        {
            return Store("Xml").GetString(key, defaultValue);
        }

        /// <summary>
        /// now: written to storage before returning (Commit); otherwise written in the background (Apply).
        /// </summary>
        public static void SetXml(string key, string value, bool now = false)
        {
            var editor = Store("Xml").Edit().PutString(key, value);
            if (now)
            {
                editor.Commit();
            }
            else
            {
                editor.Apply();
            }
        }

        public static void DeleteXml(string key)
        {
            Store("Xml").Edit().Remove(key).Commit();
        }

        public static string GetSetting(string key, string defaultValue = null)
        {
            return Store("Setting").GetString(key, defaultValue);
        }

        public static void SaveSetting(string key, string value)
        {
            Store("Setting").Edit().PutString(key, value).Commit();
        }
        #endregion

        #region 檔案
        /// <summary>
        /// The app's folder on the device storage (FileManage.GetBasePath), created, ending with a separator.
        /// </summary>
        public static string FilePath(Context context)
        {
            return FilePath(context, null);
        }

        public static string FilePath(string subFolder)
        {
            return FilePath(Context, subFolder);
        }

        /// <summary>
        /// subFolder of the app's folder (the app's folder when null), created, ending with a separator.
        /// </summary>
        public static string FilePath(Context context, string subFolder)
        {
            string path = FileManage.GetBasePath(context ?? Context);
            if (!string.IsNullOrEmpty(subFolder))
            {
                path += subFolder + "/";
            }
            System.IO.Directory.CreateDirectory(path);
            return path;
        }

        public static string FilePath(Context context, string subFolder, string fileName)
        {
            return FilePath(context, subFolder) + fileName;
        }

        public static Java.IO.File File(Context context, string subFolder)
        {
            return new Java.IO.File(FilePath(context, subFolder));
        }
        #endregion

        #region 顯示
        public static float FontSize1 { get { return 16f; } }
        public static float FontSize2 { get { return 18f; } }
        public static float FontSize3 { get { return 15f; } }
        public static float CountFontSize { get { return 12f; } }

        /// <summary>
        /// Form cells per row: two side by side in landscape.
        /// </summary>
        public static int CellCount
        {
            get { return ScreenOrientation == ScreenOrientation.Landscape ? 2 : 1; }
        }

        public static Color BtnColor
        {
            get { return GetColor("AppBtnThemeColor", "255,134,211,197"); }
        }

        /// <summary>
        /// A colour kept with SetXml as "A,R,G,B"; defaultArgb when unset or unreadable.
        /// </summary>
        public static Color GetColor(string key, string defaultArgb)
        {
            foreach (var argb in new[] { GetXml(key, defaultArgb), defaultArgb })
            {
                var parts = (argb ?? string.Empty).Split(',');
                int a, r, g, b;
                if (parts.Length == 4 && int.TryParse(parts[0], out a) && int.TryParse(parts[1], out r)
                    && int.TryParse(parts[2], out g) && int.TryParse(parts[3], out b))
                {
                    return Color.Argb(a, r, g, b);
                }
            }
            return Color.Black;
        }

        /// <summary>
        /// "Portrait" or "Landscape" as the menu saves it; Portrait when unset.
        /// </summary>
        public static ScreenOrientation ScreenOrientation
        {
            get { return GetSetting("ScreenOrientation", "Portrait") == "Landscape" ? ScreenOrientation.Landscape : ScreenOrientation.Portrait; }
        }

        private static string _DateFormat;
        /// <summary>
        /// The company's date format (SY0_CODED DateFormat), kept with SaveSetting.
        /// </summary>
        public static string DateFormat
        {
            get { return _DateFormat ?? GetSetting("DateFormat", "yyyy/MM/dd"); }
            set { _DateFormat = value; }
        }

        private static bool? _IsSaveDateString;
        /// <summary>
        /// Whether dates are stored as text in DateFormat (SY0_CODED DateFormat YN_FLAG), kept with SaveSetting.
        /// </summary>
        public static bool IsSaveDateString
        {
            get { return _IsSaveDateString ?? GetSetting("IsSaveDateString") == bool.TrueString; }
            set { _IsSaveDateString = value; }
        }

        /// <summary>
        /// The column of Mobile_Language for the device language: zh_TW, zh_CN or en_US; zh_TW otherwise.
        /// </summary>
        public static string Language
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture.Name;
                if (culture.StartsWith("zh-CN") || culture.StartsWith("zh-SG") || culture.StartsWith("zh-Hans"))
                {
                    return "zh_CN";
                }
                if (culture.StartsWith("en"))
                {
                    return "en_US";
                }
                return "zh_TW";
            }
        }
        #endregion
    }
}
