/*
 * Maps the Activity_Tool SQLite table, linking activities to tools with an auto-incremented _id.
 */
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Activity_Tool")]
	public class DB_Activity_Tool
	{
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int Id { get; set; }

        /// <summary>
        /// Unique with ToolId: each activity and tool pair has one row.
        /// </summary>
        [Indexed(Name = "Activity_Tool_Id", Order = 1, Unique = true)]
        public int ActivityId { get; set; }

        [Indexed(Name = "Activity_Tool_Id", Order = 2, Unique = true)]
        public int ToolId { get; set; }
	}
}
