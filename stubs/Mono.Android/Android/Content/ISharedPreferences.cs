// Stand-in for Android.Content.ISharedPreferences (Mono.Android); implemented by Android.App.SharedPreferencesImpl.
namespace Android.Content
{
    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
    }
}
