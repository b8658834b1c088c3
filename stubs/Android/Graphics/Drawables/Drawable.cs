// Stand-in for Android.Graphics.Drawables Drawable and BitmapDrawable (Mono.Android): an image that a view holds.
namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        // The image file, or null when it does not decode (as Android does).
        public static Drawable CreateFromPath(string pathName)
        {
            var bitmap = BitmapFactory.DecodeFile(pathName);
            return bitmap == null ? null : new BitmapDrawable(null, bitmap) { Source = "file:" + pathName };
        }

        // stand-in only: where the image came from ("file:path", "bitmap WxH")
        public string Source { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Content.Res.Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
            Source = bitmap == null ? null : "bitmap " + bitmap.Width + "x" + bitmap.Height;
        }

        public Bitmap Bitmap { get; }
    }
}
