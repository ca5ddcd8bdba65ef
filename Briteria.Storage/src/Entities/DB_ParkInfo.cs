/*
 * Maps a ParkInfo row naming a park together with the file name and base path of its database, an
 * in-use flag and a modification date.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ParkInfo")]
    public class DB_ParkInfo
    {
        [PrimaryKey, AutoIncrement]
        [Column("_id")]
        public int Id { get; set; }

        public string ParkName { get; set; }

        public string DbFileName { get; set; }

        public string DbBasePath { get; set; }

        public bool InUse { get; set; }

        public DateTime LastModify { get; set; }
    }
}
