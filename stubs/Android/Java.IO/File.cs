// Stand-in for Java.IO File, Reader, InputStreamReader, BufferedReader and LineNumberReader (Mono.Android) over System.IO.
using System;
using System.IO;
using System.Linq;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        readonly string path;

        public File(string pathname)
        {
            if (pathname == null)
            {
                throw new ArgumentNullException(nameof(pathname));
            }
            path = Normalize(pathname);
        }

        public File(string parent, string child) : this(parent == null ? child : Normalize(parent) + "/" + child)
        {
        }

        public File(File parent, string child) : this(parent == null ? null : parent.Path, child)
        {
        }

        // as Java: separators collapsed, no trailing separator
        static string Normalize(string p)
        {
            p = p.Replace('\\', '/');
            while (p.Contains("//"))
            {
                p = p.Replace("//", "/");
            }
            return p.Length > 1 ? p.TrimEnd('/') : p;
        }

        public string Path { get { return path; } }
        public string AbsolutePath
        {
            get { return System.IO.Path.IsPathRooted(path) ? path : Normalize(Directory.GetCurrentDirectory() + "/" + path); }
        }
        public string Name { get { int i = path.LastIndexOf('/'); return i < 0 ? path : path.Substring(i + 1); } }
        public string Parent { get { int i = path.LastIndexOf('/'); return i < 0 ? null : i == 0 ? "/" : path.Substring(0, i); } }
        public File ParentFile { get { var p = Parent; return p == null ? null : new File(p); } }
        public bool IsDirectory { get { return Directory.Exists(path); } }
        public bool IsFile { get { return System.IO.File.Exists(path); } }

        public bool Exists() { return IsFile || IsDirectory; }
        public long Length() { return IsFile ? new FileInfo(path).Length : 0; }
        /// <summary>
        /// Unlike Java, where canRead also checks the app's read permission, this stub reports only
        /// that the path exists.
        /// </summary>
        public bool CanRead() { return Exists(); }

        public bool Delete()
        {
            try
            {
                if (IsFile)
                {
                    System.IO.File.Delete(path);
                    return true;
                }
                if (IsDirectory && !Directory.EnumerateFileSystemEntries(path).Any())
                {
                    Directory.Delete(path);
                    return true;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return false;
        }

        public bool Mkdir()
        {
            if (Exists() || Parent == null || !Directory.Exists(Parent))
            {
                return false;
            }
            Directory.CreateDirectory(path);
            return true;
        }

        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public bool CreateNewFile()
        {
            if (Exists())
            {
                return false;
            }
            System.IO.File.Create(path).Dispose();
            return true;
        }

        // null when this is not a directory
        public File[] ListFiles()
        {
            if (!IsDirectory)
            {
                return null;
            }
            // Entries come back sorted by ordinal name, which Java's listFiles does not promise.
            return Directory.EnumerateFileSystemEntries(path)
                .OrderBy(p => p, StringComparer.Ordinal)
                .Select(p => new File(path, System.IO.Path.GetFileName(p)))
                .ToArray();
        }

        public override bool Equals(object obj)
        {
            return obj is File f && f.path == path;
        }

        public override int GetHashCode()
        {
            return path.GetHashCode();
        }

        public override string ToString()
        {
            return path;
        }
    }

    public abstract class Reader : Java.Lang.Object
    {
        internal abstract TextReader Text { get; }

        public virtual int Read() { return Text.Read(); }
        /// <summary>
        /// At the end of the stream this gives 0, from TextReader, where Java's Reader gives -1.
        /// </summary>
        public virtual int Read(char[] buffer, int offset, int length) { return Text.Read(buffer, offset, length); }
        public virtual void Close() { Text.Dispose(); }
    }

    public class InputStreamReader : Reader
    {
        readonly StreamReader reader;

        public InputStreamReader(Stream stream)
        {
            reader = new StreamReader(stream);
        }

        internal override TextReader Text { get { return reader; } }
    }

    public class BufferedReader : Reader
    {
        readonly Reader inner;

        public BufferedReader(Reader reader)
        {
            inner = reader;
        }

        internal override TextReader Text { get { return inner.Text; } }

        // the next line without its end, or null at the end of the stream
        public virtual string ReadLine() { return Text.ReadLine(); }
    }

    public class LineNumberReader : BufferedReader
    {
        public LineNumberReader(Reader reader) : base(reader)
        {
        }

        /// <summary>
        /// Only ReadLine advances this count, whereas Java's LineNumberReader also counts the line
        /// ends that Read passes over.
        /// </summary>
        public int LineNumber { get; set; }

        public override string ReadLine()
        {
            var line = base.ReadLine();
            if (line != null)
            {
                LineNumber++;
            }
            return line;
        }
    }
}
