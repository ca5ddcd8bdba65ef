/*
 * Maps the ScheduledActivity_User_Permission SQLite table, pairing scheduled activities and users.
 */
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ScheduledActivity_User_Permission")]
	public class DB_ScheduledActivity_User_Permission
	{

        [PrimaryKey, AutoIncrement, Column("_id")]
        public int? Id { get; set; }

        /// <summary>
        /// No unique index covers this column and UserId, so the same pair may occur in several
        /// rows.
        /// </summary>
        public int ScheduledActivityId { get; set; }

        public int UserId { get; set; }
	}
}
