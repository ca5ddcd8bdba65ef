/*
 * Serializable request and response pair: the request links a pending attachment id to activity,
 * step, ride and category ids plus a file name and checksum, and the response returns two ids.
 */
using System;

namespace rides.protocol.Commands
{
    [Serializable]
    public class CmdCompleteAttUpload : CmdBase
    {
        public int PendingAttachmentId { get; set; }
        public int ContentId { get; set; }
        public int ScheduledActivityId { get; set; }
        public int ActivityId { get; set; }
        /// <summary>
        /// Nullable, so the request can carry no step at all, while the other ids default to zero.
        /// </summary>
        public int? StepId { get; set; }
        public string Filename { get; set; }
        public string FileChecksum { get; set; }
        public int CategoryId { get; set; }
        public int RideId { get; set; }
        public string StepName { get; set; }
        public int StepIndex { get; set; }
        public string FieldName { get; set; }
    }

    [Serializable]
    public class ResCompleteAttUpload : ResBase
    {
        public int AttachmentId { get; set; }
        public int FileDataId { get; set; }
    } 
}
