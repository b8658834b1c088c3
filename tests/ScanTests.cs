// Jobs J12, J13 and J20 against the server stand-in: the meter form (P_METER) with a QR field, an NFC card field,
// position fields (Map, Button, Address) and a pay code; the scanner reads PNG pictures made here with ZXing.Net.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using SkiaSharp;
using Xunit;

namespace Tests
{
    public class ScanTests
    {
        const string OpenMeters = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n"
            + "tap 工務管理\nwait 3000\ntap 抄表作業\n";

        // The lines under the label of a form field, up to the next field's row.
        static string Field(string screen, string label)
        {
            var m = Regex.Match(screen, "^ *TextView \"" + Regex.Escape(label) + "\"\n((?: {8,}.*\n)*)", RegexOptions.Multiline);
            Assert.True(m.Success, "no field " + label + " in\n" + screen);
            return m.Groups[1].Value;
        }

        // A PNG picture of a QR code holding text, or a blank one when text is null.
        static string Picture(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name + ".png");
            using var bitmap = new SKBitmap(200, 200);
            if (text == null)
            {
                bitmap.Erase(SKColors.White);
            }
            else
            {
                var writer = new ZXing.BarcodeWriterPixelData
                {
                    Format = ZXing.BarcodeFormat.QR_CODE,
                    Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200, Margin = 2 }
                };
                var pixels = writer.Write(text);
                Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), Math.Min(pixels.Pixels.Length, bitmap.ByteCount));
            }
            using var file = File.Create(path);
            bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            return path;
        }

        [Fact]
        public void J12_ScanFillsFieldAndRunsItsCommand_AddressAsksToOpen_NoCodeFails_NfcTagFillsFocusedField()
        {
            using var server = new ServerRun();
            string dir = Directory.CreateTempSubdirectory("talrevio-scan-").FullName;
            try
            {
                string page = server.Url.Replace("Handler/Mobile2.ashx", "Mobile/Notice.aspx");
                var run = server.Device(OpenMeters + "tap button3\n"
                    + "tap 錶號\nscan " + Picture(dir, "meter", "WM-A-3F") + "\n"
                    + "tap 錶號\nscan " + Picture(dir, "blank", null) + "\ntap 確定\n"
                    + "type 住戶\nnfc 04A2B3C4\nnfc 04A2B3C4D5E680\n"
                    + "type 住戶卡\nnfc 04:A2:B3:C4\ntap 確定\n"
                    + "tap 錶號\nscan " + Picture(dir, "url", page) + "\ntap 確定\nquit\n");
                Assert.True(run.ExitCode == 0, run.Report());

                // the code into the field, and its command brings the meter's last reading
                var scanned = run.After("scan", 0);
                Assert.Contains("iTextBox \"WM-A-3F\"", Field(scanned, "錶號"));
                Assert.Contains("iNumberField \"1310\"", Field(scanned, "上期度數"));
                // a picture with no code in it: a message, the field keeps its text
                var none = run.After("scan", 1);
                Assert.Contains("TextView \"定位失敗\"", none);
                Assert.Contains("iTextBox \"WM-A-3F\"", Field(none, "錶號"));

                // a tag on a field without ChangeBy: the reversed id as a 10-digit number
                Assert.Contains("iTextBox \"3300106756\"", Field(run.After("nfc", 0), "住戶"));
                // a tag of seven bytes: its longer number
                Assert.Contains("iTextBox \"36282602821493252\"", Field(run.After("nfc", 1), "住戶"));
                // on the card field: its dependent gets the card's household, the command runs, the card field empties
                var card = run.After("nfc", 2);
                Assert.Contains("iTextBox \"K003\"", Field(card, "住戶"));
                Assert.DoesNotContain("\"", Field(card, "住戶卡"));
                Assert.Contains("TextView \"已讀取 陳大同 的住戶卡\"", card);

                // an address asks to be opened, then opens in the web screen; the field keeps the meter's code
                var ask = run.After("scan", 2);
                Assert.Contains("TextView \"掃描結果是網址，是否開啟？\"", ask);
                var opened = run.After("tap 確定", 2);
                Assert.Contains("== CommonActivity", opened);
                Assert.Contains("WebView url=" + page, opened);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void J12_ATypedCodeRunsItsCommandWhenTheFieldIsLeft()
        {
            using var server = new ServerRun();
            server.Sql("UPDATE Mobile_FieldSettings SET FnType='Change' WHERE ProID='P_METER' AND Field='NO_QR'");
            var run = server.Device(OpenMeters + "tap button3\ntype 錶號 WM-A-3F\ntype 本期度數 1400\nquit\n");
            Assert.DoesNotContain("\"", Field(run.After("type 錶號"), "上期度數"));
            Assert.Contains("iNumberField \"1310\"", Field(run.After("type 本期度數"), "上期度數"));
        }

        [Fact]
        public void J13_GpsPositionIntoMapField_AddressFromServer_LocationOffPromptsAndResumes_FullScreenMap()
        {
            using var server = new ServerRun();
            var run = server.Device(OpenMeters + "tap button3\n"
                + "gps off\ntap 定位\ntap 確定\ngps 25.0351 121.5680\ngps on\n"
                + "tap 定位\ntap 全螢幕地圖\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());

            // location off: the prompt, then the settings screen is asked for; nothing is filled
            var off = run.After("tap 定位", 0);
            Assert.Contains("TextView \"Please Open GPS\"", off);
            Assert.Contains("** open: android.settings.LOCATION_SOURCE_SETTINGS", run.After("tap 確定", 0));
            Assert.DoesNotContain("url=", Field(run.After("gps 25"), "位置"));
            Assert.DoesNotContain("\"", Field(run.After("gps 25"), "地址"));

            // turned on: the address field gets the server's address of the position (B棟 is nearest)
            Assert.Contains("iTextBox \"台北市信義區綠園路9號 (B棟 15m)\"", Field(run.After("gps on"), "地址"));
            // the button copies the position into the map field, which shows it on the server's map page
            var map = Field(run.After("tap 定位", 1), "位置");
            Assert.Contains("WebView url=" + server.Url.Replace("Handler/Mobile2.ashx", "Mobile/GoogleMap.html?l=25.0351,121.568"), map);
            // the command opens the same page full screen
            var full = run.After("tap 全螢幕地圖");
            Assert.Matches(@"RelativeLayout #7741\n.*\n *WebView url=\S+/Mobile/GoogleMap\.html\?l=25\.0351,121\.568", full);
        }

        [Fact]
        public void J20_PayCodeShowsTitlesCodesInBarcodeFontAndMemo_PaidRecordHasNone()
        {
            using var server = new ServerRun();
            var run = server.Device(OpenMeters + "tap M20240601001\ntap 繳費條碼\nback\nback\ntap M20240501001\ntap 繳費條碼\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());

            var code = run.After("tap 繳費條碼", 0);
            Assert.Contains("== CommonActivity \"繳費條碼\"", code);
            Assert.Contains("  TextView \"繳費單號\"\n  TextView \"M20240601001\" font=IDAutomationHC39M_0.ttf\n"
                + "  TextView \"應繳金額 300 元\"\n  TextView \"*300*\" font=IDAutomationHC39M_0.ttf\n", code);
            Assert.Contains("TextView \"錶號 WM-A-3F\n請於超商出示條碼繳費\"".Replace("\n", "\\n"), code);

            // a paid reading has no row: the screen closes at once, the form stays
            var paid = run.After("tap 繳費條碼", 1);
            Assert.Contains("== EditActivity1", paid);
            Assert.DoesNotContain("繳費單號", paid);
        }

        // Handler/Common.aspx Location: the nearest building with a position and its distance; nothing for a position
        // that is not two numbers or when no building has one; another method is not served.
        [Fact]
        public void Location_NearestBuildingOrNothing_OtherMethodNotFound()
        {
            using var server = new ServerRun();
            using var http = new System.Net.Http.HttpClient();
            string common = server.Url.Replace("Mobile2.ashx", "Common.aspx");
            string Get(string query) => http.GetStringAsync(common + query).Result;

            Assert.Equal("台北市信義區綠園路1號 (A棟 0m)", Get("?method=Location&lng=121.5654&lat=25.0330"));
            Assert.Equal("台北市信義區綠園路9號 (B棟 15m)", Get("?method=Location&lng=121.5680&lat=25.0351"));
            Assert.Equal(string.Empty, Get("?method=Location&lng=121.5680&lat=north"));
            server.Sql("UPDATE ST1_BUDM SET GN_LAT = NULL");
            Assert.Equal(string.Empty, Get("?method=Location&lng=121.5654&lat=25.0330"));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, http.GetAsync(common + "?method=Weather").Result.StatusCode);
        }
    }
}
