// Stand-in for Android.Media RingtoneManager, SoundPool and AudioAttributes (Mono.Android); sounds played become device notes,
// a sound plays only once loaded. No MediaPlayer here (LibVLC's is used).
using System.Collections.Generic;

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
        All = 7
    }

    public class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            var name = type == RingtoneType.Notification ? "notification_sound" : type == RingtoneType.Alarm ? "alarm_alert" : "ringtone";
            return Android.Net.Uri.Parse("content://settings/system/" + name);
        }
    }

    public enum AudioUsageKind
    {
        Media = 1,
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetUsage(AudioUsageKind usage)
            {
                // The usage is dropped and never stored in the built attributes.
                return this;
            }

            public AudioAttributes Build()
            {
                return new AudioAttributes();
            }
        }
    }

    public class SoundPool : Java.Lang.Object
    {
        readonly List<string> sounds = new List<string>();
        readonly HashSet<int> loaded = new HashSet<int>();

        SoundPool()
        {
        }

        public class LoadCompleteEventArgs : System.EventArgs
        {
            public LoadCompleteEventArgs(int sampleId)
            {
                SampleId = sampleId;
            }

            public int SampleId { get; }
        }

        // raised on the main looper once a sound has loaded
        public event System.EventHandler<LoadCompleteEventArgs> LoadComplete;

        // sound ids count from 1, as Android's do; the sound loads on a thread of its own, as on Android
        public int Load(string path, int priority)
        {
            int id;
            lock (sounds)
            {
                sounds.Add(path);
                id = sounds.Count;
            }
            new Java.Lang.Thread(() =>
            {
                bool ok = System.IO.File.Exists(path) && System.IO.File.ReadAllBytes(path).Length > 0;
                Host.Phone.Post(() =>
                {
                    if (ok)
                        lock (sounds) loaded.Add(id);
                    LoadComplete?.Invoke(this, new LoadCompleteEventArgs(id));
                });
            }).Start();
            return id;
        }

        // stream id, or 0 when soundID is unknown or not loaded yet
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            string path;
            lock (sounds)
            {
                if (!loaded.Contains(soundID))
                {
                    return 0;
                }
                path = sounds[soundID - 1];
            }
            Host.Phone.Note("sound", System.IO.Path.GetFileName(path));
            // Volumes, priority, loop and rate are ignored, and the sound id itself is returned as
            // the stream id.
            return soundID;
        }

        public void Release()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public Builder SetMaxStreams(int maxStreams)
            {
                // The limit is ignored, so any number of sounds may play at once.
                return this;
            }

            public Builder SetAudioAttributes(AudioAttributes attributes)
            {
                if (attributes == null)
                    throw new System.ArgumentException("Invalid null AudioAttributes");
                return this;
            }

            public SoundPool Build()
            {
                return new SoundPool();
            }
        }
    }
}
