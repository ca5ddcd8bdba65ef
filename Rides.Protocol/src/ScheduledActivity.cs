/*
 * Serializable record of one scheduled activity as carried in the update responses: ids, version
 * and timestamps, state, descriptions, steps, and the participation, data and tool lists. The
 * constructor fills every collection property with an empty instance. Reference properties such as
 * Ride, Category, ActivityType and UrgencyCode, and all strings, start null.
 */
using System;
using System.Collections.Generic;
using rides.protocol.Entities;

namespace rides.protocol
{
    [Serializable]
    public class ScheduledActivity
    {
        public ScheduledActivity()
        {
            Group = new List<Group>();
            ActivitySteps = new List<ActivityStep>();
            SparePartsIds = new List<int>();
            InstrumentsIds = new List<int>();
            ActivityPartecipation = new List<ActivityPartecipation>();
            ActivityPartecipationSteps = new List<ActivityPartecipationStep>();
            ActivitySuggestedTools = new List<ActivitySuggestedTool>();
            SparePartToolsIds = new List<Tuple<int,int,string>>();
            NumOfStepsPerList = new Dictionary<string, int>();
            StepList = new List<CustomStep>();
            ActivityDataList = new List<ActivityData>();
            SpareParts = new List<Tool>();
            Instrument = new List<Tool>();
        }
        public int ScheduledActivityId { get; set; }
        public string ScheduledActivityName { get; set; }
        public int ActivityId { get; set; }
        public int? RideId { get; set; }
        public int? CategoryId { get; set; }
        public int ActivityTypeId { get; set; }
        public int UrgencyCodeId { get; set; }
        /// <summary>
        /// Both local fields are nullable, so an activity can carry no client-side id or token.
        /// </summary>
        public int? LocalScheduledActivityId { get; set; }
        public Guid? LocalToken { get; set; }
        /// <summary>
        /// Pairs with CmdCommitActivity.Version, which the commit command sends so the server can
        /// compare it.
        /// </summary>
        public int Version { get; set; }
        public DateTime LastModify { get; set; }
        public DateTime ExecutionDate { get; set; }
        public List<Group> Group { get; set; }
        public bool Conflicted { get; set; }       // If true, it implies the activity is not editable. All edits will be marked as Create and will be merged with the Conflicted activity on user approval
        public ActivityState State { get; set; }
        public DateTime StateLastModify { get; set; }
        public string CoordinateGPS { get; set; }
        public string ActivityShortDescr { get; set; }
        public string ActivityLongDescr { get; set; }
        public string ActivityNoteParticularAttention { get; set; }
        public string ActivityNoteSparePartsNeeded { get; set; }
        public string ActivityNoteTools { get; set; }
        public bool Ticket { get; set; }
        public bool ActivityInsertByOperator { get; set; }
        public List<ActivityStep> ActivitySteps { get; set; }
        public string XMLFile { get; set; }
        /// <summary>
        /// Keys are strings with int counts; the constructor starts it empty, so a lookup of an
        /// absent key throws KeyNotFoundException until the dictionary is filled.
        /// </summary>
        public Dictionary<string,int> NumOfStepsPerList { get; set; }
        public List<CustomStep> StepList { get; set; }
        public List<ActivityData> ActivityDataList  { get; set; }
        public List<int> SparePartsIds { get; set; }
        public List<int> InstrumentsIds { get; set; }
        public List<ActivityPartecipation> ActivityPartecipation { get; set; }
        public List<ActivityPartecipationStep> ActivityPartecipationSteps { get; set; }
        public List<ActivitySuggestedTool> ActivitySuggestedTools { get; set; }
        /// <summary>
        /// Each entry holds two ints and a string, and the constructor starts the list empty.
        /// </summary>
        public List<Tuple<int,int,string>> SparePartToolsIds { get; set; }
        // Server side only
        public Ride Ride { get; set; }
        public Category Category { get; set; }
        public ActivityType ActivityType { get; set; }
        public UrgencyCode UrgencyCode { get; set; }
        public List<Tool> SpareParts { get; set; }
        public List<Tool> Instrument { get; set; }
        /// <summary>
        /// Stored separately from SpareParts and Instrument, so nothing here keeps these counts
        /// equal to those lists' Count.
        /// </summary>
        public int SparePartsCount { get; set; }
        public int InstrumentCount { get; set; }
    }
}
