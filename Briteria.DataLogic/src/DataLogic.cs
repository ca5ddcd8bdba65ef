/*
 * Defines a mutable value type holding one attachment's transfer state: the local file paths and
 * size, the ids of the owning activity, content, step, category and ride, and the upload progress
 * fields. Because it is a struct, changes made to a copy do not reach the caller's value.
 */
using System;

namespace Briteria.DataLogic
{
    public struct FileObj
    {
        public int? StepId;
        public int StepIndex { get; set; }
        public string StepName { get; set; }
        public string FieldName { get; set; }
        public int ScheduledActivityId;
        public int ActivityId;
        public int ContentId;
        public int FileDataId;
        public string FileName;
        public string FilePath;
        /// <summary>
        /// A non-empty value makes UploadAttachment resume that transfer instead of requesting a
        /// new transfer id.
        /// </summary>
        public string UploadId;
        public int LocalAttachmentId;
        public Guid? LocalToken;
        public int AttachmentId;
        public bool IsUpload;
        public bool TransferDone;
        public long Size;
        public string ThumbFilePath;
        public string TempFilePath;
        public int CategoryId;
        public int RideId;
        public bool IsCompressed;
        public string ContainerFilename;
    }
}
