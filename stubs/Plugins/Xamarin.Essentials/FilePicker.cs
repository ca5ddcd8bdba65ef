// Stand-in for Xamarin.Essentials FilePicker and FileResult (Xamarin.Essentials): the system picker answers the
// file the device's user is given (Android.Device.PickedFile), as a copy in the app's cache; none is a cancelled pick (null).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        public static Task<FileResult> PickAsync()
        {
            var path = Android.Device.PickedFile;
            if (path == null)
                return Task.FromResult<FileResult>(null);
            // Essentials hands a copy in the app's cache (CacheDir/its folder hash/a new guid/the file's name)
            var copy = Path.Combine(Android.Device.Folder("data", Android.Device.PackageName, "cache", "2203693cc04e0be7f4f024d5f9499e13", Guid.NewGuid().ToString("N")), Path.GetFileName(path));
            File.Copy(path, copy);
            return Task.FromResult(new FileResult(copy));
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
    }
}
