/*
 * Stores one field value of an activity step in the ActivityData table. Rows are found through
 * indexes on step name, field name and scheduled activity id, and the value sits in whichever
 * typed nullable column fits it.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ActivityData")]
    public class DB_ActivityData
    {
        /// <summary>
        /// Nullable so a new row can be built without an id; SQLite assigns it on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? ActivityDataId { get; set; }

        [Indexed]
        public string StepName { get; set; }
        public DateTime StepTaskExecDate { get; set; }
        public int StepIndex { get; set; }

        /// <summary>
        /// All five typed value columns start null, so the types left unset stay null in the table.
        /// </summary>
        public int? ValueInt32 { get; set; } = null;
        public float? ValueFloat { get; set; } = null;
        public string ValueString { get; set; } = null;
        public bool? ValueBool { get; set; } = null;
        public DateTime? ValueDateTime { get; set; } = null;

        [Indexed]
        public string FieldName { get; set; }

        [Indexed]
        public int ScheduledActivityId { get; set; }
        public int ControlId { get; set; }

        public bool IsMultiValue { get; set; } = false;
        public string ValueReferenceTable { get; set; } = null;

        public bool Dirty { get; set; } = false;
        public int Version { get; set; }

        [LastModify]
        public DateTime? LastModify { get; set; } = null;

        public int? AttachmentId { get; set; } = null;

    }
}
