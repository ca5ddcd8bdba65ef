/*
 * Maps a Message row: text, send date, read flag and user id under a non-generated message id.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Message")]
    public class DB_Message
    {
        [PrimaryKey]
        public int MessageId { get; set; }

        public string Text { get; set; }

        public DateTime SendDate { get; set; }

        public bool Read { get; set; }

        public int UserId { get; set; }
    }
}
