using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce tutti gli utenti con profilo utente piu bassa di quella
    /// che ha iniziato la sessione della corrente.
    /// </summary>
    [Serializable]
    public class CmdGetUsersList : CmdBase
    {        
    }

    /// <summary>
    /// The session user never appears here, since only lower profile levels are listed.
    /// </summary>
    [Serializable]
    public class ResGetUsersList : ResBase
    {
        /// <summary>
        /// Tutti gli utenti con profile level piu basso
        /// dell'utente che ha richiesto di fare il login.
        /// </summary>
        public List<User> Users { get; set; }
    }
}
