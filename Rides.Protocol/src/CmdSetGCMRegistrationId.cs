using System;

namespace rides.protocol
{
    /// <summary>
    /// Permette di memorizzare l'associazione tra l'id device 
    /// riconosciuto da Google Cloud Messaging
    /// e l'identificativo utente nel server opera.
    /// </summary>
    [Serializable]
    public class CmdSetGCMRegistrationId : CmdBase
    {
        /// <summary>
        /// Identificativo gcm dovrebbe essere lo stesso dell'utente. 
        /// </summary>
        public string GCMRegistrationId { get; set; }

        /// <summary>
        /// Device unico identificativo dell'app sul tablet.
        /// </summary>
        public string DeviceUId { get; set; }
       
    }

    /// <summary>
    /// Reply to CmdSetGCMRegistrationId. ResLogin.GcmRegistrationIdNeeded signals when the binding
    /// has to be sent again. Success false means the binding was not stored.
    /// </summary>
    [Serializable]
    public class ResSetGCMRegistrationId : ResBase
    {
        /// <summary>
        /// si se l'impostazione è andata a buon fine
        /// no se qualcosa è andato storto.
        /// </summary>
        public bool Success { get; set; }

    }
}
