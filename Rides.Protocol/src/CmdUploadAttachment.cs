using System;

namespace rides.protocol
{
    /// <summary>
    /// Inizia la procedura di trasferimento dell'attachment.
    /// E' il primo comando per inziare un'upload.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class CmdUploadAttachment : CmdBase
    {
        /// <summary>
        /// Numero di parti.
        /// </summary>
        public int TotalParts { get; set; }

        /// <summary>
        /// Nome dell'attachment sul Client.E
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Id del Step schedulato per cui si chiede di caricare
        /// l'attachment
        /// </summary>
        public int ScheduledActivityId { get; set; }

        /// <summary>
        /// Id del Content per cui si chiede di caricare
        /// l'attachment
        /// </summary>
        public int ContentId { get; set; }

        /// <summary>
        /// Id dell'attività cliente di cui è stato fatto copia e incolla
        /// per il caricamento della prima parte dell'attachment.
        /// </summary>
        public int? ScheduledActivityStepId { get; set; }
    }

    /// <summary>
    /// Reply to CmdUploadAttachment. Every following CmdUploadAttachmentPart carries this
    /// TransferId, so two uploads running at once do not mix their parts. TotalParts in the command
    /// tells how many parts to expect.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class ResUploadAttachment : ResBase
    {
        /// <summary>
        /// Identificatore unico del transizione per prevenire conflitti.
        /// </summary>
        public string TransferId { get; set; }
    }
}
