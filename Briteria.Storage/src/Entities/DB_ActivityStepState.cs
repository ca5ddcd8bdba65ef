/*
 * Maps an ActivityStepState row: one user's check result for a step of a scheduled activity. It
 * keeps a note, a measured value and timestamps, with a conflicted state stored beside the current
 * one.
 */
using System;
using Briteria.Storage;
using rides.protocol;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ActivityStepState")]
    public class DB_ActivityStepState
    {
        [PrimaryKey, AutoIncrement]
        [Column("_id")]
        public int? Id { get; set; }

        public int ScheduledActivityId { get; set; }

        public int StepId { get; set; }

        public int UserId { get; set; }

        public string Note { get; set; }

        public DateTime CheckedUtcDate { get; set; }

        /// <summary>
        /// State is not a column of its own; it casts StateValue to and from StepCheckState, and
        /// StateValue is stored under the column name State.
        /// </summary>
        [Ignore]
        public StepCheckState State { get => (StepCheckState)StateValue; set => StateValue = (int)value; }

        [Column(nameof(State))]
        public int StateValue { get; set; }

        public DateTime StateLastModify { get; set; }

        /// <summary>
        /// A null ConflictedState maps to a null ConflictedStateValue and back, so when there is no
        /// conflict the column stays empty.
        /// </summary>
        [Ignore]
        public StepCheckState? ConflictedState
        {
            get => ConflictedStateValue == null ? null : (StepCheckState)ConflictedStateValue;
            set => ConflictedStateValue = value == null ? null : (int?)value;
        }

        [Column(nameof(ConflictedState))]
        public int? ConflictedStateValue { get; set; }

        public DateTime? ConflictedStateLastModify { get; set; }


        public bool Dirty { get; set; } = false;

        public int Version { get; set; }

        // local token
        public Guid? LocalToken { get; set; }

        [LastModify]
        public DateTime? LastModify { get; set; }

        public double? ValoreMisurato { get; set; }

        public int? LocalScheduledActivityId { get; set; }

        public int? LocalStepId { get; set; }
    }
}
