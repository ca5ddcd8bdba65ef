using System;

namespace rides.protocol
{
    /// <summary>
    /// Deletes one attachment by id. The command and its reply are both marked Obsolete.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class CmdRemoveAttachment : CmdBase
    {
        /// <summary>
        /// Id dell'attachment da cancellare.
        /// </summary>
        public int AttachmentId { get; set; }

    }

    [Serializable]
    [Obsolete]
    public class ResRemoveAttachment : ResBase
    {
        /// <summary>
        /// Indica se la cancellazione ha avuto succeso.
        /// </summary>
        public bool Success{ get; set; }
    }
}
