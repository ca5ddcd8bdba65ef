/*
 * Holds the live state of a file transfer on top of the shared SyncInfo results: the current file
 * and direction, file counts and percentages for each direction, and byte sizes, all excluded from
 * XML serialization.
 */
using System;
using System.Xml.Serialization;

namespace Briteria.UserInterface.Sync
{
    [Serializable]
    public class FileTransferInfo : SyncInfo, ICloneable
    {
        [XmlIgnore]
        public string CurrFileName { get; set; }

        [XmlIgnore]
        public bool IsUploading { get; set; }

        [XmlIgnore]
        public int FilesToDownload { get; set; }

        [XmlIgnore]
        public int FilesDownloaded { get; set; }

        [XmlIgnore]
        public int FilesToUpload { get; set; }

        [XmlIgnore]
        public int FilesUploaded { get; set; }

        [XmlIgnore]
        public int FileDownloadPerc { get; set; }

        [XmlIgnore]
        public int FileUploadPerc { get; set; }

        [XmlIgnore]
        public long CurrFileSize { get; set; }

        [XmlIgnore]
        public long TotalFileSize { get; set; }

        [XmlIgnore]
        public long TotalTrasferredFileSize { get; set; }

        public override void Reset()
        {
            base.Reset();
            CurrFileName = String.Empty;
            IsUploading = false;
            FilesToDownload = 0;
            FilesDownloaded = 0;
            FilesToUpload = 0;
            FilesUploaded = 0;
            FileDownloadPerc = 0;
            FileUploadPerc = 0;
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy, so the clone shares the Warnings list with this
        /// object until one of them calls Reset and gets a new list.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
