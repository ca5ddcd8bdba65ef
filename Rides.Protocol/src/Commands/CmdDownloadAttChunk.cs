/*
 * Serializable request and response pair: the request names an attachment with an integer offset
 * and length, and the response carries the returned bytes.
 */
using System;

namespace rides.protocol.Commands
{
    [Serializable]
    public class CmdDownloadAttChunk : CmdBase
    {
        public int AttachmentId { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
    }

    [Serializable]
    public class ResDownloadAttChunk : ResBase
    {
        public byte[] Data { get; set; }
    }
}
