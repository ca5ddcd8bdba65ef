/*
 * Holds one user's check state for a step of a scheduled activity, with a note, ValoreMisurato and
 * an int Result. State and StateLastModify are always present, while ConflictedState and
 * ConflictedStateLastModify are nullable and kept beside them.
 */
using System;
using rides.protocol;

namespace Briteria.UIEntities.Entities
{
    public class ActivityStepStateEx
    {
        public int? Id { get; set; }
        public int ScheduledActivityId { get; set; }
        public int StepId { get; set; }
        public UserForUI User { get; set; }
        public string Note { get; set; }
        public StepCheckState State { get; set; }
        public DateTime StateLastModify { get; set; }
        public StepCheckState? ConflictedState { get; set; }
        public DateTime? ConflictedStateLastModify { get; set; }

        public int? LocalScheduledActivityId { get; set; }
        public int? LocalStepId { get; set; }
        public double? ValoreMisurato {  get; set; }
        public int Result { get; set; }

    }
}
