/*
 * Maps the Warehouse_Tool SQLite table, recording how much of a tool a warehouse holds.
 */
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Warehouse_Tool")]
	public class DB_Warehouse_Tool
	{
		[PrimaryKey, AutoIncrement, Column("_id")]
		public int Id { get; set; }

        /// <summary>
        /// Unique with ToolId, so a warehouse has at most one quantity row per tool.
        /// </summary>
        [Indexed(Name = "Warehouse_Tool_Id", Order = 1, Unique = true)]
        public int WarehouseId { get; set; }

        [Indexed(Name = "Warehouse_Tool_Id", Order = 2, Unique = true)]
        public int ToolId { get; set; }
        public double Quantity { get; set; }
	}
}
