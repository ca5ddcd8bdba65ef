using System;
using System.Collections.Generic;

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
    public class CmdSetSchedActPartecipationStep : CmdBase
    {
        /// <summary>
        /// Id scheduled activity a cui è stato partecipato
        /// </summary>
        public int ScheduledActivityId { get; set; }

        /// <summary>
        /// Id dell'utente partecipante.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Steps the user checked, sent as one list. The whole list is ignored if a newer
        /// participation is already stored.
        /// </summary>
        public List<CheckedStep> CheckedSteps { get; set; }
    }

    [Serializable]
    public class ResSetSchedActPartecipationStep : ResBase
    {
        public bool Success { get; set; }
    }
}
