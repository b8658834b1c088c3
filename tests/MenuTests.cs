// Jobs J3, J4, J23 against the server stand-in: the home screen's tiles, sub-menus, badges, banners and
// approval tile, favourites, and the user menu; then the branches they rest on.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test starts its own ServerRun and drives a simulated device with a script of
    /// newline-separated commands, then searches the text that After returns for a given command of
    /// that script.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Signs in as manager with password mg1234 and picks company C01; each \n ends one device
        /// command, and a quoted tap names an item by its full label.
        /// </summary>
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        const string Resident = "type et_No resident\ntype et_psd rs1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";

        /// <summary>
        /// Counts literal, non-overlapping matches: Regex.Escape makes part match as plain text, so
        /// Count("aaa", "aa") is 1, and two "Button bg=dot" lines count 2.
        /// </summary>
        static int Count(string text, string part)
        {
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        [Fact]
        public void J3_TheMenuShowsTilesBadgesAndBanners_AGroupOpensItsPrograms_AndEachKindOpensItsScreen()
        {
            using var server = new ServerRun();
            // The backs are counted from 0 in the order typed: 0 leaves the dispatch list, 1 the
            // group, 2 the notices, 3 the committee site, 4 the flow screen, and 5 is pressed on
            // the home screen itself.
            var run = server.Device(Manager + "tap 工務管理\nwait 3000\ntap 派工單\nback\nback\ntap 社區公告\nback\n"
                + "tap 管委會網站\nback\ntap Flow\nback\nback\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            var root = run.After("tap \"C01");
            // A tile prints as "- [index] label | badge"; one without a count has no "|" part, as
            // 管委會網站 shows.
            Assert.Contains("- [0] Flow | 1\n", root);
            Assert.Contains("- [1] 住戶服務 | 1\n", root);
            Assert.Contains("- [4] 社區公告 | 3\n", root);
            Assert.Contains("- [5] 管委會網站\n", root);

            var group = run.After("tap 工務管理");
            Assert.Contains("#tv_Title \"工務管理\"", group);
            Assert.Contains("GridView #GridView2", group);
            Assert.Contains("- [5] 報修相簿", group);
            // The dispatch tile opens the record list, whose first row is the newest request.
            Assert.StartsWith("== ListViewActivity1 ", run.After("tap 派工單"));
            Assert.Contains("R20240629001", run.After("tap 派工單"));
            // back on the group: the tile opened has no badge (its count is 0)
            Assert.Contains("- [0] 派工單\n", run.After("back", 0));
            Assert.Contains("GridView #GridView1", run.After("back", 1));

            // The notices tile opens a web page whose address carries the program id P_NOTICE.
            Assert.Contains("/login/Mobile/Notice.aspx?ProID=P_NOTICE&ud=", run.After("tap 社區公告"));
            // The committee tile opens a WebView on the server's own host, with the handler path
            // replaced by Mobile/Committee.aspx.
            Assert.Contains("WebView url=" + server.Url.Replace("Handler/Mobile2.ashx", "Mobile/Committee.aspx"), run.After("tap 管委會網站"));
            var flow = run.After("tap Flow");
            Assert.StartsWith("== FlowActivity ", flow);
            Assert.Contains("林小美 | 流程名稱: | 報修費用核准 R20240105001", flow);
            // Returning from the flow screen shows the home tiles again, with the Flow badge still
            // 1.
            Assert.Contains("- [0] Flow | 1\n", run.After("back", 4));
            Assert.Contains("確定要離開程式嗎？", run.After("back", 5));
        }

        [Fact]
        public void J4_AProgramMarkedAsFavouriteComesFirst_AndUnmarkedLeaves()
        {
            using var server = new ServerRun();
            // A unique folder keeps the device's stored state across the three Device calls, so
            // the second and third runs start signed in at the home screen.
            string data = Path.Combine(Path.GetTempPath(), "talrevio-j4-" + Guid.NewGuid().ToString("N"));
            try
            {
                // A long press on textView1 in the repair list opens a menu holding 收藏.
                var run = server.Device(Manager + "tap 住戶服務\nwait 3000\ntap 報修單\nlong textView1\ntap 收藏\nback\nquit\n", data);
                Assert.Contains("- 收藏", run.After("long textView1"));

                // Once marked, the menu item reads ★收藏 and tapping it unmarks; First is the home
                // screen, where the favourite is now tile 0 and Flow moves to 1.
                var again = server.Device("tap 報修單\nlong textView1\ntap ★收藏\nback\nquit\n", data);
                Assert.Contains("- [0] 報修單\n", again.First);
                Assert.Contains("- [1] Flow | 1\n", again.First);
                Assert.StartsWith("== ListViewActivity1 ", again.After("tap 報修單"));

                // After unmarking, the next start shows the tiles in their usual order with no
                // repair tile.
                var third = server.Device("quit\n", data);
                Assert.Contains("- [0] Flow | 1\n", third.First);
                Assert.DoesNotContain("報修單", third.First);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void J23_PasswordRefusesAWrongOneAndAMismatch_ThenChanges_AndSigningOutAndInTakesTheNewOne()
        {
            using var server = new ServerRun();
            // Three save attempts follow: a wrong old password, then the right one with a
            // confirmation (pw567) that differs, then only the confirmation retyped. Then
            // sign-out, a sign-in with the old password, 確定 to close its refusal, and a retry with
            // only the password retyped.
            var run = server.Device(Manager + "tap btnMenu\ntap 卡號條碼\ntap 確定\ntap btnMenu\ntap 修改密碼\n"
                + "type 原密碼: nope\ntype 新密碼: pw5678\ntype 確認新密碼: pw5678\ntap iDialog_b1\ntap 確定\n"
                + "type 原密碼: mg1234\ntype 確認新密碼: pw567\ntap iDialog_b1\ntap 確定\n"
                + "type 確認新密碼: pw5678\ntap iDialog_b1\ntap 確定\n"
                + "tap btnMenu\ntap 登出\ntap 確定\ntype et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap 確定\n"
                + "type et_psd pw5678\ntap SigninBtn\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);
            // The manager's card screen shows "Not Code!" where the resident's shows a card
            // number.
            Assert.Contains("TextView \"Not Code!\"", run.After("tap 卡號條碼"));

            var wrong = run.After("tap iDialog_b1", 0);
            Assert.Contains("TextView \"原密碼錯誤\"", wrong);
            // After a wrong old password, that field comes back empty.
            Assert.Contains("TextView \"原密碼:\"\n        EditText\n", wrong);
            Assert.Contains("TextView \"兩次輸入的新密碼不一致\"", run.After("tap iDialog_b1", 1));
            Assert.Contains("TextView \"密碼修改成功\"", run.After("tap iDialog_b1", 2));
            // The 確定 taps count from 0: the one after the card screen, then one for each of the
            // three save results; after index 3 no dialog is left.
            Assert.DoesNotContain("-- dialog", run.After("tap 確定", 3));

            // Index 4 confirms sign-out and lands on the sign-in screen.
            Assert.StartsWith("== Activity1 ", run.After("tap 確定", 4));
            // SigninBtn 0 is the first sign-in, 1 uses the old password and is refused, and 2 uses
            // the new one and reaches the company choice.
            Assert.Contains("帳號或密碼錯誤", run.After("tap SigninBtn", 1));
            Assert.StartsWith("== CommonActivity \"選擇公司\"", run.After("tap SigninBtn", 2));
        }

        [Fact]
        public void AResidentSeesOnlyPermittedTiles_AndTheUserMenuInformsTurnsShowsTheCardAndSettings()
        {
            using var server = new ServerRun();
            // The btnMenu taps count from 0: 0 opens the menu first, 1 comes before the
            // orientation item, and 2 shows the orientation it switched to.
            var run = server.Device(Resident + "tap btnMenu\ntap \"使用者:林小美\"\ntap btnMenu\ntap \"螢幕方向:直向\"\ntap btnMenu\n"
                + "tap 卡號條碼\nback\ntap btnMenu\ntap 隱私權政策\ntap btnMenu\ntap 個人設定\n"
                + "js ChanegSetting KeepScreenOn false\njs GetSettings\njs Return\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            var root = run.After("tap \"C01");
            // Without Flow and 工務管理, the resident's tiles are numbered from 0 again.
            Assert.Contains("- [0] 住戶服務 | 1\n", root);
            Assert.Contains("- [1] 社區公告 | 3\n", root);
            Assert.Contains("- [2] 管委會網站\n", root);
            Assert.DoesNotContain("Flow", root);
            Assert.DoesNotContain("工務管理", root);

            var menu = run.After("tap btnMenu", 0);
            // The menu lists the user, version and density as information lines nested under it.
            Assert.Contains("- 使用者:林小美\n  - 版本:1.0\n  - Density:", menu);
            Assert.Contains("- 螢幕方向:直向\n  - 登出", menu);
            // an information item does nothing
            Assert.StartsWith("== MenuGrid ", run.After("tap \"使用者"));
            Assert.DoesNotContain("-- dialog", run.After("tap \"使用者"));
            Assert.Contains("- 螢幕方向:橫向", run.After("tap btnMenu", 2));

            // The resident's card screen shows the card number itself.
            Assert.Contains("#container\n      TextView \"0012345678\"", run.After("tap 卡號條碼"));
            Assert.Contains("** open: https://www.portal.example/login/PrivacyPolicy.html", run.After("tap 隱私權政策"));
            Assert.Contains("/login/Template/MobileUserSettings.html", run.After("tap 個人設定"));
            // After ChanegSetting, GetSettings returns KeepScreenOn as "false", while
            // IsShowBackground stays "true".
            Assert.Contains("js returned: {\"IsShowBackground\":\"true\",\"KeepScreenOn\":\"false\"}", run.After("js GetSettings"));
            Assert.StartsWith("== MenuGrid ", run.After("js Return"));
        }

        [Fact]
        public void ASubMenuEmptiedMeanwhileShowsNothingAndCloses_AndALostSessionSignsOut()
        {
            using var server = new ServerRun();
            // Opening the notices takes the report programs from the manager; opening the repairs ends his session.
            server.Sql("CREATE TRIGGER t1 AFTER INSERT ON SY0_LOG WHEN NEW.ProID='P_NOTICE' BEGIN "
                + "DELETE FROM Mobile_Permission WHERE ProID IN (SELECT MenuID FROM Mobile_Menu WHERE ParentID='G_REPORT'); END");
            server.Sql("CREATE TRIGGER t2 AFTER INSERT ON SY0_LOG WHEN NEW.ProID='P_REPAIR' BEGIN DELETE FROM Mobile_Session; END");
            // The first 工務管理 tap comes before either trigger fires; the second (index 1) comes
            // after 報修單 has logged P_REPAIR and the sessions are gone.
            var run = server.Device(Manager + "tap 工務管理\ntap btnReturn\ntap 社區公告\nback\ntap 報表查詢\ntap btnReturn\n"
                + "tap 住戶服務\nwait 3000\ntap 報修單\nback\ntap btnReturn\ntap 工務管理\ntap 確定\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());

            // With its programs' permissions deleted, 報表查詢 still opens with its title and an empty
            // GridView2, with no rows and no dialog.
            var empty = run.After("tap 報表查詢");
            Assert.Contains("#tv_Title \"報表查詢\"", empty);
            Assert.Contains("GridView #GridView2\n", empty);
            Assert.DoesNotContain("- [", empty);
            Assert.DoesNotContain("-- dialog", empty);

            Assert.Contains("此帳號已在其他裝置登入，請重新登入", run.After("tap 工務管理", 1));
            Assert.StartsWith("== Activity1 ", run.After("tap 確定"));
        }

        [Fact]
        public void EveryErrorIsKeptInTheErrorLog_NotOnlyTheLast()
        {
            using var server = new ServerRun();
            // two tiles whose colour lacks its alpha part cannot be drawn
            server.Sql("UPDATE Mobile_Menu SET BackgroundColor='200,36,72' WHERE MenuID IN ('G_WORK','G_REPORT')");
            string data = Path.Combine(Path.GetTempPath(), "talrevio-j3-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Signing in and quitting is enough, since drawing the home tiles is what fails.
                server.Device(Manager + "quit\n", data);
                var log = File.ReadAllText(Path.Combine(data, "sdcard", "data", "com.talrevio.app", "error.txt"));
                // At least 2, one for each badly coloured tile, so the log keeps both errors and
                // not just the last.
                Assert.True(Count(log, "IndexOutOfRangeException") >= 2, log);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void ABadgeCountedAtAWebAddressIsAskedThereAgainOnReturn()
        {
            using var server = new ServerRun();
            // a web service that counts 5
            var builder = WebApplication.CreateSlimBuilder();
            // Port 0 lets the system pick a free loopback port.
            builder.WebHost.ConfigureKestrel(k => k.Listen(System.Net.IPAddress.Loopback, 0));
            using var counter = builder.Build();
            // Run adds a final handler that answers every request with "5"; Start begins listening
            // without blocking the test.
            counter.Run(ctx => ctx.Response.WriteAsync("5"));
            counter.Start();
            // With Count NULL, the tile's badge can only come from CountSql, here the counter's
            // address with "count" appended.
            server.Sql("UPDATE Mobile_Menu SET Count=NULL, CountSql='" + TalreVio.Server.Program.Address(counter) + "count' WHERE MenuID='G_WORK'");

            var run = server.Device(Manager + "tap 工務管理\ntap btnReturn\nquit\n");
            Assert.Contains("- [2] 工務管理 | 5\n", run.After("tap \"C01"));
            // The same badge after btnReturn shows the address was asked again on return.
            Assert.Contains("- [2] 工務管理 | 5\n", run.After("tap btnReturn"));
        }

        [Fact]
        public void TheCompanysBannersShowAboveTheTiles_AndOneWhoseFileIsGoneIsLeftOut()
        {
            using var server = new ServerRun();
            // Sign-in for company C02 ends with btnFinish, and the screen after it holds the
            // banners.
            const string c02 = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C02 藍天大廈\"\ntap btnFinish\nquit\n";
            var both = server.Device(c02).After("tap btnFinish");
            Assert.Contains("ViewPager\n        ImageView src=bitmap", both);
            // Each banner adds one dot button, so two banners give 2.
            Assert.Equal(2, Count(both, "Button bg=dot"));
            Assert.DoesNotContain("#iv_GridLogo", both);

            // a new phone (nothing kept), terms agreed, the first phone's session taken over
            server.Sql("DELETE FROM SY0_UploadFile WHERE GUID='9d3c2a10-5e4f-4b6a-8c1d-2f0e7a5b0a01'");
            // No data folder is passed, so this device starts with nothing kept.
            var one = server.Device("type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap 確定\ntap \"C02 藍天大廈\"\nquit\n").After("tap \"C02");
            Assert.Contains("ViewPager\n        ImageView src=bitmap", one);
            // With one banner's file row deleted, only one dot button is left.
            Assert.Equal(1, Count(one, "Button bg=dot"));
        }
    }
}
