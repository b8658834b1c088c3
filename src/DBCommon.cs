/*
 * Sends each common app request to the server as one stored-procedure call and returns its rows as
 * string dictionaries. Every public method picks a DBCommonType and hands up to four strings to
 * _Common, which adds the current company and user from Common.UD, escapes each value and passes
 * the finished statement to DBHelper.GetDataList.
 */
using Android.App;
using Android.Content.PM;
using System.Collections.Generic;

namespace TalreVio
{
    public class DBCommon
    {
        /// <summary>
        /// Fills eight quoted slots: the type name, the fixed platform text, company, user and four
        /// parameters. Slots past pars.Length stay empty, so Search("abc") sends '' for the last
        /// three, and a fifth or later parameter is dropped. The enum is formatted as its member
        /// name, so renaming a member changes the text the procedure receives.
        /// </summary>
        private static List<Dictionary<string, string>> _Common(DBCommonType t, params string[] pars)
        {

            string NO_COMP = string.Empty;
            string NO_USER = string.Empty;

            // Without a logged-in user, company and user go out as empty strings instead of
            // failing.
            if (Common.UD != null)
            {
                NO_COMP = Common.UD.NO_COMP;
                NO_USER = Common.UD.NO_USER;
            }
            var pars2 = string.Format(@"EXEC SP_AppCommonDatas '{0}','Android','{1}','{2}','{3}','{4}','{5}','{6}'",
                                        t,
                                        Quote(NO_COMP),
                                        Quote(NO_USER),
                                        pars.Length >= 1 ? Quote(pars[0]) : string.Empty,
                                        pars.Length >= 2 ? Quote(pars[1]) : string.Empty,
                                        pars.Length >= 3 ? Quote(pars[2]) : string.Empty,
                                        pars.Length >= 4 ? Quote(pars[3]) : string.Empty);

            return DBHelper.GetDataList(pars2);
        }

        private static string Quote(string value)
        {
            // Doubles each apostrophe so a value stays inside its quoted slot: O'Neil becomes
            // O''Neil. A null value formats as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        public static Dictionary<string, string> IntervalCheck(Activity act)
        {
            PackageInfo packageInfo = act.PackageManager.GetPackageInfo(act.PackageName, 0);
            var datas = DBCommon._Common(DBCommonType.IntervalCheck, packageInfo.PackageName, packageInfo.VersionName);
            // Only the first row is used; an empty result gives null.
            return datas.Count > 0 ? datas[0] : null;
        }

        public static List<Dictionary<string, string>> UserComps(string userid, string find)
        {
            return _Common(DBCommonType.UserComps, userid, find);
        }

        public static List<Dictionary<string, string>> Search(string find)
        {
            return _Common(DBCommonType.Search, find);
        }

        public static List<Dictionary<string, string>> Error(string msg)
        {
            return _Common(DBCommonType.Error, msg);
        }
        public enum DBCommonType
        {
            IntervalCheck,
            UserComps,
            Search,
            Error
        }
    }
    
}
