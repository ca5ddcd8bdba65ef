// Stand-in for Android.Content.UriPermission (Mono.Android): a persisted permission on a folder Uri.
namespace Android.Content
{
    public sealed class UriPermission : Java.Lang.Object
    {
        /// <summary>
        /// This constructor is public here, whereas on Android these come only from
        /// ContentResolver.PersistedUriPermissions.
        /// </summary>
        public UriPermission(Android.Net.Uri uri, bool read, bool write)
        {
            Uri = uri;
            IsReadPermission = read;
            IsWritePermission = write;
        }

        public Android.Net.Uri Uri { get; }
        public bool IsReadPermission { get; }
        public bool IsWritePermission { get; }
    }
}
