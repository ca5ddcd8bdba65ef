/*
 * Maps the Activity_SparePart SQLite table, where each row ties an activity, a spare part, a tool
 * and a NumbInTab value under an auto-incremented _id.
 */
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Activity_SparePart")]
	public class DB_Activity_SparePart
	{
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int Id { get; set; }

        /// <summary>
        /// The four columns share one unique index, so a row repeating all four values is rejected.
        /// </summary>
        [Indexed(Name = "Activity_SparePart_Id", Order = 1, Unique = true)]
        public int ActivityId { get; set; }

        [Indexed(Name = "Activity_SparePart_Id", Order = 2, Unique = true)]
        public int SparePartId { get; set; }

        [Indexed(Name = "Activity_SparePart_Id", Order = 3, Unique = true)]
        public int ToolId { get; set; }

        [Indexed(Name = "Activity_SparePart_Id", Order = 4, Unique = true)]
        public string NumbInTab { get; set; }
    }
}
