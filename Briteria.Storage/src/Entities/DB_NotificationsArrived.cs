/*
 * Maps a NotificationsArrived row pairing a notification id with a timestamp, under an
 * auto-incremented key.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("NotificationsArrived")]
    public class DB_NotificationsArrived
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int NotificationId { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}
