// Job J1 against the server stand-in: sign in, stay signed in, saved accounts, a session held elsewhere.
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class SignInJobTests
    {
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\n";

        [Fact]
        public void WrongPasswordShowsTheServersMessage_RightOneSignsIn_AndTheNextStartStaysSignedIn()
        {
            using var server = new ServerRun();
            string data = Path.Combine(Path.GetTempPath(), "talrevio-j1-" + Guid.NewGuid().ToString("N"));
            try
            {
                var run = server.Device("tap SigninBtn\ntap 確定\ntype et_No manager\ntype et_psd nope\ntap SigninBtn\ntap 確定\n"
                    + "type et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\nquit\n", data);
                Assert.True(run.ExitCode == 0, run.Report());
                Assert.DoesNotContain("!! ", run.Output);
                Assert.Contains("TextView \"請輸入帳號\"", run.After("tap SigninBtn", 0));
                Assert.Contains("TextView \"帳號或密碼錯誤\"", run.After("tap SigninBtn", 1));
                Assert.StartsWith("== CommonActivity \"選擇公司\"", run.After("tap SigninBtn", 2));
                Assert.StartsWith("== MenuGrid ", run.After("tap \"C01"));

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
                server.Device(Manager + "tap \"C01 綠園社區\"\nquit\n", data);
                // the stored user is no longer valid (fn_ChkUserValid), so the next start asks again
                server.Sql("UPDATE USERS SET YN_STOP='Y' WHERE USERID='manager'");

                var run = server.Device("tap AccountBtn\ntap manager\ntap AccountBtn\ntap λNone\ntap 確定\ntap AccountBtn\nquit\n", data);
                Assert.StartsWith("== Activity1 ", run.First);
                Assert.Contains("- [0] manager", run.After("tap AccountBtn", 0));
                var filled = run.After("tap manager");
                Assert.Contains("#et_No \"manager\"", filled);
                Assert.Contains("#et_psd \"mg1234\"", filled);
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
            server.Device(Manager + "quit\n");

            var run = server.Device(Manager + "tap 確定\nquit\n");
            Assert.Contains("此帳號已在其他裝置登入", run.After("tap SigninBtn"));
            Assert.StartsWith("== CommonActivity \"選擇公司\"", run.After("tap 確定"));
        }
    }
}
