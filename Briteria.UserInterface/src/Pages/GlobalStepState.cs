using rides.protocol;

namespace Briteria.UserInterface.Pages
{
    // A step's state as ActivityExecute shows it: mine (server and device copies) against the other users'.
    class GlobalStepState
    {
        public int StepId { get; set; }
        /// <summary>
        /// Nullable, unlike StepId, so a step without a local id can be represented.
        /// </summary>
        public int? LocalStepId { get; set; }
        public bool HasMyState { get; set; }
        public bool HasOtherStates { get; set; }
        public bool HasLocalConflict { get; set; }
        public bool HasUnsolvableConflict { get; set; }
        public bool HasConflictUserCanResolve { get; set; }
        public StepCheckState MyServerState { get; set; }
        public StepCheckState MyDeviceState { get; set; }
        public StepCheckState OtherState { get; set; }
    }
}
