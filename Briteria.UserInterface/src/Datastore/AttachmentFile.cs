/*
 * Describes one attachment: numeric id, type, name and path, all settable.
 */
namespace Briteria.UserInterface.Datastore
{
    public class AttachmentFile : Java.Lang.Object
    {
        public int fileID { get; set; }
        public string fileType { get; set; }
        public string fileName { get; set; }
        public string filePath { get; set; }
    }
}
