// Stand-in for Java.IO OutputStream, FileOutputStream, InputStream and FileInputStream (Mono.Android): byte streams
// over a System.IO.Stream; a read at the end answers -1, as in Java.
namespace Java.IO
{
    public abstract class OutputStream : Java.Lang.Object
    {
        internal System.IO.Stream Target;

        public virtual void Write(byte[] b) => Write(b, 0, b.Length);
        public virtual void Write(byte[] b, int off, int len) => Target.Write(b, off, len);
        public System.Threading.Tasks.Task WriteAsync(byte[] b, int off, int len) => Target.WriteAsync(b, off, len);
        public virtual void Flush() => Target.Flush();
        public virtual void Close() => Target?.Dispose();
        public override void Dispose() => Close();
    }

    public abstract class InputStream : Java.Lang.Object
    {
        internal System.IO.Stream Source;

        public virtual int Read(byte[] b)
        {
            var n = Source.Read(b, 0, b.Length);
            return n == 0 && b.Length > 0 ? -1 : n;
        }

        public virtual void Close() => Source?.Dispose();
        public override void Dispose() => Close();
    }

    public class FileInputStream : InputStream
    {
        public FileInputStream(string name)
        {
            // A missing file throws System.IO.FileNotFoundException here, where Mono.Android
            // throws Java.IO.FileNotFoundException.
            Source = new System.IO.FileStream(name, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        }
    }

    public class FileOutputStream : OutputStream
    {
        public FileOutputStream(File file) : this(file.Path)
        {
        }

        public FileOutputStream(string name)
        {
            Target = new System.IO.FileStream(name, System.IO.FileMode.Create, System.IO.FileAccess.Write);
        }
    }
}
