using System;

namespace rides.protocol
{
    /// <summary>
    /// Permette di memorizzare in ServerOpera l'ultima data
    /// di sincronizzazione del device identificato dal gcm registration id.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class CmdSetDeviceLastUpdateTime : CmdBase
    {
        /// <summary>
        /// Device unico identificativo dell'app sul tablet.
        /// </summary>
        public string DeviceUId { get; set; }

        /// <summary>
        /// Data da impostare.
        /// </summary>
        public DateTime LastUpdateDate { get; set; }
    }

    /// <summary>
    /// Reply to CmdSetDeviceLastUpdateTime, also marked Obsolete. Success is false when the date is
    /// not stored, and also when a server configuration setting fails.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class ResSetDeviceLastUpdateTime : ResBase
    {
        /// <summary>
        /// True in caso il metodo è andato a buon fine false in cui non sia andato
        /// buon fine un'eventuale impostazione di configurazione del server.
        /// </summary>
        public bool Success { get; set; }
    }
}
