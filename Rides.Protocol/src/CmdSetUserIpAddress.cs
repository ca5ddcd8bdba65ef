using System;

namespace rides.protocol
{
    /// <summary>
    /// Permette di memorizzare in ServerOpera l'indirizzo
    /// IP di ClientWorker collegatosi da remoto.
    /// </summary>
    [Serializable]
    public class CmdSetUserIpAddress : CmdBase
    {
        /// <summary>
        /// Nuovo ip address in forma numerica binaria.
        /// </summary>
        public string NewIpAddress { get; set; }

        /// <summary>
        /// Porta di ascolto associata al device
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Identificativo unico del dispositivo
        /// </summary>
        public string DeviceUDID { get; set; }       
    }

    /// <summary>
    /// Reply to CmdSetUserIpAddress. The three Already flags are independent: a known device can
    /// report a new address, so DeviceAlreadyRegistered can be true while IpAlreadyRegistered is
    /// false. CmdDelUserIpAddress removes the entry by the same DeviceUDID.
    /// </summary>
    [Serializable]
    public class ResSetUserIpAddress : ResBase
    {
        /// <summary>
        /// True in caso il metodo è andato a buon fine false in cui non sia andato
        /// buon fine un'eventuale impostazione di configurazione del server.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Indica se l'utente aveva già un IP Addrerss associato
        /// </summary>
        public bool UserAlreadyRegistered { get; set; }
        
        /// <summary>
        /// Indica se un device con lo stesso udid era già stato 
        /// registrato sul server
        /// </summary>
        public bool DeviceAlreadyRegistered { get; set; }

        /// <summary>
        /// Indica se l'ip specificato era già presente tra quelli che
        /// possono essere raggiunti sulla base del network contest corrente
        /// </summary>
        public bool IpAlreadyRegistered { get; set; }
    }
}
