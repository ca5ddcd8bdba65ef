/*
 * Plain data record for one scheduled activity on one execution date, carrying flattened urgency
 * code, category and ride details alongside its state and version fields, with no behavior.
 */
using System;

namespace Briteria.Storage.VirtualEntities
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal and visible only within its
    /// own assembly.
    /// </summary>
    class VirtualActivity
    {
        public int ScheduledActivityId { get; set; }
        public string ScheduledActivityName{ get; set; }
        public DateTime ExecutionDate{ get; set; }
        public int ActivityId{ get; set; }
        public bool Conflicted{ get; set; }
        public bool HasConflicts1{ get; set; }
        public bool HasConflicts2{ get; set; }
        public string ShortDescr{ get; set; }
        public string LongDescr{ get; set; }
        public string NoteParticularAttention{ get; set; }
        public string NoteSparePartsNeeded{ get; set; }
        public string NoteTools { get; set; }
        public bool Enabled{ get; set; }
        public int UrgencyCodeId{ get; set; }
        public string UrgencyCodeDescription{ get; set; }
        public string UrgencyCodeColor{ get; set; }
        public int ActivityCreatorUserId{ get; set; }
        public bool InsertByOperator{ get; set; }
        public int PartOfDayId{ get; set; }
        public int CategoryId{ get; set; }
        public string CategoryDescription { get; set; }
        public int ActivityTypeId{ get; set; }
        public int RideId{ get; set; }
        public string RideName { get; set; }
        public int State { get; set; }
        public DateTime StateLastModify { get; set; }
        /// <summary>
        /// Unlike State and StateLastModify, the conflicted state and its modification time are
        /// nullable and may be absent.
        /// </summary>
        public Nullable<int> ConflictedState{ get; set; }
        public Nullable<DateTime> ConflictedStateLastModify{ get; set; }
        public bool Dirty{ get; set; }
        public int Version{ get; set; }
        /// <summary>
        /// LocalToken, LastModify and LocalScheduledActivityId may be null; reading Value without
        /// checking HasValue throws when they are unset.
        /// </summary>
        public Nullable<Guid> LocalToken{ get; set; }
        public Nullable<DateTime> LastModify { get; set; }
        public Nullable<int> LocalScheduledActivityId { get; set; }
        public bool Ticket { get; set; }
    }
}
