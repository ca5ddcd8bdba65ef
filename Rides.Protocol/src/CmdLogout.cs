using System;

namespace rides.protocol
{
    /// <summary>
    /// Richiesta di chiusura sessione utente.
    /// </summary>
    [Serializable]
    public class CmdLogout : CmdBase
    {
        /// <summary>
        /// Device Id.
        /// </summary>
        public string DeviceId { get; set; }
    }

    /// <summary>
    /// Reply to CmdLogout. Success defaults to false, so a reply left at its defaults reads as not
    /// closed.
    /// </summary>
    [Serializable]
    public class ResLogout : ResBase
    {
        /// <summary>
        /// true se il server è riuscito a chiudere la sessione,
        /// false se c'è stato un errore.
        /// </summary>
        public bool Success{ get; set; }
    }
}
