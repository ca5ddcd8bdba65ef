/*
 * Maps a ParkAttachment row linking a park id to an attachment, its file data id, and its full and
 * thumbnail file paths.
 */
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ParkAttachment")]
    public class DB_ParkAttachment
    {
        [PrimaryKey, AutoIncrement]
        [Column("_id")]
        public int Id { get; set; }

        public int ParkId { get; set; }

        public int AttachmentId { get; set; }

        public int FileDataId { get; set; }

        public string FullFilePath { get; set; }

        public string ThumbFilePath { get; set; }
    }
}
