/*
 * Maps a ScheduledActivity row: one planned activity with its descriptions and notes, execution
 * date, state and conflicted state. It also holds lookup ids for urgency, part of day, category,
 * type and ride, GPS text, and local flags for dirty, sync lock and GUI lock. State and
 * ConflictedState are computed wrappers over integer columns.
 */
using System;
using Briteria.Storage;
using rides.protocol;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ScheduledActivity")]
    public class DB_ScheduledActivity
    {
        [PrimaryKey]
        [Indexed]
        public int ScheduledActivityId { get; set; }

        public DateTime ExecutionDate { get; set; }

        public int ActivityId { get; set; }

        public bool Conflicted { get; set; }

        public string ScheduledActivityName { get; set; }

        public string ShortDescr { get; set; }

        public string LongDescr { get; set; }

        public string NoteParticularAttention { get; set; }
        public string NoteSparePartsNeeded { get; set; }
        public string NoteTools { get; set; }

        /// <summary>
        /// Not stored; it casts StateValue to and from ActivityState, and StateValue takes the
        /// column name State, so the table column keeps that name.
        /// </summary>
        [Ignore]
        public ActivityState State { get => (ActivityState)StateValue; set => StateValue = (int)value; }

        [Column(nameof(State))]
        public int StateValue { get; set; }

        public DateTime StateLastModify { get; set; }

        /// <summary>
        /// Null on either side maps to null on the other, so an activity with no conflicted state
        /// has an empty ConflictedState column.
        /// </summary>
        [Ignore]
        public ActivityState? ConflictedState
        {
            get => ConflictedStateValue == null ? null : (ActivityState)ConflictedStateValue;
            set => ConflictedStateValue = value == null ? null : (int?)value;
        }

        [Column(nameof(ConflictedState))]
        public int? ConflictedStateValue { get; set; }

        public DateTime? ConflictedStateLastModify { get; set; }

        public bool Enabled { get; set; }

        public int UrgencyCodeId { get; set; }

        public int ActivityCreatorUserId { get; set; }

        public bool InsertByOperator { get; set; }

        // FK pointing to part of day table
        public int PartOfDayId { get; set; }

        public int CategoryId { get; set; }

        public int ActivityTypeId { get; set; }

        public int RideId { get; set; }

        public string CoordinateGPS { get; set; }

        // local fields
        public bool Dirty { get; set; } = false;

        // local token
        public Guid? LocalToken { get; set; }

        public int Version { get; set; }

        [LastModify]
        public DateTime? LastModify { get; set; }

        public int? LocalScheduledActivityId { get; set; }

        /// <summary>
        /// LockedBySync, Ticket and LockedByGui default to false on new instances.
        /// </summary>
        public bool  LockedBySync { get; set; } = false;

        public bool Ticket { get; set; } = false;

        public bool LockedByGui { get; set; } = false;
    }
}
