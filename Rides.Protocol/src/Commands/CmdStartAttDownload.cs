using System;
using System.Collections.Generic;

namespace rides.protocol.Commands
{
    [Serializable]
    public class CmdStartAttDownload : CmdBase
    {
        /// <summary>
        /// Several ids go in one call, while data is then read per single AttachmentId in chunks.
        /// </summary>
        public List<int> AttachmentIds { get; set; }
    }

    [Serializable]
    public class ResStartAttDownload : ResBase
    {
        // If the specified file doesn't exist, mark the file as non existent.
        // Otherwise 0
        public List<int> FileExistList { get; set; }
    }
}
