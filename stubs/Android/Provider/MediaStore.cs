// Stand-in for Android.Provider MediaStore, DocumentsContract and ThumbnailKind (Mono.Android). No Settings here: the app has its own.
using System;
using Android.Content;
using Android.Graphics;

namespace Android.Provider
{
    public enum ThumbnailKind
    {
        MiniKind = 1,
        FullScreenKind = 2,
        MicroKind = 3
    }

    public sealed class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public sealed class Images
        {
            public sealed class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                // A file address decodes directly; other addresses go through the content resolver.
                public static Bitmap GetBitmap(ContentResolver cr, Android.Net.Uri url)
                {
                    var path = url.Scheme == null || url.Scheme == "file" ? url.Path : DataPath(cr, url, null);
                    var bitmap = path == null ? null : BitmapFactory.DecodeFile(path);
                    // An undecodable file also throws here, where Android's GetBitmap returns
                    // null.
                    if (bitmap == null)
                    {
                        throw new System.IO.FileNotFoundException("No image at " + url);
                    }
                    return bitmap;
                }

                public sealed class InterfaceConsts
                {
                    public const string Data = "_data";
                    public const string Id = "_id";
                    public const string DisplayName = "_display_name";
                    public const string DateModified = "date_modified";
                }
            }

            public sealed class Thumbnails
            {
                // The image with that _id, scaled to fit 512x384 (MINI_KIND) or 96x96 (MICRO_KIND).
                public static Bitmap GetThumbnail(ContentResolver cr, long origId, ThumbnailKind kind, BitmapFactory.Options options)
                {
                    var path = DataPath(cr, Media.ExternalContentUri, origId);
                    var bitmap = path == null ? null : BitmapFactory.DecodeFile(path, options);
                    if (bitmap == null)
                    {
                        return null;
                    }
                    // Micro thumbnails are only scaled to fit 96x96 here, keeping their shape,
                    // where Android crops them to exactly 96x96; FullScreenKind gets the 512x384
                    // bound. A 1024x768 image at MiniKind gives scale 0.5 and 512x384.
                    int maxW = kind == ThumbnailKind.MicroKind ? 96 : 512;
                    int maxH = kind == ThumbnailKind.MicroKind ? 96 : 384;
                    double scale = Math.Min(1.0, Math.Min((double)maxW / bitmap.Width, (double)maxH / bitmap.Height));
                    return scale >= 1.0 ? bitmap
                        : Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width * scale), (int)(bitmap.Height * scale), true);
                }
            }
        }

        public sealed class Video
        {
            public sealed class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }

        public sealed class Audio
        {
            public sealed class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }

        // the _data column of the row (with that _id when given) that the resolver answers for uri
        static string DataPath(ContentResolver cr, Android.Net.Uri uri, long? id)
        {
            if (cr == null)
            {
                return null;
            }
            var cursor = id == null
                ? cr.Query(uri, new[] { Images.Media.InterfaceConsts.Data }, null, null, null)
                : cr.Query(uri, new[] { Images.Media.InterfaceConsts.Data, Images.Media.InterfaceConsts.Id }, "_id=?", new[] { id.ToString() }, null);
            if (cursor == null)
            {
                return null;
            }
            try
            {
                int data = cursor.GetColumnIndex(Images.Media.InterfaceConsts.Data);
                int idColumn = cursor.GetColumnIndex(Images.Media.InterfaceConsts.Id);
                while (data >= 0 && cursor.MoveToNext())
                {
                    if (id == null || idColumn < 0 || cursor.GetLong(idColumn) == id.Value)
                    {
                        return cursor.GetString(data);
                    }
                }
                return null;
            }
            finally
            {
                cursor.Close();
            }
        }
    }

    public sealed class DocumentsContract
    {
        // content://AUTHORITY/document/ID (or .../tree/X/document/ID)
        public static bool IsDocumentUri(Context context, Android.Net.Uri uri)
        {
            // The context is ignored and the authority is not checked, unlike Android, which
            // requires a registered documents provider.
            return uri != null && uri.Scheme == "content" && GetDocumentId(uri) != null;
        }

        public static string GetDocumentId(Android.Net.Uri documentUri)
        {
            var segments = documentUri.PathSegments;
            for (int i = 0; i + 1 < segments.Count; i++)
            {
                if (segments[i] == "document")
                {
                    return segments[i + 1];
                }
            }
            // A non-document address gives null here, where Android throws
            // IllegalArgumentException.
            return null;
        }
    }
}
