// Jobs J25 and J26 against the server stand-in: push notifications, the token, the launcher badge, the instructions the
// home screen polls the server for (Mobile_IntervalCheck) and the update offer (Mobile_AppVersion).
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class NotificationTests
    {
        const string SignIn = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";

        /// <summary>
        /// Gives the test a fresh, unique folder and deletes it afterwards, even when the test
        /// throws; the Exists check skips the delete when nothing was written there.
        /// </summary>
        static void WithData(Action<string> test)
        {
            string data = Path.Combine(Path.GetTempPath(), "talrevio-j25-" + Guid.NewGuid().ToString("N"));
            try
            {
                test(data);
            }
            finally
            {
                if (Directory.Exists(data)) Directory.Delete(data, true);
            }
        }

        // Only the instruction of that type is active (none: type "").
        static void Instruct(ServerRun server, string type)
        {
            // Sets YN_ACTIVE to 'Y' on rows whose type equals the given text and 'N' on every
            // other row, so Instruct(server, "4") leaves only the type-4 rows active.
            server.Sql("UPDATE Mobile_IntervalCheck SET YN_ACTIVE=CASE WHEN type='" + type + "' THEN 'Y' ELSE 'N' END");
        }

        [Fact]
        public void PushShowsANotification_TappingItOpensTheApp_TheTokenIsStored_AndTheBadgeIsBroadcast()
        {
            using var server = new ServerRun();
            WithData(data =>
            {
                // The script opens 住戶服務, receives a push titled 停水通知 with the text 今晚停水, then taps
                // that notification.
                var run = server.Device(SignIn + "tap 住戶服務\npush 停水通知 今晚停水\nnotification 停水通知\nquit\n", data);
                Assert.True(run.ExitCode == 0, run.Report());
                Assert.DoesNotContain("!! ", run.Output);
                // The first home screen broadcasts a launcher badge of 0.
                Assert.Contains("** broadcast: android.intent.action.BADGE_COUNT_UPDATE badge_count=0 badge_count_package_name=com.talrevio.app",
                    run.After("tap \"C01"));
                Assert.Contains("#tv_Title \"住戶服務\"", run.After("tap 住戶服務"));
                Assert.Contains("** notification: 停水通知: 今晚停水", run.After("push"));
                // the tap goes through Push to the start screen, which opens the home menu again
                var tapped = run.After("notification");
                Assert.StartsWith("== MenuGrid ", tapped);
                Assert.Contains("#tv_Title \"綠園社區\"", tapped);

                // the badge counts 1 more when the phone's token is in USERS.REGID
                server.Sql("UPDATE SY0_USERD3 SET Badge = 4 + (SELECT COUNT(*) FROM USERS WHERE USERID='manager' AND REGID LIKE 'fcm:%') "
                    + "WHERE NO_USER='manager'");
                // The same folder starts the device signed in, so the first screen's broadcast
                // shows the badge.
                var again = server.Device("quit\n", data);
                Assert.Contains("BADGE_COUNT_UPDATE badge_count=5 ", again.First);
            });
        }

        [Fact]
        public void EachInstructionFromTheServersTableIsFollowed_OnlyWhileActive()
        {
            using var server = new ServerRun();
            WithData(data =>
            {
                var quiet = server.Device(SignIn + "quit\n", data);
                // Before any Instruct call, the home screen shows no dialog.
                Assert.DoesNotContain("-- dialog", quiet.After("tap \"C01"));

                Instruct(server, "3");
                // Each later start reuses the folder, so First is the screen the active
                // instruction leads to: a message on the home screen for 3, the record list for 4,
                // and the settings page for 5.
                var message = server.Device("quit\n", data).First;
                Assert.StartsWith("== MenuGrid ", message);
                Assert.Contains("TextView \"今晚22:00停水，請預先儲水\"", message);

                Instruct(server, "4");
                Assert.StartsWith("== ListViewActivity1 ", server.Device("quit\n", data).First);

                Instruct(server, "5");
                var page = server.Device("quit\n", data).First;
                // The server's port differs per run, hence \d+.
                Assert.Matches("WebView url=http://127\\.0\\.0\\.1:\\d+/login/Template/MobileUserSettings\\.html", page);

                // sign-out: the stored user is gone, so a start without the instruction asks again
                Instruct(server, "1");
                // Type 1 signs the user out, and the start ends on the sign-in screen.
                Assert.StartsWith("== Activity1 ", server.Device("quit\n", data).First);
                Instruct(server, "");
                // With no instruction active, the start stays on the sign-in screen, because the
                // stored user is gone.
                Assert.StartsWith("== Activity1 ", server.Device("quit\n", data).First);
            });
        }

        [Fact]
        public void AnUpdateOfferDownloadsTheNewerPackageForTheInstaller_NoOfferWhenTheKeptVersionIsNotNewer()
        {
            using var server = new ServerRun();
            WithData(data =>
            {
                // Type 2 makes the home screen offer the update.
                Instruct(server, "2");
                var run = server.Device(SignIn + "tap 確定\nquit\n", data);
                Assert.True(run.ExitCode == 0, run.Report());
                var home = run.After("tap \"C01");
                Assert.Contains("TextView \"有新版本，請更新\"", home);
                // Captures the local path of the downloaded package, which group 1 passes to
                // FileInfo.
                var installer = new System.Text.RegularExpressions.Regex(
                    "\\*\\* open: file://(\\S+/download/TalreVio_1\\.1\\.apk) application/vnd\\.android\\.package-archive");
                var opened = installer.Match(run.After("tap 確定"));
                Assert.True(opened.Success, run.Report());
                // The package must have been written with some content.
                Assert.True(new FileInfo(opened.Groups[1].Value).Length > 0);

                // With the offered version set to 1.0, the next start shows no dialog and opens
                // nothing.
                server.Sql("UPDATE Mobile_AppVersion SET VersionName='1.0'");
                var current = server.Device("quit\n", data).First;
                Assert.DoesNotContain("-- dialog", current);
                Assert.DoesNotContain("** open:", current);

                // a package the server cannot send: the download dialog closes and says why
                server.Sql("UPDATE Mobile_AppVersion SET VersionName='1.2', GUID='gone'; UPDATE SY0_UploadFile SET GUID='gone' WHERE FileName='TalreVio_1.1.apk'");
                // Only the tap that accepts the offer is checked.
                var failed = server.Device("tap 確定\nquit\n", data).After("tap 確定");
                Assert.DoesNotContain("開始下載", failed);
                // The download dialog is gone, and the server's 404 reason is shown instead.
                Assert.Contains("(404) Not Found", failed);
            });
        }
    }
}
