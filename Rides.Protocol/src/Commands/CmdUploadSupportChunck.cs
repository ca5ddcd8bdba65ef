/*
 * Serializable request with an empty response; the request pairs a Guid FileToken with one byte
 * array.
 */
using System;

namespace rides.protocol.Commands
{
    [Serializable]
    public class CmdUploadSupportChunk : CmdBase
    {
        public Guid FileToken { get; set; }
        public byte[] Data { get; set; }
    }

    [Serializable]
    public class ResUploadSupportChunk : ResBase
    {
    } 
}
