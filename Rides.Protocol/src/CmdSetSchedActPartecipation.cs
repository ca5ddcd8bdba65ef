using System;

namespace rides.protocol
{
    /// <summary>
    /// Consente di memorizzare a fronte del corrispondente ServerOpera
    /// la partecipazione strutturata ad un'attività schedulata di un utente.
    /// Importante:
    /// Se c'è una partecipazione più recente la partecipazione verrà
    /// ignorata ovvero non verrà compiuta la modifica al DB.
    /// Invece verrà restituita la commitUtcDate effettiva.
    /// </summary>
    [Serializable]
    public class CmdSetSchedActPartecipation : CmdBase
    {
        /// <summary>
        /// Id scheduled activity a cui è stato partecipato
        /// </summary>
        public int ScheduledActivityId { get; set; }

        /// <summary>
        /// Id dell'utente partecipante.
        /// </summary>
        public int UserId { get; set; }
    }

    [Serializable]
    public class ResSetSchedActPartecipation : ResBase
    {        
        /// <summary>
        /// Success reports only the call. If a newer participation is already stored, the server
        /// skips the write, as the command's rule states.
        /// </summary>
        public bool Success { get; set; }          
    }
}
