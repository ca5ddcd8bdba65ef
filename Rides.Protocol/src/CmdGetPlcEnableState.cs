using System;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce il valore di attivazione del polling dati sul PLC.
    /// </summary>
    [Serializable]
    public class CmdGetPlcEnableState : CmdBase
    {
        /// <summary>
        /// PLC whose data polling activation is read.
        /// </summary>
        public int PlcId { get; set; }
    }


    [Serializable]
    public class ResGetPlcEnableState : ResBase
    {
        /// <summary>
        /// True when polling is active for that PLC.
        /// </summary>
        public bool Enabeld { get; set; }
    }
}
