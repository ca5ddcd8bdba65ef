/*
 * Maps a SparePart row holding a table reference, a file data id, and LastModify and Version
 * values.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("SparePart")]
    public class DB_SparePart
    {
        [PrimaryKey]
        public int SparePartId { get; set; }
        public string SP_TabRef { get; set; }
        public int FileDataId { get; set; }

        [LastModify]
        public DateTime LastModify { get; set; }

        public int Version { get; set; }
    }
}
