/*
 * Maps a row of ActivityPartecipation_Usage: a used quantity of a tool, optionally taken from a
 * warehouse, recorded against an activity participation.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ActivityPartecipation_Usage")]
    public class DB_ActivityPartecipationUsage
    {
        /// <summary>
        /// The local key lives in the _id column, apart from ActivityPartecipationUsageId, and
        /// SQLite assigns it on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("_id")]
        public int? Id { get; set; }

        public int ActivityPartecipationUsageId { get; set; }

        public int ActivityPartecipationId { get; set; }

        public int ToolId { get; set; }

        public int? WarehouseId { get; set; }

        public double UsedQty { get; set; }

        public bool Dirty { get; set; } = false;

        public int Version { get; set; }

        [LastModify]
        public DateTime? LastModify { get; set; }

        public int? LocalActivityPartecipationId { get; set; }

        public int? LocalActivityPartecipationUsageId { get; set; }
    }
}
