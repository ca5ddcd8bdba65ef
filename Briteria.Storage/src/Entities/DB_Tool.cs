/*
 * Maps a Tool row: code, description, note, unit and insert date. It also holds a spare-part flag
 * with product code and optional supply time, plus LastModify and Version.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Tool")]
    public class DB_Tool
    {
        [PrimaryKey]
        public int ToolId { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string Note { get; set; }

        public bool IsSparePart { get; set; }

        public DateTime InsertDate { get; set; }

        public string SP_ProductCode { get; set; }

        public int? SP_TimeSupply { get; set; }

        /// <summary>
        /// Obsolete only adds compiler warnings where the property is used.
        /// </summary>
        [Obsolete]
        public int ScheduledActivityId { get; set; }

        [LastModify]
        public DateTime LastModify { get; set; }

        public int Version { get; set; }

        public string Um { get; set; }
    }
}
