// Stand-in for Plugin.Settings.CrossSettings (Xam.Plugins.Settings).
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly ISettings _current = new SettingsImplementation();

        public static ISettings Current => _current;
    }
}
