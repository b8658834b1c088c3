/*
 * Loads images into ImageViews while limiting memory. A URI is decoded through the content
 * resolver on Android O and later, falling back to downsampled file decoding from the URI's path
 * if that fails or on older versions. Every bitmap is then halved repeatedly until it fits 4 MiB.
 */
using System;

using Android.Graphics;
using Android.Provider;
using Android.Widget;
using Android.Net;
using Android.Content;
using Android.OS;

namespace TalreVio
{
    public class MediaHelper
    {
        public static void SetImageURI(ImageView iv, Android.Net.Uri uri)
        {
            // On API 26+ the content resolver is tried first; any exception falls back to decoding
            // uri.Path as a file.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                try
                {
                    SetImageBitmap(iv, Android.Provider.MediaStore.Images.Media.GetBitmap(Common.CurrentActivity.ContentResolver, uri));
                }
                catch
                {
                    SetImageBitmap(iv, LessenUriImage(uri.Path));
                }
            }
            else
            {
                SetImageBitmap(iv, LessenUriImage(uri.Path));
            }
        }

        public static void SetImageBitmap(ImageView iv, Bitmap bitmap)
        {
            if (bitmap == null) return;
            // At four bytes per pixel, 4000x3000 is 48,000,000 bytes, then 2000x1500 at
            // 12,000,000, then 1000x750 at 3,000,000, which fits.
            while (bitmap.ByteCount > 1024 * 1024 * 4)
            {
                bitmap = Common.ZoomImage(bitmap, bitmap.Width / 2, bitmap.Height / 2);
            }
            iv.SetImageBitmap(bitmap);
        }

        /**
     * 读取本地图片,对尺寸过大的图片进行适当压缩
     *
     * @param path
     * @return
     */
        public static Bitmap LessenUriImage(String path)
        {
            BitmapFactory.Options options = new BitmapFactory.Options();
            // The first decode only reads the dimensions into options without allocating pixels.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(path, options);

            options.InJustDecodeBounds = false;
            // Sample size is the height divided by 320, truncated, with a minimum of 1: 1280 gives
            // 4, and 300 gives 0, raised to 1.
            int old = (int)(options.OutHeight / 320f);
            if (old <= 0) old = 1;
            options.InSampleSize = old;
            return BitmapFactory.DecodeFile(path, options);
        }
    }
}
