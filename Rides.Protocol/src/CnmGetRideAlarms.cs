using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Comando per avere lo stato delle alarms ulitmo rilevato
    /// Genrelamente tanti record quanti il numero totale di alarms
    /// associate al PLC
    /// </summary>
    [Serializable]
    public class CmdGetRideAlarms : CmdBase
    {
        /// <summary>
        /// Ride whose PLC alarms are read inside the From to To window.
        /// </summary>
        public int RideId { get; set; }

        public DateTime From { get; set; }

        public DateTime To { get; set; }
    }

    /// <summary>
    /// Parametri
    /// </summary>
    [Serializable]
    public class ResGetRideAlarms : ResBase
    {
        /// <summary>
        /// Uses the same PlcAlarmRaw type that CmdGetCurrentPlcAlarmState returns.
        /// </summary>
        public List<PlcAlarmRaw> Alarms { get; set; }
    }
}
