// Part of the stand-in for the back-end server: files the app uploads (Upload, UploadImage), their thumbnails
// (DownLoadThumbnail) and their removal (DeleteFile), kept in the file store of Files.cs.
using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using SkiaSharp;

namespace TalreVio.Server
{
    public static partial class Modes
    {
        // Thumbnails fit in this many pixels each way.
        const int ThumbnailSize = 320;

        // multipart: the part "file" and guid, fileName, proid, no_comp -> the bytes kept under guid with their
        // SY0_UploadFile row (a second upload of a guid replaces it): "true"; "false" without a file or a usable guid.
        public static object Upload(Call c)
        {
            IFormFile file = c.Files == null ? null : c.Files.GetFile("file");
            string guid = c["guid"], path = FileStore.PathOf(c.Db, guid);
            if (file == null || path == null) return "false";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream s = File.Create(path)) file.CopyTo(s);
            string name = Path.GetFileName(c["fileName"] ?? file.FileName);
            c.Db.Execute("INSERT OR REPLACE INTO SY0_UploadFile (GUID, FileName, NO_COMP, ProID) VALUES (@0, @1, @2, @3)",
                guid, name, c["no_comp"], c["proid"]);
            return "true";
        }

        // A photo (the app has scaled it already; field and mode name where it goes): kept as Upload keeps files.
        public static object UploadImage(Call c)
        {
            return Upload(c);
        }

        // guid -> the picture made smaller to fit ThumbnailSize (never larger), PNG stays PNG, others become JPEG;
        // "" when there is no such file or it is no picture.
        public static object DownLoadThumbnail(Call c)
        {
            Row row = c.Db.First("SELECT GUID FROM SY0_UploadFile WHERE GUID=@0", c["guid"] ?? string.Empty);
            string path = row == null ? null : FileStore.PathOf(c.Db, row.Text("GUID"));
            if (path == null || !File.Exists(path)) return string.Empty;
            SKEncodedImageFormat format;
            using (SKCodec codec = SKCodec.Create(path))
            {
                if (codec == null) return string.Empty;
                format = codec.EncodedFormat == SKEncodedImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
            }
            using (SKBitmap picture = SKBitmap.Decode(path))
            {
                if (picture == null) return string.Empty;
                double scale = Math.Min(1.0, Math.Min((double)ThumbnailSize / picture.Width, (double)ThumbnailSize / picture.Height));
                var size = new SKImageInfo(Math.Max(1, (int)(picture.Width * scale)), Math.Max(1, (int)(picture.Height * scale)));
                using (SKBitmap small = picture.Resize(size, new SKSamplingOptions(SKFilterMode.Linear)))
                using (SKData data = small.Encode(format, 80))
                {
                    return data.ToArray();
                }
            }
        }

        // guid -> its file, SY0_UploadFile row and panorama rows removed: "true"; "false" when no such file was kept.
        public static object DeleteFile(Call c)
        {
            string guid = c["guid"] ?? string.Empty;
            if (c.Db.Execute("DELETE FROM SY0_UploadFile WHERE GUID=@0", guid) == 0) return "false";
            c.Db.Execute("DELETE FROM SY0_Panorama WHERE guid=@0", guid);
            string path = FileStore.PathOf(c.Db, guid);
            if (path != null) File.Delete(path);
            return "true";
        }
    }
}
