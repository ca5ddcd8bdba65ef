/*
 * Declares the asynchronous contract for attachment access: resolving an AttachmentInfo by id,
 * fetching attachment content and thumbnails as strings, listing attachments for an activity, a
 * scheduled activity or both, inserting a new attachment, and listing tool ids for an activity.
 * Several lookups come in pairs whose second member has an Online suffix and the same parameters.
 */
using static Briteria.DataBuffer.Common;
using Briteria.UIEntities.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;
using rides.protocol;

namespace Briteria.BusinessLogic.Repositories
{
    public interface IActivityAttachmentRepository
    {
        Task<AttachmentInfo> GetAttachmentInfo(int attachmentId);

        Task<AttachmentInfo> GetAttachmentInfoOnline(int attachmentId);

        Task<AttachmentInfo> GetAttachmentInfoFromRemote(int InternalAttachmentId);
        Task<string> GetAttachment(AttachmentInfo attachmentInfo);

        Task<string> GetAttachmentOnline(AttachmentInfo attachmentInfo);

        Task<string> GetAttachmentBKG(AttachmentInfo attachmentInfo, ReturnFromBackground updateDromBKG);

        Task<string> GetAttachmentBKGOnline(AttachmentInfo attachmentInfo, ReturnFromBackground updateDromBKG);

        Task<List<Attachment>> GetAttachmentListFromActivity(int activityID);
        /// <summary>
        /// Takes both an activity id and a scheduled activity id, unlike the list methods around
        /// it, which each take only one of the two.
        /// </summary>
        Task<List<Attachment>> GetAttachmentListFromBoth(int activityID, int ScheduledActivityID);

        Task<List<Attachment>> GetSpecitificAttachmentListFromActivity(int content, int activityID);

        Task<List<Attachment>> GetAttachmentListFromScheduledActivity(int ScheduledActivityID);
        Task<List<Attachment>> GetAttachmentListFromScheduledActivityOnline(int ScheduledActivityID);

        Task<List<Attachment>> GetSpecitificAttachmentListFromScheduledActivity(int content, int ScheduledActivityID);

        Task<List<Attachment>> GetSpecitificAttachmentListFromScheduledActivityOnline(int content, int ScheduledActivityID);

        /// <summary>
        /// AttInfo is optional and defaults to null, so a caller may pass only the internal id.
        /// </summary>
        Task<string> GetThumbnail(int InternalAttachmentId, AttachmentInfo AttInfo = null);

        Task<string> GetThumbnailOnline(int InternalAttachmentId, AttachmentInfo AttInfo = null);

        Task<string> GetAttachment(int InternalAttachmentId);
        Task<string> GetAttachmentOnline(int InternalAttachmentId);

        /// <summary>
        /// _ActivityStepId is nullable and defaults to null, so an attachment can be inserted
        /// without naming a step.
        /// </summary>
        Task<int> InsertAttachment(string filePath, string filename, int scheduledActId, int ContentType,
            int? _ActivityStepId = null);


        Task<List<int>> GetToolsListFromActivity(int activityID);
    }
}
