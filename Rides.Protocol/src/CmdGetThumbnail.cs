using System;

namespace rides.protocol
{
    /// <summary>
    /// Asks for an attachment as an image. The reply returns the bytes with a file name.
    /// </summary>
    [Serializable]
    public class CmdGetThumbnail : CmdBase
    {
        /// <summary>
        /// Attachment to render. Setting Width and Height to 0 skips the resize.
        /// </summary>
        public int AttachmentId { get; set; }

        /// <summary>
        /// Dimensione immagine (O se non vuoi resize).
        /// </summary>
        public int Width { get; set; } 

        /// <summary>
        /// Dimensione immagine (0 se non vuoi resize).
        /// </summary>
        public int Height { get; set; }
    }

    [Serializable]
    public class ResGetThumbnail : ResBase
    {
        public string FileName { get; set; }

        /// <summary>
        /// Array di bytes richiesto.
        /// </summary>
        public byte[] Content { get; set; }

    }
}
