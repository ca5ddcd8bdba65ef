using System;
using System.Collections.Generic;
using rides.protocol.Entities;

namespace rides.protocol.Commands
{
    [Serializable]
    public class CmdCommitActivity : CmdBase
    {
        /// <summary>
        /// Only these two lists get filled here, so a command built in code starts with them empty.
        /// StepList and the other references stay null until set.
        /// </summary>
        public CmdCommitActivity()
        {
            ActivityPartecipationSteps = new List<ActivityPartecipationStep>();
            ActivityDataList = new List<ActivityData>();
        }
        /// <summary>
        /// A negative id indicates a new activity.
        /// </summary>
        public int ScheduledActivityId { get; set; }

        /// <summary>
        /// if the version number on the server is different this likely means that another user
        /// has already made changes to this activity. In such a case the activity will not be
        /// modified and the server will answer with data altered by the other user.
        /// </summary>
        public int Version { get; set; }

        public ActivityState State { get; set; }
        public DateTime StateLastModify { get; set; }

        public string CoordinateGPS { get; set; }

        /// <summary>
        /// Both are nullable, so a commit can carry no conflicting state at all. State and
        /// StateLastModify always have a value.
        /// </summary>
        public ActivityState? ConflictedState { get; set; }
        public DateTime? ConflictedStateLastModify { get; set; }

        public ActivityCreated ActivityCreated { get; set; }
        public ActivityPartecipation ActivityPartecipation { get; set; }
        public List<ActivityPartecipationStep> ActivityPartecipationSteps { get; set; }
        public List<ActivityData> ActivityDataList { get; set; }
        public int ImagesAttachmentsCountToUpload { get; set; }
        public List<CustomStep> StepList { get; set; }
        public bool IsTicket { get; set; }
        public string ScheduledActivityName { get; set; }
    }

    [Serializable]
    public class ResCommitActivity : ResBase
    {
        /// <summary>
        /// Pairs each client-side id with the server id for every kind of row the commit created.
        /// </summary>
        public ActivityIdMap IdMap { get; set; }
        public bool OutOfDate { get; set; }
    }
}
