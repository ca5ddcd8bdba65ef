/*
 * Reads the appSettings section of an XML config file into a string dictionary and keeps the
 * parsed XmlDocument. Reads come from the dictionary, while writes change both the dictionary and
 * the matching add element, which Save then writes out. Load must run before the setters, Save or
 * AppSettingsKeyList, which otherwise hit null fields; the getters instead return their defaults.
 * Typed overloads convert to and from strings, formatting with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace Briteria.Common {
    public class ConfigManager {
        /// <summary>
        /// Set while Load or Save runs. Setters, Load and Save return without effect while either
        /// flag is true.
        /// </summary>
        private volatile bool _onload = false;
        private volatile bool _onsave = false;

        private XmlDocument _document = null;
        private XmlNode _appSettingsNode = null;
        private Dictionary<string, string> _appSettings = null;

        // XML Tags
        private const string AppSettings = "appSettings";
        private const string Add = "add";
        private const string Key = "key";
        private const string Value = "value";

        public ConfigManager() {
        }
        /// <summary>
        /// Returns defaultValue when the key is absent, the stored text is empty, or the lookup
        /// throws (as before Load, when the dictionary is null).
        /// </summary>
        public string AppSettingsGetValue(string key, string defaultValue) {
            string ret = null;
            try {
                if (_appSettings.ContainsKey(key))
                    ret = _appSettings[key];
            } catch {
            }

            if (string.IsNullOrEmpty(ret))
                return defaultValue;

            return ret;

        }

        /// <summary>
        /// Reads the text through the string overload, then parses it with the current culture.
        /// Text such as "abc", or a number beyond long's range, is swallowed and defaultValue is
        /// returned.
        /// </summary>
        public long AppSettingsGetValue(string key, long defaultValue) {
            long ret = defaultValue;
            try {
                string temp = AppSettingsGetValue(key, null);
                if (!string.IsNullOrEmpty(temp))
                    ret = Convert.ToInt64(temp);
            } catch {
            }

            return ret;
        }

        public int AppSettingsGetValue(string key, int defaultValue) {
            int ret = defaultValue;
            try {
                string temp = AppSettingsGetValue(key, null);
                if (!string.IsNullOrEmpty(temp))
                    ret = Convert.ToInt32(temp);
            } catch {
            }

            return ret;
        }

        /// <summary>
        /// Convert.ToBoolean accepts only true or false, in any letter case, with surrounding
        /// whitespace. Text such as "1" falls back to defaultValue.
        /// </summary>
        public bool AppSettingsGetValue(string key, bool defaultValue) {
            bool ret = defaultValue;
            try {
                string temp = AppSettingsGetValue(key, null);
                if (!string.IsNullOrEmpty(temp))
                    ret = Convert.ToBoolean(temp);
            } catch {
            }

            return ret;
        }

        public void AppSettingsSetValue(string key, string value) {
            if (_onload || _onsave)
                return;

            // An existing key updates the dictionary and the first add element whose key attribute
            // matches, then returns.
            if (_appSettings.ContainsKey(key)) {
                _appSettings[key] = value;
                foreach (XmlNode item in _appSettingsNode.ChildNodes) {
                    if (item.Name.Equals(Add) && item.Attributes[Key].Value.Equals(key)) {
                        item.Attributes[Value].Value = value;
                        return;
                    }
                }
            } else {
                // A new key gets a new add element with key and value attributes, appended as the
                // last child of appSettings.
                _appSettings[key] = value;
                XmlAttribute keyAttribute = _document.CreateAttribute(Key);
                keyAttribute.Value = key;
                XmlAttribute valueAttribute = _document.CreateAttribute(Value);
                valueAttribute.Value = value;
                XmlNode newNode = _document.CreateNode(XmlNodeType.Element, Add, string.Empty);
                newNode.Attributes.Append(keyAttribute);
                newNode.Attributes.Append(valueAttribute);
                _appSettingsNode.InsertAfter(newNode, _appSettingsNode.LastChild);
            }
        }

        public void AppSettingsSetValue(string key, long value) {
            AppSettingsSetValue(key, value.ToString(CultureInfo.InvariantCulture));
        }
        public void AppSettingsSetValue(string key, int value) {
            AppSettingsSetValue(key, value.ToString(CultureInfo.InvariantCulture));
        }
        public void AppSettingsSetValue(string key, bool value) {
            AppSettingsSetValue(key, value.ToString(CultureInfo.InvariantCulture));
        }


        public void Load(string configFile) {
            if (_onload || _onsave)
                return;

            _onload = true;
            // Parses into locals and assigns the three fields only after the whole section is
            // read. A failure therefore throws and leaves any earlier loaded state untouched.
            try {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(configFile);
                XmlNode appSettingsNode = document.GetElementsByTagName(AppSettings)[0];
                Dictionary<string, string> appSettings = new Dictionary<string, string>();

                foreach (XmlNode item in appSettingsNode.ChildNodes) {
                    if (item.Name.Equals(Add)) {
                        // A repeated key overwrites, so the last add element for that key supplies
                        // the value.
                        appSettings[item.Attributes[Key].Value] = item.Attributes[Value].Value;
                    }
                }
                _document = document;
                _appSettingsNode = appSettingsNode;
                _appSettings = appSettings;
            } finally {
                _onload = false;
            }
        }
        public void Save(string configFile) {
            if (_onload || _onsave)
                return;

            _onsave = true;
            try {
                _document.Save(configFile);
            } finally {
                _onsave = false;
            }
        }

        public string[] AppSettingsKeyList {
            get
            {
                // Returns a copy of the keys, so later setters do not alter an array already
                // handed out.
                return _appSettings.Keys.ToArray();
            }
        }
    }
}
