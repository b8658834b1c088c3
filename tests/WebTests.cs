// Job J19 against the server stand-in: web programs, pages and the JavaScript bridge (CSharp); then the branches
// the bridge's answers rest on.
using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class WebTests
    {
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";

        /// <summary>
        /// Counts the non-overlapping places where part appears as literal text; Regex.Escape stops
        /// the quote, comma and brackets in a call like app_result('Notice','read') from being read
        /// as pattern syntax, so Count("a(b a(b", "a(b") gives 2.
        /// </summary>
        static int Count(string text, string part)
        {
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        [Fact]
        public void J19_AMobileHtmlProgramOpensItsPageWithTheToken_ItsPageOpensAProgramReadsValues_AndSignsOut()
        {
            using var server = new ServerRun();
            // A fresh folder, named by a 32-hex-digit Guid, is passed to both device runs as their
            // data directory, so the last run sees what the first saved; finally deletes it even
            // when an assert fails.
            string data = Path.Combine(Path.GetTempPath(), "talrevio-j19-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The js lines act on the page that the tile opened, and back leaves the opened
                // program so that Logout is sent from that page again.
                var run = server.Device(Manager + "tap 社區公告\njs GetUserData\njs Parameter QueryValues\njs Parameter Bogus\n"
                    + "js Commoncs OpenProgram {'proid':'P_DISPATCH','params':'{}'}\nback\njs Commoncs Logout \"\"\nquit\n", data);
                // run.Report() is only the failure message, shown when the exit code is not 0.
                Assert.True(run.ExitCode == 0, run.Report());
                Assert.DoesNotContain("!! ", run.Output);

                // the page of the program's Path, with the program and the user's token, which the server reads
                var page = run.After("tap 社區公告");
                // Takes the first run of non-space characters after "WebView url="; with no match
                // the value is empty and the StartsWith below fails.
                var url = Regex.Match(page, "WebView url=(\\S+)").Groups[1].Value;
                Assert.StartsWith(server.Url.Replace("Handler/Mobile2.ashx", "Mobile/Notice.aspx?ProID=P_NOTICE&ud="), url);
                // Everything after the first "&ud=" (skipping its 4 characters) is URL-unescaped
                // and then decrypted with the server's own Crypto and EnvelopeKey, so the test
                // fails unless the server can read the token the app built.
                var token = TalreVio.Server.Crypto.Decrypt(Uri.UnescapeDataString(url.Substring(url.IndexOf("&ud=") + 4)), TalreVio.Server.Crypto.EnvelopeKey);
                Assert.Contains("\"NO_USER\":\"manager\",\"NO_COMP\":\"C01\"", token);
                using (var http = new HttpClient())
                {
                    // Fetching the same URL over HTTP checks that the server really serves that
                    // page and that it calls the bridge.
                    Assert.Contains("CSharp.Commoncs('OpenProgram'", http.GetStringAsync(url).Result);
                }

                Assert.Contains("\"NM_USER\":\"王大明\"", run.After("js GetUserData"));
                // a program without query fields: only its ProID; a name the bridge does not know: nothing
                Assert.Contains("js returned: {\"ProID\":\"P_NOTICE\"}", run.After("js Parameter QueryValues"));
                Assert.Contains("js returned: null", run.After("js Parameter Bogus"));
                var program = run.After("js Commoncs OpenProgram");
                Assert.Contains("== ListViewActivity1 ", program);
                Assert.Contains("R20240629001", program);
                Assert.Contains("== Activity1 ", run.After("js Commoncs Logout"));

                // A new device run on the same data folder still starts on the sign-in screen, so
                // the sign-out was kept and nothing signs in again by itself.
                Assert.StartsWith("== Activity1 ", server.Device("quit\n", data).First);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void APageOpensAPageThatListensForABroadcast_AndGetsOnlyItsOwnAction()
        {
            using var server = new ServerRun();
            // Each wait 3000 lets the menu take the tap on a tile after the tap on its group;
            // MobileHtml opens the notice page with talrevio.notice as the action it listens for.
            var run = server.Device(Manager + "tap 住戶服務\nwait 3000\ntap 團購訂購\njs Parameter Parameters\n"
                + "js Commoncs MobileHtml {'Url':'Mobile/Notice.aspx','Title':'公告','Receiver':'talrevio.notice'}\njs GetParameter Receiver\n"
                + "js SendReceiver other.action app_result('Other','x')\njs SendReceiver talrevio.notice app_result('Notice','read')\n"
                + "js Return\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            var order = run.After("tap 團購訂購");
            Assert.Contains("WebView url=" + server.Url.Replace("Handler/Mobile2.ashx", "Mobile/GroupBuy.aspx?ProID=P_GROUPBUY&ud="), order);
            // The group-buy program is opened from a tile with no parameters, so Parameters
            // answers an empty object.
            Assert.Contains("js returned: {}", run.After("js Parameter Parameters"));

            var notice = run.After("js Commoncs MobileHtml");
            Assert.Contains("== CommonActivity \"公告\"", notice);
            // The page opened from another page keeps its caller's ProID, P_GROUPBUY, rather than
            // one of its own.
            Assert.Contains("/Mobile/Notice.aspx?ProID=P_GROUPBUY&ud=", notice);
            Assert.Contains("js returned: talrevio.notice", run.After("js GetParameter"));
            // Lines that start with "js: " are scripts run on the page; a broadcast with another
            // action must run none.
            Assert.DoesNotContain("js: ", run.After("js SendReceiver other.action"));
            var read = run.After("js SendReceiver talrevio.notice");
            // Exactly one run, not just any, so a broadcast that reached the listener twice would
            // also fail.
            Assert.Equal(1, Count(read, "js: app_result('Notice','read')"));
            Assert.DoesNotContain("app_result('Other'", read);
            // Return closes the notice page and leaves the group-buy page showing again.
            Assert.Contains("/Mobile/GroupBuy.aspx?", run.After("js Return"));
        }

        [Fact]
        public void ThePageReachesTheCameraFilesSignatureVideoAndLocation_AndTheAnswersComeBackToIt()
        {
            using var server = new ServerRun();
            // A row whose file is missing, so that Signature lost-sign takes the path where the
            // download fails.
            server.Sql("INSERT INTO SY0_UploadFile (GUID, FileName) VALUES ('lost-sign', 'lost.png')");   // its file is gone
            var run = server.Device(Manager + "tap 社區公告\njs Camere \"\"\nback\ntap btnCamera\nback\nback\njs FileUpload \"\" false\nback\n"
                + "js Signature \"\"\nback\njs Signature lost-sign\nback\nback\njs Commoncs OpenVideo rtsp://127.0.0.1/notice\nback\njs Commoncs Sound 9d3c2a10-5e4f-4b6a-8c1d-2f0e7a5b0001\n"
                + "js Parameter Location\ngps 25.03 121.56\njs Message 你好\ntap 確定\njs Confirm 確定嗎? doIt\ntap 確定\n"
                + "js Commoncs ChangeComp \"\"\ntap \"C02 藍天大廈\"\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            // The second argument of After picks which occurrence of the command is meant, counted
            // from 0; so After("js Signature", 1) below is the lost-sign call.
            Assert.StartsWith("== CameraActivity ", run.After("js Camere"));
            // the camera cancelled, its button opens it again
            Assert.Contains("?? waiting for photo", run.After("tap btnCamera"));
            Assert.StartsWith("== FileUploadActivity ", run.After("js FileUpload"));
            Assert.Contains("-- dialog", run.After("js Signature"));
            Assert.Contains("檔案下載失敗或逾時", run.After("js Signature", 1));
            Assert.Contains("SurfaceView video=playing rtsp://127.0.0.1/notice", run.After("js Commoncs OpenVideo"));
            // a sound is played once loaded (the stand-in plays any file; this one is the seed's icon)
            Assert.Contains("** sound: icon_repair.png", run.After("js Commoncs Sound"));
            // The gps line gives the position, and the pending Location request is answered on the
            // page as app_result with "lat,lng".
            Assert.Contains("js: app_result('Location','25.03,121.56')", run.After("gps"));
            Assert.Contains("TextView \"你好\"", run.After("js Message"));
            Assert.DoesNotContain("doIt", run.After("js Confirm"));
            // The callback named in Confirm runs only after the 確定 tap, not when the question is
            // shown.
            Assert.Contains("js: doIt();", run.After("tap 確定", 1));
            Assert.Contains("== CommonActivity \"選擇公司\"", run.After("js Commoncs ChangeComp"));
            // A prefix of the command is enough to find it, so the quote left open still matches.
            var changed = run.After("tap \"C02");
            Assert.StartsWith("== MenuGrid ", changed);
            Assert.Contains("#tv_Title \"藍天大廈\"", changed);
        }

        [Fact]
        public void AScannedTextGoesBackToThePage_AndAScannedAddressOpensAfterTheQuestion()
        {
            using var server = new ServerRun();
            // One code holds plain text and the other an address: text goes back to the page,
            // while an address is first asked about and then opened.
            string text = QrFile("A1-3F"), address = QrFile("http://127.0.0.1:9/login/Mobile/Committee.aspx");
            try
            {
                var run = server.Device(Manager + "tap 社區公告\njs Commoncs QRCode \"\"\nscan " + text + "\n"
                    + "js Commoncs QRCode \"\"\nscan " + address + "\ntap 確定\nquit\n");
                Assert.True(run.ExitCode == 0, run.Report());
                Assert.DoesNotContain("!! ", run.Output);
                Assert.Contains("?? waiting for scan", run.After("js Commoncs QRCode"));
                // The scanned text comes back quoted as a JavaScript string inside the app_result
                // call.
                Assert.Contains("js: app_result('QRCode',\"A1-3F\")", run.After("scan", 0));
                Assert.Contains("是否開啟此網址？", run.After("scan", 1));
                var page = run.After("tap 確定");
                Assert.StartsWith("== CommonActivity ", page);
                Assert.Contains("WebView url=http://127.0.0.1:9/login/Mobile/Committee.aspx", page);
            }
            finally
            {
                // The QR pictures live in the temp folder and are removed here whatever the
                // asserts did.
                File.Delete(text);
                File.Delete(address);
            }
        }

        [Fact]
        public void HtmlViewProgramsLinksBannersAndUrlButtonsOpenTheirPages_AndShowUrlCurrentLeavesTheCaller()
        {
            using var server = new ServerRun();
            // ShowUrl and ShowUrlCurrent open the same page; what tells them apart is where the
            // back that follows each one lands.
            var run = server.Device(Manager + "tap 報表查詢\nwait 3000\ntap 社區網頁\nback\nback\ntap 社區公告\n"
                + "js Commoncs ShowUrl Mobile/GroupBuy.aspx\nback\njs Commoncs ShowUrlCurrent Mobile/GroupBuy.aspx\nback\n"
                + "tap 工務管理\nwait 3000\ntap 監視畫面\nitem listView1 0\ntap 攝影機資訊\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            var site = run.After("tap 社區網頁");
            Assert.Contains("#title \"社區網頁\"", site);
            Assert.Contains("GDAppList.aspx?no_comp=C01&proid=P_SITE&no_user=manager", site);
            // login is the server root the handler sits under; relative page paths are resolved
            // against it.
            string login = server.Url.Replace("Handler/Mobile2.ashx", "");
            Assert.Contains("WebView url=" + login + "Mobile/GroupBuy.aspx\n", run.After("js Commoncs ShowUrl "));
            // The third back, the one after ShowUrl, returns to the notice page, so the calling
            // page was kept.
            Assert.Contains("/Mobile/Notice.aspx?", run.After("back", 2));
            Assert.Contains("WebView url=" + login + "Mobile/GroupBuy.aspx\n", run.After("js Commoncs ShowUrlCurrent"));
            // The fourth back, after ShowUrlCurrent, lands on the menu, because that call closed
            // the page that made it.
            Assert.StartsWith("== MenuGrid ", run.After("back", 3));
            // the form's web part: the record's page, by its key
            var part = Regex.Match(run.After("item listView1 0"), "iHtmlView url=(\\S+)").Groups[1].Value;
            // The web part's address drops the "/login/" segment, and its keyvalues is the record
            // key NO_CAM='CAM01' URL-encoded, with %3D for = and %27 for the quote.
            Assert.Equal(login.Replace("/login/", "/") + "MyWebs/Spec/Link.ashx?TYPE=Mobile_HtmlView&proid=P_CCTV&pageid=Head&keyvalues=NO_CAM%3D%27CAM01%27", part);
            using (var http = new HttpClient())
            {
                Assert.Contains("<p>位置: 大廳</p>", http.GetStringAsync(part).Result);
            }
            var camera = run.After("tap 攝影機資訊");
            Assert.Contains("#title \"攝影機資訊\"", camera);
            Assert.Contains("WebView url=" + login + "Mobile/Cctv.aspx?cam=", camera);

            // a banner of C02 (the first phone's session taken over, terms agreed): its page, with no title of its own
            var ad = server.Device("type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap 確定\ntap \"C02 藍天大廈\"\ntap btnFinish\n"
                + "tap \"src=bitmap 64x32\"\nquit\n").After("tap \"src=");
            // Assert.True with the screen as its message prints the whole screen when the banner
            // page is not a CommonActivity.
            Assert.True(ad.StartsWith("== CommonActivity "), ad);
            // The banner of company C02 opens its AD.aspx page, carrying the company and the
            // banner's sequence number 1.
            Assert.Contains("WebView url=https://www.portal.example/login/Mobile/AD.aspx?no_comp=C02&seq=1", ad);
        }

        [Fact]
        public void TheFullScreenMapPageHasTheBridge_AndItsBackBarReturnsToTheForm()
        {
            using var server = new ServerRun();
            var run = server.Device(Manager + "tap 工務管理\nwait 3000\ntap 抄表作業\nitem listView1 0\ntap 全螢幕地圖\n"
                + "js Parameter DeviceHeight\ntap back\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);
            var map = run.After("tap 全螢幕地圖");
            // The full-screen map is a layout with id 7741 that holds only a back button above the
            // map's WebView, with the form's fields hidden.
            Assert.Contains("RelativeLayout #7741\n      Button bg=back\n    WebView url=" + server.Url.Replace("Handler/Mobile2.ashx", "Mobile/GoogleMap.html?l="), map);
            Assert.DoesNotContain("單號", map);
            // The device run reports a height of 1920, and the bridge passes that number through
            // as the answer to DeviceHeight.
            Assert.Contains("js returned: 1920", run.After("js Parameter DeviceHeight"));
            var form = run.After("tap back");
            Assert.Contains("TextView \"單號\"", form);
            // After the back tap the layout with the map is gone and the form's fields are back.
            Assert.DoesNotContain("#7741", form);
        }

        // A QR code of text, as a picture for the device's scanner.
        static string QrFile(string text)
        {
            // A 200x200 QR code whose pixels come back as a raw buffer, not as an image file.
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200 } };
            var pixels = writer.Write(text);
            string file = Path.Combine(Path.GetTempPath(), "talrevio-qr-" + Guid.NewGuid().ToString("N") + ".png");
            // The bitmap is given the buffer's own width and height with four bytes per pixel,
            // because the copy below moves the whole Pixels array into the bitmap's memory in one
            // step.
            var info = new SkiaSharp.SKImageInfo(pixels.Width, pixels.Height, SkiaSharp.SKColorType.Bgra8888);
            using (var bitmap = new SkiaSharp.SKBitmap(info))
            {
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                // The stream closes at the end of the block, before the path is returned, so the
                // PNG is fully written when the scanner reads it.
                using var stream = File.OpenWrite(file);
                bitmap.Encode(stream, SkiaSharp.SKEncodedImageFormat.Png, 100);
            }
            return file;
        }
    }
}
