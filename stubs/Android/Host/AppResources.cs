// Stand-in host (no Mono.Android counterpart): the app's resources, read from its manifest resources and its Resource class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Android.Host
{
    internal static class AppResources
    {
        static readonly object _gate = new object();
        static Assembly _loaded;
        // kind ("id", "layout", ...) -> name -> id, and id -> (kind, name)
        static Dictionary<string, Dictionary<string, int>> _ids;
        static Dictionary<int, List<(string Kind, string Name)>> _names;
        static Dictionary<string, string> _strings;
        static XElement _manifest;
        // ids given to "@+id/x" names that the Resource class lacks
        static int _nextId = 0x7e000001;

        static void Load()
        {
            lock (_gate)
            {
                if (_loaded == Phone.App && _ids != null)
                    return;
                _loaded = Phone.App;
                _ids = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
                _names = new Dictionary<int, List<(string, string)>>();
                _strings = new Dictionary<string, string>();
                _manifest = null;
                if (Phone.App == null)
                    return;
                Type resource = null;
                var attr = Phone.App.GetCustomAttributes(typeof(Android.Runtime.ResourceDesignerAttribute), false)
                    .Cast<Android.Runtime.ResourceDesignerAttribute>().FirstOrDefault();
                if (attr != null)
                    resource = Phone.App.GetType(attr.FullName, false);
                if (resource != null)
                {
                    foreach (Type nested in resource.GetNestedTypes())
                    {
                        string kind = nested.Name == "Attribute" ? "attr" : nested.Name.ToLowerInvariant();
                        var map = new Dictionary<string, int>();
                        foreach (FieldInfo f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                        {
                            if (f.FieldType != typeof(int))
                                continue;
                            int id = (int)f.GetValue(null);
                            map[f.Name] = id;
                            if (!_names.TryGetValue(id, out var list))
                                _names[id] = list = new List<(string, string)>();
                            list.Add((kind, f.Name));
                        }
                        _ids[kind] = map;
                    }
                }
                foreach (string res in Phone.App.GetManifestResourceNames())
                {
                    if (!res.StartsWith("Resources/values", StringComparison.OrdinalIgnoreCase) || !res.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // the default values only (values-xx folders are other languages)
                    if (!res.StartsWith("Resources/values/", StringComparison.OrdinalIgnoreCase))
                        continue;
                    using (Stream s = Phone.App.GetManifestResourceStream(res))
                    {
                        XDocument doc = XDocument.Load(s);
                        foreach (XElement e in doc.Root.Elements("string"))
                        {
                            string name = (string)e.Attribute("name");
                            if (name != null)
                                _strings[name] = Unescape(e);
                        }
                    }
                }
                using (Stream s = Open("Properties/AndroidManifest.xml"))
                {
                    if (s != null)
                        _manifest = XDocument.Load(s).Root;
                }
            }
        }

        // Android string resource escapes: \' \" \n \t \\ \@ \?, and quotes keep spaces.
        static string Unescape(XElement e)
        {
            string raw = string.Concat(e.Nodes().Select(n => n is XText t ? t.Value : n.ToString()));
            var sb = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (c == '\\' && i + 1 < raw.Length)
                {
                    char n = raw[++i];
                    sb.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
                }
                else if (c == '"')
                    quoted = !quoted;
                else if (!quoted && char.IsWhiteSpace(c))
                {
                    if (sb.Length == 0 || sb[sb.Length - 1] != ' ')
                        sb.Append(' ');
                }
                else
                    sb.Append(c);
            }
            return sb.ToString().Trim(' ');
        }

        internal static int Id(string kind, string name)
        {
            Load();
            if (name == null)
                return 0;
            lock (_gate)
            {
                if (_ids.TryGetValue(kind, out var map) && map.TryGetValue(name, out int id))
                    return id;
            }
            return 0;
        }

        // The id of "@+id/name" in a layout: the Resource class's, or a new one kept for the name.
        internal static int IdFor(string name)
        {
            int id = Id("id", name);
            if (id != 0)
                return id;
            lock (_gate)
            {
                if (!_ids.TryGetValue("id", out var map))
                    _ids["id"] = map = new Dictionary<string, int>();
                if (!map.TryGetValue(name, out id))
                {
                    id = _nextId++;
                    map[name] = id;
                    _names[id] = new List<(string, string)> { ("id", name) };
                }
                return id;
            }
        }

        // The name of a resource id; kind first when given, else any kind.
        internal static string Name(string kind, int id)
        {
            Load();
            lock (_gate)
            {
                if (!_names.TryGetValue(id, out var list))
                    return null;
                if (kind != null)
                {
                    var hit = list.FirstOrDefault(x => x.Kind == kind);
                    return hit.Name;
                }
                return list[0].Name;
            }
        }

        // The name of a layout given as an id: a layout's own, or any resource's (the app passes style ids).
        internal static string LayoutName(int id)
        {
            return Name("layout", id) ?? Name(null, id);
        }

        internal static string String(string name)
        {
            Load();
            if (name == null)
                return null;
            lock (_gate)
                return _strings.TryGetValue(name, out string s) ? s : null;
        }

        // "@string/x" -> its text; any other text as it is.
        internal static string Text(string value)
        {
            if (value != null && value.StartsWith("@string/"))
                return String(value.Substring(8)) ?? value;
            return value;
        }

        internal static Stream Open(string path)
        {
            Assembly app = Phone.App;
            if (app == null || path == null)
                return null;
            path = path.Replace('\\', '/').TrimStart('/');
            Stream s = app.GetManifestResourceStream(path);
            if (s != null)
                return s;
            string hit = app.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
            return hit == null ? null : app.GetManifestResourceStream(hit);
        }

        // "Resources/<folder>/<name>.*": the first resource of that name, whatever its extension.
        internal static Stream OpenNamed(string folder, string name)
        {
            Assembly app = Phone.App;
            if (app == null || name == null)
                return null;
            string prefix = "Resources/" + folder + "/" + name + ".";
            string hit = app.GetManifestResourceNames().FirstOrDefault(n => n.StartsWith(prefix, StringComparison.Ordinal))
                ?? app.GetManifestResourceNames().FirstOrDefault(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return hit == null ? null : app.GetManifestResourceStream(hit);
        }

        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        internal static string PackageName
        {
            get
            {
                Load();
                return (string)_manifest?.Attribute("package") ?? Phone.App?.GetName().Name ?? "app";
            }
        }

        internal static string VersionName
        {
            get
            {
                Load();
                return (string)_manifest?.Attribute(AndroidNs + "versionName") ?? "1.0";
            }
        }

        internal static int VersionCode
        {
            get
            {
                Load();
                return int.TryParse((string)_manifest?.Attribute(AndroidNs + "versionCode"), out int v) ? v : 1;
            }
        }
    }
}
