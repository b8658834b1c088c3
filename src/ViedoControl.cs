/*
 * Plays a live RTSP stream with LibVLC in a fixed 640 by 480 surface, with a spinner on top until
 * playback starts. OnCreate stacks the surface and a progress bar in a FrameLayout, creates the
 * library and player, and attaches the surface as video output. It then sets the stream as media
 * and calls Play. A pool thread polls the player and hides the spinner on the UI thread once it
 * reports playing. OnDestroy stops the player, detaches its views, and then releases the player
 * and the library.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Net;
using Org.Videolan.Libvlc;

namespace TalreVio
{
    [Activity(Label = "ViedoControl")]
    public class ViedoControl : Activity
    {
        LibVLCLibVLC mLibVLC;
        MediaPlayer mMediaPlayer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            ProgressBar pb = null;
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.ViedoControl);
            var layout = FindViewById<RelativeLayout>(Resource.Id.frame);
            var rlp = new RelativeLayout.LayoutParams(640, 480);
            rlp.TopMargin = 0;
            var surfaceView = new SurfaceView(this) { LayoutParameters = rlp };
            surfaceView.SetBackgroundColor(Android.Graphics.Color.Transparent);
            // Puts the video surface above the window's regular surface so the picture shows
            // through the transparent format.
            surfaceView.SetZOrderMediaOverlay(true);
            surfaceView.KeepScreenOn = true;
            surfaceView.Holder.SetFixedSize(640, 480);
            surfaceView.Holder.SetFormat(Android.Graphics.Format.Transparent);

            var frame = new FrameLayout(this) { LayoutParameters = rlp };
            pb = new ProgressBar(this);
            pb.LayoutParameters = new FrameLayout.LayoutParams(200, 200) { Gravity = GravityFlags.Center };
            frame.AddView(surfaceView);
            frame.AddView(pb);
            layout.AddView(frame);
            try
            {
                System.Collections.Generic.List<string> options = new System.Collections.Generic.List<string>();
                // "-vvv" turns on verbose VLC logging, and "--rtsp-tcp" carries RTSP over TCP
                // instead of UDP.
                options.Add("-vvv");
                options.Add("--rtsp-tcp");
                mLibVLC = new LibVLCLibVLC(this, options);
                mMediaPlayer = new MediaPlayer(mLibVLC);
                IVLCVout vout = mMediaPlayer.VLCVout;
                vout.SetVideoView(surfaceView);
                vout.AttachViews();

                MediaLibVLC m = new MediaLibVLC(mLibVLC, Android.Net.Uri.Parse("rtsp://<user>:<password>@203.0.113.80:554/cam/realmonitor?channel=1&subtype=1"));
                mMediaPlayer.Media = m;
                // The player keeps its own reference once media is assigned, so the local
                // reference is released right away.
                m.Release();
                mMediaPlayer.Play();
                var h = new Handler();
                Common.ThreadPool(() =>
                {
                    // Polls every 500 ms; the spinner is hidden through h, created on the UI
                    // thread, because views can only be changed there.
                    while (!mMediaPlayer.IsPlaying)
                        System.Threading.Thread.Sleep(500);
                    h.Post(() =>
                    {
                        pb.Visibility = ViewStates.Gone;
                    });
                });
            } catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        protected override void OnDestroy()
        {
            // The player stays null if setup failed before it was created.
            if (mMediaPlayer != null)
            {
                mMediaPlayer.Stop();
                mMediaPlayer.VLCVout.DetachViews();
                mMediaPlayer.Release();
            }
            mLibVLC?.Release();
            base.OnDestroy();
        }
    }
}
