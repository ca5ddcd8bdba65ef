/*
 * Maps an UrgencyCode lookup row with a fixed id, description and colour string.
 */
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("UrgencyCode")]
    public class DB_UrgencyCode
    {
        [PrimaryKey]
        public int UrgencyCodeId { get; set; }

        public string Description { get; set; }

        public string Color { get; set; }
    }
}
