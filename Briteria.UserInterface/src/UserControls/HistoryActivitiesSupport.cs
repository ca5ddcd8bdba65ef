namespace Briteria.UserInterface.UserControls
{
    // Sort direction of a column in the activity lists.
    public enum SortingMode
    {
        /// <summary>
        /// None is 0, so an unset column reads as unsorted.
        /// </summary>
        None,
        Up,
        Down
    }
}

namespace Briteria.UserInterface.Pages
{
    // The ids of one activity of a list, as the detail pages receive them.
    public class ActivityListSupport
    {
        public int ScheduledActivityId { get; set; }
        public int? LocalScheduledActivityId { get; set; }
        /// <summary>
        /// Null when there is no local id, not an empty string.
        /// </summary>
        public string LocalScheduledActivityIdStr => LocalScheduledActivityId?.ToString();
    }
}
