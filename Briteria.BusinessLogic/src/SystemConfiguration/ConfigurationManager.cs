using System;
using System.Linq;
using System.Collections;

namespace Briteria.BusinessLogic.SystemConfiguration
{
    /// <summary>
    /// Reads key/value pairs from add elements inside appSettings of an XML stream and holds them
    /// in memory only.
    /// </summary>
    public class ConfigurationManager
    {
        private const String APPSETTINGS_SECTION = "appSettings";
        private const String ADD = "add";
        private const String KEY = "key";
        private const String VALUE = "value";

        private Hashtable appSettings;

        /// <summary>
        /// ctor.
        /// </summary>
        public ConfigurationManager()
        {
            appSettings = new Hashtable();
        }

        /// <summary>
        /// Find AppSetting by key=name.
        ///  If appSetting don't not found then return null value.
        /// </summary>
        /// <param name="key">appSetting key name.</param>
        /// <returns>appSetting value or null.</returns>
        public String GetAppSetting(String key)
        {
            return GetAppSetting(key, null);
        }
        /// <summary>
        /// Find AppSetting by key=name.
        /// </summary>
        /// <param name="key">appSetting key name.</param>
        /// <param name="defaultValue">default value when appSetting don't found.</param>
        /// <returns>appSetting value or default value.</returns>
        public String GetAppSetting(String key, String defaultValue)
        {
            // A missing key is logged as an error on every lookup. A key present with a null value
            // returns null, not the default.
            if (!appSettings.Contains(key)) {
                Logger.Logger.Default.Log("Opera Configuration: missing " + key, Logger.LogType.Error);
                return defaultValue;
            }
            return (String)appSettings[key];
        }

        /// <summary>
        /// Load configuration.
        /// </summary>
        /// <param name="xmlStream">xmlstream with configuration.</param>
        public void Load(System.IO.Stream xmlStream)
        {
            using(System.Xml.XmlReader reader = System.Xml.XmlReader.Create(xmlStream))
            {
                while (reader.Read())
                {
                    // Skips nodes up to an appSettings start. The inner loop then reads until the
                    // end tag, which also reports the name appSettings.
                    if (reader.Name != APPSETTINGS_SECTION)
                    {
                        continue;
                    }
                    while (reader.Read())
                    {
                        if (reader.Name == APPSETTINGS_SECTION)
                        {
                            break;
                        }
                        if (reader.Name == ADD) 
                        {
                            String key = reader.GetAttribute(KEY);
                            String value = reader.GetAttribute(VALUE);
                            // add elements without a key are ignored; a repeated key keeps the
                            // last value read.
                            if (key != null) appSettings[key] = value;
                        }
                    }
                }
            }
        }
    }
}
