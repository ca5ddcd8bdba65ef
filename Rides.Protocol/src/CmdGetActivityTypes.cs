using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce tutti i tipi di attività presenti sul DB
    /// dato che sono a sola lettura.
    /// </summary>
    [Serializable]
    public class CmdGetActivityTypes : CmdBase
    {
        
    }

    /// <summary>
    /// Reply to CmdGetActivityTypes. The types are read-only on the server side.
    /// </summary>
    [Serializable]
    public class ResGetActivityTypes : ResBase
    {
        public List<ActivityType> ActivityTypes { get; set; }
    }
}
