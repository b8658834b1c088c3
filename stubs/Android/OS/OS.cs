// Stand-in for Android.OS (Mono.Android): Handler/Looper on the phone's main looper, Build, Bundle, Environment, StrictMode.
using System;
using System.Collections.Generic;
using Android.Host;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    internal sealed class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Bundle : Java.Lang.Object, IParcelable
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void PutString(string key, string value)
        {
            Values[key] = value;
        }

        public string GetString(string key)
        {
            return Values.TryGetValue(key, out object v) ? v as string : null;
        }
    }

    public class Message : Java.Lang.Object
    {
        public int What { get; set; }
        public int Arg1 { get; set; }
        public int Arg2 { get; set; }
        public Java.Lang.Object Obj { get; set; }
    }

    // Every handler posts to the main looper (the only looper the app gets).
    public class Handler : Java.Lang.Object
    {
        readonly Action<Message> _handleMessage;

        public Handler()
        {
        }

        public Handler(Action<Message> handleMessage)
        {
            _handleMessage = handleMessage;
        }

        public bool Post(Action action)
        {
            Phone.Post(action);
            return true;
        }

        public bool SendMessage(Message msg)
        {
            Phone.Post(() => HandleMessage(msg));
            return true;
        }

        public bool SendEmptyMessage(int what)
        {
            return SendMessage(new Message { What = what });
        }

        public virtual void HandleMessage(Message msg)
        {
            _handleMessage?.Invoke(msg);
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here; Android's Prepare creates a looper for the calling thread and throws
        /// if that thread already has one.
        /// </summary>
        public static void Prepare()
        {
        }

        // Only the main thread loops, and the phone runs it: elsewhere Loop returns at once.
        public static void Loop()
        {
        }

        public static Looper MainLooper { get; } = new Looper();
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
    }

    public static class Build
    {
        // a Samsung phone: its launcher takes the badge broadcast (BADGE_COUNT_UPDATE)
        public static string Manufacturer { get { return "samsung"; } }
        public static string Model { get { return "Stand-in Phone"; } }

        public static class VERSION
        {
            /// <summary>
            /// Always API 26 here, whatever runs the app; Android reports the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.O; } }
            public static string Release { get { return "8.0.0"; } }
        }
    }

    public sealed class StrictMode : Java.Lang.Object
    {
        /// <summary>
        /// The policy is ignored here, while Android applies it to the process.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy)
        {
        }

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build()
                {
                    return new VmPolicy();
                }
            }
        }
    }

    // The shared storage lies in the phone's data folder, under "sdcard".
    public class Environment : Java.Lang.Object
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(Phone.FilePath("sdcard")); }
        }
    }
}
