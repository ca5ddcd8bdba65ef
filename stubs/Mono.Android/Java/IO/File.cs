// Stand-in for Java.IO.File (Mono.Android): a path on the device, over System.IO.
using System.IO;
using System.Linq;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        /// <summary>
        /// If child is rooted, Path.Combine drops parent; Java's File joins the two paths even then
        /// ("/a" and "/b" give "/a/b").
        /// </summary>
        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child))
        {
        }

        public File(File parent, string child) : this(parent.Path, child)
        {
        }

        public virtual string Path { get; }

        /// <summary>
        /// GetFullPath also removes "." and ".." segments, which Java's getAbsolutePath keeps.
        /// </summary>
        public virtual string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public virtual bool IsDirectory => Directory.Exists(Path);

        public virtual bool Exists()
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }

        public virtual long Length()
        {
            return System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;
        }

        public virtual bool Mkdirs()
        {
            if (Directory.Exists(Path))
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public virtual string[] List()
        {
            return Directory.Exists(Path) ? Directory.GetFileSystemEntries(Path).Select(System.IO.Path.GetFileName).ToArray() : null;
        }

        public virtual bool Delete()
        {
            if (System.IO.File.Exists(Path))
                System.IO.File.Delete(Path);
            else if (Directory.Exists(Path) && !Directory.EnumerateFileSystemEntries(Path).Any())
                Directory.Delete(Path);
            else
                return false;
            return true;
        }
    }
}
