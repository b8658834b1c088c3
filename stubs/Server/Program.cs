// Part of the stand-in for the back-end server: options, HTTP on 127.0.0.1, and the handler paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TalreVio.Server
{
    // dotnet run --project stubs/Server -- [--port 5080] [--db FILE]
    public static class Program
    {
        // Handlers by the end of their path (lower case, slashes collapsed); what comes before is the base address.
        static readonly Dictionary<string, Func<HttpContext, Db, string, Task>> Handlers = new Dictionary<string, Func<HttpContext, Db, string, Task>>
        {
            { "handler/mobile2.ashx", Handler.Mobile2 },
            { "handler/verify.aspx", Verify.Aspx },
            { "template/mobileusersettings.html", (ctx, db, baseUrl) => Pages.Send(ctx, "Template/MobileUserSettings.html") },
            { "mywebs/spec/link.aspx", Modes.LinkPage },
            { "mywebs/spec/link.ashx", Modes.HtmlViewPage },
            { "mobile/simplereport.html", (ctx, db, baseUrl) => Pages.Send(ctx, "Mobile/SimpleReport.html") },
            { "mobile/notice.aspx", (ctx, db, baseUrl) => Pages.Send(ctx, "Mobile/Notice.html") },
            { "mobile/groupbuy.aspx", (ctx, db, baseUrl) => Pages.Send(ctx, "Mobile/GroupBuy.html") },
            { "mobile/flow/flowdata.aspx", Modes.FlowDataPage },
            { "mobile/flow/flowhistory.aspx", Modes.FlowHistoryPage },
            { "handler/common.aspx", Location.Aspx },
            { "handler/mobile.aspx", MobileAspx.Aspx },
            { "mobile/googlemap.html", (ctx, db, baseUrl) => Pages.Send(ctx, "Mobile/GoogleMap.html") },
        };

        public static int Main(string[] args)
        {
            int port = 5080;
            string dbPath = "server.db";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--db" && i + 1 < args.Length) dbPath = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: Server [--port 5080] [--db FILE]");
                    return 2;
                }
            }
            WebApplication app = Start(port, Path.GetFullPath(dbPath));
            app.WaitForShutdown();
            return 0;
        }

        // Starts the server (port 0: any free port) and prints its Mobile2.ashx address.
        public static WebApplication Start(int port, string dbPath)
        {
            Db db = Db.Open(dbPath, Path.Combine(AppContext.BaseDirectory, "seed.sql"));
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            WebApplication app = builder.Build();
            app.Run(ctx => Route(ctx, db));
            app.Start();
            string address = Address(app);
            // Mobile_Settings.LinkUrl: the report web part (MyWebs/...) is this server.
            db.Execute("UPDATE Mobile_Settings SET LinkUrl=@0", address.TrimEnd('/'));
            Console.WriteLine("server stand-in on " + address + "login/Handler/Mobile2.ashx, data " + dbPath);
            return app;
        }

        public static string Address(WebApplication app)
        {
            var server = (IServer)app.Services.GetService(typeof(IServer));
            string url = server.Features.Get<IServerAddressesFeature>().Addresses.First();
            return url.TrimEnd('/') + "/";
        }

        static Task Route(HttpContext ctx, Db db)
        {
            string path = Regex.Replace(ctx.Request.PathBase + ctx.Request.Path, "/{2,}", "/");
            foreach (var h in Handlers)
            {
                if (path.EndsWith("/" + h.Key, StringComparison.OrdinalIgnoreCase))
                {
                    string baseUrl = ctx.Request.Scheme + "://" + ctx.Request.Host + path.Substring(0, path.Length - h.Key.Length);
                    return h.Value(ctx, db, baseUrl);
                }
            }
            // the face service that GetFaceApi names: <base>face/v1.0/<method>
            int face = path.IndexOf("/face/v1.0/", StringComparison.OrdinalIgnoreCase);
            if (face >= 0) return FaceService.Serve(ctx, db, path.Substring(face + 11));
            // a kept file by its name: <base>Download/<FileName> (the update package)
            int download = path.LastIndexOf("/download/", StringComparison.OrdinalIgnoreCase);
            if (download >= 0) return Packages.Send(ctx, db, Uri.UnescapeDataString(path.Substring(download + 10)));
            Handler.Log(ctx.Request.Method, "no handler for " + ctx.Request.Path);
            ctx.Response.StatusCode = 404;
            return Task.CompletedTask;
        }
    }
}
