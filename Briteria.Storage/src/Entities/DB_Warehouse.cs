/*
 * Maps a Warehouse row with a description, a default-warehouse flag and a LastModify date, keyed
 * by a non-generated id.
 */
using System;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Warehouse")]
    public class DB_Warehouse
    {
        [PrimaryKey]
        public int WarehouseId { get; set; }

        public string Description { get; set; }

        public bool IsDefault { get; set; } // True= the default warehouse for current user

        [LastModify]
        public DateTime LastModify { get; set; }
    }
}
