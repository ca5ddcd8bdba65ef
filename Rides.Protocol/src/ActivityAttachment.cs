/*
 * Joins an Activity to an Attachment, keeping each side's id next to the referenced object.
 */
using System;

namespace rides.protocol
{
    [Serializable]
    public class ActivityAttachment
    {
        public int AttachmentId { get; set; }
        
        public int ActivityId { get; set; }

        public virtual Activity Activity { get; set; }

        public virtual Attachment Attachment { get; set; }

    }
}
