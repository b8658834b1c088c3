// Jobs J9, J10 and J11 against the server stand-in: a photo (camera, gallery, delete), attachments (one, several,
// open, delete) and a signature in the patrol form (P_PATROL), seen again from a second phone; then the rules they
// rest on (the server's file modes, the field's Format, read-only attachments, the web page's calls).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using SkiaSharp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test starts its own server. A device run may take a second argument: a temp folder that
    /// stands for the phone's storage, made by Phone and removed in finally.
    /// </summary>
    public class AttachmentTests
    {
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        // a second phone of the same user takes the session over
        const string TakeOver = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap 確定\ntap \"C01 綠園社區\"\n";
        // the program's tile is in the 工務管理 group; the menu takes a second tap only after 3 s
        const string OpenPatrols = "tap 工務管理\nwait 3000\ntap 巡檢紀錄\n";
        /// <summary>
        /// The description is quoted because it holds a space, so the tap names the whole text.
        /// ParcelSign is the signature id the web page already holds in the last test.
        /// </summary>
        const string Seeded = "C20240605001", SeededDesc = "\"B1 機房巡檢\"", ParcelSign = "3c9a51e2-7d40-4b18-a6f2-5e0b8c1d0701";

        // A phone's storage in a temp folder; the caller deletes it.
        static string Phone()
        {
            // A fresh GUID per call keeps each phone's storage apart.
            string dir = Path.Combine(Path.GetTempPath(), "talrevio-att-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A picture of one colour, PNG or JPEG by the file's extension.
        static string Picture(string path, int width, int height)
        {
            // The parent folder is created first, so callers can pass nested paths such as
            // camera/shot.jpg under a new phone folder.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(new SKColor(40, 140, 60));
            // Quality 90 matters only for JPEG, since SkiaSharp's PNG encoder is lossless.
            using var data = bitmap.Encode(path.EndsWith(".png") ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        // The line of the control beside the label in a form screen (and the line under it, for a field of parts).
        static string Field(string screen, string label)
        {
            // Multiline lets ^ and $ match single lines. Group 1 is the line right under the label
            // and group 2 the line after it.
            var m = Regex.Match(screen, "^ *TextView \"" + Regex.Escape(label) + "\"\n *(.*)\n *(.*)$", RegexOptions.Multiline);
            Assert.True(m.Success, "no field " + label + " in\n" + screen);
            // A bare control line gets its second line added, as in "iCamera / ImageView
            // src=bitmap 320x240". A line that has quoted text or src= stands alone, as in
            // "iFileUpload \"查看附件\"" or "iImage src=bitmap 64x32".
            return m.Groups[1].Value + (m.Groups[1].Value.Contains('"') || m.Groups[1].Value.Contains("src=") ? "" : " / " + m.Groups[2].Value.Trim());
        }

        // The file names a screen lists (its TextViews that name a file), in name order: uploads end in any order.
        static List<string> Rows(string screen)
        {
            // Matches quoted TextViews whose text has exactly one dot with text on both sides.
            // "report.pdf" matches; "巡檢表 B1" and a name with two dots do not. The ordinal sort
            // makes the order independent of culture and of upload timing.
            return Regex.Matches(screen, "^ *TextView \"([^\".]+\\.[^\".]+)\"$", RegexOptions.Multiline).Select(m => m.Groups[1].Value)
                .OrderBy(n => n, StringComparer.Ordinal).ToList();
        }

        // The modes as the app asks them (a plain json= is taken as it is).
        static string Ask(ServerRun server, object data)
        {
            using var http = new HttpClient();
            // Sends the serialized object as the single form field json and returns the reply as
            // text.
            return http.PostAsync(server.Url, new FormUrlEncodedContent(new Dictionary<string, string> { { "json", JsonConvert.SerializeObject(data) } }))
                .Result.Content.ReadAsStringAsync().Result;
        }

        static byte[] Bytes(ServerRun server, string mode, string guid)
        {
            using var http = new HttpClient();
            // Uses the same request shape as Ask but keeps the raw reply bytes. The callers expect
            // an empty array when the guid names no file.
            return http.PostAsync(server.Url, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "json", JsonConvert.SerializeObject(new { RequestMode = mode, guid }) },
            })).Result.Content.ReadAsByteArrayAsync().Result;
        }

        static Dictionary<string, string> Patrol(ServerRun server, string where)
        {
            // Returns the first row only, and the index throws when no row matches. The where text
            // goes into the SQL as given.
            return JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Ask(server, new { RequestMode = "GetDataTable",
                sql = "SELECT * FROM ST1_PATROL WHERE " + where }))[0];
        }

        static int Kept(ServerRun server, string guid)
        {
            // Newtonsoft turns the JSON number of COUNT(*) into its text for a
            // Dictionary<string,string>, which int.Parse then reads.
            var rows = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Ask(server, new { RequestMode = "GetDataTable",
                sql = "SELECT COUNT(*) AS n FROM SY0_UploadFile WHERE GUID='" + guid + "'" }));
            return int.Parse(rows[0]["n"]);
        }

        static SKBitmap Decoded(byte[] bytes)
        {
            // SKBitmap.Decode gives null for bytes that are not a picture, including an empty
            // reply. The message then reports the byte count.
            var bitmap = SKBitmap.Decode(bytes);
            Assert.True(bitmap != null, "no picture (" + bytes.Length + " bytes)");
            return bitmap;
        }

        /// <summary>
        /// A run passes when it exits with 0, prints no line marked "!! " and writes no unhandled
        /// exception to its error stream.
        /// </summary>
        static void Ok(DeviceRun run)
        {
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);
            Assert.DoesNotContain("Unhandled exception", run.Errors);
        }

        [Fact]
        public void J9_PhotoTakenIntoANewRecord_SeenAfterReopening_ThenDeletedAndOneFromTheGalleryInstead()
        {
            using var server = new ServerRun();
            string a = Phone(), b = Phone();
            try
            {
                string shot = Picture(Path.Combine(a, "camera", "shot.jpg"), 1600, 1200);
                Picture(Path.Combine(b, "sdcard", "Pictures", "garden.png"), 800, 600);
                // Phone b holds two pictures with set dates so their order is fixed: garden.png
                // (June 2) is newer than IMG_0001.jpg (June 1).
                File.SetLastWriteTime(Path.Combine(b, "sdcard", "Pictures", "garden.png"), new DateTime(2024, 6, 2));
                Picture(Path.Combine(b, "sdcard", "DCIM", "Camera", "IMG_0001.jpg"), 300, 200);
                File.SetLastWriteTime(Path.Combine(b, "sdcard", "DCIM", "Camera", "IMG_0001.jpg"), new DateTime(2024, 6, 1));

                // The "photo" line answers the camera's wait with shot.jpg, a 1600x1200 picture.
                var run = server.Device(Manager + OpenPatrols + "tap button3\ntype 說明 電梯機房巡檢\ntap 現場照片\ntap 拍照\nphoto " + shot + "\n"
                    + "tap btnSubmit\ntap btnSave\ntap 確定\ntap 電梯機房巡檢\nquit\n", a);
                Ok(run);
                Assert.Contains("Button \"選擇圖片\"", run.After("tap 現場照片"));
                Assert.Contains("?? waiting for photo", run.After("tap 拍照"));
                Assert.StartsWith("== CameraActivity ", run.After("photo"));
                Assert.StartsWith("ImageView src=bitmap", Field(run.After("tap btnSubmit"), "現場照片").Split(" / ")[1]);
                Assert.Contains("** toast: 儲存成功", run.After("tap 確定"));
                Assert.Contains("ImageView src=bitmap", Field(run.After("tap 電梯機房巡檢"), "現場照片"));
                // GN_PHOTO holds the guid of the uploaded photo.
                string first = Patrol(server, "GN_DESC='電梯機房巡檢'")["GN_PHOTO"];
                // scaled to the field's Format 640X480 before it was sent
                using (var sent = Decoded(Bytes(server, "DownLoad", first)))
                {
                    // 1600x1200 has the same 4:3 shape as 640X480, so it scales to exactly
                    // 640x480.
                    Assert.Equal((640, 480), (sent.Width, sent.Height));
                }

                // another phone gets the server's thumbnail, the whole photo when it is opened, the plan's picture
                run = server.Device(TakeOver + OpenPatrols + "tap 電梯機房巡檢\ntap 平面圖\ntap 現場照片\ntap btnDelete\ntap 確定\n"
                    + "tap 現場照片\ntap 選擇圖片\nitem gridView 0\ntap btnFinish\ntap btnSubmit\ntap btnSave\ntap 確定\ntap 電梯機房巡檢\nquit\n", b);
                Ok(run);
                var reopened = run.After("tap 電梯機房巡檢");
                // The reopened field shows the server's thumbnail: 640x480 fitted into 320 gives
                // 320x240.
                Assert.Equal("iCamera / ImageView src=bitmap 320x240", Field(reopened, "現場照片"));
                Assert.Equal("iImage src=bitmap 64x32", Field(reopened, "平面圖"));
                Assert.Matches(@"\*\* open: file://\S+/download/plan_B1\.png image/\*", run.After("tap 平面圖"));
                Assert.Contains("ImageView #Image src=bitmap 640x480", run.After("tap 現場照片", 0));
                Assert.Contains("確定要刪除這張照片嗎？", run.After("tap btnDelete"));
                Assert.Equal("iCamera / iButton \"拍照\"", Field(run.After("tap 確定", 1), "現場照片"));
                // The deleted photo's upload row is gone from the server.
                Assert.Equal(0, Kept(server, first));

                // the gallery: the phone's pictures, newest first
                var gallery = run.After("tap 選擇圖片");
                Assert.StartsWith("== CommonActivity ", gallery);
                Assert.Contains("- [1] [ ]", gallery);
                // Gallery item 0 is garden.png, the newest, and tapping it checks it.
                Assert.Contains("- [0] [x]", run.After("item gridView 0"));
                Assert.Contains("src=file:" + Path.Combine(b, "sdcard", "Pictures", "garden.png"), run.After("tap btnFinish"));
                Assert.Contains("** toast: 儲存成功", run.After("tap 確定", 2));
                // Occurrence 1 of "tap 電梯機房巡檢" is the reopen after the save; occurrence 0 was the
                // first open.
                Assert.Contains("ImageView src=bitmap", Field(run.After("tap 電梯機房巡檢", 1), "現場照片"));
                string second = Patrol(server, "GN_DESC='電梯機房巡檢'")["GN_PHOTO"];
                // Each upload takes a new guid.
                Assert.NotEqual(first, second);
                using (var picked = Decoded(Bytes(server, "DownLoad", second)))
                {
                    // garden.png, 800x600, scales to 640x480, keeping its 4:3 shape.
                    Assert.Equal((640, 480), (picked.Width, picked.Height));
                }
            }
            finally
            {
                Directory.Delete(a, true);
                Directory.Delete(b, true);
            }
        }

        [Fact]
        public void J10_OneAttachmentThenThree_OneOpened_TwoDeleted_AndAnotherPhoneDownloadsTheRest()
        {
            using var server = new ServerRun();
            string a = Phone(), b = Phone();
            try
            {
                string download = Path.Combine(a, "sdcard", "Download");
                Directory.CreateDirectory(download);
                File.WriteAllText(Path.Combine(download, "checklist.txt"), "巡檢表 B1");
                File.WriteAllText(Path.Combine(download, "report.pdf"), "%PDF-1.4 report");
                Picture(Path.Combine(download, "site.png"), 4000, 2000);

                // Occurrence 0 of "wait" is the 3 s in OpenPatrols and occurrence 1 is the 2 s
                // after button1. "long" opens a file, plain taps select report.pdf and site.png,
                // occurrence 0 of "tap 確定" confirms their delete, and occurrence 1 saves.
                var run = server.Device(Manager + OpenPatrols + "tap " + SeededDesc + "\ntap 巡檢表\nfile " + Path.Combine(download, "checklist.txt") + "\n"
                    + "tap 其他附件\ntap Download\ntap report.pdf\ntap checklist.txt\ntap site.png\ntap button1\nwait 2000\n"
                    + "long report.pdf\ntap report.pdf\ntap site.png\ntap btnDelete\ntap 確定\ntap btnClose\ntap btnSave\ntap 確定\nquit\n", a);
                Ok(run);
                Assert.Contains("?? waiting for file", run.After("tap 巡檢表"));
                Assert.Equal("iFileUpload \"查看附件\"", Field(run.After("file"), "巡檢表"));
                // no files yet: the phone's storage at once
                Assert.Contains("-- dialog FileUploadDialog", run.After("tap 其他附件"));
                Assert.Equal(new[] { "checklist.txt", "report.pdf", "site.png" }, Rows(run.After("tap Download")));
                // a large picture shows as a small copy
                Assert.Matches("src=bitmap \\d{2,3}x\\d{2,3}\n *TextView \"site.png\"", run.After("tap Download"));
                // After the 2 s wait the list holds the three uploads.
                Assert.Equal(new[] { "checklist.txt", "report.pdf", "site.png" }, Rows(run.After("wait", 1)));
                Assert.Contains("** open: file://" + Path.Combine(download, "report.pdf") + " application/pdf", run.After("long report.pdf"));
                Assert.Contains("確定要刪除選取的檔案嗎？", run.After("tap btnDelete"));
                Assert.Equal(new[] { "checklist.txt" }, Rows(run.After("tap 確定", 0)));
                Assert.Equal("iFileUpload \"查看附件\"", Field(run.After("tap btnClose"), "其他附件"));
                Assert.Contains("** toast: 儲存成功", run.After("tap 確定", 1));

                var saved = Patrol(server, "NO_PATROL='" + Seeded + "'");
                // GN_FILES keeps one guid per attachment, joined by '|'. After deleting two of the
                // three, one remains: checklist.txt.
                string[] kept = saved["GN_FILES"].Split('|');
                Assert.Single(kept);
                Assert.Equal(1, Kept(server, saved["GN_FILE"]));
                Assert.Equal("巡檢表 B1", System.Text.Encoding.UTF8.GetString(Bytes(server, "DownLoad", kept[0])));
                // the two deleted files are gone from the server
                Assert.Equal("3", JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Ask(server, new { RequestMode = "GetDataTable",
                    sql = "SELECT COUNT(*) AS n FROM SY0_UploadFile WHERE ProID='P_PATROL'" }))[0]["n"]);

                // On phone b the single field shows its file name, and tapping it downloads and
                // opens the file. The many-file field now lists its file with no dialog.
                // Occurrence 1 of "tap 確定" confirms the delete, since 0 is the takeover.
                run = server.Device(TakeOver + OpenPatrols + "tap " + SeededDesc + "\ntap 巡檢表\ntap filename\nback\ntap 其他附件\nlong checklist.txt\nback\n"
                    + "tap 巡檢表\ntap btnDelete\ntap 確定\nquit\n", b);
                Ok(run);
                Assert.Contains("TextView #filename \"checklist.txt\"", run.After("tap 巡檢表"));
                Assert.Matches(@"\*\* open: file://\S+/download/checklist\.txt text/plain", run.After("tap filename"));
                var many = run.After("tap 其他附件");
                Assert.Equal(new[] { "checklist.txt" }, Rows(many));
                Assert.DoesNotContain("-- dialog", many);
                Assert.Contains("** open: file://", run.After("long checklist.txt"));
                // the one attachment deleted: the field offers an upload again
                Assert.Equal("iFileUpload \"上傳附件\"", Field(run.After("tap 確定", 1), "巡檢表"));
                // The single attachment's row is gone at the delete, with no save in this run.
                Assert.Equal(0, Kept(server, saved["GN_FILE"]));
            }
            finally
            {
                Directory.Delete(a, true);
                Directory.Delete(b, true);
            }
        }

        [Fact]
        public void J11_SignatureDrawnOnThePad_SavedAsAPng_AndShownAfterReopening()
        {
            using var server = new ServerRun();
            string b = Phone();
            try
            {
                // This first run passes no folder; phone b serves only the reopen.
                var run = server.Device(Manager + OpenPatrols + "tap " + SeededDesc + "\ntap 巡檢簽名\nswipe writePad 20 20 300 150\n"
                    + "tap 確定\ntap btnSave\ntap 確定\nquit\n");
                Ok(run);
                Assert.Contains("-- dialog WritePadDialog", run.After("tap 巡檢簽名"));
                Assert.StartsWith("iSignature / ImageView src=bitmap", Field(run.After("tap 確定", 0), "巡檢簽名"));
                Assert.Contains("** toast: 儲存成功", run.After("tap 確定", 1));

                string sign = Patrol(server, "NO_PATROL='" + Seeded + "'")["GN_SIGN"];
                byte[] png = Bytes(server, "DownLoad", sign);
                // These bytes, 137 80 78 71, are the start of the PNG signature.
                Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
                using (var pad = Decoded(png))
                {
                    // the stroke from (20,20) to (300,150) is on the white pad, nothing far from it
                    Assert.True(pad.GetPixel(160, 85).Red < 100, "no stroke at (160,85)");
                    Assert.Equal(SKColors.White, pad.GetPixel(pad.Width - 10, pad.Height - 10));
                    // (300,20) lies off the stroke's line, as does the far corner, so both stay
                    // white.
                    Assert.Equal(SKColors.White, pad.GetPixel(300, 20));

                    run = server.Device(TakeOver + OpenPatrols + "tap " + SeededDesc + "\nquit\n", b);
                    Ok(run);
                    // The reopened field's size is read from the stored PNG rather than a fixed
                    // number, so the decoded pad stays open around the run.
                    Assert.Equal("iSignature / ImageView src=bitmap " + pad.Width + "x" + pad.Height, Field(run.After("tap " + SeededDesc), "巡檢簽名"));
                }
            }
            finally
            {
                Directory.Delete(b, true);
            }
        }

        // The modes behind the screens, asked as the app asks them.
        [Fact]
        public void ServerModes_UploadKeepsTheFile_ThumbnailIsSmaller_DeleteRemovesFileAndPanorama_BadUploadsFail()
        {
            using var server = new ServerRun();
            using var http = new HttpClient();
            // A null bytes argument leaves out the file part, which is the refused case further
            // down.
            Func<object, byte[], string> upload = (data, bytes) =>
            {
                var form = new MultipartFormDataContent();
                if (bytes != null) form.Add(new ByteArrayContent(bytes), "file", "x.bin");
                form.Add(new StringContent(JsonConvert.SerializeObject(data)), "json");
                return http.PostAsync(server.Url, form).Result.Content.ReadAsStringAsync().Result;
            };
            Func<int, int, SKEncodedImageFormat, byte[]> picture = (w, h, format) =>
            {
                using var bitmap = new SKBitmap(w, h);
                bitmap.Erase(SKColors.Orange);
                using var data = bitmap.Encode(format, 90);
                return data.ToArray();
            };
            string big = Guid.NewGuid().ToString(), small = Guid.NewGuid().ToString(), text = Guid.NewGuid().ToString();
            byte[] bigPng = picture(1000, 500, SKEncodedImageFormat.Png);

            // DownLoad gives back exactly the bytes sent, so this mode keeps the file unscaled
            // even with a field named.
            Assert.Equal("true", upload(new { RequestMode = "UploadImage", guid = big, no_comp = "C01", fileName = big + ".png", proid = "P_PATROL", field = "GN_PHOTO" }, bigPng));
            Assert.Equal("true", upload(new { RequestMode = "UploadImage", guid = small, no_comp = "C01", fileName = "small.jpg", proid = "P_PATROL" }, picture(100, 50, SKEncodedImageFormat.Jpeg)));
            Assert.Equal("true", upload(new { RequestMode = "Upload", guid = text, no_comp = "C01", fileName = "note.txt", proid = "P_PATROL" }, new byte[] { 65, 66 }));
            Assert.Equal(bigPng, Bytes(server, "DownLoad", big));
            Assert.Contains("\"FileName\":\"note.txt\"", Ask(server, new { RequestMode = "GetDataTable", sql = "SELECT FileName FROM SY0_UploadFile WHERE GUID='" + text + "'" }));

            // thumbnails: fit in 320 pixels in the picture's own kind, never larger; none of a file that is no picture
            byte[] thumb = Bytes(server, "DownLoadThumbnail", big);
            using (var codec = SKCodec.Create(new MemoryStream(thumb)))
            {
                Assert.Equal(SKEncodedImageFormat.Png, codec.EncodedFormat);
                // 1000x500 fitted into 320 gives 320x160, the same 2:1 shape, still PNG.
                Assert.Equal((320, 160), (codec.Info.Width, codec.Info.Height));
            }
            using (var codec = SKCodec.Create(new MemoryStream(Bytes(server, "DownLoadThumbnail", small))))
            {
                Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
                // 100x50 already fits within 320 and is not enlarged; the JPEG stays JPEG.
                Assert.Equal((100, 50), (codec.Info.Width, codec.Info.Height));
            }
            // A file that is no picture has no thumbnail, so the reply is empty.
            Assert.Empty(Bytes(server, "DownLoadThumbnail", text));

            // delete: the file, its row and its panorama go; a second delete finds nothing
            Ask(server, new { RequestMode = "ExecuteSql", sql = "INSERT SY0_Panorama(guid, title, [file], origin, NO_COMP) VALUES ('" + big + "','p','" + big + "','" + big + "','C01')" });
            Assert.Equal("true", Ask(server, new { RequestMode = "DeleteFile", guid = big }));
            // The second delete finds nothing and answers false.
            Assert.Equal("false", Ask(server, new { RequestMode = "DeleteFile", guid = big }));
            Assert.Empty(Bytes(server, "DownLoad", big));
            Assert.Contains("\"n\":0", Ask(server, new { RequestMode = "GetDataTable", sql = "SELECT COUNT(*) AS n FROM SY0_Panorama WHERE guid='" + big + "'" }));

            // no file, or a guid that names a path: refused, nothing kept
            Assert.Equal("false", upload(new { RequestMode = "Upload", guid = Guid.NewGuid().ToString(), fileName = "a.txt" }, null));
            // A guid naming a path is refused, and no row is kept under that guid.
            Assert.Equal("false", upload(new { RequestMode = "Upload", guid = "../escape", fileName = "a.txt" }, new byte[] { 1 }));
            Assert.Equal(0, Kept(server, "../escape"));
        }

        // Format: 'WxH' without a quality, lower-case x, a portrait photo turns the box; read-only attachments
        // (edit): no chooser, no upload or delete, the file still opens; an empty panorama field uploads into SY0_Panorama.
        [Fact]
        public void FieldRules_FormatWithoutQualityTurnsForAPortraitPhoto_ReadOnlyAttachmentsOnlyOpen_PanoramaIsRecorded()
        {
            using var server = new ServerRun();
            string a = Phone();
            try
            {
                // The portrait photo is 1200x1600. Format 300x200 is turned to 200x300, and the
                // fit is min(200/1200, 300/1600) = 1/6, giving 200x266.67, kept as 200x266.
                string portrait = Picture(Path.Combine(a, "camera", "portrait.jpg"), 1200, 1600);
                string pano = Picture(Path.Combine(a, "sdcard", "Pictures", "pano.jpg"), 400, 100);
                server.Sql("UPDATE Mobile_FieldSettings SET Format='300x200' WHERE ProID='P_PATROL' AND Field='GN_PHOTO'");
                // IsReadOnly '2' is set on both attachment fields. GN_FILES gets a guid so the
                // many-file list has a file to show: plan_B1.png.
                server.Sql("UPDATE Mobile_FieldSettings SET IsReadOnly='2' WHERE ProID='P_PATROL' AND Field IN ('GN_FILE','GN_FILES')");
                server.Sql("UPDATE ST1_PATROL SET GN_FILES='5b7e0d43-2c19-4f8a-9e61-d0a4c3b2f901' WHERE NO_PATROL='" + Seeded + "'");

                // Occurrence 0 of "tap 機房全景" chooses the panorama file and occurrence 1 opens its
                // viewer.
                var run = server.Device(Manager + OpenPatrols + "tap " + SeededDesc + "\ntap 現場照片\ntap 拍照\nphoto " + portrait + "\ntap btnSubmit\n"
                    + "tap 巡檢表\nback\ntap 其他附件\nlong plan_B1.png\nback\n"
                    + "tap 機房全景\nfile " + pano + "\ntap 機房全景\nback\ntap btnSave\ntap 確定\nquit\n", a);
                Ok(run);
                var saved = Patrol(server, "NO_PATROL='" + Seeded + "'");
                using (var sent = Decoded(Bytes(server, "DownLoad", saved["GN_PHOTO"])))
                {
                    Assert.Equal((200, 266), (sent.Width, sent.Height));
                }

                var single = run.After("tap 巡檢表");
                // The read-only single field opens its page with no delete button and no wait for
                // a file.
                Assert.StartsWith("== FileUploadActivity ", single);
                Assert.DoesNotContain("#btnDelete", single);
                Assert.DoesNotContain("?? waiting", single);
                var many = run.After("tap 其他附件");
                Assert.Equal(new[] { "plan_B1.png" }, Rows(many));
                Assert.DoesNotContain("#btnUpload", many);
                Assert.DoesNotContain("#btnDelete", many);
                Assert.DoesNotContain("-- dialog", many);
                Assert.Contains("** open: file://", run.After("long plan_B1.png"));

                // After a file is chosen, the panorama field's button reads 全景圖顯示.
                Assert.Equal("iFileUpload \"全景圖顯示\"", Field(run.After("file"), "機房全景"));
                Assert.Contains("Mobile/Panorama.html?guid=" + saved["GN_PANO"], run.After("tap 機房全景", 1));
                // The SY0_Panorama row is titled with the field's label.
                Assert.Contains("\"title\":\"機房全景\"", Ask(server, new { RequestMode = "GetDataTable", sql = "SELECT title FROM SY0_Panorama WHERE guid='" + saved["GN_PANO"] + "'" }));
            }
            finally
            {
                Directory.Delete(a, true);
            }
        }

        // The web page's calls: a signature replaces the one the page had (kept, the old one deleted, turned upright);
        // a photo without a field is scaled to the default 1280x720.
        [Fact]
        public void WebPage_SignatureReplacesThePagesOne_PhotoWithoutAFieldTakesTheDefaultSize()
        {
            using var server = new ServerRun();
            string a = Phone();
            try
            {
                string shot = Picture(Path.Combine(a, "camera", "shot.jpg"), 1600, 1200);
                // "js" calls the web page's app functions: Signature with the page's current id
                // opens the pad, and Camere with an empty argument opens the camera.
                var run = server.Device(Manager + "tap 社區公告\njs Signature " + ParcelSign + "\nswipe writePad 20 20 300 150\ntap 確定\n"
                    + "js Camere \"\"\nphoto " + shot + "\ntap btnSubmit\nquit\n", a);
                Ok(run);
                Assert.Contains("-- dialog WritePadDialog", run.After("js Signature"));
                // The new signature's id comes back to the page through app_result.
                var m = Regex.Match(run.After("tap 確定"), @"js: app_result\('Signature','([0-9a-f-]{36})'\)");
                Assert.True(m.Success, run.Report());
                string sign = m.Groups[1].Value;
                Assert.Equal(1, Kept(server, sign));
                // The new signature is kept and the page's previous one is deleted.
                Assert.Equal(0, Kept(server, ParcelSign));
                using (var pad = Decoded(Bytes(server, "DownLoad", sign)))
                {
                    // The stored signature is taller than it is wide.
                    Assert.True(pad.Height > pad.Width, pad.Width + "x" + pad.Height);
                }

                var photo = Regex.Match(run.After("tap btnSubmit"), @"Guid=([0-9a-f-]{36})");
                Assert.True(photo.Success, run.Report());
                using (var sent = Decoded(Bytes(server, "DownLoad", photo.Groups[1].Value)))
                {
                    // 1600x1200 fitted into the default 1280x720 scales by min(0.8, 0.6) = 0.6,
                    // giving 960x720.
                    Assert.Equal((960, 720), (sent.Width, sent.Height));
                }
            }
            finally
            {
                Directory.Delete(a, true);
            }
        }
    }
}
