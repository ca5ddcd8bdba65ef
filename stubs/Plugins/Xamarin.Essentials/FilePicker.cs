// Stand-in for Xamarin.Essentials FilePicker and FileResult (Xamarin.Essentials): the system picker answers the
// file the device's user is given (Android.Device.PickedFile); none is a cancelled pick (null).
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        public static Task<FileResult> PickAsync()
        {
            var path = Android.Device.PickedFile;
            return Task.FromResult(path == null ? null : new FileResult(Path.GetFullPath(path)));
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
