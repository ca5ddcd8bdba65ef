using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce tutte le possibilità di POD esistenti
    /// presenti sul ServerOpera.
    /// </summary>
    [Serializable]
    public class CmdGetPartOfDays : CmdBase
    {
    }

    /// <summary>
    /// Reply listing every PartOfDay on the server. The command has no filter.
    /// </summary>
    [Serializable]
    public class ResGetPartOfDays : ResBase
    {
        /// <summary>
        /// Lista di tutti gli Pod del DB.
        /// </summary>
        public List<PartOfDay> PartOfDays { get; set; }
    }

}
