using System;

namespace rides.protocol
{
    /// <summary>
    /// Imposta il nuovo ActivityState delle ScheduledActivities specificate.
    /// I campi PrevState e PrevStateUtcDate della Response dipendono dal caso
    /// di variazione di stato come descritto nel dettaglio nel seguito
    /// per le transizioni di stato possibili:
    ///
    /// -> Waiting -> Running:
    ///             Final State: Running,
    ///             Response:    PrevState = ToPerform, PrevStateUtcDate = millis di quando è stato fatto il To Perform
    /// -> Running -> Paused:
    ///             Final State: Paused,
    ///             Response:    PrevState = Running, PrevStateUtcDate = millis di quando è stato fatto il Run
    /// -> Paused -> Running:
    ///             Final state: Running,
    ///             Response:    PrevState = Paused, PrevStateUtcDate = millis di quando è stato fatto il Pause
    /// -> Running -> Ended:
    ///             Final state: Ended,
    ///             Response:    PrevState = Running, PrevStateUtcDate = millis di quando è stato fatto il Run
    /// -> Paused -> Suspended:
    ///             Final state: Suspended,
    ///             Response:    PrevState = Paused, PrevStateUtcDate = millis di quando è stato fatto il Pause
    /// </summary>
    [Serializable]
    [Obsolete]
    public class CmdSetSchedActState : CmdBase
    {
        /// <summary>
        /// Id ScheduledActivity su cui si vuole effettuare la transizione di stato.
        /// </summary>
        public int ScheduledActivityId { get; set; }

        /// <summary>
        /// Stato da impostare.
        /// </summary>
        public ActivityState NewActivityState { get; set; }

        /// <summary>
        /// Data di quando il client pretende sia stato fatto il cambio di stato.
        /// </summary>
        public DateTime ChangeStateUtcDate { get; set; }

        /// <summary>
        /// Id dell'utente che ha fatto la richiesta del cambio di stato
        /// serve su ServerOpera a trovare l'user corrispondente.
        /// </summary>
        public int UserId { get; set; }
    }

    /// <summary>
    /// Reply to CmdSetSchedActState, also marked Obsolete. Requested* is what the client asked for,
    /// Final* is the state reached, and Prev* is the one left. For example, Running to Paused gives
    /// FinalState Paused, PrevState Running, and PrevStateUtcDate set to when Run happened.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class ResSetSchedActState : ResBase
    {
        public bool Success { get; set; }

        /// <summary>
        /// Non-nullable, so it holds the enum default whenever it is not set.
        /// </summary>
        public ActivityState FinalState { get; set; }
        public DateTime? FinalStateUtcDate { get; set; }

        /// <summary>
        /// Solo lo stato successivo allo stato FinalState
        /// </summary>
        public ActivityState? PrevState { get; set; }
        public DateTime? PrevStateUtcDate { get; set; }

        public ActivityState RequestedState { get; set; }
        public DateTime RequestedStateUtcDate { get; set; }
    }
}
