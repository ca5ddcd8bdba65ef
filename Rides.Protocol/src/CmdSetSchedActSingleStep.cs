/*
 * Request recording one checked step of a scheduled activity for a user, with GPS coordinates as
 * strings; the response reports success.
 */
using System;
namespace rides.protocol
{
    [Serializable]
    public class CmdSetSchedActSingleStep : CmdBase
    {
        public int ScheduledActivityId { get; set; }

        public int UserId { get; set; }

        public CheckedStep CheckedStep { get; set; }

        public string GPSLatitude { get; set; }

        public string GPSLongitude { get; set; }
    }

    [Serializable]
    public class ResSetSchedActSingleStep : ResBase
    {
        public bool Success { get; set; }
    }
}
