/*
 * Holds the signed-in user's identifying fields and keeps them in settings as a JSON string
 * dictionary, under a key built from the package name. Save writes the fields, a device id and the
 * encrypted password. The static Load reads them back and checks the user against the database
 * unless offline. On success it sets Common.UD and calls LoadDatas. Delete removes the stored
 * entry, so the next Load returns false.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Firebase.Iid;
using Newtonsoft.Json;

namespace TalreVio
{
    public class UserDatas
    {
        private bool _IsChanged = false;

        public string NO_USER { get; set; }
        public string NO_COMP { get; set; }
        public string NM_CMPS { get; set; }
        public string NM_USER { get; set; }
        public string NO_EMP { get; set; }
        public string NO_UNIT { get; set; }
        public string NO_BUILD { get; set; }
        public string NO_ARCH { get; set; }
        public string NO_HOUSE { get; set; }
        public string NO_CUST { get; set; }
        public string NO_NOD { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Reading returns the flag and clears it, so each change is reported once. Any assignment,
        /// true or false, sets the flag.
        /// </summary>
        public bool IsChanged { get { var ret = _IsChanged; _IsChanged = false; return ret; } set { _IsChanged = true; } }

        public Dictionary<string, string> Datas { get; set; }

        public UserDatas()
        {
        }

        public void Save()
        {
            var dic = GetDic();
            // The password is stored only in encrypted form and only in the saved copy. GetDic,
            // which also fills Datas, leaves it out.
            dic.Add("Password", Common.Encrypt(Password, "ENCRYPTION_KEY_PLACEHOLDER"));
            // Dots in the package name become underscores, so package a.b.c stores under
            // UserDatas_a_b_c. Load and Delete build the same key.
            Settings.SetXml("UserDatas_" + Settings.PackageName.Replace(".", "_"), JsonConvert.SerializeObject(dic), true);
        }

        private Dictionary<string, string> GetDic()
        {
            var ret = new Dictionary<string, string>();
            ret.Add("NO_COMP", NO_COMP);
            ret.Add("NO_USER", NO_USER);
            ret.Add("NM_CMPS", NM_CMPS);
            ret.Add("NM_USER", NM_USER);
            ret.Add("NO_EMP", NO_EMP);
            ret.Add("NO_UNIT", NO_UNIT);
            ret.Add("NO_BUILD", NO_BUILD);
            ret.Add("NO_ARCH", NO_ARCH);
            ret.Add("NO_HOUSE", NO_HOUSE);
            ret.Add("NO_CUST", NO_CUST);
            ret.Add("NO_NOD", NO_NOD);
            // UUID is read from the device on each call, and Load never reads the stored value
            // back.
            ret.Add("UUID", Helper.GetDeviceId());
            return ret;
        }

        /// <summary>
        /// 讀取使用者資訊存入靜態變數
        /// </summary>
        /// <returns></returns>
        public static bool Load()
        {
            try
            {
                var json = Settings.GetXml("UserDatas_" + Settings.PackageName.Replace(".", "_"), null);
                if (string.IsNullOrWhiteSpace(json)) return false;

                var Datas = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                // Offline, the check is skipped and the empty result lets loading continue.
                // Online, a database answer of N rejects the user. Single quotes in the user
                // number are doubled to fit the quoted SQL literal.
                var chkUserValid = OffLine.Check ? string.Empty : DBHelper.ExecuteScalar("select dbo.fn_ChkUserValid('{0}')", Datas["NO_USER"].Replace("'", "''"));
                if (chkUserValid == "N") return false;
                // A key missing from the stored JSON throws into the catch, so Load returns false.
                Common.UD = new UserDatas()
                {
                    NO_USER = Datas["NO_USER"],
                    NO_COMP = Datas["NO_COMP"],
                    NM_CMPS = Datas["NM_CMPS"],
                    NM_USER = Datas["NM_USER"],
                    NO_EMP = Datas["NO_EMP"],
                    NO_UNIT = Datas["NO_UNIT"],
                    NO_BUILD = Datas["NO_BUILD"],
                    NO_ARCH = Datas["NO_ARCH"],
                    NO_HOUSE = Datas["NO_HOUSE"],
                    NO_CUST = Datas["NO_CUST"],
                    NO_NOD = Datas["NO_NOD"],
                    Password = Activity1.SavedPassword(Datas["Password"])
                };
                // This call must follow the assignment of Common.UD, because LoadDatas reads the
                // user number through Common.UD.
                Common.UD.LoadDatas();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 讀取使用者關聯資訊
        /// </summary>
        public void LoadDatas()
        {
            Datas = GetDic();
            // The push token is sent only when Firebase has one, and it updates the row whose
            // USERID is the user number.
            if (!string.IsNullOrWhiteSpace(FirebaseInstanceId.Instance.Token))
                HttpRequest.ExecuteCommand("UPDATE USERS SET REGID=@p2 WHERE USERID=@p1", new[] { Common.UD.NO_USER, FirebaseInstanceId.Instance.Token });
        }

        /// <summary>
        /// 刪除
        /// </summary>
        public static void Delete()
        {
            Settings.DeleteXml("UserDatas_" + Settings.PackageName.Replace(".", "_"));
        }
    }

}
