/*
 * Maps a NotificationUpdate row keyed by a DateTime, so two rows with the same timestamp share one
 * key.
 */
using System;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("NotificationUpdate")]
    public class DB_NotificationUpdate
    {
        [PrimaryKey]
        public DateTime NotificationId { get; set; }
        public rides.protocol.NotificationTypes NotificationType { get; set; }
        public int Id { get; set; }
    }
}
