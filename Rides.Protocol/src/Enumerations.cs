using System;

namespace rides.protocol
{
    [Serializable]
    public enum ActivityState
    {
        /// <summary>
        /// Values are implicit from 0 (Rejected is 6). Reordering or inserting members changes
        /// those numbers. Create is explicit at -1, so it shifts nothing.
        /// </summary>
        ToPerform = 0,
        Running,
        Paused,
        Finished,
        Approving,
        Signing,
        Rejected,
        Create = -1
    }

    [Serializable]
    public enum UserProfile
    {
        /// <summary>
        /// Implicit numbering from 0 to 5 for Guest; a new member belongs at the end so that
        /// existing values keep their numbers.
        /// </summary>
        Briteria = 0,
        Administrator, 
        Operator, 
        Partners,     
        ExternalAssistant,
        Guest 
    }

    [Serializable]
    public enum DiscussionType
    {
        Mail = 0,
        Topic
    }

    [Serializable]
    public enum NotificationTypes
    {
        /// <summary>
        /// Implicit values 0 to 8; reordering changes what each number means.
        /// </summary>
        Message = 0,
        Activities,
        Alarms,
        UpdateActivity,
        UpdateScheduledAct,
        UpdateUser,
        UpdateCategory,
        UpdateRide,
        UpdateGroup
    }

    /// <summary>
    /// Used to filter whether a search is based on template (NewActivity) or scheduled activities (Schedule).
    /// </summary>
    [Serializable]
    public enum OperaEntityType
    {
        /// <summary>
        /// TemplateActivity is 0, which is also the value of an unset field.
        /// </summary>
        TemplateActivity,
        ScheduledActivity
    }

    /// <summary>
    /// Used to filter activities by the moment the activities are planned to be run
    /// </summary>
    [Serializable]
    public enum ScheduleMoment
    {
        /// <summary>
        /// Activities normally planned when the Park is either opened or closed are run no matter if the Park
        /// is still closed, or is already open, or is closing
        /// </summary>
        ParkOpenedClosed = 0x0,  

        /// <summary>
        /// O.O.P.s of type "When Park is Open" are always run in this case. ORD-plans of type "When Park is open"
        /// are run in this mode only if the Park is actually open.
        /// </summary>
        ParkOpened = 0x1,

        /// <summary>
        /// O.O.P.s of type "When Park is Closed" are always run in this case. ORD-plans of type "When Park is closed"
        /// are run in this mode only if the Park is actually closed.
        /// </summary>
        ParkClosed = 0x2
    }


    /// <summary>
    /// None is 0, so a step that was never checked reads as None.
    /// </summary>
    public enum StepCheckState{   
        None = 0, 
        Pass, 
        Fail
    }
}
