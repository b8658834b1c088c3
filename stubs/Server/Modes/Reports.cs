// Part of the stand-in for the back-end server: the report web part, MyWebs/Spec/Link.aspx (a page, not a mode).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace TalreVio.Server
{
    public static partial class Modes
    {
        static readonly string[] LinkKeys = { "cid", "uid", "pwd", "token", "ProID", "db" };

        // The user by token (Common.Token, in ReportActivity's address and passed on by
        // Mobile/SimpleReport.html) or by cid, uid, pwd, then ProID, db (a SY0_DATABASE ID, "0" all) and the Query fields'
        // values (<Field>, <Field>_b/_e) -> the program's rows as its list query selects them: the Head fields
        // shown in the grid as columns, the NumberField ones totalled.
        public static async Task LinkPage(HttpContext ctx, Db db, string baseUrl)
        {
            var q = ctx.Request.Query.ToDictionary(p => p.Key, p => p.Value.ToString(), StringComparer.OrdinalIgnoreCase);
            var page = new StringBuilder();
            lock (db.Gate)
            {
                ctx.Response.StatusCode = Report(db, q, page);
            }
            Handler.Log("Link.aspx", ctx.Request.QueryString + " -> " + ctx.Response.StatusCode);
            ctx.Response.ContentType = "text/html; charset=utf-8";
            await ctx.Response.WriteAsync("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body>\n" + page + "</body></html>\n");
        }

        static int Report(Db db, Dictionary<string, string> q, StringBuilder page)
        {
            string comp;
            if (ReportUser(db, q, out comp) == null)
            {
                page.Append("<h3>驗證失敗：帳號、密碼或公司不符</h3>\n");
                return 403;
            }
            string proid = Get(q, "ProID");
            Row pro = db.First("SELECT ProName, TableName FROM Mobile_ProgramSettings WHERE ProID=@0", proid);
            if (pro == null || string.IsNullOrEmpty(pro.Text("TableName")))
            {
                page.Append("<h3>找不到報表：").Append(Html(proid)).Append("</h3>\n");
                return 404;
            }
            var values = q.Where(p => !LinkKeys.Contains(p.Key, StringComparer.OrdinalIgnoreCase)).ToDictionary(p => p.Key, p => p.Value);
            page.Append("<h3>").Append(Html(pro.Text("ProName"))).Append("</h3>\n");
            foreach (Row f in Fields(db, proid, "Query"))
            {
                string field = f.Text("Field"), b = Get(values, field + "_b"), e = Get(values, field + "_e");
                string shown = f.Text("QueryType") == "Between" ? (b + e).Length > 0 ? b + " ~ " + e : string.Empty
                    : f.Text("Visible") == "1" ? Get(values, field) : string.Empty;
                if (shown.Length > 0) page.Append("<p>").Append(Html(f.Text("Name") + "：" + shown)).Append("</p>\n");
            }
            string dbid = Get(q, "db");
            if (dbid.Length > 0)
            {
                Row data = db.First("SELECT Name FROM SY0_DATABASE WHERE NO_COMP=@0 AND ID=@1", comp, dbid);
                page.Append("<p>資料庫：").Append(Html(dbid == "0" ? "全部資料庫" : data?.Text("Name") ?? dbid)).Append("</p>\n");
            }

            var call = new Call { Db = db, Data = new Dictionary<string, string> { { "proid", proid }, { "pageid", "Head" }, { "values", JsonConvert.SerializeObject(values) } } };
            List<Row> rows;
            try
            {
                rows = db.Query((string)QuerySqlBuilder(call));
            }
            catch (SqliteException ex)
            {
                page.Append("<p>查詢失敗：").Append(Html(ex.Message)).Append("</p>\n");
                return 500;
            }
            List<Row> cols = Fields(db, proid, "Head").Where(f => f.Text("IsShowGrid") == "1").ToList();
            page.Append("<table border=\"1\">\n<tr>").Append(string.Concat(cols.Select(f => "<th>" + Html(f.Text("Name")) + "</th>"))).Append("</tr>\n");
            foreach (Row r in rows)
            {
                page.Append("<tr>").Append(string.Concat(cols.Select(f => "<td>" + Html(r.Text(f.Text("Field") + "_text") ?? r.Text(f.Text("Field"))) + "</td>"))).Append("</tr>\n");
            }
            page.Append("<tr>").Append(string.Concat(cols.Select((f, i) => "<th>" + (f.Text("ControlType") == "NumberField"
                ? rows.Sum(r => Convert.ToDecimal(r[f.Text("Field")] ?? 0m, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture)
                : i == 0 ? "合計 " + rows.Count + " 筆" : string.Empty) + "</th>"))).Append("</tr>\n</table>\n");
            return 200;
        }

        // The user the address names, when valid and of the company (comp); else null.
        static string ReportUser(Db db, Dictionary<string, string> q, out string comp)
        {
            string user = Get(q, "uid");
            comp = Get(q, "cid");
            if (Get(q, "token").Length > 0)
            {
                try
                {
                    var token = JsonConvert.DeserializeObject<Dictionary<string, string>>(Crypto.Decrypt(q["token"], Crypto.EnvelopeKey));
                    user = Get(token, "NO_USER");
                    comp = Get(token, "NO_COMP");
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                Row u = db.First("SELECT PassWord FROM USERS WHERE USERID=@0", user);
                if (u == null || !PasswordMatches(u.Text("PassWord"), Get(q, "pwd"))) return null;
            }
            if (Procedures.fn_ChkUserValid(db, user) != "Y") return null;
            return db.First("SELECT 1 AS x FROM SY0_USERD3 WHERE NO_USER=@0 AND NO_COMP=@1", user, comp) == null ? null : user;
        }

        static string Html(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }
    }
}
