// Stand-in for Android.Content shared preferences (Mono.Android): ISharedPreferences kept as XML files under the phone's shared_prefs folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Host;

namespace Android.Content
{
    public interface ISharedPreferences : IDisposable
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    // One object per name, as on Android; written in Android's <map> format.
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> _open = new Dictionary<string, SharedPreferences>();
        readonly string _path;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal static void Reset()
        {
            lock (_open) _open.Clear();
        }

        internal static SharedPreferences Get(string name)
        {
            lock (_open)
            {
                if (!_open.TryGetValue(name, out var p))
                    _open[name] = p = new SharedPreferences(Path.Combine(Phone.FilePath("shared_prefs"), name + ".xml"));
                return p;
            }
        }

        SharedPreferences(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            foreach (XElement e in XDocument.Load(path).Root.Elements())
            {
                string key = (string)e.Attribute("name");
                if (key == null)
                    continue;
                // Only string, boolean and int entries are loaded, so long, float and set entries
                // in the file are dropped and vanish at the next Write; Android keeps them.
                switch (e.Name.LocalName)
                {
                    case "string": _values[key] = e.Value; break;
                    case "boolean": _values[key] = (bool)e.Attribute("value"); break;
                    case "int": _values[key] = (int)e.Attribute("value"); break;
                }
            }
        }

        public string GetString(string key, string defValue)
        {
            // Here and in GetBoolean and GetInt, a key holding another type gives defValue, where
            // Android throws ClassCastException.
            lock (_values) return _values.TryGetValue(key, out object v) && v is string s ? s : defValue;
        }

        public bool GetBoolean(string key, bool defValue)
        {
            lock (_values) return _values.TryGetValue(key, out object v) && v is bool b ? b : defValue;
        }

        public int GetInt(string key, int defValue)
        {
            lock (_values) return _values.TryGetValue(key, out object v) && v is int i ? i : defValue;
        }

        public bool Contains(string key)
        {
            lock (_values) return _values.ContainsKey(key);
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        void Write()
        {
            var map = new XElement("map");
            foreach (var kv in _values)
            {
                if (kv.Value is string s)
                    map.Add(new XElement("string", new XAttribute("name", kv.Key), s));
                else if (kv.Value is bool b)
                    map.Add(new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b ? "true" : "false")));
                else if (kv.Value is int i)
                    map.Add(new XElement("int", new XAttribute("name", kv.Key), new XAttribute("value", i)));
            }
            new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(_path);
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _prefs;
            readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            static readonly object Removed = new object();
            bool _clear;

            internal Editor(SharedPreferences prefs)
            {
                _prefs = prefs;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes[key] = (object)value ?? Removed;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes[key] = Removed;
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            public bool Commit()
            {
                lock (_prefs._values)
                {
                    if (_clear)
                        _prefs._values.Clear();
                    foreach (var kv in _changes)
                    {
                        if (kv.Value == Removed)
                            _prefs._values.Remove(kv.Key);
                        else
                            _prefs._values[kv.Key] = kv.Value;
                    }
                    _changes.Clear();
                    _clear = false;
                    _prefs.Write();
                }
                // This is always true here, since a failed write throws; Android's commit returns
                // false when the write fails.
                return true;
            }

            public void Apply()
            {
                // This writes synchronously, while Android's apply updates memory at once and
                // writes to disk in the background.
                Commit();
            }
        }
    }
}
