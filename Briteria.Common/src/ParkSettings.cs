/*
 * Holds the selected park's index, its ParkConfig and its attachment, thumbnail and document
 * folder paths. AppSettings stores it as XML and falls back to Emtpy.
 */
namespace Briteria.Common {
    public class ParkSettings {
        public int ParkIndex { get; set; }

        public ParkConfig Configuration { get; set; }

        public string AttachmentsPath { get; set; }

        public string ThumbnailsPath { get; set; }

        public string DocumentsPath { get; set; }

        public string RideDocumentsPath { get; set; }

        public string CategoryDocumentsPath { get; set; }

        public static readonly ParkSettings Emtpy = new ParkSettings();
    }
}
