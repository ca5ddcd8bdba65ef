using System.Collections.Generic;
using System.Threading.Tasks;
using Briteria.UIEntities.Entities;
using rides.protocol;

namespace DatabaseManager.DB
{
    /// <summary>
    /// Shared as one instance through RepoDBManager.DBAttachment. Only members declared here are
    /// reachable through it.
    /// </summary>
    public interface IDBAttachment : IDBGenerics
    {
        Task<int> InsertSchedActLocalAttachment(Attachment LocAtt, int SchedActId);
        Task<Thumbnail> GetUserPhotoThumbnailAsync(int userId);
        Task<Thumbnail> GetThumbnailAsync(int internalAttachmentId);
        Task<List<Attachment>> GetAttachmentsAsync(int? contentId, int? activityId, int? scheduledActivityId, bool onlyAvailableOnDevice);
        Task<AttachmentInfo> GetAttachmentInfoAsync(int internalAttachmentId);
        Task<string> GetAttachmentFilePathAsync(int internalAttachmentId, bool retrieveThumbnail = false);
    }
}
