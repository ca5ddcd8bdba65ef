/*
 * Holds the outcome shared by the sync info records: start and end times, the last successful end,
 * the error flag and codes, and the collected warnings.
 */
using rides.protocol;
using System;
using System.Collections.Generic;

namespace Briteria.UserInterface.Sync
{
    [Serializable]
    public class SyncInfo
    {
        public SyncInfo()
        {
            Warnings = new List<string>();
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public DateTime SuccessEndTime { get; set; }

        public bool Error { get; set; }

        public TaskErrorCode ErrorCode { get; set; }

        public ProtocolException.ErrorCodes ApiErrorCode { get; set; }

        public List<string> Warnings { get; protected set; }

        public virtual void Reset()
        {
            StartTime = EndTime = SuccessEndTime = DateTime.MinValue;
            Error = false;
            ErrorCode = TaskErrorCode.None;
            ApiErrorCode = ProtocolException.ErrorCodes.none;
            // A new list is assigned rather than cleared, so shallow clones taken before Reset
            // keep their own warnings.
            Warnings = new List<string>();
        }
    }
}
