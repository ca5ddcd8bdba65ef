/*
 * Maps the SparePart_Tool SQLite table, linking a spare part, a tool and an SP_NumInTab value
 * under an auto-incremented _id.
 */
using SQLite;


namespace Briteria.Storage.Entities
{
    [Table("SparePart_Tool")]
    public class DB_SparePart_Tool
    {
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int Id { get; set; }

        /// <summary>
        /// The three columns form one unique index, so only a row matching all three is a
        /// duplicate.
        /// </summary>
        [Indexed(Name = "SparePart_Tool_Id", Order = 1, Unique = true)]
        public int SparePartId { get; set; }

        [Indexed(Name = "SparePart_Tool_Id", Order = 2, Unique = true)]
        public int ToolId { get; set; }

        [Indexed(Name = "SparePart_Tool_Id", Order = 3, Unique = true)]
        public string SP_NumInTab { get; set; }
    }
}
