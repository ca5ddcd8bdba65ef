/*
 * Holds the criteria for a query of scheduled activities: user, date range, name, priorities,
 * states, ride and category ids, sorting and paging. The computed flags turn the state list and
 * the id lists into yes/no switches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteria.UIEntities.Enums;
using rides.protocol;

namespace Briteria.Storage.Repositories;

public struct ScheduledActivityFilter
{
    public int UserId { get; set; }
    public bool IsGuest { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public string ActivityName { get; set; }
    public List<ActivityUrgency> ActivityPriorities { get; set; }
    public List<ActivityState> ActivityStates { get; set; }
    /// <summary>
    /// Reading this requires a non-null ActivityStates, since Any() throws on null. Guests never
    /// get ToPerform activities, even when that state is selected.
    /// </summary>
    public bool IncludeScheduled => !IsGuest && ActivityStates.Any() && ActivityStates.Contains(ActivityState.ToPerform);
    public bool IncludeRunning => ActivityStates.Any() && ActivityStates.Contains(ActivityState.Running);
    public bool IncludePaused => ActivityStates.Any() && ActivityStates.Contains(ActivityState.Paused);
    public List<int> SelectedRideIds { get; set; }
    public List<int> SelectedCategoryIds { get; set; }
    /// <summary>
    /// A null list and an empty list both count as no ride selection.
    /// </summary>
    public bool AnyRideIds => SelectedRideIds != null && SelectedRideIds.Any();
    public bool AnyCategoryIds => SelectedCategoryIds != null && SelectedCategoryIds.Any();
    public ActivitySorting Sorting { get; set; }
    public int Skip { get; set; }
    public int Take { get; set; }
    public int MaxActivitiesPerPage { get; set; }
}
