/*
 * Passes attachment requests through to two back ends: spare-part lists and online thumbnails come
 * from RepoRRManager.RRDownloadAttachments, while the stored thumbnail comes from
 * RepoDBManager.DBAttachment.
 */
namespace Briteria.BusinessLogic.Repositories
{
    using Briteria.RepoDBManager;
    using Briteria.UIEntities.Entities;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class FileAttachmentRepository : IFileAttachmentRepository
    {
        public async Task<List<rides.protocol.SparePartsTable>> GetAttachmentSparepars(int attachmentId)
        {
            var result = await RepoRRManager.RRDownloadAttachments.GetAttachmentSpareparts(attachmentId);

            return result;
        }


        public async Task<byte[]> GetThumbnail(int AttachmentId)
        {
            // The thumbnail is read through RepoDBManager rather than the RR manager used by the
            // other two methods.
            var thumb =await RepoDBManager.DBAttachment.GetThumbnailAsync(AttachmentId);

            return thumb.Content;
        }

        public async Task<byte[]> GetThumbnailOnline(int AttachmentId)
        {
            // Unlike GetThumbnail, this goes through RRDownloadAttachments and passes the fixed
            // arguments 100 and 100.
            var thumb = await RepoRRManager.RRDownloadAttachments.GetThumbnail(AttachmentId,100,100);

            return thumb.Content;
        }
    }
}
