/*
 * Serializable bundle of extra data for a running activity: others' notes with author and date,
 * own notes as plain strings, own and others' step states, and effort details.
 */
using rides.protocol;
using System;
using System.Collections.Generic;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class RunningActivityAdditionalInformation
    {
        public List<UserNote> OtherActivityNotes { get; set; }
        public List<string> MyActivityNotes { get; set; }
        public List<StepState> ActivitySteps { get; set; }
        public List<StepState> OtherActivitySteps { get; set; }
        /// <summary>
        /// All four times are DateTime values, not TimeSpan, while Distance and Expenses are kept
        /// as strings.
        /// </summary>
        public DateTime TimeSpent { get; set; }
        public DateTime TimeExtra { get; set; }
        public DateTime TimeGoing { get; set; }
        public DateTime TimeBack { get; set; }
        public string Distance { get; set; }
        public string Vehicle { get; set; }
        public string Expenses { get; set; }
        public string Note { get; set; }
    }
}
