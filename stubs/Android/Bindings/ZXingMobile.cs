// Stand-in for ZXing.Mobile (ZXing.Net.Mobile): the camera is the device's "scan FILE" answer, decoded with ZXing.Net over SkiaSharp.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using ZXing.Common;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static void Initialize(Android.App.Application app)
        {
        }

        public bool UseCustomOverlay { get; set; }
        public string TopText { get; set; }
        public string BottomText { get; set; }

        // Asks the person for a picture (Phone request "scan"); the result is the code found in it,
        // or null when there is none, given on the main thread.
        public Task<Result> Scan()
        {
            var done = new TaskCompletionSource<Result>();
            Android.Host.Phone.Ask(new Android.Host.Phone.Request
            {
                Kind = "scan",
                Text = string.Join(" / ", new[] { TopText, BottomText }),
                Answer = file =>
                {
                    var result = Decode(file);
                    Android.Host.Phone.Post(() => done.TrySetResult(result));
                }
            });
            return done.Task;
        }

        // stand-in only: the barcode in an image file, or null
        public static Result Decode(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return null;
            }
            using (var bitmap = SKBitmap.Decode(file))
            {
                if (bitmap == null)
                {
                    return null;
                }
                // BGRA bytes, transparency laid on white
                var pixels = bitmap.Pixels;
                var bytes = new byte[pixels.Length * 4];
                for (int i = 0; i < pixels.Length; i++)
                {
                    var c = pixels[i];
                    int a = c.Alpha;
                    bytes[i * 4] = (byte)((c.Blue * a + 255 * (255 - a)) / 255);
                    bytes[i * 4 + 1] = (byte)((c.Green * a + 255 * (255 - a)) / 255);
                    bytes[i * 4 + 2] = (byte)((c.Red * a + 255 * (255 - a)) / 255);
                    bytes[i * 4 + 3] = 255;
                }
                var reader = new BarcodeReaderGeneric
                {
                    AutoRotate = true,
                    Options = new DecodingOptions { TryHarder = true, TryInverted = true }
                };
                return reader.Decode(bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
            }
        }
    }
}
