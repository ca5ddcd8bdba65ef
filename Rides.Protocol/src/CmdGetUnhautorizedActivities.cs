using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Sends the ids the user is allowed to see. Pending and historical activities use separate
    /// commands that share one reply type.
    /// </summary>
    [Serializable]
    public class CmdGetUnhautorizedPendingActivities : CmdBase
    {
        /// <summary>
        /// Lista id delle attività autorizzate dall'utente
        /// </summary>
        public List<int> AutorizedActivityIds { get; set; }
    }

    [Serializable]
    public class CmdGetUnhautorizedHistActivities : CmdBase
    {
        /// <summary>
        /// Lista id delle attività autorizzate dall'utente
        /// </summary>
        public List<int> AutorizedActivityIds { get; set; }
    }

    /// <summary>
    /// Shared reply for both commands. The ids listed here are hidden from the user.
    /// </summary>
    [Serializable]
    public class ResGetUnhautorizedActivities : ResBase
    {
        /// <summary>
        /// Id attività da non mostrare all'utente
        /// </summary>
        public List<int> UnhautorizedActivityIds { get; set; }
    }
}
