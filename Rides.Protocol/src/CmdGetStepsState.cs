using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce lo stato di tutti gli stati possibili partendo
    /// dal id di un'attività.
    /// </summary>
    [Serializable]
    public class CmdGetStepsState : CmdBase
    {
        /// <summary>
        /// Id ScheduledActivity su cui si vogliono gli stati dei checknodes
        /// </summary>
        public int ScheduledActivityId { get; set; }
    }

    /// <summary>
    /// Reply to CmdGetStepsState. It holds one StepState per check node of the requested scheduled
    /// activity.
    /// </summary>
    [Serializable]
    public class ResGetStepsState : ResBase
    {
        public List<StepState> StepStates { get; set; }
    }
}
