using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce la lista dei rides filtrando i disponibili
    /// sulla base delle categorie visibili all'utente che ha iniziato
    /// la sessione.
    /// </summary>
    [Serializable]
    public class CmdGetRides : CmdBase
    {
        
    }

    /// <summary>
    /// Reply to CmdGetRides. It holds only rides reachable through the categories visible to the
    /// session user.
    /// </summary>
    [Serializable]
    public class ResGetRides : ResBase
    {
        public List<Ride> Rides{ get; set; }
    }
}
