// Stand-in for Android.OS.Environment (Mono.Android): the shared external storage is the device folder's external/.
using System.IO;

namespace Android.OS
{
    public class Environment
    {
        /// <summary>
        /// These folder names are settable in this stub; in Mono.Android they are read-only
        /// properties.
        /// </summary>
        public static string DirectoryDownloads { get; set; } = "Download";
        public static string DirectoryPictures { get; set; } = "Pictures";
        public static string DirectoryMovies { get; set; } = "Movies";
        public static string DirectoryMusic { get; set; } = "Music";

        public static Java.IO.File RootDirectory => new Java.IO.File(Device.Folder("system"));

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Device.Folder("external"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Path.Combine(Device.Folder("external"), type));
        }
    }
}
