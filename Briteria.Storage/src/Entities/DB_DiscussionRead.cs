/*
 * Maps a DiscussionRead row recording a timestamp for a discussion id, under an auto-incremented
 * key.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("DiscussionRead")]
    public class DB_DiscussionRead
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int DiscussionId { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}
