using System;

namespace rides.protocol
{
    /// <summary>
    /// Richiesta info attachment
    /// </summary>
    [Serializable]
    [Obsolete]
    public class CmdGetAttachmentInfo : CmdBase
    {        
        /// <summary>
        /// Id dell'attachment da cui scaricare i dati.
        /// </summary>
        public int AttachmentId { get; set; }
    }

    /// <summary>
    /// Reply to CmdGetAttachmentInfo, also marked Obsolete. Size is a long, so values above
    /// int.MaxValue fit. Extension keeps its leading dot, for example ".jpg" rather than "jpg".
    /// </summary>
    [Serializable]
    [Obsolete]
    public class ResGetAttachmentInfo : ResBase
    {
        /// <summary>
        /// Nome dell'attachment come stringa.
        /// </summary>
        public string FileName { get; set; }
        
        /// <summary>
        /// Dimensione dell'attachment.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Estensione dell'attachment ('.' compreso).
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Data dell'ultima modifica.
        /// </summary>
        public DateTime LastModify { get; set; }

        /// <summary>
        /// Identificatore dell'attachment lato ServerOpera, rappresenta
        /// una specie di transaction identifier dell'upload dell'attachment
        /// dal modontaggio identifica l'upload (l'attachment è identificato assieme all'identificativo dell'user)
        /// </summary>
        public string AttachmentGuidSession { get; set; }
    }
}
