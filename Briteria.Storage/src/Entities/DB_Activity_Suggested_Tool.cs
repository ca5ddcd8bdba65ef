/*
 * Maps the Activity_Suggested_Tool SQLite table, holding a tool and the quantity to use for a
 * scheduled activity.
 */
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Activity_Suggested_Tool")]
	public class DB_Activity_Suggested_Tool
	{
		[PrimaryKey, AutoIncrement, Column("_id")]
		public int Id { get; set; }

        /// <summary>
        /// Unique together with ToolId, so each scheduled activity lists a given tool only once.
        /// </summary>
        [Indexed(Name = "Activity_Suggested_Tool_Id", Order = 1, Unique = true)]
        public int ScheduledActivityId { get; set; }

        public int? LocalScheduledActivityId { get; set; }

        [Indexed(Name = "Activity_Suggested_Tool_Id", Order = 2, Unique = true)]
        public int ToolId { get; set; }

        public double QtyToUse { get; set; }
	}
}
