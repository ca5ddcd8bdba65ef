/*
 * Serializable description of an attachment file: name, size as a long, extension, last modify
 * time, a session guid string and an integer ID.
 */
using System;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class AttachmentInfo
    {
        public string FileName { get; set; }
        public long Size { get; set; }
        public string Extension { get; set; }
        public DateTime LastModify { get; set; }
        public string AttachmentGuidSession { get; set; }
        public int ID { get; set; }
    }
}
