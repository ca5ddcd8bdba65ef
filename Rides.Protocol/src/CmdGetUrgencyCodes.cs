using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce tutte le possibilità di UrgemcyCode esistenti
    /// presenti sul ServerOpera.
    /// </summary>
    [Serializable]
    public class CmdGetUrgencyCodes : CmdBase
    {
    }

    /// <summary>
    /// Reply listing every urgency code. The same UrgencyCode type filters CmdGetActivityList.
    /// </summary>
    [Serializable]
    public class ResGetUrgencyCodes : ResBase
    {
        /// <summary>
        /// Lista di tutti gli UrgemcyCode del DB.
        /// </summary>
        public List<UrgencyCode> UrgencyCodes { get; set; }
    }

}
