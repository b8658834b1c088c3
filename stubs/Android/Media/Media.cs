// Stand-in for Android.Media RingtoneManager, SoundPool and AudioAttributes (Mono.Android); sounds played become device notes. No MediaPlayer here (LibVLC's is used).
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
        Unknown = 0,
        Media = 1,
        Notification = 5,
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetUsage(AudioUsageKind usage)
            {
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

        SoundPool()
        {
        }

        // sound ids count from 1, as Android's do
        public int Load(string path, int priority)
        {
            lock (sounds)
            {
                sounds.Add(path);
                return sounds.Count;
            }
        }

        // stream id, or 0 when soundID is unknown
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            string path;
            lock (sounds)
            {
                if (soundID < 1 || soundID > sounds.Count)
                {
                    return 0;
                }
                path = sounds[soundID - 1];
            }
            Host.Phone.Note("sound", System.IO.Path.GetFileName(path));
            return soundID;
        }

        public void Release()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public Builder SetMaxStreams(int maxStreams)
            {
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
