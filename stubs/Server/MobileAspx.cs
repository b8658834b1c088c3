// Part of the stand-in for the back-end server: handler/mobile.aspx, the face-recognition helpers (method=GetFaceApi, FaceSql).
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace TalreVio.Server
{
    // POST form method=<m>&k=v... (plain) -> plain text.
    // GetFaceApi: "<face service address>|<key>|<size limit>": the face service of this server (FaceService.cs) and FaceApi_Key.
    // FaceSql type=userfaceid (userdata: the app's user JSON) -> SY0_USERFACE.FaceID of the user in the company, "" if none;
    //   checkcomplist (NO_COMP) -> "0" while the company's face list is not created (SY0_FACELIST), else "1";
    //   insertcomplist (NO_COMP); insertuserface (faceid, userdata): the user's face, replacing the old one;
    //   userdatas (faceid) -> rows JSON of the user the face belongs to (USERS joined with SY0_USERD3 of the company).
    public static class MobileAspx
    {
        public static async Task Aspx(HttpContext ctx, Db db, string baseUrl)
        {
            IFormCollection form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            Func<string, string> get = k => form == null ? string.Empty : form[k].ToString();
            string method = get("method"), type = get("type"), reply;
            lock (db.Gate)
            {
                if (method == "GetFaceApi")
                {
                    Row key = db.First("SELECT SubscriptionKey, SizeLimit FROM FaceApi_Key");
                    reply = key == null ? string.Empty : baseUrl + "face/v1.0|" + key.Text("SubscriptionKey") + "|" + key.Text("SizeLimit");
                }
                else if (method == "FaceSql")
                {
                    reply = FaceSql(db, type, get);
                }
                else
                {
                    reply = null;
                }
            }
            Handler.Log("mobile.aspx", method + " " + type + " -> " + (method == "GetFaceApi" ? "(address and key)" : reply));
            if (reply == null)
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            await Handler.Write(ctx, reply);
        }

        static string FaceSql(Db db, string type, Func<string, string> get)
        {
            JObject user = type == "userfaceid" || type == "insertuserface" ? JObject.Parse(get("userdata")) : null;
            switch (type)
            {
                case "userfaceid":
                    return db.First("SELECT FaceID FROM SY0_USERFACE WHERE NO_COMP=@0 AND NO_USER=@1", (string)user["NO_COMP"], (string)user["NO_USER"])?.Text("FaceID") ?? string.Empty;
                case "checkcomplist":
                    return db.First("SELECT COUNT(*) AS n FROM SY0_FACELIST WHERE NO_COMP=@0", get("NO_COMP")).Text("n") == "0" ? "0" : "1";
                case "insertcomplist":
                    db.Execute("INSERT OR IGNORE INTO SY0_FACELIST (NO_COMP) VALUES (@0)", get("NO_COMP"));
                    return string.Empty;
                case "insertuserface":
                    db.Execute("INSERT OR REPLACE INTO SY0_USERFACE (NO_COMP, NO_USER, FaceID) VALUES (@0, @1, @2)", (string)user["NO_COMP"], (string)user["NO_USER"], get("faceid"));
                    return string.Empty;
                case "userdatas":
                    return Db.Json(db.Query("SELECT u.USERID, u.USERNAME, d.NO_COMP, d.NO_EMP, d.NO_UNIT, d.NO_BUILD, d.NO_ARCH, d.NO_HOUSE, d.NO_CUST"
                        + " FROM SY0_USERFACE f JOIN USERS u ON u.USERID=f.NO_USER LEFT JOIN SY0_USERD3 d ON d.NO_USER=f.NO_USER AND d.NO_COMP=f.NO_COMP"
                        + " WHERE f.FaceID=@0", get("faceid")));
                default:
                    return null;
            }
        }
    }
}
