// Part of the stand-in for the back-end server: the form's web part, MyWebs/Spec/Link.ashx?TYPE=Mobile_HtmlView (a page, not a mode).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace TalreVio.Server
{
    public static partial class Modes
    {
        // proid, pageid and keyvalues (the record's key fields, "F1='v1' and F2='v2'", as iHtmlView writes them)
        // -> the record's fields of that page that the form shows, by their names; 404 when no record has those keys.
        public static async Task HtmlViewPage(HttpContext ctx, Db db, string baseUrl)
        {
            string proid = ctx.Request.Query["proid"], pageid = ctx.Request.Query["pageid"];
            var page = new StringBuilder();
            lock (db.Gate)
            {
                var fields = Fields(db, proid, pageid);
                string table = TableOf(db, proid, pageid);
                var keys = fields.Where(f => f.Text("IsKey") == "1").Select(f => f.Text("Field")).ToList();
                var values = new Dictionary<string, string>();
                foreach (Match m in Regex.Matches(ctx.Request.Query["keyvalues"].ToString(), @"(\w+)='((?:[^']|'')*)'"))
                {
                    values[m.Groups[1].Value] = m.Groups[2].Value.Replace("''", "'");
                }
                Row row = null;
                if (table != null && keys.Count > 0 && keys.All(values.ContainsKey))
                {
                    row = db.First("SELECT * FROM " + Name(table) + " WHERE " + string.Join(" AND ", keys.Select((k, i) => Name(k) + "=@" + i)),
                        keys.Select(k => (object)values[k]).ToArray());
                }
                ctx.Response.StatusCode = row == null ? 404 : 200;
                foreach (Row f in fields.Where(f => row != null && f.Text("Visible") == "1" && row.ContainsKey(f.Text("Field"))))
                {
                    page.Append("<p>").Append(Html(f.Text("Name"))).Append(": ").Append(Html(row.Text(f.Text("Field")))).Append("</p>\n");
                }
            }
            Handler.Log("Link.ashx", ctx.Request.QueryString + " -> " + ctx.Response.StatusCode);
            ctx.Response.ContentType = "text/html; charset=utf-8";
            await ctx.Response.WriteAsync("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body>\n" + page + "</body></html>\n");
        }
    }
}
