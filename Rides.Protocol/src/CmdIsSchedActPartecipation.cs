using System;

namespace rides.protocol
{
    /// <summary>
    /// Checks whether the session user took part in the scheduled activity.
    /// </summary>
    [Serializable]
    public class CmdIsSchedActPartecipationUser : CmdBase
    {
        /// <summary>
        /// Id scheduled activity a cui è stato partecipato
        /// </summary>
        public int ScheduledActivityId { get; set; }
        
    }

    [Serializable]
    public class ResIsSchedActPartecipationUser : ResBase
    {
        public bool IsParticipated { get; set; }
    }
}
