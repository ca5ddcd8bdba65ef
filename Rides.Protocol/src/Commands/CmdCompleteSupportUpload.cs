/*
 * Serializable request with an empty response; the request identifies its upload only by the
 * FileToken Guid, along with a hash, a compress flag and a container name.
 */
using System;

namespace rides.protocol.Commands
{
    [Serializable]
    public class CmdCompleteSupportUpload : CmdBase
    {
        public Guid FileToken { get; set; }
        public string FileHash { get; set; }
        public bool Compress { get; set; }
        public string ContainerFilename { get; set; }
    }

    [Serializable]
    public class ResCompleteSupportUpload : ResBase
    {
    } 
}
