/*
 * Holds the criteria for filtering spare parts: the filter type, the activity and ride IDs, names,
 * the user ID and named groups of tool IDs. Clone gives a copy that callers can change without
 * altering the original's scalar fields or its group list.
 */
using Briteria.UIEntities.Enums;
using System;
using System.Collections.Generic;

namespace Briteria.Storage.Repositories
{
    public class SparePartFilterToApply
    {
        public SparePartFilterToApply()
        {
            // FilterGroups starts as an empty list, so a new instance has no null list until a
            // caller sets one.
            FilterGroups = new List<SparePartFilterGroup>();
        }

        public SparePartFilterToApply Clone()
        {
            return new SparePartFilterToApply()
            {
                SparePartFilterType = this.SparePartFilterType,
                ScheduledActivityId = this.ScheduledActivityId,
                LocalScheduledActivityId = this.LocalScheduledActivityId,
                RideId = this.RideId,
                GroupName = this.GroupName,
                FilterGroups = new List<SparePartFilterGroup>(this.FilterGroups),
                ItemName = this.ItemName,
                UserId = this.UserId,
            };
        }

        public SparePartFilterType SparePartFilterType { get; set; }
        public int ScheduledActivityId { get; set; }
        public int LocalScheduledActivityId { get; set; }
        public int RideId { get; set; }
        public String GroupName { get; set; }
        public List<SparePartFilterGroup> FilterGroups { get; set; }
        public String ItemName { get; set; }
        public int UserId { get; set; }
    }

    public class SparePartFilterGroup
    {
        public String GroupName { get; set; }
        public List<int> Tools { get; set; }
    }
}
