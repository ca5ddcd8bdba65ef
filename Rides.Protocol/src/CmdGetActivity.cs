using System;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce l'activity cercata dall'id indicato.
    /// </summary>
    [Serializable]
    public class CmdGetActivity : CmdBase
    {
        /// <summary>
        /// Due id possibili: una sola attività schedulata oppure
        /// l'attività concreta che ritorna con le info delle 
        /// attività schedulate collegate altrimenti null.
        /// </summary>       

        public int ScheduledActivityId { get; set; }

    }

    /// <summary>
    /// Reply to CmdGetActivity. It holds a single ScheduledActivity.
    /// </summary>
    [Serializable]
    public class ResGetActivity : ResBase
    {
        /// <summary>
        /// Null when nothing matches the requested id, as the command's comment states.
        /// </summary>
        public ScheduledActivity ScheduledActivity { get; set; }
    }
}
