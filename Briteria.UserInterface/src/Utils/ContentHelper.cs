using System;
using System.IO;
using System.Linq;

namespace Briteria.UserInterface.Utils
{
    public enum FileSubContentType
    {
        None,
        DOC,
        XLS,
        HTML,
        PDF,
        Attachment
    }

    // Content ids of the attachments by file extension (ConstContent): 2 drawing, 3 PDF, 4 image, 5 video,
    // 6 document with revisions (doc, xls, html), 7 audio, 9 any other file.
    public static class ContentHelper
    {
        static readonly string[] Images = { ".bmp", ".gif", ".png", ".jpg", ".jpeg", ".tiff" };
        static readonly string[] Videos = { ".avi", ".mp4", ".mkv", ".3gp" };
        static readonly string[] Drawings = { ".dwg", ".dxf" };
        static readonly string[] Audios = { ".amr", ".mp3", ".3gpp" };

        public static int GetContentIdFromFilename(string fileName)
        {
            // Null counts as no extension, and lowercasing makes ".JPG" match ".jpg". No extension
            // gives 0, which is none of the listed content ids.
            var ext = Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant();
            if (ext.Length == 0) return 0;
            if (Images.Contains(ext)) return 4;
            if (Videos.Contains(ext)) return 5;
            if (Drawings.Contains(ext)) return 2;
            if (Audios.Contains(ext)) return 7;
            if (ext == ".pdf") return 3;
            // The remaining extensions split into 6 for doc/docx, xls/xlsx/xlsm and htm/html, and
            // 9 for anything else. For example, "report.XLSX" gives 6 and "notes.txt" gives 9.
            var sub = GetDocumentSubContent(ext);
            return sub == FileSubContentType.DOC || sub == FileSubContentType.XLS || sub == FileSubContentType.HTML ? 6 : 9;
        }

        /// <summary>
        /// A name without an extension matches only contentId 0.
        /// </summary>
        public static bool CheckFilenameContentType(string fileName, int contentId)
        {
            return GetContentIdFromFilename(fileName) == contentId;
        }

        public static FileSubContentType GetDocumentSubContent(string path)
        {
            switch (Path.GetExtension(path ?? string.Empty).ToLowerInvariant())
            {
                // Reached for a null path or one without an extension.
                case "": return FileSubContentType.None;
                case ".doc": case ".docx": return FileSubContentType.DOC;
                case ".xls": case ".xlsx": case ".xlsm": return FileSubContentType.XLS;
                case ".htm": case ".html": return FileSubContentType.HTML;
                case ".pdf": return FileSubContentType.PDF;
                default: return FileSubContentType.Attachment;
            }
        }
    }
}
