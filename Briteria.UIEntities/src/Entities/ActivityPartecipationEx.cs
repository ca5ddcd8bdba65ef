/*
 * Holds one user's participation in a scheduled activity: worked hours and minutes, travel and
 * extra hours, km, receipt, vehicle and note. It also holds the tool usages and step states, and
 * carries both server ids and nullable local ids.
 */
using System;
using System.Collections.Generic;

namespace Briteria.UIEntities.Entities
{
    public class ActivityPartecipationEx
    {
        public ActivityPartecipationEx()
        {
            // PartecipationUsages has a private setter, so this list is the only one; callers add
            // to it rather than replace it.
            PartecipationUsages = new List<ActivityPartecipationUsagesEx>();
        }

        public int? Id { get; set; }
        public int ActivityPartecipationId { get; set; }
        public int ScheduledActivityId { get; set; }
        public UserForUI User { get; set; }
        public int? Hour { get; set; }
        public int? Minute { get; set; }
        public string Note { get; set; }
        public DateTime Date { get; set; }
        public int? TravelGoingHour { get; set; }
        public int? TravelReturnHour { get; set; }
        public int? HourExtra { get; set; }
        public int? Km { get; set; }
        public string Receipt { get; set; }
        public string Vehicle { get; set; }

        public int? LocalScheduledActivityId { get; set; }
        public int? LocalActivityPartecipationId { get; set; }
        public List<ActivityPartecipationUsagesEx> PartecipationUsages { get; private set; }
        public List<ActivityStepStateEx> StepStates { get; set; }
    }
}
