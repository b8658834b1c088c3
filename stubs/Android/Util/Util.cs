// Stand-in for Android.Util (Mono.Android): Log (errors and warnings to standard error), DisplayMetrics, Base64.
using System;
using System.Text;

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    /// <summary>
    /// Each method returns 0 in this stub, while Android's Log returns the number of bytes written.
    /// </summary>
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine("E/" + tag + ": " + msg);
            return 0;
        }

        public static int Warn(string tag, string msg)
        {
            Console.Error.WriteLine("W/" + tag + ": " + msg);
            return 0;
        }

        public static int Info(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine("I/" + tag + ": " + msg);
            return 0;
        }

        public static int Debug(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }

        public static int Verbose(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine("V/" + tag + ": " + msg);
            return 0;
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public int DensityDpi { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }
    }

    [Flags]
    public enum Base64Flags
    {
        Default = 0,
        NoPadding = 1,
        NoWrap = 2,
        Crlf = 4,
        UrlSafe = 8,
    }

    public static class Base64
    {
        // Android's DEFAULT breaks lines every 76 characters and ends with a line break.
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            string s = Convert.ToBase64String(input);
            if (flags.HasFlag(Base64Flags.UrlSafe))
                s = s.Replace('+', '-').Replace('/', '_');
            if (flags.HasFlag(Base64Flags.NoPadding))
                s = s.TrimEnd('=');
            if (flags.HasFlag(Base64Flags.NoWrap))
                return s;
            string nl = flags.HasFlag(Base64Flags.Crlf) ? "\r\n" : "\n";
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i += 76)
                sb.Append(s, i, Math.Min(76, s.Length - i)).Append(nl);
            return sb.ToString();
        }

        public static byte[] Decode(string str, Base64Flags flags)
        {
            // The flags are ignored and both alphabets are accepted together, while Android
            // decodes only the alphabet that its UrlSafe flag selects.
            str = str.Replace('-', '+').Replace('_', '/').Replace("\n", "").Replace("\r", "");
            return Convert.FromBase64String(str.PadRight(str.Length + (4 - str.Length % 4) % 4, '='));
        }
    }
}
