/*
 * Serializable thumbnail: a file name and its raw bytes.
 */
using System;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class Thumbnail
    {
        public string FileName { get; set; }
        public byte[] Content { get; set; }
    }
}
