using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce tutto gli Attachment che appartengono a Upload eseguiti da utenti di cui è stata
    /// concessa la visibilità.
    /// </summary>
    [Serializable]
    public class CmdGetAccessibleAttachments : CmdBase
    {
        /// <summary>
        /// User id principale per la ricerca del suo profilo.
        /// </summary>
        
        public int UserId { get; set; }

    }


    /// <summary>
    /// Reply to CmdGetAccessibleAttachments. It holds only ids, and CmdGetAttachmentsByIds takes a
    /// list of such ids.
    /// </summary>
    [Serializable]
    public class ResGetAccessibleAttachments : ResBase
    {
        /// <summary>
        /// Tutti gli id che rappresentano gli id del attachment.
        /// </summary>
        public List<int> VisibleAttachmentIds { get; set; }
    }

    /// <summary>
    /// Restituisce gli Attachment richiesti.
    /// </summary>
    [Serializable]
    public class CmdGetAttachmentsByIds : CmdBase
    {       
        /// <summary>
        /// Ids of the attachments to return. The matches come back in the reply's Attachments list.
        /// </summary>
        public List<int> AttachmentIds { get; set; }
    }


    /// <summary>
    /// Reply to CmdGetAttachmentsByIds.
    /// </summary>
    [Serializable]
    public class ResGetAttachmentsByIds : ResBase
    {
        /// <summary>
        /// Lista di attachment corrispondenti.
        /// </summary>
        public List<Attachment> Attachments { get; set; }
    }
}
