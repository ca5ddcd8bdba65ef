using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Bean containing all the information about an action 
    /// </summary>
    [Serializable]
    public class Activity
    {
        ///<summary>
        /// id of this specific activity
        ///</summary>
        public int ActivityId { get; set; }

        /// <summary>
        /// Title of the activity.
        /// </summary>
        public string ShortDescr { get; set; }

        /// <summary>
        /// Long description of the activity: as the operator should carry on with it
        /// </summary>
        public string LongDescr { get; set; }

        /// <summary>
        /// note to take additional attention to
        /// </summary>
        //this field is linked to the tab addActivityAdditional in the NewActivity page, to the div for specifying notes
        public string NoteParticularAttention { get; set; }

        /// <summary>
        /// Notes on spare parts needed for doing the task
        /// </summary>
        public string NoteSparePartsNeeded { get; set; }

        /// <summary>
        /// Notes on tools needed for doing the task
        /// </summary>
        public string NoteTools { get; set; }

        //Variable describing the periodic task. DB values: NULL=false, 1=true
        public Nullable<Boolean> Per_Mon { get; set; }
        /// <summary>
        /// Same storage rule as Per_Mon: null means false, so read these with GetValueOrDefault()
        /// rather than .Value, which throws on null.
        /// </summary>
        public Nullable<Boolean> Per_Tue { get; set; }
        public Nullable<Boolean> Per_Wed { get; set; }
        public Nullable<Boolean> Per_Thu { get; set; }
        public Nullable<Boolean> Per_Fri { get; set; }
        public Nullable<Boolean> Per_Sat { get; set; }
        public Nullable<Boolean> Per_Sun { get; set; }
        /// <summary>
        /// Per_Days and Per_StartTimeActivity are not tied to IsPeriodic or the weekday flags here;
        /// any combination, including all null, can be set.
        /// </summary>
        public Nullable<int> Per_Days { get; set; }
        public Nullable<DateTime> Per_StartTimeActivity { get; set; }
        
        /// <summary>
        /// How many minutes this task takes to be done.
        /// </summary>
        public int? Duration { get; set; }

        /// <summary>
        /// tells wether this Activity is periodic or not. if the activity is not periodic, then it is executed once and deleted after(including linkments to other beans)
        /// </summary>
        public bool IsPeriodic { get; set; }

        /// <summary>
        /// Tells if the activity has to be shown to operators, or not.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Number of days before alarming the operator that an activity has to be done.
        /// </summary>
        public Nullable<int> DaysReminder { get; set; }

        /// <summary>
        /// Specified the algorithm used to solve the scheduling of the activity in the morning
        /// </summary>
        public rides.protocol.ScheduleMoment ExecutionOption { get; set; }

        /// <summary>
        /// Specified urgency of the activity. The activity may have green, orange or red code
        /// </summary> 
        public rides.protocol.UrgencyCode UrgencyCode { get; set; }

        /// <summary>
        /// Specified the owner of the activity
        /// </summary>
        public rides.protocol.User ActivityCreator { get; set; }

        /// <summary>
        /// Boolean to specify wether an operator is allowed to add the activity to its scheduled activities
        /// </summary>
        public Nullable<bool> InsertByOperator { get; set; }

        /// <summary>
        /// Stores a list of step definitions which correspond to this activity. Attention: the numeric order is important since it defines the order of the steps to perform!
        /// </summary>
        public List<ActivityStep> ActivitySteps { get; set; }

        /// <summary>
        /// Every type reached from these properties must itself be [Serializable], or binary
        /// serialization of an Activity throws.
        /// </summary>
        public PartOfDay PartOfDay { get; set; }
        public Category Category { get; set; }
        public ActivityType ActivityType { get; set; }
        /// <summary>
        /// bean referencing what group operators has to belong in order to see this activity.
        /// </summary>
        //this field is linked to the tab addActivityGroups in the NewActivity page, to the select for deciding what groups can see the activity
        public List<Group> Group { get; set; }
        /// <summary>
        /// Shares its element type with Instrument, so spare parts and needed tools are told apart
        /// only by which list holds them. Like the other lists here it starts null, not empty.
        /// </summary>
        public List<Tool> SpareParts { get; set; }
        /// <summary>
        /// a single Ride to whom the activity adheres to. The Ride is considered as an archetype and so it may hold only a single value
        /// </summary>
        public Ride Ride { get; set; }
        //this field is linked to the tab addActivityToolsNeeded in the NewActivity page, to the div for specifying tools needed to do the task
        public List<Tool> Instrument { get; set; }

        /// <summary>
        /// Each entry's ActivityId is expected to equal this ActivityId; nothing here keeps the two
        /// in step.
        /// </summary>
        public List<ActivityAttachment> ActivityAttachment { get; set; }
        
    }
}
