// Stand-in for Xamarin.Essentials.SecureStorage (Xamarin.Essentials, Android): the values are kept in the device
// folder, in the app's "PACKAGE.xamarinessentials" preferences file as on Android (no key store: not encrypted).
using System.IO;
using System.Threading.Tasks;
using Android.App;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static SharedPreferencesImpl Prefs() => SharedPreferencesImpl.Get(Path.Combine(Android.Device.Folder("data", Android.Device.PackageName, "shared_prefs"), Android.Device.PackageName + ".xamarinessentials.xml"));

        public static Task<string> GetAsync(string key) => Task.FromResult(Prefs().GetString(key, null));

        public static Task SetAsync(string key, string value)
        {
            Prefs().Edit().PutString(key, value).Commit();
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var found = Prefs().GetString(key, null) != null;
            Prefs().Edit().Remove(key).Commit();
            return found;
        }
    }
}
