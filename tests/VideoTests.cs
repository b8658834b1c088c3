// Job J21 against the server stand-in: a camera's stream in a form (P_CCTV, a VideoView field), full screen and
// back, pausing and resuming with the form (Common.Events), and a video opened from a page (the bridge's OpenVideo,
// CommonActivity Video) and closed. The LibVLC stand-in keeps the address and state; nothing is contacted.
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class VideoTests
    {
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        // the program's tile is in the 工務管理 group; the menu takes a second tap only after 3 s
        const string OpenCameras = "tap 工務管理\nwait 3000\ntap 監視畫面\n";
        const string Lobby = "rtsp://cam.invalid:554/live/lobby";
        const string Parking = "http://cam.invalid/live/parking.m3u8";

        // The video lines of a screen, e.g. `SurfaceView video=playing rtsp://...`.
        static string[] Videos(string screen)
        {
            var found = Regex.Matches(screen, @"^ *(SurfaceView.*)$", RegexOptions.Multiline);
            var lines = new string[found.Count];
            for (int i = 0; i < found.Count; i++) lines[i] = found[i].Groups[1].Value;
            return lines;
        }

        [Fact]
        public void J21_FormPlaysTheCamera_FullScreenAndBack_LeavingPausesAndComingBackPlays()
        {
            using var server = new ServerRun();
            var run = server.Device(Manager + OpenCameras + "item listView1 0\n"
                + "tap " + Lobby + "\ntap " + Lobby + "\ntap 取消\ntap " + Lobby + "\ntap 確定\n"
                + "tap 攝影機資訊\nback\nquit\n");

            string form = run.After("item listView1");
            Assert.Contains("TextView \"即時影像\"\n        iVideoView\n          SurfaceView video=playing " + Lobby, form);

            // full screen: only the video, playing; a tap asks before going back, 取消 stays
            string full = run.After("tap " + Lobby);
            Assert.DoesNotContain("即時影像", full);
            Assert.DoesNotContain("#footer", full);
            Assert.Equal(new[] { "SurfaceView video=playing " + Lobby }, Videos(full));
            Assert.Contains("確定要離開全螢幕嗎？", run.After("tap " + Lobby, 1));
            string stayed = run.After("tap 取消");
            Assert.DoesNotContain("-- dialog", stayed);
            Assert.DoesNotContain("#footer", stayed);

            string back = run.After("tap 確定");
            Assert.Contains("#footer", back);
            Assert.Equal(new[] { "SurfaceView video=playing " + Lobby }, Videos(back));

            // leaving the form for the camera's page pauses the video; coming back plays it again
            Assert.Contains("url=" + server.Url.Replace("Handler/Mobile2.ashx", "Mobile/Cctv.aspx?cam=CAM01"), run.After("tap 攝影機資訊"));
            Assert.Equal(new[] { "SurfaceView video=playing " + Lobby }, Videos(run.After("back")));
        }

        [Fact]
        public void J21_PageOpensAVideo_TapAsksBeforeClosing_CancelKeepsItPlaying()
        {
            using var server = new ServerRun();
            var run = server.Device(Manager + "tap 社區公告\njs Commoncs OpenVideo " + Parking + "\n"
                + "tap " + Parking + "\ntap 取消\ntap " + Parking + "\ntap 確定\nquit\n");

            string video = run.After("js Commoncs");
            Assert.StartsWith("js returned: null\n== CommonActivity", video);
            Assert.Equal(new[] { "SurfaceView video=playing " + Parking }, Videos(video));
            Assert.DoesNotContain("WebView", video);

            Assert.Contains("確定要關閉影片嗎？", run.After("tap " + Parking));
            string kept = run.After("tap 取消");
            Assert.DoesNotContain("-- dialog", kept);
            Assert.Equal(new[] { "SurfaceView video=playing " + Parking }, Videos(kept));

            // closed: the page again, no video
            string page = run.After("tap 確定");
            Assert.Contains("WebView url=" + server.Url.Replace("Handler/Mobile2.ashx", "Mobile/Notice.aspx"), page);
            Assert.Empty(Videos(page));
        }

        [Fact]
        public void J21_NewRecordHasNoAddress_NothingPlays()
        {
            using var server = new ServerRun();
            var run = server.Device(Manager + OpenCameras + "tap button3\nquit\n");

            string form = run.After("tap button3");
            Assert.Contains("TextView \"即時影像\"\n        iVideoView\n", form);
            Assert.Equal(new[] { "SurfaceView" }, Videos(form));
        }

        [Fact]
        public void J21_AnAddressThatCannotPlay_TheWaitEndsAndTheSpinnerGoes()
        {
            using var server = new ServerRun();
            server.Sql("UPDATE ST1_CCTV SET GN_URL='cam.lobby/live' WHERE NO_CAM='CAM01'");
            string form = server.Device(Manager + OpenCameras + "item listView1 0\nquit\n").After("item listView1");
            Assert.DoesNotContain("!! ", form);
            Assert.Contains("SurfaceView video=error cam.lobby/live\n", form);
            Assert.DoesNotContain("ProgressBar", form);
        }
    }
}
