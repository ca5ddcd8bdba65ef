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
    public class CmdGetCurrentPlcAlarmState : CmdBase
    {
        /// <summary>
        /// PLC whose latest alarm states are read. Expect roughly one record per alarm linked to
        /// it.
        /// </summary>
        public int PlcId { get; set; }
    }

    /// <summary>
    /// Parametri
    /// </summary>
    [Serializable]
    public class ResGetCurrentPlcAlarmState : ResBase
    {
        public List<PlcAlarmRaw> Alarms { get; set; }
    }
}
