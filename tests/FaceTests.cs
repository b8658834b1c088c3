// Job J14 against the server stand-in: a face enrolled from the settings page, then verified (本人打卡, its command
// fills the form) and identified (辨識人員, Mode FindSimilar) on the 人臉打卡 form (P_CHECKIN); then the rules they
// rest on (no face of one's own, no face list yet, a cancelled camera, enrolling again).
using System;
using System.IO;
using System.Text.RegularExpressions;
using SkiaSharp;
using Xunit;

namespace Tests
{
    public class FaceTests
    {
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        const string Resident = "type et_No resident\ntype et_psd rs1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        const string Settings = "tap btnMenu\ntap 個人設定\n";
        // the form's tile is in the 工務管理 group; the menu takes a second tap only after 3 s
        const string OpenForm = "js Return\ntap 工務管理\nwait 3000\ntap 人臉打卡\ntap button3\n";

        // Pictures in a temp folder: two faces, each also with a few pixels changed (as JPEG), and a third face.
        sealed class Pictures : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "talrevio-face-" + Guid.NewGuid().ToString("N"));
            public string A, A2, B, B2, C;

            public Pictures()
            {
                Directory.CreateDirectory(Dir);
                A = Draw("a.png", 0, false);
                A2 = Draw("a2.jpg", 0, true);
                B = Draw("b.png", 1, false);
                B2 = Draw("b2.jpg", 1, true);
                C = Draw("c.png", 2, false);
            }

            string Draw(string name, int face, bool touched)
            {
                using var bitmap = new SKBitmap(64, 64);
                using (var canvas = new SKCanvas(bitmap))
                using (var paint = new SKPaint { IsAntialias = false })
                {
                    canvas.Clear(face == 1 ? new SKColor(235, 230, 220) : new SKColor(30, 40, 50));
                    paint.Color = face == 1 ? new SKColor(60, 40, 30) : new SKColor(225, 190, 160);
                    if (face == 2) canvas.DrawRect(0, 0, 32, 64, paint);
                    else canvas.DrawOval(32, 34, 20 + face * 6, 26 - face * 4, paint);
                    paint.Color = SKColors.Black;
                    canvas.DrawCircle(24, 28, 3, paint);
                    canvas.DrawCircle(40, 28, 3, paint);
                }
                if (touched)
                {
                    for (int i = 0; i < 5; i++) bitmap.SetPixel(10 + i * 9, 50 - i * 7, SKColors.Red);
                }
                string path = Path.Combine(Dir, name);
                using var data = bitmap.Encode(name.EndsWith(".png") ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90);
                File.WriteAllBytes(path, data.ToArray());
                return path;
            }

