/*
 * Plays the stream URL held in Value through LibVLC on a SurfaceView, with a centered spinner
 * shown until playback starts. Setting Value calls Play, which tears down any previous player and
 * builds a new one on the UI thread. Tapping the surface either runs ClickAction or moves playback
 * into a landscape copy of this control shown full screen. Closing that copy resumes playback
 * here, and form pause and resume events in Common.Events pause the player and later replay it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.OS;
using Org.Videolan.Libvlc;
using System.Threading;
using Android.Graphics;

namespace TalreVio.Control
{
    class iVideoView : FrameLayout, iControl
    {
        /// <summary>
        /// Replaced on every Play and null until the first one, so calling Stop before then throws
        /// inside its try and is only logged.
        /// </summary>
        public MediaPlayer MediaPlayer;
        private LibVLCLibVLC _libVLC;
        private SurfaceView _sv;
        private ProgressBar _pb;
        public Action ClickAction;
        private FieldSettings _fs;
        public bool IsLandscape;
        private string _Value;

        public FieldSettings Field { get { return _fs; } }
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                Play();
            }
        }

        /// <summary>
        /// Bare constructor for the full-screen copy. It sets no field or layout, and the caller
        /// must call Init before assigning Value.
        /// </summary>
        public iVideoView(Context context) : base(context)
        {

        }

        public iVideoView(Context context, FieldSettings fs) : base(context)
        {
            _fs = fs;
            // A height below 200 falls back to 600, so a field height of 150 gives a 600-pixel
            // view.
            LinearLayout.LayoutParams layParam = new LinearLayout.LayoutParams(LayoutParams.MatchParent, _fs.Height >= 200 ? fs.Height : 600);
            this.LayoutParameters = layParam;
            Init();

            Common.Events.Add(EventType.EditPause, () =>
            {
                if (MediaPlayer != null)
                {
                    MediaPlayer.Pause();
                    // 表單回到前景時再播放（OnResume 會自行移除）；表單關閉時則不再播放
                    if (!(Context as Activity).IsFinishing)
                        Common.Events.Add(EventType.EditResume, OnResume);
                }
            });
        }

        public void Init()
        {
            try
            {
                _sv = new SurfaceView(Context)
                {
                    KeepScreenOn = true,
                    LayoutParameters = LayoutParameters,
                };
                _sv.SetZOrderMediaOverlay(true);
                _sv.Holder.SetFormat(Format.Transparent);
                _sv.Click += SurfaceView_Click;

                this.AddView(_sv);

                _pb = new ProgressBar(Context)
                {
                    LayoutParameters = new FrameLayout.LayoutParams(200, 200)
                    {
                        Gravity = GravityFlags.Center,
                    },
                    Visibility = ViewStates.Gone,
                };

                // Added after the surface so the spinner draws on top of it in the FrameLayout.
                this.AddView(_pb);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Context, string.Empty, ex.ToString());
            }
        }

        void SurfaceView_Click(object sender, EventArgs e)
        {
            try
            {
                // A set ClickAction takes priority; this is how the full-screen copy turns a tap
                // into the exit prompt instead of opening yet another full-screen view.
                if (ClickAction != null)
                {
                    this.ClickAction();
                }
                else if (!string.IsNullOrWhiteSpace(this.Value))
                {
                    // This view stops and hides its surface while the copy plays; the exit
                    // callback shows it again and restarts playback.
                    Stop();
                    var videoView2 = new Control.iVideoView(Context) { IsLandscape = true };
                    var fsv = new FullScreenView(videoView2) { IsShowTopbar = false };
                    videoView2.ClickAction = () =>
                    {
                        MessageBox.Confirm(Context, string.Empty, Context.GetString(Resource.String.ExitFullScreenView), (s2, e2) =>
                        {
                            try
                            {
                                videoView2.Stop();
                                fsv.Back();
                                _sv.Visibility = ViewStates.Visible;
                                Play();
                            }
                            catch { }
                        });
                    };
                    // The copy is first placed full screen, then builds its surface and spinner,
                    // and only then gets Value, whose setter starts playback.
                    fsv.FullScreen();
                    videoView2.Init();
                    videoView2.Value = Value;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Context, string.Empty, ex.ToString());
            }
        }

        public void OnResume()
        {
            try
            {
                Play();
                // Removing itself keeps one pause from causing more than one replay.
                Common.Events.Remove(EventType.EditResume, OnResume);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public void Play()
        {
            if (string.IsNullOrWhiteSpace(Value))
            {
                return;
            }
            try
            {
                Handler h = new Handler();
                // All work on views and the player runs in a callback posted to the handler's
                // thread, which is the UI thread when Play is called from it.
                h.Post(() =>
                {
                    _pb.Visibility = ViewStates.Visible;
                    var arrayList = new List<string>();
                    arrayList.Add("-vvv");
                    // -vvv turns on verbose LibVLC logging, and --rtsp-tcp carries RTSP over TCP.
                    arrayList.Add("--rtsp-tcp");
                    if (this.IsLandscape)
                    {
                        // The landscape copy rotates the picture 90 degrees with the transform
                        // filter.
                        arrayList.Add("--video-filter=transform");
                        arrayList.Add("--transform-type=90");
                    }
                    // 重新播放前釋放上一個播放器與 LibVLC
                    if (MediaPlayer != null)
                    {
                        MediaPlayer.VLCVout.DetachViews();
                        MediaPlayer.Release();
                        _libVLC.Release();
                    }
                    var libVLC = _libVLC = new LibVLCLibVLC(Context, arrayList);
                    MediaPlayer = new MediaPlayer(libVLC);
                    // Captured so the polling thread keeps watching this player even after a later
                    // Play replaces MediaPlayer.
                    var player = MediaPlayer;

                    var vout = MediaPlayer.VLCVout;
                    vout.SetVideoView(_sv);
                    vout.AttachViews();

                    var str = this.Value.Trim();
                    var media = new MediaLibVLC(libVLC, Android.Net.Uri.Parse(str));
                    MediaPlayer.Media = media;
                    MediaPlayer.Play();
                    Common.ThreadPool(() =>
                    {
                        // 停止、結束或錯誤（位址無效、連不上）的播放器不會再播放，不再等待
                        while (!player.IsPlaying && player.PlayerState < MediaLibVLC.State.Stopped)
                        {
                            Thread.Sleep(500);
                        }
                        // The spinner is hidden only if this player is still the current one; a
                        // newer Play keeps its own spinner visible.
                        h.Post(() =>
                        {
                            if (player == MediaPlayer)
                                _pb.Visibility = ViewStates.Gone;
                        });
                    });
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("Play Error:" + ex.ToString());
            }
        }

        public void Stop()
        {
            try
            {
                MediaPlayer.Pause();
                _sv.Visibility = ViewStates.Invisible;
                MediaPlayer.VLCVout.DetachViews();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public void ChangeBy()
        {
        }

        public void SetChangeBy(bool enable = true)
        {
        }
    }

}
