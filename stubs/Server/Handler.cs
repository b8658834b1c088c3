// Part of the stand-in for the back-end server: the Mobile2.ashx envelope and the dispatch on RequestMode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace TalreVio.Server
{
    // One request to a mode.
    public class Call
    {
        public Db Db;
        public Dictionary<string, string> Data;   // the request's JSON, RequestMode included
        public IFormFileCollection Files;         // multipart uploads
        public string BaseUrl;                    // the address the handlers are served under, ending in '/'
        public string RemoteIp;

        public string this[string key]
        {
            get
            {
                string v;
                return Data.TryGetValue(key, out v) ? v : null;
            }
        }
    }

    public static class Handler
    {
        // Modes are the public static methods of Modes (Modes/*.cs): object Name(Call), answering a string or byte[].
        static readonly Dictionary<string, MethodInfo> Modes = typeof(Modes)
            .GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Where(m => m.ReturnType == typeof(object) && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(Call))
            .ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase);

        // POST json=<Base64 of the encrypted JSON> (multipart: a plain json part and the file); GET answers 200.
        public static async Task Mobile2(HttpContext ctx, Db db, string baseUrl)
        {
            if (!HttpMethods.IsPost(ctx.Request.Method))
            {
                await Write(ctx, "Mobile2.ashx");
                return;
            }
            var call = new Call { Db = db, BaseUrl = baseUrl, RemoteIp = ctx.Connection.RemoteIpAddress?.ToString() };
            string json = null;
            try
            {
                IFormCollection form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
                json = form?["json"].ToString() ?? string.Empty;
                call.Files = form?.Files;
                // The multipart json part is plain; so is a json= that starts with '{' (handy with curl).
                if (!json.TrimStart().StartsWith("{")) json = Crypto.Decrypt(json, Crypto.EnvelopeKey);
                call.Data = JsonConvert.DeserializeObject<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                Log("envelope", "unreadable json=: " + ex.Message);
                await Write(ctx, string.Empty);
                return;
            }

            string mode = call["RequestMode"] ?? string.Empty;
            MethodInfo method;
            object reply;
            if (!Modes.TryGetValue(mode, out method))
            {
                Log(mode, "no such mode yet: " + json);
                reply = string.Empty;
            }
            else
            {
                try
                {
                    lock (db.Gate)
                    {
                        reply = method.Invoke(null, new object[] { call });
                    }
                }
                catch (TargetInvocationException ex)
                {
                    Log(mode, "failed: " + ex.InnerException);
                    reply = string.Empty;
                }
            }
            Log(mode, Describe(call.Data) + " -> " + (reply is byte[] ? ((byte[])reply).Length + " bytes" : Cut((string)reply, 300)));
            if (reply is byte[])
            {
                ctx.Response.ContentType = "application/octet-stream";
                await ctx.Response.Body.WriteAsync((byte[])reply);
            }
            else
            {
                await Write(ctx, (string)reply ?? string.Empty);
            }
        }

        public static async Task Write(HttpContext ctx, string text)
        {
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            await ctx.Response.Body.WriteAsync(Encoding.UTF8.GetBytes(text));
        }

        // The request's values for the log, passwords hidden.
        static string Describe(Dictionary<string, string> data)
        {
            var shown = data.Where(p => p.Key != "RequestMode")
                .ToDictionary(p => p.Key, p => p.Key.ToLowerInvariant().Contains("password") ? "***" : Cut(p.Value, 300));
            return JsonConvert.SerializeObject(shown);
        }

        static string Cut(string text, int length)
        {
            return text == null || text.Length <= length ? text : text.Substring(0, length) + "...";
        }

        // One line a request on standard output.
        public static void Log(string what, string text)
        {
            string line = string.Join(" ", (text ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + what + ": " + line);
        }
    }
}
