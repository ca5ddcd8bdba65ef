// Stand-in for Syncfusion's PDF viewer (Syncfusion.SfPdfViewer.Android) and the parts of Syncfusion.Pdf the app
// calls: the viewer is a plain view that keeps the loaded document's bytes and saves them back unchanged (no
// rendering, no annotations); a loaded document reports the default permissions.
using System;
using System.IO;
using Android.Content;
using Android.Util;

namespace Syncfusion.SfPdfViewer.Android
{
    public enum AnnotationMode
    {
        None = 0
    }

    public class Toolbar
    {
        public bool Enabled { get; set; } = true;
    }

    public class CanUndoModifiedEventArgs : EventArgs
    {
        public bool CanUndo { get; internal set; }
    }

    public class DocumentSaveInitiatedEventArgs : EventArgs
    {
        public Stream SavedStream { get; internal set; }
    }

    public class SfPdfViewer : global::Android.Widget.FrameLayout
    {
        byte[] _document;

        public SfPdfViewer(Context context) : base(context)
        {
        }

        public SfPdfViewer(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<CanUndoModifiedEventArgs> CanUndoModified { add { } remove { } }
        public event EventHandler<DocumentSaveInitiatedEventArgs> DocumentSaveInitiated;

        public AnnotationMode AnnotationMode { get; set; }
        public bool PreserveSignaturePadOrientation { get; set; }
        public bool SaveEnabled { get; set; } = true;
        public Toolbar Toolbar { get; } = new Toolbar();

        public void LoadDocument(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            _document = ms.ToArray();
        }

        /// <summary>The document as loaded (the stand-in edits nothing), also handed to DocumentSaveInitiated.</summary>
        public Stream SaveDocument()
        {
            var saved = new MemoryStream(_document ?? new byte[0]);
            DocumentSaveInitiated?.Invoke(this, new DocumentSaveInitiatedEventArgs { SavedStream = new MemoryStream(_document ?? new byte[0]) });
            return saved;
        }

        public void Unload() => _document = null;
    }
}

namespace Syncfusion.Pdf.Security
{
    [Flags]
    public enum PdfPermissionsFlags
    {
        Default = 0
    }

    public class PdfSecurity
    {
        public PdfPermissionsFlags Permissions { get; set; }
    }
}

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument : IDisposable
    {
        public PdfLoadedDocument(Stream file)
        {
        }

        public Syncfusion.Pdf.Security.PdfSecurity Security { get; } = new Syncfusion.Pdf.Security.PdfSecurity();

        public void Dispose()
        {
        }
    }
}
