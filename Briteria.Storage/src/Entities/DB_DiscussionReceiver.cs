/*
 * Maps a DiscussionReceiver row linking a discussion id to a user id, under an auto-incremented
 * key.
 */
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{

    [Table("DiscussionReceiver")]
    public class DB_DiscussionReceiver
    {
        [PrimaryKey, AutoIncrement]
        public int DiscussionReceiverId { get; set; }

        public int DiscussionId { get; set; }

        public int UserId { get; set; }
    }
}
