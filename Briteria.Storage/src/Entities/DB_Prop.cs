/*
 * Maps a Prop row: a string-keyed property with a description and an optional integer or string
 * value.
 */
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Prop")]
    public class DB_Prop
    {
        [PrimaryKey]
        public string PropId { get; set; }
        public string Description { get; set; }
        public int? Vint { get; set; }
        public string Vstring { get; set; }
    }
}
