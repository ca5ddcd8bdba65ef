using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce tutti gli attachment da sincronizzare.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class CmdGetSyncAttachments : CmdBase
    {
    }

    /// <summary>
    /// Reply with every attachment in the database, unfiltered. Both types are marked Obsolete.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class ResGetSyncAttachments : ResBase
    {
        /// <summary>
        /// Tutti gli attachment prensenti della base dati.
        /// </summary>
        public List<Attachment> Attachments { get; set; }

    }
}
