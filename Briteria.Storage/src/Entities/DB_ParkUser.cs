/*
 * Maps a ParkUser row linking a park id to a user id, with username, photo attachment id and
 * profile id.
 */
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ParkUser")]
    public class DB_ParkUser
    {
        [PrimaryKey, AutoIncrement]
        [Column("_id")]
        public int Id { get; set; }

        public int ParkId { get; set; }

        public int UserId { get; set; }

        public string Username { get; set; }

        public int PhotoAttachmentId { get; set; }

        public int UserProfileId { get; set; }
    }
}
