using System;

namespace rides.protocol
{
    /// <summary>
    /// Consente di memorizzare a fronte del corrispondente ServerOpera
    /// la partecipazione dettagliata ad un'attività schedulata di un utente.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class CmdSetSchedActPartecipationDetail : CmdBase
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
        /// Ore in cui l'utente ha compiuto l'operazione, dimensione
        /// e significato dipendono dal contesto.
        /// </summary>
        public int? Hours { get; set; }

        /// <summary>
        /// Minuti impiegati specificati, dimensione
        /// e significato dipendono dal contesto.
        /// </summary>
        public int? Minute { get; set; }

        /// <summary>
        /// Eventuale nota, dimensione e significato 
        /// dipendono dal contesto.
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Ore di viaggio all'andata, dimensione
        /// e significato dipendono dal contesto.
        /// </summary>
        public int? TravelGoingHour { get; set; }

        /// <summary>
        /// Ore di viaggio al ritorno, dimensione
        /// e significato dipendono dal contesto.
        /// </summary>
        public int? TravelReturnHour { get; set; }

        /// <summary>
        /// Ore di viaggio extra, dimensione
        /// e significato dipendono dal contesto.
        /// </summary>
        public int? HourExtra { get; set; }

        /// <summary>
        /// Km percorsi, dimensione
        /// e significato dipendono dal contesto.
        /// </summary>
        public int? Km { get; set; }

        /// <summary>
        /// Numero della ricevuta, dimensione
        /// e significato dipendono dal contesto.
        /// </summary>
        public string Receipt { get; set; }

        /// <summary>
        /// Targa del veicolo, dimensione
        /// e significato dipendono dal contesto.
        /// </summary>
        public string Vehicle { get; set; }

        /// <summary>
        /// Data di commit della partecipazione, serve per
        /// distinguere le partecipazioni più recenti.
        /// importante che contenga i millisecond.
        /// </summary>
        public DateTime UtcDate { get; set; }
    }

    /// <summary>
    /// Reply to CmdSetSchedActPartecipationDetail, which is Obsolete while this reply is not. The
    /// command's UtcDate decides which participation is newer, so it must keep its milliseconds.
    /// For example, 10:00:00.120 and 10:00:00.480 fall in the same second and compare equal once
    /// truncated.
    /// </summary>
    [Serializable]
    public class ResSetSchedActPartecipationDetail : ResBase
    {        
        public bool Success { get; set; }          
    }
}
