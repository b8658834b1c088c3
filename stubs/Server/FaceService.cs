// Part of the stand-in for the back-end server: the cloud face service that GetFaceApi names (Face API v1.0 paths
// under <base>face/v1.0/), served on this server. A plain stand-in, not face recognition: a picture's print is
// its 16 x 16 grey version, a face id is derived from the print, and two faces match (confidence above 0.8) when
// their prints differ in few cells (the same picture, or one with a few pixels changed). Detected faces, face lists
// and their faces are kept in the FaceApi_* tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace TalreVio.Server
{
    // Header Ocp-Apim-Subscription-Key must be FaceApi_Key.SubscriptionKey, else 401.
    // POST detect (picture)                                  -> [{"faceId"}]
    // PUT  largefacelists/{list} ({"name"})                  -> 200, 409 when it exists
    // POST largefacelists/{list}/persistedfaces (picture)    -> {"persistedFaceId"}
    // DELETE largefacelists/{list}/persistedfaces/{face}     -> 200: the face leaves the list (Face.RemoveFace)
    // POST largefacelists/{list}/train                       -> 202: the list's faces become searchable
    // POST findsimilars ({"faceId","largeFaceListId","maxNumOfCandidatesReturned"}, mode matchFace) -> the list's trained
    //      faces, best first, low ones too [{"persistedFaceId","confidence"}]; confidence = 1 - 4 x the share of cells
    //      that differ, at least 0.
    // Errors: {"error":{"code","message"}}.
    public static class FaceService
    {
        const int Side = 16;          // print: Side x Side grey cells
        const int CellTolerance = 24; // grey levels two agreeing cells may differ by

        public static async Task Serve(HttpContext ctx, Db db, string method)
        {
            var body = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(body);
            string[] parts = method.Split('/');
            int status;
            object reply;
            lock (db.Gate)
            {
                Row key = db.First("SELECT SubscriptionKey FROM FaceApi_Key");
                if (key == null || ctx.Request.Headers["Ocp-Apim-Subscription-Key"].ToString() != key.Text("SubscriptionKey"))
                {
                    (status, reply) = Error(401, "401", "Access denied due to invalid subscription key.");
                }
                else
                {
                    (status, reply) = Answer(db, ctx.Request.Method, parts, body.ToArray());
                }
            }
            string text = reply == null ? string.Empty : JsonConvert.SerializeObject(reply);
            Handler.Log("face", ctx.Request.Method + " " + method + " -> " + status + " " + text);
            ctx.Response.StatusCode = status;
            if (reply != null)
            {
                ctx.Response.ContentType = "application/json; charset=utf-8";
                await ctx.Response.WriteAsync(text);
            }
        }

        static (int, object) Answer(Db db, string verb, string[] parts, byte[] body)
        {
            bool post = HttpMethods.IsPost(verb), put = HttpMethods.IsPut(verb), delete = HttpMethods.IsDelete(verb);
            string first = parts[0].ToLowerInvariant();
            if (post && first == "detect" && parts.Length == 1)
            {
                byte[] print = Print(body);
                if (print == null) return Error(400, "InvalidImage", "Decoding error, image format unsupported.");
                string faceId = Id(print);
                db.Execute("INSERT OR REPLACE INTO FaceApi_Detected (FaceID, Print) VALUES (@0, @1)", faceId, print);
                return (200, new[] { new Dictionary<string, object> { { "faceId", faceId } } });
            }
            if (post && first == "findsimilars" && parts.Length == 1)
            {
                JObject q = JObject.Parse(body.Length == 0 ? "{}" : System.Text.Encoding.UTF8.GetString(body));
                Row face = db.First("SELECT Print FROM FaceApi_Detected WHERE FaceID=@0", (string)q["faceId"]);
                if (face == null) return Error(400, "BadArgument", "Face ID is invalid.");
                string list = (string)q["largeFaceListId"];
                if (db.First("SELECT ListID FROM FaceApi_List WHERE ListID=@0", list) == null) return NoList(list);
                int max = (int?)q["maxNumOfCandidatesReturned"] ?? 20;
                var print = (byte[])face["Print"];
                var found = db.Query("SELECT PersistedFaceID, Print FROM FaceApi_Face WHERE ListID=@0 AND Trained=1", list)
                    .Select(f => new { id = f.Text("PersistedFaceID"), confidence = Confidence(print, (byte[])f["Print"]) })
                    .OrderByDescending(f => f.confidence).Take(max)
                    .Select(f => new Dictionary<string, object> { { "persistedFaceId", f.id }, { "confidence", f.confidence } }).ToList();
                return (200, found);
            }
            if (first != "largefacelists" || parts.Length < 2) return Error(404, "NotFound", "Resource not found.");
            string listId = parts[1];
            bool exists = db.First("SELECT ListID FROM FaceApi_List WHERE ListID=@0", listId) != null;
            if (put && parts.Length == 2)
            {
                if (exists) return Error(409, "LargeFaceListExists", "Large face list already exists.");
                JObject q = JObject.Parse(body.Length == 0 ? "{}" : System.Text.Encoding.UTF8.GetString(body));
                db.Execute("INSERT INTO FaceApi_List (ListID, Name) VALUES (@0, @1)", listId, (string)q["name"]);
                return (200, null);
            }
            if (!exists) return NoList(listId);
            if (post && parts.Length == 3 && parts[2].ToLowerInvariant() == "persistedfaces")
            {
                byte[] print = Print(body);
                if (print == null) return Error(400, "InvalidImage", "Decoding error, image format unsupported.");
                string id = Guid.NewGuid().ToString();
                db.Execute("INSERT INTO FaceApi_Face (PersistedFaceID, ListID, Print) VALUES (@0, @1, @2)", id, listId, print);
                return (200, new Dictionary<string, object> { { "persistedFaceId", id } });
            }
            if (delete && parts.Length == 4 && parts[2].ToLowerInvariant() == "persistedfaces")
            {
                if (db.Execute("DELETE FROM FaceApi_Face WHERE ListID=@0 AND PersistedFaceID=@1", listId, parts[3]) == 0)
                    return Error(404, "PersistedFaceNotFound", "Persisted face is not found.");
                return (200, null);
            }
            if (post && parts.Length == 3 && parts[2].ToLowerInvariant() == "train")
            {
                db.Execute("UPDATE FaceApi_Face SET Trained=1 WHERE ListID=@0", listId);
                return (202, null);
            }
            return Error(404, "NotFound", "Resource not found.");
        }

        static (int, object) NoList(string list)
        {
            return Error(404, "LargeFaceListNotFound", "Large face list '" + list + "' is not found.");
        }

        static (int, object) Error(int status, string code, string message)
        {
            return (status, new { error = new { code, message } });
        }

        // The picture's Side x Side grey version, or null when it is no picture.
        static byte[] Print(byte[] picture)
        {
            using (SKBitmap full = SKBitmap.Decode(picture))
            {
                if (full == null) return null;
                using (SKBitmap small = full.Resize(new SKImageInfo(Side, Side), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                {
                    var print = new byte[Side * Side];
                    for (int y = 0; y < Side; y++)
                        for (int x = 0; x < Side; x++)
                        {
                            SKColor c = small.GetPixel(x, y);
                            print[y * Side + x] = (byte)((c.Red * 299 + c.Green * 587 + c.Blue * 114) / 1000);
                        }
                    return print;
                }
            }
        }

        // A face id: the print's hash, written as a GUID.
        static string Id(byte[] print)
        {
            return new Guid(MD5.HashData(print)).ToString();
        }

        static double Confidence(byte[] a, byte[] b)
        {
            int differ = a.Zip(b, (x, y) => Math.Abs(x - y) > CellTolerance ? 1 : 0).Sum();
            return Math.Round(Math.Max(0, 1 - 4.0 * differ / a.Length), 4);
        }
    }
}
