/*
 * Serializable record of a finished activity: its id, final ActivityState and execution date, the
 * ScheduledActivity itself, and its list of ActivityPartecipation entries.
 */
using rides.protocol;
using System;
using System.Collections.Generic;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class HistoryActivitiesFinished
    {
        public int HistoryActivityId { get; set; }        
        public ActivityState State { get; set; }
        public DateTime ExecutionDate { get; set; }
        public ScheduledActivity Activity { get; set; }
        public List<ActivityPartecipation> ActivityPartecipation { get; set; }
    }
}
