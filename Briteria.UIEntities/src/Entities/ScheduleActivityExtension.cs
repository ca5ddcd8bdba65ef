/*
 * Client-side models for tickets and scheduled activities, each pairing a nullable server id with
 * a local id. ScheduledActivityEx gathers an activity's details, ride, category, type and urgency
 * code, along with its steps, participations and step states. It exposes the effective state and a
 * display name through computed properties.
 */
using rides.protocol;
using System;
using System.Collections.Generic;

namespace Briteria.UIEntities.Entities
{
    public class TicketEx
    {
        public TicketEx() { }

        public int? TicketId { get; set; }

        public int? LocalTicketId { get; set; }

        public Guid LocalToken { get; set; }
    }

    public class ScheduledActivityEx
    {
        /// <summary>
        /// The three lists are created here and have private setters that only this constructor
        /// uses, so they are never replaced; code fills them in place.
        /// </summary>
        public ScheduledActivityEx()
        {
            Steps = new List<ActivityStepEx>();
            Partecipations = new List<ActivityPartecipationEx>();
            StepStates = new List<ActivityStepStateEx>();
        }

        public int ScheduledActivityId { get; set; }
        public string ScheduledActivityName { get; set; }
        public int ActivityId { get; set; }
        public DateTime ExecutionDate { get; set; }
        public bool Conflicted { get; set; }
        public bool HasConflicts1 { get; set; }
        public bool HasConflicts2 { get; set; }
        public ActivityState State { get; set; }
        public DateTime StateLastModify { get; set; }
        public ActivityState? ConflictedState { get; set; }
        public DateTime? ConflictedStateLastModify { get; set; }
        /// <summary>
        /// Prefers the conflicted value: while ConflictedState is null, LocalState returns State.
        /// Once ConflictedState is set, it wins over State even if the two differ.
        /// </summary>
        public ActivityState LocalState { get => ConflictedState ?? State; }
        /// <summary>
        /// Uses the same fallback for the timestamp, so it matches LocalState only when both
        /// conflicted fields are set or cleared together.
        /// </summary>
        public DateTime LocalStateLastModify { get => ConflictedStateLastModify ?? StateLastModify; }


        public string CoordinateGPS { get; set; }
        public string ActivityShortDescr { get; set; }
        public string ActivityLongDescr { get; set; }

        public string ActivityNoteParticularAttention { get; set; }
        public string ActivityNoteSparePartsNeeded { get; set; }
        public string ActivityNoteTools { get; set; }

        public bool Ticket { get; set; }
        public bool ActivityInsertByOperator { get; set; }

        public Ride Ride { get; set; }
        public Category Category { get; set; }
        public Briteria.UIEntities.Enums.ActivityType ActivityType { get; set; }

        #region Urgency Code Fields
        public UrgencyCode UrgencyCode { get; set; }
        #endregion Urgency Code Fields


        public List<ActivityStepEx> Steps { get; private set; }
        public List<ActivityPartecipationEx> Partecipations { get; private set; }
        public List<ActivityStepStateEx> StepStates { get; private set; }

        public int? LocalScheduledActivityId { get; set; }
        public string ScheduledName { 
            get 
            {
                // Falls back to ActivityShortDescr only when ScheduledActivityName is null; an
                // empty name is still returned as is.
                return ScheduledActivityName ?? ActivityShortDescr;
            } 
        }
    }
}
