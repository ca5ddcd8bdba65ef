using System;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce il valore di attivazione della fase di test manuale del ride.
    /// </summary>
    [Serializable]
    public class CmdGetRideTestStatus : CmdBase
    {
        /// <summary>
        /// Ride whose manual test phase flag is read. CmdSetRideTestStatus writes the same flag.
        /// </summary>
        public int RideId { get; set; }
    }


    [Serializable]
    public class ResGetRideTestStatus : ResBase
    {
        public bool IsInTestPhase { get; set; }
    }
}
