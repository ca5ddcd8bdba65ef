/*
 * Maps the ScheduledActivity_User SQLite table, pairing a scheduled activity with a user under a
 * string key.
 */
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ScheduledActivity_User")]
	public class DB_ScheduledActivity_User
	{

        [PrimaryKey]
        public string ScheduledActivity_User_Id { get; set; }

        public int ScheduledActivityId { get; set; }

        public int UserId { get; set; }
	}
}
