// Stand-in for Android.Net.Uri (Mono.Android): an address parsed into scheme, authority and path.
using System;
using System.Linq;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        public abstract string Scheme { get; }
        public abstract string Authority { get; }
        public abstract string Path { get; }
        public abstract string Query { get; }
        public abstract string EncodedPath { get; }

        // the decoded segments of the encoded path, empty ones left out
        public System.Collections.Generic.IList<string> PathSegments
        {
            get
            {
                var p = EncodedPath ?? string.Empty;
                return p.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(StringUri.Decode).ToList();
            }
        }

        public string LastPathSegment { get { return PathSegments.LastOrDefault(); } }

        public static Uri Parse(string uriString)
        {
            if (uriString == null)
            {
                throw new ArgumentNullException(nameof(uriString));
            }
            return new StringUri(uriString);
        }

        // file:// + the file's absolute path, each segment encoded
        public static Uri FromFile(Java.IO.File file)
        {
            var encoded = string.Join("/", file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString));
            return new StringUri("file://" + encoded);
        }

        public override bool Equals(object obj)
        {
            return obj is Uri u && u.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        sealed class StringUri : Uri
        {
            readonly string text;
            readonly string scheme, authority, path, query, encodedPath;

            internal StringUri(string text)
            {
                this.text = text;
                var rest = text;
                // The fragment is cut off and kept nowhere, while Android's Uri keeps it for its
                // Fragment property.
                int hash = rest.IndexOf('#');
                if (hash >= 0)
                {
                    rest = rest.Substring(0, hash);
                }
                int colon = rest.IndexOf(':');
                int stop = rest.IndexOfAny(new[] { '/', '?' });
                if (colon > 0 && (stop < 0 || colon < stop))
                {
                    scheme = rest.Substring(0, colon);
                    rest = rest.Substring(colon + 1);
                    if (!rest.StartsWith("/"))
                    {
                        return;   // opaque (tel:, mailto:, javascript:): no authority, path or query
                    }
                }
                int q = rest.IndexOf('?');
                if (q >= 0)
                {
                    query = Decode(rest.Substring(q + 1));
                    rest = rest.Substring(0, q);
                }
                if (rest.StartsWith("//"))
                {
                    int slash = rest.IndexOf('/', 2);
                    var a = slash < 0 ? rest.Substring(2) : rest.Substring(2, slash - 2);
                    authority = a.Length == 0 ? null : Decode(a);
                    rest = slash < 0 ? string.Empty : rest.Substring(slash);
                }
                encodedPath = rest;
                path = Decode(rest);
            }

            internal static string Decode(string s)
            {
                try
                {
                    return System.Uri.UnescapeDataString(s);
                }
                catch (Exception)
                {
                    return s;
                }
            }

            public override string Scheme { get { return scheme; } }
            public override string Authority { get { return authority; } }
            public override string Path { get { return path; } }
            public override string Query { get { return query; } }
            public override string EncodedPath { get { return encodedPath; } }

            public override string ToString()
            {
                return text;
            }
        }
    }
}
