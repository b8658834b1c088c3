// Job J1 against the server stand-in: sign in, stay signed in, saved accounts, a session held elsewhere.
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test starts its own server. Tests that check what the phone keeps between starts pass
    /// one temporary data directory to several Device calls, so a later run begins from what an
    /// earlier run saved; the finally block deletes that directory.
    /// </summary>
    public class SignInJobTests
    {
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\n";

        [Fact]
        public void WrongPasswordShowsTheServersMessage_RightOneSignsIn_AndTheNextStartStaysSignedIn()
        {
            using var server = new ServerRun();
            // The path is only named here. Passing the same value to both Device calls is what
            // lets the second start find the stored sign-in.
            string data = Path.Combine(Path.GetTempPath(), "talrevio-j1-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Three sign-in taps, read back by index 0, 1 and 2. The first has empty fields
                // and shows the account prompt, dismissed with 確定. The second uses a wrong
                // password and shows the server's message. The third, after the right password is
                // typed, reaches the company choice.
                var run = server.Device("tap SigninBtn\ntap 確定\ntype et_No manager\ntype et_psd nope\ntap SigninBtn\ntap 確定\n"
                    + "type et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\nquit\n", data);
                Assert.True(run.ExitCode == 0, run.Report());
                Assert.DoesNotContain("!! ", run.Output);
                Assert.Contains("TextView \"請輸入帳號\"", run.After("tap SigninBtn", 0));
                Assert.Contains("TextView \"帳號或密碼錯誤\"", run.After("tap SigninBtn", 1));
                Assert.StartsWith("== CommonActivity \"選擇公司\"", run.After("tap SigninBtn", 2));
                Assert.StartsWith("== MenuGrid ", run.After("tap \"C01"));

                // This run's script holds only quit, so the menu and company title in its first
                // screen can only come from the sign-in the first run stored.
                var again = server.Device("quit\n", data);
                Assert.StartsWith("== MenuGrid ", again.First);
                Assert.Contains("#tv_Title \"綠園社區\"", again.First);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void SavedAccountFillsTheFields_AndNoneClearsTheList()
        {
            using var server = new ServerRun();
            string data = Path.Combine(Path.GetTempPath(), "talrevio-j1-" + Guid.NewGuid().ToString("N"));
            try
            {
                // a password with the account list's separators in it
                server.Sql("UPDATE USERS SET PassWord='" + TalreVio.Server.Crypto.Encrypt("mg$12|34", TalreVio.Server.Crypto.PasswordKey) + "' WHERE USERID='manager'");
                server.Device("type et_No manager\ntype et_psd mg$12|34\ntap SigninBtn\ntap \"C01 綠園社區\"\nquit\n", data);
                // the phone keeps the password only encrypted, in the saved accounts and the signed-in user alike
                Assert.DoesNotContain("mg$12|34", File.ReadAllText(Path.Combine(data, "shared_prefs", "Xml.xml")));
                // the stored user is no longer valid (fn_ChkUserValid), so the next start asks again
                server.Sql("UPDATE USERS SET YN_STOP='Y' WHERE USERID='manager'");

                // AccountBtn taps, indexed 0 to 2. The first lists the saved account, and tapping
                // manager fills both fields. The second opens the list, where λNone and 確定 clear
                // it. The third therefore opens no dialog.
                var run = server.Device("tap AccountBtn\ntap manager\ntap AccountBtn\ntap λNone\ntap 確定\ntap AccountBtn\nquit\n", data);
                // Activity1 is the sign-in screen. The user was stopped, so the stored sign-in is
                // not kept.
                Assert.StartsWith("== Activity1 ", run.First);
                Assert.Contains("- [0] manager", run.After("tap AccountBtn", 0));
                var filled = run.After("tap manager");
                Assert.Contains("#et_No \"manager\"", filled);
                Assert.Contains("#et_psd \"mg$12|34\"", filled);
                Assert.DoesNotContain("-- dialog", run.After("tap AccountBtn", 2));
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void ASessionHeldOnAnotherDeviceAsksFirst_AndConfirmingSignsIn()
        {
            using var server = new ServerRun();
            string data = Path.Combine(Path.GetTempPath(), "talrevio-j1-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The first phone signs in and keeps its state in data, so the account's session
                // is held there.
                server.Device(Manager + "tap \"C01 綠園社區\"\nquit\n", data);

                // No data directory is passed here, so this phone starts empty. Signing in meets
                // the held session, and 確定 goes on to the company choice.
                var run = server.Device(Manager + "tap 確定\nquit\n");
                Assert.Contains("此帳號已在其他裝置登入", run.After("tap SigninBtn"));
                Assert.StartsWith("== CommonActivity \"選擇公司\"", run.After("tap 確定"));

                // the first phone starts signed in and asks too; a retry that fails leaves it at sign-in
                var again = server.Device("net off\ntap 確定\nquit\n", data);
                Assert.Contains("此帳號已在其他裝置登入", again.First);
                var failed = again.After("tap 確定");
                Assert.StartsWith("== Activity1 ", failed);
                Assert.Contains("登入錯誤，或者超時", failed);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void AUserIdWithAQuoteKeepsItsTokenAndOpensItsPrograms_AndOnceStoppedIsAskedToSignInAgain()
        {
            using var server = new ServerRun();
            // The doubled quote is SQL escaping for the id o'neil. The new user copies the
            // resident's name and password, so rs1234 signs in.
            server.Sql("INSERT INTO USERS SELECT 'o''neil', USERNAME, PassWord, NULL, 'N' FROM USERS WHERE USERID='resident'");
            server.Sql("INSERT INTO SY0_USERD3 (NO_USER, NO_COMP, NO_BUILD, NO_ARCH, NO_HOUSE, NO_CUST) VALUES ('o''neil', 'C01', 'A', 'A1', '3F', 'K001')");
            // With the resident's permissions, the 報修單 program opens for the quoted id.
            server.Sql("INSERT INTO Mobile_Permission (USERID, ProID, YN_ADD) SELECT 'o''neil', ProID, YN_ADD FROM Mobile_Permission WHERE USERID='resident'");
            string data = Path.Combine(Path.GetTempPath(), "talrevio-j1-" + Guid.NewGuid().ToString("N"));
            try
            {
                var run = server.Device("type et_No o'neil\ntype et_psd rs1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n"
                    + "tap 住戶服務\nwait 3000\ntap 報修單\nquit\n", data);
                Assert.DoesNotContain("!! ", run.Output);
                Assert.StartsWith("== ListViewActivity1 ", run.After("tap 報修單"));
                // A REGID starting with fcm: shows that the token was stored against the quoted
                // id.
                Assert.StartsWith("fcm:", server.Scalar("SELECT REGID FROM USERS WHERE USERID='o''neil'"));

                server.Sql("UPDATE USERS SET YN_STOP='Y' WHERE USERID='o''neil'");
                // Once the user is stopped, a start from the same data lands on sign-in without a
                // dialog.
                var again = server.Device("quit\n", data);
                Assert.StartsWith("== Activity1 ", again.First);
                Assert.DoesNotContain("-- dialog", again.First);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
