// Part of the stand-in for the back-end server: sign-in, sessions and the request log (Login2, SingleLogin, Logout, Log, WriteError).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TalreVio.Server
{
    // A user holds one session (Mobile_Session): the device key (uk) the app keeps as "UserKey" and
    // sends with Login2, the device info (`other`) and the address it came from.
    public static partial class Modes
    {
        // userid, password, other, tc, uk -> {"r":"true"|"false"|"single","msg":..,"uk":..} (Activity1.Login)
        public static object Login2(Call c)
        {
            string userId = (c["userid"] ?? string.Empty).Trim();
            if (userId.Length == 0) return LoginReply("false", "請輸入帳號", null);
            Row user = c.Db.First("SELECT USERID, PassWord, YN_STOP FROM USERS WHERE USERID=@0", userId);
            if (user == null || !PasswordMatches(user.Text("PassWord"), c["password"] ?? string.Empty))
            {
                return LoginReply("false", "帳號或密碼錯誤", null);
            }
            if (user.Text("YN_STOP") == "Y") return LoginReply("false", "此帳號已停用", null);

            userId = user.Text("USERID");
            string uk = string.IsNullOrWhiteSpace(c["uk"]) ? Guid.NewGuid().ToString("N") : c["uk"];
            Row session = c.Db.First("SELECT UK FROM Mobile_Session WHERE USERID=@0", userId);
            bool takeOver = string.Equals(c["tc"], "True", StringComparison.OrdinalIgnoreCase);
            if (session != null && session.Text("UK") != uk && !takeOver)
            {
                return LoginReply("single", "此帳號已在其他裝置登入，繼續登入將使其他裝置登出，是否繼續？", null);
            }
            OpenSession(c, userId, uk);
            c.Db.Execute("INSERT INTO UserLoginLog(UserID,Type) VALUES(@0,'MobileLogin')", userId);
            return LoginReply("true", string.Empty, uk);
        }

        // userid, devicekey, replace -> "true" while the asking device holds the user's session (MenuGrid.Build2).
        // The app sends no device key, so the device is then known by its address.
        public static object SingleLogin(Call c)
        {
            string userId = c["userid"] ?? string.Empty;
            string deviceKey = c["devicekey"] ?? string.Empty;
            if (Procedures.fn_ChkUserValid(c.Db, userId) != "Y") return "false";
            if (string.Equals(c["replace"], "True", StringComparison.OrdinalIgnoreCase))
            {
                OpenSession(c, userId, deviceKey.Length > 0 ? deviceKey : Guid.NewGuid().ToString("N"));
                return "true";
            }
            Row session = c.Db.First("SELECT UK, IP FROM Mobile_Session WHERE USERID=@0", userId);
            bool holds = session != null && (deviceKey.Length > 0 ? session.Text("UK") == deviceKey : session.Text("IP") == c.RemoteIp);
            if (holds) c.Db.Execute("UPDATE Mobile_Session SET DT_SEEN=" + Sql.Now + " WHERE USERID=@0", userId);
            return holds ? "true" : "false";
        }

        // NO_USER: the session ends (MainMenu Logout, IntervalCheck type 1).
        public static object Logout(Call c)
        {
            int ended = c.Db.Execute("DELETE FROM Mobile_Session WHERE USERID=@0", c["NO_USER"] ?? string.Empty);
            return ended > 0 ? "true" : "false";
        }

        // NO_USER, NO_COMP, other: the user entered the menu of a company (MenuGrid.OnCreate).
        public static object Log(Call c)
        {
            c.Db.Execute("INSERT INTO SY0_LOG(ProID,Action,UserID,NO_COMP,Log1) VALUES('','Login',@0,@1,@2)",
                c["NO_USER"], c["NO_COMP"], c["other"]);
            c.Db.Execute("UPDATE Mobile_Session SET DT_SEEN=" + Sql.Now + " WHERE USERID=@0", c["NO_USER"] ?? string.Empty);
            return "true";
        }

        // uid, cid, pid, msg: an exception on the device (HttpRequest.WriteError).
        public static object WriteError(Call c)
        {
            c.Db.Execute("INSERT INTO SY0_ERROR(UserID,NO_COMP,ProID,Msg) VALUES(@0,@1,@2,@3)", c["uid"], c["cid"], c["pid"], c["msg"]);
            return "true";
        }

        static void OpenSession(Call c, string userId, string uk)
        {
            c.Db.Execute("DELETE FROM Mobile_Session WHERE USERID=@0", userId);
            c.Db.Execute("INSERT INTO Mobile_Session(USERID,UK,DEVICE,IP) VALUES(@0,@1,@2,@3)", userId, uk, c["other"], c.RemoteIp);
        }

        // USERS.PassWord holds Common.Encrypt(password, key of Aid.ChangePassword).
        static bool PasswordMatches(string stored, string password)
        {
            try
            {
                return !string.IsNullOrEmpty(stored) && Crypto.Decrypt(stored, Crypto.PasswordKey) == password;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // All three keys, always: the app indexes "uk" even on success.
        static string LoginReply(string r, string msg, string uk)
        {
            var reply = new Dictionary<string, string> { { "r", r }, { "msg", msg }, { "uk", uk } };
            return JsonConvert.SerializeObject(reply);
        }
    }
}
