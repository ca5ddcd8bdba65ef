// Stand-in for Plugin.Settings.SettingsImplementation (Xam.Plugins.Settings, Android): the values are kept in the
// app's SharedPreferences (the default file, or the one named), so they survive a restart.
using System;
using Android.Content;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public class SettingsImplementation : ISettings
    {
        static ISharedPreferences Prefs(string fileName)
        {
            return Android.App.Application.Context.GetSharedPreferences(fileName ?? Android.Device.PackageName + "_preferences", FileCreationMode.Private);
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return Prefs(fileName).GetString(key, defaultValue);
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
        {
            return Prefs(fileName).GetBoolean(key, defaultValue);
        }

        public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
        {
            return Prefs(fileName).GetInt(key, defaultValue);
        }

        public Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null)
        {
            return Guid.TryParse(Prefs(fileName).GetString(key, null), out var value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            return Prefs(fileName).Edit().PutString(key, value).Commit();
        }

        public bool AddOrUpdateValue(string key, bool value, string fileName = null)
        {
            return Prefs(fileName).Edit().PutBoolean(key, value).Commit();
        }

        public bool AddOrUpdateValue(string key, int value, string fileName = null)
        {
            return Prefs(fileName).Edit().PutInt(key, value).Commit();
        }

        public bool AddOrUpdateValue(string key, Guid value, string fileName = null)
        {
            return Prefs(fileName).Edit().PutString(key, value.ToString()).Commit();
        }

        public void Remove(string key, string fileName = null)
        {
            Prefs(fileName).Edit().Remove(key).Commit();
        }
    }
}
