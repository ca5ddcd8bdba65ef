// Stand-in for Android.OS.StatFs (Mono.Android): the sizes of the disk that holds the path (System.IO.DriveInfo).
using System.IO;

namespace Android.OS
{
    public class StatFs : Java.Lang.Object
    {
        const int Block = 4096;
        readonly DriveInfo _drive;

        public StatFs(string path)
        {
            _drive = new DriveInfo(Path.GetFullPath(path));
        }

        public virtual long TotalBytes => _drive.TotalSize;
        public virtual long FreeBytes => _drive.AvailableFreeSpace;
        public virtual int BlockSize => Block;
        public virtual int BlockCount => (int)System.Math.Min(int.MaxValue, TotalBytes / Block);
    }
}