            public void Dispose()
            {
                Directory.Delete(Dir, true);
            }
        }

        // The line of the control beside the label in a form screen.
        static string Field(string screen, string label)
        {
            var m = Regex.Match(screen, "^ *TextView \"" + Regex.Escape(label) + "\"\n *(.*)$", RegexOptions.Multiline);
            Assert.True(m.Success, "no field " + label + " in\n" + screen);
            return m.Groups[1].Value;
        }

        [Fact]
        public void J14_EnrolFromSettings_VerifyRefusesAnotherFaceAndRunsTheCommandForOnesOwn_IdentifyFillsTheMatchedUser()
        {
            using var pictures = new Pictures();
            using var server = new ServerRun();
            var resident = server.Device(Resident + Settings + "js SetFace\nphoto " + pictures.A + "\nwait 500\nquit\n");
            Assert.True(resident.ExitCode == 0, resident.Report());
            Assert.StartsWith("== FaceActivity ", resident.After("js SetFace"));
            Assert.Contains("?? waiting for photo: camera: picture to ", resident.After("js SetFace"));

            var run = server.Device(Manager + Settings + "js SetFace\nphoto " + pictures.B + "\nwait 500\n" + OpenForm
                + "tap 本人打卡\nphoto " + pictures.A2 + "\nwait 1500\ntap 確定\n"
                + "tap 本人打卡\nphoto " + pictures.B2 + "\nwait 1500\n"
                + "tap 辨識人員\nphoto " + pictures.A2 + "\nwait 1500\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);
            Assert.StartsWith("== UserSettings ", run.After("photo", 0));

            // someone else's face: refused, the command does not run
            var refused = run.After("wait 1500", 0);
            Assert.Contains("TextView \"驗證失敗,請重試!\"", refused);
            Assert.Equal("iTextBox", Field(refused, "人員"));
            // one's own face, a few pixels changed: the command fills the signed-in user
            var verified = run.After("wait 1500", 1);
            Assert.DoesNotContain("-- dialog", verified);
            Assert.Equal("iTextBox \"manager\"", Field(verified, "人員"));
            Assert.Equal("iTextBox \"王大明\"", Field(verified, "姓名"));
            // identify: the best of the company's faces, its user's columns per the "fields" map
            var identified = run.After("wait 1500", 2);
            Assert.DoesNotContain("-- dialog", identified);
            Assert.Equal("iTextBox \"resident\"", Field(identified, "人員"));
            Assert.Equal("iTextBox \"林小美\"", Field(identified, "姓名"));
        }

        [Fact]
        public void WithoutAFaceListIdentifyFindsNobody_ACancelledCameraAnswersNothing_AndAUserWithoutAFaceIsRefused()
        {
            using var pictures = new Pictures();
            using var server = new ServerRun();
            var run = server.Device(Manager + Settings + OpenForm + "tap 本人打卡\nback\nwait 1500\n"
                + "tap 辨識人員\nphoto " + pictures.A + "\nwait 1500\ntap 確定\n"
                + "tap 本人打卡\nphoto " + pictures.A + "\nwait 1500\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            var cancelled = run.After("wait 1500", 0);
            Assert.StartsWith("== EditActivity1 ", cancelled);
            Assert.DoesNotContain("-- dialog", cancelled);
            // only the identify button answers its photo: the company has no face list yet
            var nobody = run.After("wait 1500", 1);
            Assert.Contains("TextView \"沒有找到人臉數據,請重試!\"", nobody);
            Assert.DoesNotContain("驗證失敗", nobody);
            Assert.Equal("iTextBox", Field(nobody, "人員"));
            var refused = run.After("wait 1500", 2);
            Assert.Contains("TextView \"驗證失敗,請重試!\"", refused);
            Assert.Equal("iTextBox", Field(refused, "人員"));
        }

        [Fact]
        public void EnrollingAgainAsksFirst_CancelKeepsTheOldFace_ConfirmReplacesIt()
        {
            using var pictures = new Pictures();
            using var server = new ServerRun();
            var run = server.Device(Manager + Settings + "js SetFace\nphoto " + pictures.A + "\nwait 500\n"
                + "js SetFace\ntap 取消\njs SetFace\ntap 確定\nphoto " + pictures.C + "\nwait 500\n" + OpenForm
                + "tap 本人打卡\nphoto " + pictures.A2 + "\nwait 1500\ntap 確定\n"
                + "tap 本人打卡\nphoto " + pictures.C + "\nwait 1500\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            Assert.Contains("人臉數據已存在，確定覆蓋嗎？", run.After("js SetFace", 1));
            Assert.StartsWith("== UserSettings ", run.After("tap 取消"));
            Assert.DoesNotContain("waiting for photo", run.After("tap 取消"));
            Assert.StartsWith("== FaceActivity ", run.After("tap 確定", 0));

            // the old face no longer verifies, the new one does
            var old = run.After("wait 1500", 0);
            Assert.Contains("TextView \"驗證失敗,請重試!\"", old);
            Assert.Equal("iTextBox", Field(old, "人員"));
            var replaced = run.After("wait 1500", 1);
            Assert.DoesNotContain("-- dialog", replaced);
            Assert.Equal("iTextBox \"manager\"", Field(replaced, "人員"));

            // the service's list emptied (nothing similar found): refused too
            server.Sql("DELETE FROM FaceApi_Face");
            var emptied = server.Device(Manager.Replace("SigninBtn", "SigninBtn\ntap 確定") + OpenForm.Replace("js Return\n", "")
                + "tap 本人打卡\nphoto " + pictures.C + "\nwait 1500\nquit\n");
            Assert.Contains("TextView \"驗證失敗,請重試!\"", emptied.After("wait 1500"));
        }
    }
}
