// Part of the stand-in for the back-end server: Handler/Verify.aspx, the server's check of one form field.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace TalreVio.Server
{
    // POST json=<plain JSON {proid, pageid, field, data: the form's values as JSON}> -> "" when the value
    // passes the field's VerifyType (Mobile_FieldSettings), else the message the app shows.
    // VerifyType 'Unique': no other record of the page's table (other IsKey values) holds the value.
    public static class Verify
    {
        public static async Task Aspx(HttpContext ctx, Db db, string baseUrl)
        {
            string reply = string.Empty, json = null;
            try
            {
                json = ctx.Request.HasFormContentType ? (await ctx.Request.ReadFormAsync())["json"].ToString() : null;
                var call = JsonConvert.DeserializeObject<Dictionary<string, string>>(json ?? string.Empty) ?? new Dictionary<string, string>();
                lock (db.Gate)
                {
                    reply = Check(db, call);
                }
            }
            catch (Exception ex) when (ex is JsonException || ex is SqliteException)
            {
                Handler.Log("Verify", "failed: " + ex.Message);
            }
            Handler.Log("Verify", json + " -> " + reply);
            await Handler.Write(ctx, reply);
        }

        static string Check(Db db, Dictionary<string, string> call)
        {
            string proid = Get(call, "proid"), pageid = Get(call, "pageid"), field = Get(call, "field");
            var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(Get(call, "data")) ?? new Dictionary<string, string>();
            Row f = db.First("SELECT VerifyType FROM Mobile_FieldSettings WHERE ProID=@0 AND PageID=@1 AND Field=@2", proid, pageid, field);
            string type = f == null ? null : f.Text("VerifyType"), value = Get(data, field);
            if (type != "Unique")
            {
                Handler.Log("Verify", "no check " + type + " for " + proid + "/" + pageid + "/" + field);
                return string.Empty;
            }
            if (value.Length == 0) return string.Empty;
            Row pro = db.First("SELECT TableName, BodyTableName FROM Mobile_ProgramSettings WHERE ProID=@0", proid);
            string table = pro == null ? null : pro.Text(pageid == "Head" ? "TableName" : "BodyTableName");
            var args = new List<object> { value };
            var others = db.Query("SELECT Field FROM Mobile_FieldSettings WHERE ProID=@0 AND PageID=@1 AND IsKey='1'", proid, pageid)
                .Select(k => { args.Add(Get(data, k.Text("Field"))); return Name(k.Text("Field")) + "=@" + (args.Count - 1); }).ToList();
            string sql = "SELECT COUNT(*) AS n FROM " + Name(table) + " WHERE " + Name(field) + "=@0"
                + (others.Count > 0 ? " AND NOT (" + string.Join(" AND ", others) + ")" : string.Empty);
            return Convert.ToInt64(db.First(sql, args.ToArray())["n"]) > 0 ? value + " 已登記過" : string.Empty;
        }

        static string Get(Dictionary<string, string> values, string key)
        {
            string v;
            return values.TryGetValue(key, out v) && v != null ? v : string.Empty;
        }

        static string Name(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
