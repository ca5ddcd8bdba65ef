/*
 * Data holders for an activity's attachments: each AttachmentFile carries an id, a type, a name
 * and a path, and ActivityAttachmentsData keeps documents and images in two separate lists, both
 * created empty by the constructor so Add works without null checks.
 */
using Java.Interop;
using Java.Lang;
using System;
using System.Collections.Generic;

namespace Briteria.Resources.DataStore
{
    public class AttachmentFile : Java.Lang.Object
    {
        public int fileID { get; set; } //for download
        public string fileType { get; set; } //for access
        public string fileName { get; set; }
        public string filePath { get; set; }
    }

    class ActivityAttachmentsData:Java.Lang.Object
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
