using Briteria.UIEntities.Entities;
using Briteria.UserInterface.Utils;

namespace Briteria.UserInterface.UserControls
{
    // An image the image viewer shows (from a file or a spare part drawing).
    public class ImageInfo
    {
        /// <summary>
        /// Private setters: instances come only from the two factory methods.
        /// </summary>
        public int FileDataId { get; private set; }
        public string FileName { get; private set; }
        public string FilePath { get; private set; }
        public bool Encrypted { get; private set; }
        public bool SparePart { get; private set; }

        public static ImageInfo FromFileData(FileData fileData)
        {
            // fileData must not be null.
            return new ImageInfo { FileDataId = fileData.FileDataId, FileName = fileData.FileName, FilePath = fileData.FilePath, Encrypted = fileData.Encrypted };
        }

        /// <summary>
        /// isSparePart is taken as given. The data always comes through GetFileData, so Encrypted
        /// is always true here.
        /// </summary>
        public static ImageInfo FromSparePart(SparePartEx sparePart, bool isSparePart)
        {
            var info = FromFileData(sparePart.GetFileData());
            info.SparePart = isSparePart;
            return info;
        }
    }

    public static class SparePartExExtensions
    {
        public static FileData GetFileData(this SparePartEx sparePart)
        {
            return new FileData { FileDataId = sparePart.FileDataId, FileName = sparePart.Filename, FilePath = sparePart.FilePath, Encrypted = true }; // drawings are downloaded files, kept encrypted
        }
    }
}
