/*
 * Serializable request and response pair: the request gives an attachment id with a width and
 * height, and the response returns a file name and bytes.
 */
using System;

namespace rides.protocol.Commands
{
    [Serializable]
    public class CmdDownloadThumbnail : CmdBase
    {
        public int AttachmentId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    [Serializable]
    public class ResDownloadThumbnail : ResBase
    {
        public string Filename { get; set; }
        public byte[] Data { get; set; }
    }
}
