/*
 * Bundles the inputs for creating one activity into a value type; Time and ActivityState are
 * nullable, so callers may leave them unset.
 */
using System;
using rides.protocol;

namespace Briteria.Storage.Repositories;

public struct CreateNewActivityParameter
{
    public int UserId { get; set; }
    public bool IsTicket { get; set; }
    public string Description { get; set; }
    public CategoryNode CategoryRide { get; set; }
    public int PriorityId { get; set; }
    public int TypeId { get; set; }
    public string Notes { get; set; }
    public DateTime? Time { get; set; }
    public ActivityState? ActivityState { get; set; }
}
