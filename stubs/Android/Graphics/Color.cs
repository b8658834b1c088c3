// Stand-in for Android.Graphics.Color (Mono.Android): an ARGB value, convertible to int.
namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b) : this(255, r, g, b, true)
        {
        }

        public Color(int r, int g, int b, int a) : this(a, r, g, b, true)
        {
        }

        Color(int a, int r, int g, int b, bool _)
        {
            argb = ((a & 0xFF) << 24) | ((r & 0xFF) << 16) | ((g & 0xFF) << 8) | (b & 0xFF);
        }

        public byte A { get { return (byte)(argb >> 24); } }
        public byte R { get { return (byte)(argb >> 16); } }
        public byte G { get { return (byte)(argb >> 8); } }
        public byte B { get { return (byte)argb; } }
        public int ToArgb() { return argb; }

        public static Color Argb(int a, int r, int g, int b) { return new Color(a, r, g, b, true); }
        public static Color Rgb(int r, int g, int b) { return new Color(255, r, g, b, true); }

        public static Color ParseColor(string colorString)
        {
            var s = colorString.TrimStart('#');
            var v = System.Convert.ToUInt32(s, 16);
            if (s.Length == 6)
            {
                v |= 0xFF000000;
            }
            return new Color(unchecked((int)v));
        }

        public static Color Black { get { return new Color(unchecked((int)0xFF000000)); } }
        public static Color White { get { return new Color(unchecked((int)0xFFFFFFFF)); } }
        public static Color Red { get { return new Color(unchecked((int)0xFFFF0000)); } }
        public static Color Blue { get { return new Color(unchecked((int)0xFF0000FF)); } }
        public static Color Orange { get { return new Color(unchecked((int)0xFFFFA500)); } }
        public static Color DarkOrange { get { return new Color(unchecked((int)0xFFFF8C00)); } }
        public static Color BurlyWood { get { return new Color(unchecked((int)0xFFDEB887)); } }
        public static Color Transparent { get { return new Color(0); } }

        public static implicit operator int(Color c) { return c.argb; }
        public static bool operator ==(Color a, Color b) { return a.argb == b.argb; }
        public static bool operator !=(Color a, Color b) { return a.argb != b.argb; }
        public override bool Equals(object obj) { return obj is Color c && c.argb == argb; }
        public override int GetHashCode() { return argb; }
        public override string ToString() { return "#" + ((uint)argb).ToString("X8"); }
    }
}
