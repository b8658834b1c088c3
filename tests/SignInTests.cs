// Tests of issue 2's job: the app starts on the device to its sign-in screen and survives a sign-in with no server.
using Xunit;

namespace Tests
{
    public class SignInTests
    {
        [Fact]
        public void StartsToTheSignInScreen_AndAccountButtonWithNoSavedAccountChangesNothing()
        {
            var run = DeviceRun.Start("screen\ntap AccountBtn\nquit\n");

            Assert.True(run.ExitCode == 0, run.Report());
            Assert.StartsWith("== Activity1 ", run.First);
            foreach (var id in new[] { "#et_No", "#et_psd", "#SigninBtn", "#AccountBtn" })
            {
                Assert.Contains(id, run.First);
            }
            Assert.Equal(run.After("screen"), run.After("tap AccountBtn"));
        }

        [Fact]
        public void SigningInWithNoServer_EndsInTheAppsMessage()
        {
            var run = DeviceRun.Start("type et_No demo\ntype et_psd secret\ntap SigninBtn\ntap 確定\nquit\n");

            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);
            var after = run.After("tap SigninBtn");
            Assert.StartsWith("== Activity1 ", after);
            Assert.Contains("-- dialog AlertDialog\n  LinearLayout\n    TextView \"登入錯誤，或者超時\"", after);
            // the message closes and the sign-in screen is there again
            var closed = run.After("tap 確定");
            Assert.StartsWith("== Activity1 ", closed);
            Assert.Contains("#SigninBtn", closed);
            Assert.DoesNotContain("-- dialog", closed);
        }
    }
}
