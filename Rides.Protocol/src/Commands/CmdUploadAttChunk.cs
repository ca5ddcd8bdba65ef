/*
 * Serializable request with an empty response; the request pairs a pending attachment id with one
 * byte array.
 */
using System;

namespace rides.protocol.Commands
{
    [Serializable]
    public class CmdUploadAttChunck : CmdBase
    {
        public int PendingAttachmentId { get; set; }
        public byte[] Data { get; set;  }
    }

    [Serializable]
    public class ResUploadAttChunck : ResBase
    {
    } 
}
