namespace Briteria.UIEntities.Enums
{
    public enum ActivitySorting
    {
        ExecutionDateUp,
        ExecutionDateDown,
        PriorityUp,
        PriorityDown,
        CategoryUp,
        CategoryDown,
    }
}
