using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Briteria.Common;
using Briteria.UIEntities.Entities;
using Briteria.Utils;
using rides.protocol;

namespace Briteria.DataLogic
{
    /// <summary>Online twin of FileTransferLogic (attachments read straight from the server).</summary>
    public class RRDownloadAttachments
    {
        public async Task<List<Attachment>> GetAttachmentsList(int? contentId = null, int? activityId = null, int? scheduledActivityId = null, int? toolId = null)
        {
            CmdGetAttachments cmd = new CmdGetAttachments { TokenGuid = AppSettings.SessionToken, ContentId = contentId, ActivityId = activityId, ScheduledActivityId = scheduledActivityId, ToolId = toolId };
            return (await RRWebService.RRBaseTask(cmd) as ResGetAttachments)?.Attachments;
        }

        /// <summary>
        /// Null when no usable reply comes. ID is taken from the argument.
        /// </summary>
        public async Task<AttachmentInfo> GetAttachmentInfo(int attachmentId)
        {
            ResGetAttachmentInfo res = await RRWebService.RRBaseTask(new CmdGetAttachmentInfo { TokenGuid = AppSettings.SessionToken, AttachmentId = attachmentId }) as ResGetAttachmentInfo;
            if (res == null)
                return null;
            return new AttachmentInfo
            {
                AttachmentGuidSession = res.AttachmentGuidSession,
                FileName = res.FileName,
                Size = res.Size,
                Extension = res.Extension,
                LastModify = res.LastModify,
                ID = attachmentId
            };
        }

        /// <summary>The whole file, read part by part; null when a part does not come.</summary>
        public async Task<byte[]> DownloadAttachmentContent(AttachmentInfo attachmentInfo)
        {
            using (MemoryStream content = new MemoryStream())
            {
                // Reads in pieces of at most MaxSizeAttachmentChunkDownload bytes. With a piece
                // size of 1000 and Size 2500, three requests go out: From 0, 1000 and 2000, with
                // lengths 1000, 1000 and 500. A Size of 0 sends nothing and returns an empty
                // array.
                for (long from = 0; from < attachmentInfo.Size; from += RRConstants.MaxSizeAttachmentChunkDownload)
                {
                    int length = (int)Math.Min(RRConstants.MaxSizeAttachmentChunkDownload, attachmentInfo.Size - from);
                    CmdGetAttachmentPart cmd = new CmdGetAttachmentPart { TokenGuid = AppSettings.SessionToken, AttachmentId = attachmentInfo.ID, From = (int)from, Length = length };
                    ResGetAttachmentPart res = await RRWebService.RRBaseTask(cmd) as ResGetAttachmentPart;
                    // One missing piece aborts the whole download, so partial content is never
                    // returned.
                    if (res == null || res.Content == null)
                        return null;
                    // Pieces are appended in request order. Each one is awaited before the next is
                    // asked for.
                    content.Write(res.Content, 0, res.Content.Length);
                }
                return content.ToArray();
            }
        }

        public async Task<Thumbnail> GetThumbnail(int attachmentId, int width, int height)
        {
            ResGetThumbnail res = await RRWebService.RRBaseTask(new CmdGetThumbnail { TokenGuid = AppSettings.SessionToken, AttachmentId = attachmentId, Width = width, Height = height }) as ResGetThumbnail;
            // Null both when no reply comes and when the reply has no content.
            if (res == null || res.Content == null)
                return null;
            return new Thumbnail { Content = res.Content, FileName = res.FileName };
        }

        public async Task<List<SparePartsTable>> GetAttachmentSpareparts(int attachmentId)
        {
            return (await RRWebService.RRBaseTask(new CmdGetAttachmentSpareParts { TokenGuid = AppSettings.SessionToken, AttachmentId = attachmentId }) as ResGetAttachmentSpareParts)?.SpareParts;
        }

        /// <summary>
        /// Null when no usable reply comes. A null activity id is sent as null.
        /// </summary>
        public async Task<List<int>> GetListToolsByActivity(int? activityId)
        {
            return (await RRWebService.RRBaseTask(new CmdGetListToolsByActivityId { TokenGuid = AppSettings.SessionToken, ActivityId = activityId }) as ResGetListToolsByActivityId)?.ToolId;
        }
    }
}
