namespace Briteria.Storage.Entities
{
    // CustomFinalStepState.State: 0 is the final step not completed yet (no result).
    public enum ActionStatus
    {
        /// <summary>
        /// Zero is also the default value of an ActionStatus that was never set.
        /// </summary>
        NOT_COMPLETED = 0,
    }
}
