/*
 * Serializable request and response pair: a file name and a local Guid token go out, and a
 * nullable uploaded size comes back.
 */
using System;

namespace rides.protocol.Commands
{
    [Serializable]
    public class CmdStartSupportUpload : CmdBase
    {
        public string FileName { get; set; }
        public Guid LocalToken { get; set; }
    }

    [Serializable]
    public class ResStartSupportUpload : ResBase
    {
        public long? UploadedSize { get; set; }
    }
}
