// Stand-in for Org.Videolan.Libvlc (LibVLC Android binding): a player that keeps its media address and state (an error
// for an address without a scheme); nothing is streamed.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Views;

namespace Org.Videolan.Libvlc
{
    public class LibVLCLibVLC : Java.Lang.Object
    {
        /// <summary>
        /// Only copies the options, with none for null, while LibVLC creates a native engine
        /// instance here.
        /// </summary>
        public LibVLCLibVLC(Context context, IList<string> options)
        {
            Options = new List<string>(options ?? new string[0]);
        }

        // stand-in only
        public IList<string> Options { get; }

        /// <summary>
        /// Frees nothing in this stub, where LibVLC releases its native instance.
        /// </summary>
        public void Release()
        {
        }
    }

    public class MediaLibVLC : Java.Lang.Object
    {
        /// <summary>
        /// The libVLC argument is ignored and nothing is opened or parsed, while LibVLC builds
        /// native media from it.
        /// </summary>
        public MediaLibVLC(LibVLCLibVLC libVLC, Android.Net.Uri uri)
        {
            Uri = uri;
        }

        public Android.Net.Uri Uri { get; }

        // Media.State: the player's states as getPlayerState() gives them
        public static class State
        {
            public const int Playing = 3, Paused = 4, Stopped = 5, Error = 7;
        }

        public void Release()
        {
        }

        public override string ToString()
        {
            return Uri?.ToString();
        }
    }

    public interface IVLCVout
    {
        void SetVideoView(SurfaceView videoSurfaceView);
        void AttachViews();
        void DetachViews();
        bool AreViewsAttached();
    }

    public class MediaPlayer : Java.Lang.Object
    {
        static readonly ConditionalWeakTable<View, MediaPlayer> players = new ConditionalWeakTable<View, MediaPlayer>();
        volatile string state = "stopped";

        public MediaPlayer(LibVLCLibVLC libVLC)
        {
            VLCVout = new Vout(this);
        }

        public IVLCVout VLCVout { get; }
        public MediaLibVLC Media { get; set; }

        // stand-in only: "playing", "paused", "stopped" or "error"
        public string State { get { return state; } }
        public bool IsPlaying { get { return state == "playing"; } }

        public int PlayerState
        {
            get
            {
                switch (state)
                {
                    case "playing": return MediaLibVLC.State.Playing;
                    case "paused": return MediaLibVLC.State.Paused;
                    case "error": return MediaLibVLC.State.Error;
                    default: return MediaLibVLC.State.Stopped;
                }
            }
        }

        // stand-in only: the player whose video goes to this view, or null
        public static MediaPlayer ForView(View view)
        {
            MediaPlayer player;
            return view != null && players.TryGetValue(view, out player) ? player : null;
        }

        /// <summary>
        /// Sets the state at once, while LibVLC starts playback asynchronously and reports progress
        /// through events.
        /// </summary>
        public void Play()
        {
            if (Media != null)
            {
                // an address without a scheme names nothing LibVLC can open: it ends in error
                state = string.IsNullOrEmpty(Media.Uri?.Scheme) ? "error" : "playing";
            }
        }

        public void Pause()
        {
            if (state == "playing")
            {
                state = "paused";
            }
        }

        public void Stop()
        {
            state = "stopped";
        }

        /// <summary>
        /// Only resets the state, while LibVLC frees the native player, which must not be used
        /// afterwards.
        /// </summary>
        public void Release()
        {
            state = "stopped";
        }

        sealed class Vout : Java.Lang.Object, IVLCVout
        {
            readonly MediaPlayer player;
            SurfaceView view;
            bool attached;

            internal Vout(MediaPlayer player)
            {
                this.player = player;
            }

            public void SetVideoView(SurfaceView videoSurfaceView)
            {
                view = videoSurfaceView;
                if (view != null)
                {
                    players.AddOrUpdate(view, player);
                }
            }

            public void AttachViews() { attached = view != null; }
            public void DetachViews() { attached = false; }
            public bool AreViewsAttached() { return attached; }
        }
    }
}
