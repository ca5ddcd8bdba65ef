using System;

namespace rides.protocol
{
    /// <summary>
    /// Imposta lo statio delle attivazione del polling dati sul PLC
    /// </summary>
    [Serializable]
    public class CmdSetPlcEnableState : CmdBase
    {
        /// <summary>
        /// PLC whose polling is switched.
        /// </summary>
        public int PlcId { get; set; }

        /// <summary>
        /// True turns data polling on, false turns it off.
        /// </summary>
        public bool Enabled { get; set; }
    }

    [Serializable]
    public class ResSetPlcEnableState : ResBase
    {
        public bool Success { get; set; }
    }
}
