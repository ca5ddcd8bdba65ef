using System;

namespace rides.protocol
{
    /// <summary>
    /// Duplicato di @GetCurrentPlcAlarmState non più utilizzato
    /// </summary>
    [Serializable]
    public class CmdGetPlcInfo: CmdBase
    {
        /// <summary>
        /// PLC to describe. The reply returns the whole Plc object.
        /// </summary>
        public int PlcId { get; set; }
    }

    /// <summary>
    /// Parametri
    /// </summary>
    [Serializable]
    public class ResGetPlcInfo : ResBase
    {
        public Plc Plc { get; set; }        
    }
}
