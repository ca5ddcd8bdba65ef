/*
 * Serializable request and response pair: the request sends a local attachment id and a Guid
 * token, and every field of the response is nullable.
 */
using System;

namespace rides.protocol.Commands
{
    [Serializable]
    public class CmdStartAttUpload : CmdBase
    {
        public int LocalAttachmentId { get; set; }
        public Guid LocalToken { get; set; }
    }

    [Serializable]
    public class ResStartAttUpload : ResBase
    {
        public long? UploadedSize { get; set; }
        public int? PendingAttachmentId { get; set; }
        public int? AttachmentId { get; set; }
        public int? FileDataId{ get; set; }
    }
}
