using System;

namespace rides.protocol
{
    /// <summary>
    /// Comando per avere il numero di allar mattive
    /// NON contando quelle disattivate.
    /// </summary>
    [Serializable]
    public class CmdCheckAlarmsCount : CmdBase
    {
        /// <summary>
        /// PLC whose alarms are counted. It is 0 when not set, as with any int.
        /// </summary>
        public int PlcId { get; set; }
    }

    /// <summary>
    /// Numero di allarmi attivi
    /// </summary>
    [Serializable]
    public class ResCheckAlarmsCount : ResBase
    {
        /// <summary>
        /// Disabled alarms are not included in this count.
        /// </summary>
        public int AlarmsNumber { get; set; }
    }
}
