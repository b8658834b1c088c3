// Part of the stand-in for the back-end server: the web pages it serves, files under Pages/ beside the program.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace TalreVio.Server
{
    public static class Pages
    {
        // The page Pages/<name>.
        public static Task Send(HttpContext ctx, string name)
        {
            ctx.Response.ContentType = "text/html; charset=utf-8";
            return ctx.Response.SendFileAsync(Path.Combine(AppContext.BaseDirectory, "Pages", name));
        }
    }
}
