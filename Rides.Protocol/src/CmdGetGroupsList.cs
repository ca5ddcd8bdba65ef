using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce tutti i gruppi esistenti.
    /// </summary>
    [Serializable]
    public class CmdGetGroupsList : CmdBase
    {
    }

    /// <summary>
    /// Reply to CmdGetGroupsList. The command takes no filter beyond the session.
    /// </summary>
    [Serializable]
    public class ResGetGroupsList : ResBase
    {
        /// <summary>
        /// Tutti i gruppi esistenti.
        /// </summary>
        public List<Group> Groups { get; set; }
    }
}
