// Job J2 against the server stand-in: choose a company (search, terms), switch it from the menu, switch the data database.
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class CompanyTests
    {
        /// <summary>
        /// Signs in as the manager by filling both fields and tapping SigninBtn; every test starts
        /// its script with this, and some repeat it mid-script to sign in again.
        /// </summary>
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\n";

        /// <summary>
        /// Only builds a unique path under the temp folder and does not create it; a test passes it
        /// so a later device run can reuse the same data folder.
        /// </summary>
        static string NewData()
        {
            return Path.Combine(Path.GetTempPath(), "talrevio-j2-" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void BothCompaniesAreListed_TheSearchFiltersThem_AndTheChosenOneOpensWithItsImages()
        {
            using var server = new ServerRun();
            string data = NewData();
            try
            {
                // Runs three searches after sign-in: "藍天" should keep only C02, "xyz" should keep
                // nothing, and "綠" should keep only C01; then it picks C01 from the list.
                var run = server.Device(Manager + "type 20003 藍天\ntap button_selector\ntype 20003 xyz\ntap button_selector\n"
                    + "type 20003 綠\ntap button_selector\ntap \"C01 綠園社區\"\nquit\n", data);
                Assert.True(run.ExitCode == 0, run.Report());
                Assert.DoesNotContain("!! ", run.Output);
                // The output after sign-in is the unfiltered company list, listed before any
                // search.
                var list = run.After("tap SigninBtn");
                Assert.Contains("- [0] C01 綠園社區", list);
                Assert.Contains("- [1] C02 藍天大廈", list);
                // Index n picks the n-th "tap button_selector" line, so 0, 1 and 2 are the results
                // of the three searches in script order.
                var found = run.After("tap button_selector", 0);
                Assert.Contains("- [0] C02 藍天大廈", found);
                Assert.DoesNotContain("C01 綠園社區", found);
                Assert.DoesNotContain("- [0]", run.After("tap button_selector", 1));
                Assert.Contains("- [0] C01 綠園社區", run.After("tap button_selector", 2));

                // The prefix `tap "C01` matches the line that chooses the company, so this is the
                // first screen after choosing it.
                var menu = run.After("tap \"C01");
                Assert.StartsWith("== MenuGrid ", menu);
                Assert.Contains("#tv_Title \"綠園社區\"", menu);
                // the company's images came from the server's files: the sign-in background and the menu logo
                Assert.Contains("ImageView #iv_GridLogo src=bitmap 64x32", menu);
                // Exactly one file with this name must exist anywhere under the data folder, so
                // the sign-in image was stored once.
                Assert.Single(Directory.GetFiles(data, "C01_signin.png", SearchOption.AllDirectories));
            }
            finally
            {
                // Runs even when an assertion throws, so the data folder is removed on failure
                // too.
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void TermsComeFirst_CancelGoesBackToSignIn_AgreeOpensTheMenuAndIsNotAskedAgain()
        {
            using var server = new ServerRun();
            // Signs in twice: the first time cancels the terms, the second agrees with btnFinish.
            var run = server.Device(Manager + "tap \"C02 藍天大廈\"\ntap agreeCancel\n" + Manager + "tap \"C02 藍天大廈\"\ntap btnFinish\nquit\n");
            Assert.DoesNotContain("!! ", run.Output);
            // Index 0 is the first choice of C02, where the terms show; index 1 is the second
            // choice, after the cancel.
            var terms = run.After("tap \"C02", 0);
            Assert.Contains("#title \"使用條款\"", terms);
            Assert.Contains("藍天大廈 使用條款", terms);
            Assert.StartsWith("== Activity1 ", run.After("tap agreeCancel"));
            // not agreed yet: the terms come again
            Assert.Contains("#btnFinish \"同意\"", run.After("tap \"C02", 1));
            var menu = run.After("tap btnFinish");
            Assert.StartsWith("== MenuGrid ", menu);
            Assert.Contains("#tv_Title \"藍天大廈\"", menu);

            // the agreement is kept on the server: another phone goes straight to the menu
            var other = server.Device(Manager + "tap 確定\ntap \"C02 藍天大廈\"\nquit\n");
            Assert.Contains("#tv_Title \"藍天大廈\"", other.After("tap \"C02"));
        }

        [Fact]
        public void SwitchingCompanyFromTheMenuRestartsTheMenuOnIt_WithoutTerms_AndTheNextStartKeepsIt()
        {
            using var server = new ServerRun();
            string data = NewData();
            try
            {
                // Switches from C01's menu to C02 through the menu's 切換公司 item.
                var run = server.Device(Manager + "tap \"C01 綠園社區\"\ntap btnMenu\ntap 切換公司\ntap \"C02 藍天大廈\"\nquit\n", data);
                Assert.DoesNotContain("!! ", run.Output);
                Assert.StartsWith("== CommonActivity \"選擇公司\"", run.After("tap 切換公司"));
                var menu = run.After("tap \"C02");
                Assert.StartsWith("== MenuGrid ", menu);
                Assert.Contains("#tv_Title \"藍天大廈\"", menu);

                // A second run on the same data folder only quits, so its start screen shows what
                // the first run stored.
                var again = server.Device("quit\n", data);
                Assert.Contains("#tv_Title \"藍天大廈\"", again.First);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void TheDataDatabaseIsSwitchedFromTheMenu_AndTheMarkMoves_OnlyWhereTheUserHasDatabases()
        {
            using var server = new ServerRun();
            // Taps btnMenu four times; the fourth tap, index 3, is on C02's menu, which the last
            // assertion checks.
            var run = server.Device(Manager + "tap \"C01 綠園社區\"\ntap btnMenu\ntap 選擇資料庫\ntap 綠園測試資料庫\ntap btnMenu\ntap 選擇資料庫\nback\n"
                + "tap btnMenu\ntap 切換公司\ntap \"C02 藍天大廈\"\ntap btnMenu\nquit\n");
            Assert.DoesNotContain("!! ", run.Output);
            var first = run.After("tap 選擇資料庫", 0);
            Assert.StartsWith("== CommonActivity \"選擇資料庫\"", first);
            Assert.Contains("- [0] 不指定資料庫", first);
            Assert.Contains("- [1] ·綠園正式資料庫", first);
            Assert.Contains("- [2] 綠園測試資料庫", first);
            Assert.StartsWith("== MenuGrid ", run.After("tap 綠園測試資料庫"));
            // Index 1 is the second opening of the chooser, after picking the test database, so
            // the "·" mark has moved from item 1 to item 2.
            var second = run.After("tap 選擇資料庫", 1);
            Assert.Contains("- [1] 綠園正式資料庫", second);
            Assert.Contains("- [2] ·綠園測試資料庫", second);
            // C02 gives manager no data database: no such item
            Assert.DoesNotContain("選擇資料庫", run.After("tap btnMenu", 3));
        }
    }
}
