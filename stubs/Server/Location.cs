// Part of the stand-in for the back-end server: Handler/Common.aspx, method=Location (the address of a position).
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace TalreVio.Server
{
    // GET ?method=Location&lng=<lng>&lat=<lat> -> plain text: the address of the nearest building (ST1_BUDM rows with
    // GN_LAT/GN_LNG) and how far it is; "" when the numbers are missing or no building has a position.
    public static class Location
    {
        public static Task Aspx(HttpContext ctx, Db db, string baseUrl)
        {
            string method = ctx.Request.Query["method"].ToString(), reply = string.Empty;
            if (!string.Equals(method, "Location", StringComparison.OrdinalIgnoreCase))
            {
                ctx.Response.StatusCode = 404;
                Handler.Log("Common", "no method " + method);
                return Task.CompletedTask;
            }
            if (double.TryParse(ctx.Request.Query["lat"], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                && double.TryParse(ctx.Request.Query["lng"], NumberStyles.Float, CultureInfo.InvariantCulture, out double lng))
            {
                lock (db.Gate)
                {
                    var nearest = db.Query("SELECT NM_BUILDS, GN_ADDR, GN_LAT, GN_LNG FROM ST1_BUDM WHERE GN_LAT IS NOT NULL AND GN_LNG IS NOT NULL")
                        .Select(b => (Row: b, Meters: Distance(lat, lng, Convert.ToDouble(b["GN_LAT"]), Convert.ToDouble(b["GN_LNG"]))))
                        .OrderBy(b => b.Meters).FirstOrDefault();
                    if (nearest.Row != null)
                    {
                        reply = nearest.Row.Text("GN_ADDR") + " (" + nearest.Row.Text("NM_BUILDS") + " " + Math.Round(nearest.Meters) + "m)";
                    }
                }
            }
            Handler.Log("Common", "Location " + ctx.Request.QueryString + " -> " + reply);
            return Handler.Write(ctx, reply);
        }

        // Great-circle distance in metres.
        static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
