using System;

namespace rides.protocol
{
    /// <summary>
    /// Consente di caricare le parti di un file da ServerOpera.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class CmdUploadAttachmentPart : CmdBase
    {        
        /// <summary>
        /// Numero della parte da caricare, utilizzato 
        /// principalmente per ordinare i caricamenti.
        /// </summary>
        public int Part { get; set; }

        /// <summary>
        /// Id della sessione serve per riferire nel caso di più
        /// trasferimenti in contemporanea
        /// </summary>
        public string TransferId { get; set; }

        /// <summary>
        /// Array di bytes richiesto.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Data di quando è stato creato l'attacment.
        /// Nel caso di generazione da immagine con scrittura del log
        /// serve all'Attachment instance per poter completare il file
        /// di log con la data corretta della creazione immagine.
        /// </summary>
        public DateTime CreationUtcDate { get; set; }
    }

    /// <summary>
    /// Reply for one part. Parts are placed by their Part number, not by arrival order, so parts
    /// sent as 2, 0, 1 still assemble as 0, 1, 2. For log uploads, CreationUtcDate dates the image
    /// produced.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class ResUploadAttachmentPart : ResBase
    {
        public bool Success { get; set; }

        /// <summary>
        /// Valorizzato solo nel caso di upload di un file di tipo log
        /// in quanto il ServerOpera deve tornare l'id dell'attachment
        /// dell'immagine prodotta.
        /// </summary>
        public int? AttachmentId { get; set; }
    }
}
