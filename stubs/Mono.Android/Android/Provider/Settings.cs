// Stand-in for Android.Provider.Settings.System (Mono.Android): the device's system settings at their defaults.
namespace Android.Provider
{
    public sealed class Settings
    {
        public sealed class System
        {
            public const string FontScale = "font_scale";

            public static float GetFloat(Android.Content.ContentResolver cr, string name, float def) => name == FontScale ? 1.0f : def;
        }
    }
}
