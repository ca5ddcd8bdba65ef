using System;

namespace rides.protocol
{
    /// <summary>
    /// Cancellazione di un indirizzo IP associato ad un utente
    /// dovrebbe essere lanciato dal client quando si re-imposta
    /// l'url nel semaforo locale.
    /// </summary>
    [Serializable]
    public class CmdDelUserIpAddress : CmdBase
    {
        /// <summary>
        /// Indirizzo IP da cancellare.
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// Identificativo unico del dispositivo
        /// </summary>
        public string DeviceUDID{ get; set; }
    }


    /// <summary>
    /// Reply to CmdDelUserIpAddress. Success defaults to false, so a reply left at its defaults
    /// reads as a failed delete.
    /// </summary>
    [Serializable]
    public class ResDelUserIpAddress : ResBase
    {
        /// <summary>
        /// true se è stata fatta con successo la cancellazione :)
        /// false se la cancellazione dell'ip non è andata a buon fine :(
        /// </summary>
        public bool Success { get; set; }
    }
}
