/*
 * Maps an ActivityType lookup row: a fixed id with its description.
 */
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ActivityType")]
    public class DB_ActivityType
    {
        [PrimaryKey]
        public int ActivityTypeId { get; set; }

        public string Description { get; set; }
    }
}
