// Stand-in for Android.Graphics Typeface, TypefaceStyle and Format (Mono.Android): a font is only its name.
namespace Android.Graphics
{
    public class Typeface : Java.Lang.Object
    {
        readonly string name;

        Typeface(string name, TypefaceStyle style)
        {
            this.name = name;
            Style = style;
        }

        public TypefaceStyle Style { get; }
        public bool IsBold { get { return (Style & TypefaceStyle.Bold) != 0; } }

        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = new Typeface("sans-serif", TypefaceStyle.Bold);

        public static Typeface Create(Typeface family, TypefaceStyle style)
        {
            return new Typeface((family ?? Default).name, style);
        }

        public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path)
        {
            return new Typeface("asset:" + path, TypefaceStyle.Normal);
        }

        public override string ToString()
        {
            return name;
        }
    }

    [System.Flags]
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public enum Format
    {
        Translucent = -3,
        Transparent = -2,
        Opaque = -1,
        Rgba8888 = 1,
        Rgb565 = 4
    }
}
