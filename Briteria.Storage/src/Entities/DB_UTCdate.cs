/*
 * Maps the UTCdate SQLite table, holding a DiffMinuti value keyed by integer id.
 */
using SQLite;

namespace Briteria.Storage.Entities {
    [Table("UTCdate")]
    public class DB_UTCdate {
        [PrimaryKey]
        public int UTCdateId { get; set; }
        public int DiffMinuti { get; set; }
    }
}
