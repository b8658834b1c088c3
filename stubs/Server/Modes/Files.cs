// Part of the stand-in for the back-end server: the files it keeps (DownLoad) and where it keeps them.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace TalreVio.Server
{
    public static partial class Modes
    {
        // guid -> the bytes of that SY0_UploadFile file (FileManage.Down, GridViewIconAdapter); "" when none is kept.
        public static object DownLoad(Call c)
        {
            Row row = c.Db.First("SELECT GUID FROM SY0_UploadFile WHERE GUID=@0", c["guid"] ?? string.Empty);
            string path = row == null ? null : FileStore.PathOf(c.Db, row.Text("GUID"));
            return path != null && File.Exists(path) ? File.ReadAllBytes(path) : (object)string.Empty;
        }
    }

    // The store: a folder beside the database file (<db>.files/), one file a SY0_UploadFile row, named by its GUID.
    public static class FileStore
    {
        public static string PathOf(Db db, string guid)
        {
            if (string.IsNullOrEmpty(guid) || Path.GetFileName(guid) != guid) return null;
            return Path.Combine(db.Path + ".files", guid);
        }

        // A new database's seeded rows get their files: small PNG images of one colour each.
        public static void Seed(Db db)
        {
            foreach (Row row in db.Query("SELECT GUID FROM SY0_UploadFile"))
            {
                string path = PathOf(db, row.Text("GUID"));
                if (path == null || File.Exists(path)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                byte[] colour = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(row.Text("GUID")));
                File.WriteAllBytes(path, Png(64, 32, colour[0], colour[1], colour[2]));
            }
        }

        // An RGB PNG of one colour.
        static byte[] Png(int width, int height, byte r, byte g, byte b)
        {
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                for (int y = 0; y < height; y++)
                {
                    z.WriteByte(0);     // no filter
                    for (int x = 0; x < width; x++) z.Write(new[] { r, g, b });
                }
            }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;              // bits a channel
            header[9] = 2;              // RGB
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] typed = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(typed, 0);
            data.CopyTo(typed, 4);
            var number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            s.Write(number);
            s.Write(typed);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in typed)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
            s.Write(number);
        }
    }
}
