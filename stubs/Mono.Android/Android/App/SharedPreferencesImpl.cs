// Stand-in for Android's SharedPreferencesImpl (android.app): one preferences file kept under the device folder
// (data/PACKAGE/shared_prefs/NAME.xml, Android's <map> format), read once and written on each Commit.
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Content;

namespace Android.App
{
    public sealed class SharedPreferencesImpl : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferencesImpl> _open = new Dictionary<string, SharedPreferencesImpl>();

        readonly string _file;
        readonly Dictionary<string, object> _map = new Dictionary<string, object>();

        public static SharedPreferencesImpl Get(string file)
        {
            lock (_open)
            {
                if (!_open.TryGetValue(file, out var prefs))
                    _open[file] = prefs = new SharedPreferencesImpl(file);
                return prefs;
            }
        }

        SharedPreferencesImpl(string file)
        {
            _file = file;
            if (!File.Exists(file))
                return;
            // Only string, boolean and int entries are read; Android's also keeps long, float and
            // string-set entries.
            foreach (var e in XDocument.Load(file).Root.Elements())
            {
                var name = (string)e.Attribute("name");
                if (e.Name == "string")
                    _map[name] = e.Value;
                else if (e.Name == "boolean")
                    _map[name] = (bool)e.Attribute("value");
                else if (e.Name == "int")
                    _map[name] = (int)e.Attribute("value");
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new EditorImpl(this);
        }

        public bool GetBoolean(string key, bool defValue)
        {
            lock (_map)
                return _map.TryGetValue(key, out var v) ? (bool)v : defValue;
        }

        public int GetInt(string key, int defValue)
        {
            lock (_map)
                return _map.TryGetValue(key, out var v) ? (int)v : defValue;
        }

        public string GetString(string key, string defValue)
        {
            lock (_map)
                return _map.TryGetValue(key, out var v) ? (string)v : defValue;
        }

        bool Commit(Dictionary<string, object> changes)
        {
            lock (_map)
            {
                foreach (var c in changes)
                {
                    if (c.Value == null)
                        _map.Remove(c.Key);
                    else
                        _map[c.Key] = c.Value;
                }
                var root = new XElement("map");
                foreach (var p in _map)
                {
                    if (p.Value is string s)
                        root.Add(new XElement("string", new XAttribute("name", p.Key), s));
                    else
                        root.Add(new XElement(p.Value is bool ? "boolean" : "int", new XAttribute("name", p.Key),
                            new XAttribute("value", p.Value is bool b ? (b ? "true" : "false") : p.Value.ToString())));
                }
                var tmp = _file + ".tmp";
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(tmp);
                File.Move(tmp, _file, true);
                // Never returns false: a failed write throws here, whereas Android's Commit
                // returns false.
                return true;
            }
        }

        sealed class EditorImpl : ISharedPreferencesEditor
        {
            readonly SharedPreferencesImpl _prefs;
            readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            public EditorImpl(SharedPreferencesImpl prefs)
            {
                _prefs = prefs;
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

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes[key] = null;
                return this;
            }

            public bool Commit()
            {
                // Changes stay in the editor after Commit, so a second Commit writes them again;
                // Android's editor clears them once committed.
                return _prefs.Commit(_changes);
            }
        }
    }
}
