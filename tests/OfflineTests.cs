// Job J24 against the server stand-in: a user whose company allows offline work downloads the programs of
// Mobile_OffLine, works with the network off from the local copies, and the watcher uploads on reconnecting.
using System;
using System.IO;
using SkiaSharp;
using Xunit;

namespace Tests
{
    public class OfflineTests : IDisposable
    {
        // the phone's data folder, kept between the runs of a test
        readonly string dir = Path.Combine(Path.GetTempPath(), "talrevio-offline-" + Guid.NewGuid().ToString("N"));

        // field / fd1234: YN_OFFLINE='Y' in C01; the first sign-in downloads, then the network goes off
        const string SignInAndDownload = "type et_No field\ntype et_psd fd1234\ntap SigninBtn\ntap \"C01 綠園社區\"\ntap 確定\n";
        // the watcher looks at the network every 10 s
        const string Reconnect = "net on\nwait 11000\n";

        // A picture the camera answers with.
        static string Photo(string dir)
        {
            string path = Path.Combine(dir, "shot.jpg");
            Directory.CreateDirectory(dir);
            using var bitmap = new SKBitmap(320, 240);
            bitmap.Erase(new SKColor(40, 140, 60));
            using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void DownloadWorkOfflineFromTheLocalCopy_ThenReconnectingUploadsTheNewAndEditedRecords()
        {
            using var server = new ServerRun();
            server.Sql("UPDATE Mobile_IntervalCheck SET YN_ACTIVE='N'");   // the home screen's 600 s poll keeps the device busy
            var run = server.Device(SignInAndDownload + "tap btnMenu\ntap 更新離線設定\ntap 確定\nnet off\nquit\n", dir);
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.Contains("離線數據下載成功", run.After("tap \"C01 綠園社區\""));
            Assert.Contains("離線數據下載成功", run.After("tap 更新離線設定"));

            // changed on the server after the download: the offline list still shows the local copy
            server.Sql("UPDATE ST1_REPAIR SET GN_DESC='伺服器改過' WHERE NO_REPAIR='R20240625001'");
            run = server.Device("wait 3000\ntap 報修單\n"
                + "tap 新增\ntype 說明 離線新增的報修\ntap 類別\ntap 水電\ntap btnSave\ntap 確定\n"
                + "tap R20240629001\ntype 說明 離線修改的報修\ntap btnSave\ntap 確定\n"
                + "back\nwait 3000\ntap 巡檢紀錄\ntap 新增\ntype 說明 離線巡檢\ntap 現場照片\ntap 拍照\nphoto " + Photo(dir) + "\n"
                + "tap btnSubmit\ntap btnSave\ntap 確定\nquit\n", dir);
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.Contains("] 報修單", run.First);   // the local menu: the program itself, not its group
            var list = run.After("tap 報修單");
            Assert.Contains("廚房水管漏水 44", list);
            Assert.DoesNotContain("伺服器改過", list);
            Assert.Contains("儲存成功", run.After("tap 確定", 0));
            Assert.True(run.After("tap btnSubmit").Contains("ImageView src=bitmap"), run.Report());
            Assert.Contains("儲存成功", run.After("tap 確定", 2));
            Assert.Equal("00", server.Scalar("SELECT COUNT(*) FROM ST1_REPAIR WHERE GN_DESC LIKE '離線%'")
                + server.Scalar("SELECT COUNT(*) FROM ST1_PATROL WHERE GN_DESC='離線巡檢'"));

            // the next start is still offline; the watcher uploads once the network is back
            run = server.Device(Reconnect + "quit\n", dir);
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.Contains("離線數據上傳完畢", run.After("wait 11000"));
            Assert.Equal("W|field", server.Scalar("SELECT NO_TYPE || '|' || NO_USER FROM ST1_REPAIR WHERE GN_DESC='離線新增的報修'"));
            Assert.Equal("離線修改的報修", server.Scalar("SELECT GN_DESC FROM ST1_REPAIR WHERE NO_REPAIR='R20240629001'"));
            // the photo taken offline went up with its record
            Assert.True("1" == server.Scalar("SELECT COUNT(*) FROM ST1_PATROL p JOIN SY0_UploadFile f ON f.GUID=p.GN_PHOTO WHERE p.GN_DESC='離線巡檢'"),
                server.Scalar("SELECT GN_PHOTO FROM ST1_PATROL WHERE GN_DESC='離線巡檢'") + run.Report());
        }

        [Fact]
        public void ASelectorPagesTheLocalCopy_TheNextPageFollowsTheRowsShown_ItsDependentTakesTheLocalDefault()
        {
            using var server = new ServerRun();
            server.Sql("UPDATE Mobile_IntervalCheck SET YN_ACTIVE='N'");   // the home screen's 600 s poll keeps the device busy
            server.Sql("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 10) "
                + "INSERT INTO ST1_REPAIRTYPE (NO_TYPE, NM_TYPE) SELECT printf('X%02d', i), printf('類別%02d', i) FROM n");
            server.Sql("UPDATE Mobile_FieldSettings SET ChangeBy='QT_COST' WHERE ProID='P_REPAIR' AND Field='NO_TYPE'");
            server.Sql("UPDATE Mobile_FieldSettings SET DefaultType='Sql', DefaultValue='SELECT 100' WHERE ProID='P_REPAIR' AND Field='QT_COST'");
            Assert.True(server.Device(SignInAndDownload + "net off\nquit\n", dir).ExitCode == 0);

            // 14 types offline: the first 10, then the other 4 after them
            var run = server.Device("wait 3000\ntap 報修單\ntap 新增\ntype 費用 5\ntap 類別\nscroll listView1\ntap 水電\nquit\n", dir);
            Assert.Contains("- [10] 類別06\n", run.After("tap 類別"));
            var more = run.After("scroll listView1");
            Assert.Contains("- [10] 類別06\n", more);
            Assert.Contains("- [14] 類別10\n", more);
            // the type's dependent cost is reset to its default as downloaded
            Assert.Contains("TextView \"費用\"\n        iNumberField \"100\"\n", run.After("tap 水電"));
        }

        [Fact]
        public void AQueuedCommandRunsAtTheNextSynchronisationOnly()
        {
            using var server = new ServerRun();
            server.Sql("UPDATE Mobile_IntervalCheck SET YN_ACTIVE='N'");   // the home screen's 600 s poll keeps the device busy
            var run = server.Device(SignInAndDownload + "net off\nquit\n", dir);
            Assert.True(run.ExitCode == 0, run.Report());

            // deleting a master-detail head offline queues the deletion of its lines
            run = server.Device("wait 3000\ntap 派工單\ntap R20240625001\ntap btnDelete\ntap 確定\n" + Reconnect + "quit\n", dir);
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.Contains("刪除成功", run.After("tap 確定"));
            Assert.Equal("0", server.Scalar("SELECT COUNT(*) FROM ST1_DISPATCH WHERE NO_REPAIR='R20240625001'"));
            // the head downloaded from the server is deleted there too
            Assert.Equal("0", server.Scalar("SELECT COUNT(*) FROM ST1_REPAIR WHERE NO_REPAIR='R20240625001'"));

            // a new line afterwards stays through the next synchronisations
            server.Sql("INSERT INTO ST1_DISPATCH (NO_REPAIR, NO_LINE, GN_ITEM) VALUES ('R20240625001', 1, '重新派工')");
            run = server.Device("net off\nwait 11000\n" + Reconnect + "quit\n", dir);
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.Contains("離線數據上傳完畢", run.After("wait 11000", 1));
            Assert.Equal("1", server.Scalar("SELECT COUNT(*) FROM ST1_DISPATCH WHERE NO_REPAIR='R20240625001'"));
        }
    }
}
