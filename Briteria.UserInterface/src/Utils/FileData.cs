using Briteria.Storage.Entities;

namespace Briteria.UserInterface.Utils
{
    // An attachment's file as the image screens receive it (serialized into the intent).
    public class FileData
    {
        public int FileDataId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public bool Encrypted { get; set; }
    }

    public static class FileDataHelper
    {
        /// <summary>
        /// Encrypted is the inverse of ToUpload. Attachments still waiting to upload are read from
        /// FullFilePath as they are; all others are decrypted before opening.
        /// </summary>
        public static FileData GetFileData(DB_Attachment attachment)
        {
            return new FileData
            {
                FileDataId = attachment.FileDataId,
                FileName = attachment.FileName,
                FilePath = attachment.FullFilePath,
                Encrypted = !attachment.ToUpload
            };
        }
    }
}
