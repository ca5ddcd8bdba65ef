using System;

namespace rides.protocol
{
    /// <summary>
    /// Consente di scaricare le parti di un file da ServerOpera.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class CmdGetAttachmentPart : CmdBase
    {        
        /// <summary>
        /// Id dell'attachment da cui scaricare i dati.
        /// </summary>
        public int AttachmentId { get; set; }

        /// <summary>
        /// Byte dal quale comincaire a leggere.
        /// </summary>
        public int From { get; set; }

        /// <summary>
        /// Dimensione della parte da scaricare.
        /// </summary>
        public int Length { get; set; }
    }

    /// <summary>
    /// Reply to CmdGetAttachmentPart. From and Length are ints: From 1000 with Length 500 covers
    /// bytes 1000 to 1499, and no offset beyond int.MaxValue can be asked for.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class ResGetAttachmentPart : ResBase
    {
        /// <summary>
        /// Array di bytes richiesto.
        /// </summary>
        public byte[] Content { get; set; }
    }
}
