/*
 * Maps the Activity_Group SQLite table, pairing an activity id with a group id under a
 * caller-supplied string key.
 */
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Activity_Group")]
	public class DB_Activity_Group
	{

        [PrimaryKey]
        public string Activity_Group_Id { get; set; }

        public int ActivityId { get; set; }

        public int GroupId { get; set; }
	}
}
