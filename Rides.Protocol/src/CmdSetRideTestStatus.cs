using System;

namespace rides.protocol
{
    /// <summary>
    /// Imposta lo stato della fase di test del ride.
    /// </summary>
    [Serializable]
    public class CmdSetRideTestStatus : CmdBase
    {
        /// <summary>
        /// Ride whose test phase flag is written.
        /// </summary>
        public int RideId { get; set; }

        /// <summary>
        /// Read back with CmdGetRideTestStatus.
        /// </summary>
        public bool IsInTestPhase { get; set; }
    }

    [Serializable]
    public class ResSetRideTestStatus : ResBase
    {
        public bool Success { get; set; }
    }
}
