// Part of the stand-in for the back-end server: what the app asks in passing (SP_AppCommonDatas) - the instructions
// the home screen polls for, the update offer - and the download of a kept file by its name (the update package).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace TalreVio.Server
{
    public static partial class Procedures
    {
        // EXEC SP_AppCommonDatas '<type>','Android','<NO_COMP>','<NO_USER>','<p1>','<p2>','<p3>','<p4>'
        //   IntervalCheck (p1 package, p2 its version) -> the first active Mobile_IntervalCheck row for the company and
        //     user ('' = all; a type 0 row, keeping the poll going, last): type, msg, proid, url, interval. A type 2 row
        //     (update) counts only while Mobile_AppVersion holds a newer version of the package; its url is then that
        //     version's file. A relative url is taken from the server's base address. No active row: no row.
        //   Error (p1 the text) -> a SY0_ERROR row; other types -> no rows.
        public static List<Row> SP_AppCommonDatas(Db db, string[] args)
        {
            string type = args.ElementAtOrDefault(0) ?? string.Empty;
            string comp = args.ElementAtOrDefault(2) ?? string.Empty;
            string user = args.ElementAtOrDefault(3) ?? string.Empty;
            string p1 = args.ElementAtOrDefault(4) ?? string.Empty;
            var rows = new List<Row>();
            if (type.Equals("Error", StringComparison.OrdinalIgnoreCase))
            {
                db.Execute("INSERT INTO SY0_ERROR (UserID, NO_COMP, ProID, Msg) VALUES (@0,@1,'IntervalCheck',@2)", user, comp, p1);
            }
            if (!type.Equals("IntervalCheck", StringComparison.OrdinalIgnoreCase)) return rows;
            string baseUrl = (db.First("SELECT LinkUrl FROM Mobile_Settings")?.Text("LinkUrl") ?? string.Empty) + "/login/";
            foreach (Row r in db.Query("SELECT type,msg,proid,url,interval FROM Mobile_IntervalCheck WHERE YN_ACTIVE='Y' "
                + "AND IFNULL(NO_COMP,'') IN ('',@0) AND IFNULL(NO_USER,'') IN ('',@1) ORDER BY type='0', ID", comp, user))
            {
                if (r.Text("type") == "2")
                {
                    Row newer = db.Query("SELECT v.VersionName,f.FileName FROM Mobile_AppVersion v JOIN SY0_UploadFile f ON f.GUID=v.GUID "
                        + "WHERE v.PackageName=@0", p1).Where(v => Newer(v.Text("VersionName"), args.ElementAtOrDefault(5)))
                        .OrderByDescending(v => Version(v.Text("VersionName"))).FirstOrDefault();
                    if (newer == null) continue;
                    r["url"] = "Download/" + newer.Text("FileName");
                }
                string url = r.Text("url") ?? string.Empty;
                r["url"] = url == string.Empty || url.Contains("://") ? url : baseUrl + url;
                rows.Add(r);
                break;
            }
            return rows;
        }

        static bool Newer(string version, string than)
        {
            return Version(version).CompareTo(Version(than)) > 0;
        }

        // "1.2.10" -> comparable by its numbers; what is no number counts 0.
        static System.Version Version(string text)
        {
            var n = (text ?? string.Empty).Split('.').Select(p => int.TryParse(p, out int v) && v > 0 ? v : 0).Concat(new[] { 0, 0, 0 }).ToArray();
            return new System.Version(n[0], n[1], n[2], n[3]);
        }
    }

    // GET .../Download/<FileName>: the kept SY0_UploadFile file of that name (the update package DownLoad.DownFile fetches).
    public static class Packages
    {
        public static Task Send(HttpContext ctx, Db db, string fileName)
        {
            Row row = db.First("SELECT GUID FROM SY0_UploadFile WHERE FileName=@0", fileName);
            string path = row == null ? null : FileStore.PathOf(db, row.Text("GUID"));
            if (path == null || !File.Exists(path))
            {
                ctx.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength = new FileInfo(path).Length;
            return ctx.Response.SendFileAsync(path);
        }
    }
}
