/*
 * Maps a PartOfDay lookup row with a fixed id and short and long descriptions.
 */
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("PartOfDay")]
    public class DB_PartOfDay
    {
        [PrimaryKey]
        public int PartOfDayId { get; set; }

        public string ShortDesc { get; set; }

        public string LongDesc { get; set; }
    }
}
