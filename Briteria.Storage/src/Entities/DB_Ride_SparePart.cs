/*
 * Maps the Ride_SparePart SQLite table, linking rides to spare parts with an auto-incremented _id.
 */
using SQLite;

namespace Briteria.Storage.Entities
{
	[Table("Ride_SparePart")]
	public class DB_Ride_SparePart
	{
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int Id { get; set; }

        /// <summary>
        /// Unique with SparePartId: each ride and spare part pair has one row.
        /// </summary>
        [Indexed(Name = "Ride_SparePart_Id", Order = 1, Unique = true)]
        public int RideId { get; set; }

        [Indexed(Name = "Ride_SparePart_Id", Order = 2, Unique = true)]
        public int SparePartId { get; set; }
    }
}
