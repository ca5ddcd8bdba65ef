using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce le spare part associate con l' attachment indicato.
    /// </summary>
    [Serializable]
    public class CmdGetAttachmentSpareParts : CmdBase
    {
        /// <summary>
        /// Id dell'attachment
        /// </summary>
        public int AttachmentId { get; set; }       

    }

    /// <summary>
    /// Reply to CmdGetAttachmentSpareParts. Spare parts come as SparePartsTable entries, not as the
    /// Tool or SparePartLite types used by the ride spare part commands.
    /// </summary>
    [Serializable]
    public class ResGetAttachmentSpareParts : ResBase
    {
        public List<SparePartsTable> SpareParts { get; set; }
    }
}
