// Stand-in for Android.Content.ISharedPreferencesEditor (Mono.Android).
namespace Android.Content
{
    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        /// <summary>
        /// Only Commit exists here, whereas Mono.Android's editor also has Apply, Clear and more
        /// Put methods.
        /// </summary>
        bool Commit();
    }
}
