// Stand-in for AndroidX.DocumentFile.Provider.DocumentFile (Xamarin.AndroidX.DocumentFile): a document tree
// granted by the user, here a folder on the device named by a file: Uri.
using System.IO;
using System.Linq;

namespace AndroidX.DocumentFile.Provider
{
    public class DocumentFile : Java.Lang.Object
    {
        readonly string _path;

        DocumentFile(string path)
        {
            _path = path;
        }

        public static DocumentFile FromTreeUri(Android.Content.Context context, Android.Net.Uri treeUri)
        {
            return new DocumentFile(treeUri.Path);
        }

        public string Name => Path.GetFileName(_path.TrimEnd('/'));

        public Android.Net.Uri Uri => Android.Net.Uri.FromFile(new Java.IO.File(_path));

        public DocumentFile[] ListFiles()
        {
            return Directory.GetFileSystemEntries(_path).Select(p => new DocumentFile(p)).ToArray();
        }

        public DocumentFile CreateDirectory(string displayName)
        {
            return new DocumentFile(Directory.CreateDirectory(Path.Combine(_path, displayName)).FullName);
        }

        public bool Delete()
        {
            if (File.Exists(_path))
                File.Delete(_path);
            else if (Directory.Exists(_path))
                Directory.Delete(_path, true);
            else
                return false;
            return true;
        }
    }
}
