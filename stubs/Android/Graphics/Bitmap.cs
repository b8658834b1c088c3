// Stand-in for Android.Graphics.Bitmap and BitmapFactory (Mono.Android): pixels held in a SkiaSharp SKBitmap.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Sk;

        internal Bitmap(SKBitmap sk)
        {
            Sk = sk;
        }

        public int Width { get { return Sk.Width; } }
        public int Height { get { return Sk.Height; } }
        public int ByteCount { get { return Sk.ByteCount; } }
        public int RowBytes { get { return Sk.RowBytes; } }
        public bool IsRecycled { get; private set; }

        // The pixels stay readable after Recycle (nothing is drawn here).
        public void Recycle()
        {
            // Android frees the pixels here and throws IllegalStateException on later pixel reads.
            IsRecycled = true;
        }

        public Config GetConfig()
        {
            return Sk.ColorType == SKColorType.Rgb565 ? Config.Rgb565 : Config.Argb8888;
        }

        public int GetPixel(int x, int y)
        {
            return (int)(uint)Sk.GetPixel(x, y);
        }

        public void SetPixel(int x, int y, int color)
        {
            Sk.SetPixel(x, y, new SKColor(unchecked((uint)color)));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Android throws IllegalArgumentException for a quality outside 0 to 100; here it is
            // clamped, so 150 encodes as 100.
            return Sk.Encode(stream, format.Format, Math.Clamp(quality, 0, 100));
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            // No size check is made here; Android throws IllegalArgumentException when width or
            // height is 0 or less.
            var sk = new SKBitmap(new SKImageInfo(width, height, config.ColorType, SKAlphaType.Premul));
            sk.Erase(SKColors.Transparent);
            return new Bitmap(sk);
        }

        public static Bitmap CreateBitmap(Bitmap source)
        {
            // This always makes a copy; Android returns source itself when it is immutable.
            return new Bitmap(source.Sk.Copy());
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            return CreateBitmap(source, x, y, width, height, null, false);
        }

        // The part (x, y, width, height) of source, transformed by m; the result is the bounding box.
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // Android throws IllegalArgumentException when the area lies outside source; no such
            // check is made here.
            var mx = m == null ? SKMatrix.Identity : m.Sk;
            var bounds = mx.MapRect(new SKRect(0, 0, width, height));
            int w = Math.Max(1, (int)Math.Round(bounds.Width));
            int h = Math.Max(1, (int)Math.Round(bounds.Height));
            var sk = new SKBitmap(new SKImageInfo(w, h, source.Sk.ColorType, source.Sk.AlphaType));
            sk.Erase(SKColors.Transparent);
            using (var canvas = new SKCanvas(sk))
            using (var image = SKImage.FromBitmap(source.Sk))
            using (var paint = new SKPaint())
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(mx);
                var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
                canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), sampling, paint);
            }
            return new Bitmap(sk);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            // Sizes of 0 or less become 1 here, where Android throws IllegalArgumentException.
            var info = new SKImageInfo(Math.Max(1, dstWidth), Math.Max(1, dstHeight), src.Sk.ColorType, src.Sk.AlphaType);
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
            return new Bitmap(src.Sk.Resize(info, sampling));
        }

        public override string ToString()
        {
            return "Bitmap " + Width + "x" + Height;
        }

        // Java enum Bitmap.CompressFormat
        public sealed class CompressFormat : Java.Lang.Object
        {
            internal readonly SKEncodedImageFormat Format;
            readonly string name;

            CompressFormat(SKEncodedImageFormat format, string name)
            {
                Format = format;
                this.name = name;
            }

            public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg, "JPEG");
            public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png, "PNG");
            public static CompressFormat Webp { get; } = new CompressFormat(SKEncodedImageFormat.Webp, "WEBP");

            public override string ToString()
            {
                return name;
            }
        }

        // Java enum Bitmap.Config
        public sealed class Config : Java.Lang.Object
        {
            internal readonly SKColorType ColorType;
            readonly string name;

            Config(SKColorType colorType, string name)
            {
                ColorType = colorType;
                this.name = name;
            }

            public static Config Argb8888 { get; } = new Config(SKImageInfo.PlatformColorType, "ARGB_8888");
            public static Config Rgb565 { get; } = new Config(SKColorType.Rgb565, "RGB_565");

            public override string ToString()
            {
                return name;
            }
        }
    }

    public static class BitmapFactory
    {
        public sealed class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public bool InPurgeable { get; set; }
            public bool InInputShareable { get; set; }
            public Bitmap.Config InPreferredConfig { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public string OutMimeType { get; set; }
        }

        public static Bitmap DecodeFile(string pathName)
        {
            return DecodeFile(pathName, null);
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (string.IsNullOrEmpty(pathName) || !File.Exists(pathName))
            {
                return null;
            }
            using (var s = File.OpenRead(pathName))
            {
                return Decode(s, opts);
            }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            return DecodeByteArray(data, offset, length, null);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            using (var s = new MemoryStream(data, offset, length, false))
            {
                return Decode(s, opts);
            }
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            return DecodeStream(stream, null, null);
        }

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            return stream == null ? null : Decode(stream, opts);
        }

        // A drawable of the app; a placeholder that is no image gives a small blank bitmap.
        public static Bitmap DecodeResource(Content.Res.Resources res, int id)
        {
            return DecodeResource(res, id, null);
        }

        public static Bitmap DecodeResource(Content.Res.Resources res, int id, Options opts)
        {
            // No density scaling is done here; Android scales a drawable from its density folder
            // to the screen's density.
            var name = Host.Phone.ResourceName(id);
            if (name != null)
            {
                foreach (var ext in new[] { ".png", ".jpg", ".jpeg", ".gif", ".webp", ".bmp" })
                {
                    using (var s = Host.Phone.OpenResource("Resources/drawable/" + name + ext))
                    {
                        if (s != null)
                        {
                            var b = Decode(s, opts);
                            if (b != null || (opts != null && opts.InJustDecodeBounds))
                            {
                                return b;
                            }
                        }
                    }
                }
            }
            // Android's decodeResource returns null when the resource cannot be opened or decoded;
            // here a blank 48 by 48 bitmap comes back, or just that size in bounds mode.
            if (opts != null && opts.InJustDecodeBounds)
            {
                opts.OutWidth = opts.OutHeight = 48;
                return null;
            }
            return Bitmap.CreateBitmap(48, 48, Bitmap.Config.Argb8888);
        }

        static Bitmap Decode(Stream stream, Options opts)
        {
            SKBitmap sk;
            try
            {
                var data = SKData.Create(stream);
                if (data == null)
                {
                    return null;
                }
                using (data)
                using (var codec = SKCodec.Create(data))
                {
                    if (codec == null)
                    {
                        return null;
                    }
                    if (opts != null)
                    {
                        opts.OutWidth = codec.Info.Width;
                        opts.OutHeight = codec.Info.Height;
                        opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
                        if (opts.InJustDecodeBounds)
                        {
                            return null;
                        }
                    }
                    // InPreferredConfig is ignored: every decode uses the platform's 32-bit color
                    // type, where Android honours RGB_565.
                    var info = codec.Info.WithColorType(SKImageInfo.PlatformColorType);
                    sk = SKBitmap.Decode(codec, info.WithAlphaType(info.AlphaType == SKAlphaType.Opaque ? SKAlphaType.Opaque : SKAlphaType.Premul));
                }
            }
            catch (Exception)
            {
                return null;
            }
            if (sk == null)
            {
                return null;
            }
            // InSampleSize: rounded down to a power of two, as Android does
            int sample = 1;
            if (opts != null)
            {
                while (sample * 2 <= opts.InSampleSize)
                {
                    sample *= 2;
                }
            }
            if (sample > 1)
            {
                var info = new SKImageInfo(Math.Max(1, sk.Width / sample), Math.Max(1, sk.Height / sample), sk.ColorType, sk.AlphaType);
                var small = sk.Resize(info, new SKSamplingOptions(SKFilterMode.Linear));
                sk.Dispose();
                sk = small;
            }
            if (opts != null)
            {
                opts.OutWidth = sk.Width;
                opts.OutHeight = sk.Height;
            }
            return new Bitmap(sk);
        }
    }
}
