/*
 * Pairs a Category with an Attachment, holding both ids and both objects without checking they
 * agree.
 */
using System;

namespace rides.protocol
{
    [Serializable]
    public class CategoryAttachment
    {
        public int CategoryId { get; set; }

        public int AttachmentId { get; set; }

        public Category Category { get; set; }
        
        public Attachment Attachment { get; set; }
    }
}
