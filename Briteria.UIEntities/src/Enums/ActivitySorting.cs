namespace Briteria.UIEntities.Enums
{
    public enum ActivitySorting
    {
        /// <summary>
        /// Values are implicit from 0, so inserting a member shifts every later number.
        /// </summary>
        ExecutionDateUp,
        ExecutionDateDown,
        PriorityUp,
        PriorityDown,
        CategoryUp,
        CategoryDown,
        StateUp,    // 008 repositories sort by state too
        StateDown,
    }
}
