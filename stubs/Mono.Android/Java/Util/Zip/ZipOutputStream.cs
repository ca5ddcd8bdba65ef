// Stand-in for Java.Util.Zip ZipOutputStream, DeflaterOutputStream and ZipEntry (Mono.Android): a zip archive
// written through System.IO.Compression onto the given stream (left open, as the caller owns it).
using System.IO;
using System.IO.Compression;

namespace Java.Util.Zip
{
    public class ZipEntry : Java.Lang.Object
    {
        public ZipEntry(string name)
        {
            Name = name;
        }

        public virtual string Name { get; }
    }

    public class DeflaterOutputStream : Java.IO.OutputStream
    {
        public virtual void Finish() { }
    }

    public class ZipOutputStream : DeflaterOutputStream
    {
        ZipArchive _zip;

        public ZipOutputStream(Stream @out)
        {
            _zip = new ZipArchive(@out, ZipArchiveMode.Create, true);
        }

        public virtual void PutNextEntry(ZipEntry e)
        {
            CloseEntry();
            Target = _zip.CreateEntry(e.Name, CompressionLevel.Optimal).Open();
        }

        public virtual void CloseEntry()
        {
            Target?.Dispose();
            Target = null;
        }

        public override void Flush() => Target?.Flush();

        public override void Finish()
        {
            CloseEntry();
            _zip?.Dispose();
            _zip = null;
        }

        public override void Close() => Finish();
    }
}
