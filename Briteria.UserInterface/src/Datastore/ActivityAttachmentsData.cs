/*
 * Groups an activity's attachments into separate document and image lists, both created empty by
 * the constructor so new instances can be filled without null checks.
 */
using System.Collections.Generic;

namespace Briteria.UserInterface.Datastore
{
    class ActivityAttachmentsData : Java.Lang.Object
    {
        public List<AttachmentFile> documents;
        public List<AttachmentFile> images;

        public ActivityAttachmentsData()
        {
            this.documents = new List<AttachmentFile>();
            this.images = new List<AttachmentFile>();
        }
    }
}
