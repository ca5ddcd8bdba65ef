using System;

namespace rides.protocol
{
    /// <summary>
    /// Comando per avere lo stato della connessione di ServerOpera verso
    /// il PLC
    /// </summary>
    [Serializable]
    public class CmdGetPlcConnectionState : CmdBase
    {
        /// <summary>
        /// PLC to query. Connected in the reply reports ServerOpera's link to that one PLC.
        /// </summary>
        public int PlcId { get; set; }
    }

    /// <summary>
    /// Stato della connessione
    /// </summary>
    [Serializable]
    public class ResGetPlcConnectionState : ResBase
    {
        public bool Connected { get; set; }
    }
}
