/*
 * Serves attachments and tool lists for activities from two sources: the local database through
 * RepoDBManager, and a remote service through RepoRRManager, which the Online methods use. List
 * queries go through two private helpers, one per source, which take optional content, activity
 * and scheduled-activity IDs and receive null for the IDs a caller does not filter on. The online
 * file lookups first get an AttachmentInfo, then check the Cache by ID, file name and a thumbnail
 * flag. A miss downloads the bytes and stores them through StoreAttachmentInCache, and a hit reads
 * the cached copy. The background variant never downloads and returns null on a cache miss.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using rides.protocol;
using DatabaseManager;
using Briteria;
using static Briteria.DataBuffer.Common;
using Briteria.Logger;
using static Briteria.DataBuffer.Storage;
using Briteria.RepoDBManager;
using Briteria.Common;
using Briteria.UIEntities.Entities;

namespace Briteria.BusinessLogic.Repositories
{
    public class ActivityAttachmentRepository : IActivityAttachmentRepository
    {
        /// <summary>
        /// Builds a protocol Attachment whose Content carries the content type as its ContentId,
        /// plus the file name, path and optional step ID. It hands this to the local database
        /// together with the scheduled activity ID and returns whatever int that insert yields.
        /// </summary>
        public async Task<int> InsertAttachment(string filePath, string filename, int scheduledActId, int ContentType, int? _ActivityStepId = null)
        {
            rides.protocol.Attachment attachmentInfo = new rides.protocol.Attachment();
            attachmentInfo.Content = new rides.protocol.Content();
            attachmentInfo.Content.ContentId = ContentType;
            attachmentInfo.FileName = filename;
            attachmentInfo.FilePath = filePath;
            attachmentInfo.ScheduledActivityStepId = _ActivityStepId;
            return await RepoDBManager.RepoDBManager.DBAttachment.InsertSchedActLocalAttachment(attachmentInfo, scheduledActId);
        }

        /// <summary>
        /// Filters the local list by both the activity and the scheduled activity ID, with no
        /// content filter.
        /// </summary>
        public async Task<List<rides.protocol.Attachment>> GetAttachmentListFromBoth(int activityID, int ScheduledActivityID)
        {
            return await GetAttachmentList(null,
                                                        activityID,
                                                        ScheduledActivityID);
        }

        public async Task<List<rides.protocol.Attachment>> GetAttachmentListFromActivity(int activityID)
        {
            return await GetAttachmentList(null,
                                                        activityID,
                                                        null);
        }

        /// <summary>
        /// Tool IDs come from the remote service through GetListToolsByActivity, not from the local
        /// database like the lists around it.
        /// </summary>
        public async Task<List<int>> GetToolsListFromActivity(int activityID)
        {
            return await GetListToolsByActivity(activityID);
        }

        public async Task<List<rides.protocol.Attachment>> GetSpecitificAttachmentListFromActivity(int content, int activityID)
        {
            List<rides.protocol.Attachment> AttachmentListFromActivity = await GetAttachmentList(content, activityID, null);
            return AttachmentListFromActivity;
        }

        public async Task<List<rides.protocol.Attachment>> GetAttachmentListFromScheduledActivity(int ScheduledActivityID)
        {
            return await GetAttachmentList(null,
                                                        null,
                                                        ScheduledActivityID);
        }
        public async Task<List<rides.protocol.Attachment>> GetAttachmentListFromScheduledActivityOnline(int ScheduledActivityID)
        {
            return await GetAttachmentListOnline(null,
                                                        null,
                                                        ScheduledActivityID);
        }

        /// <summary>
        /// Content 9 is never queried as such. It expands into six local queries for content IDs 3,
        /// 2, 6, 1, 0 and 8, awaited one after another and concatenated in that order, so the
        /// result is grouped by content in that sequence. Any other value is passed through as a
        /// single filter.
        /// </summary>
        public async Task<List<rides.protocol.Attachment>> GetSpecitificAttachmentListFromScheduledActivity(int content, int ScheduledActivityID)
        {
            if (content == 9)
            {
                List<rides.protocol.Attachment> listReceived = new List<rides.protocol.Attachment>();

                listReceived.AddRange(await GetAttachmentList(3, null, ScheduledActivityID));
                listReceived.AddRange(await GetAttachmentList(2, null, ScheduledActivityID));
                listReceived.AddRange(await GetAttachmentList(6, null, ScheduledActivityID));
                listReceived.AddRange(await GetAttachmentList(1, null, ScheduledActivityID));
                listReceived.AddRange(await GetAttachmentList(0, null, ScheduledActivityID));
                listReceived.AddRange(await GetAttachmentList(8, null, ScheduledActivityID));

                return listReceived;
            }
            else return await GetAttachmentList(content, null, ScheduledActivityID);

        }
        /// <summary>
        /// Expands content 9 the same way as the local version, but against the remote list, so it
        /// makes six sequential requests; any other value makes one request.
        /// </summary>
        public async Task<List<rides.protocol.Attachment>> GetSpecitificAttachmentListFromScheduledActivityOnline(int content, int ScheduledActivityID)
        {
            if (content == 9)
            {
                List<rides.protocol.Attachment> listReceived = new List<rides.protocol.Attachment>();

                listReceived.AddRange(await GetAttachmentListOnline(3, null, ScheduledActivityID));
                listReceived.AddRange(await GetAttachmentListOnline(2, null, ScheduledActivityID));
                listReceived.AddRange(await GetAttachmentListOnline(6, null, ScheduledActivityID));
                listReceived.AddRange(await GetAttachmentListOnline(1, null, ScheduledActivityID));
                listReceived.AddRange(await GetAttachmentListOnline(0, null, ScheduledActivityID));
                listReceived.AddRange(await GetAttachmentListOnline(8, null, ScheduledActivityID));

                return listReceived;
            }
            else return await GetAttachmentListOnline(content, null, ScheduledActivityID);

        }

        public async Task<AttachmentInfo> GetAttachmentInfo(int InternalAttachmentId)
        {
            return await RepoDBManager.RepoDBManager.DBAttachment.GetAttachmentInfoAsync(InternalAttachmentId);
        }

        /// <summary>
        /// Calls the same remote lookup as GetAttachmentInfoFromRemote below.
        /// </summary>
        public async Task<AttachmentInfo> GetAttachmentInfoOnline(int attachmentId)
        {
            return await RepoRRManager.RRDownloadAttachments.GetAttachmentInfo(attachmentId);
        }

        public async Task<AttachmentInfo> GetAttachmentInfoFromRemote(int InternalAttachmentId)
        {
            return await RepoRRManager.RRDownloadAttachments.GetAttachmentInfo(InternalAttachmentId);
        }

        /// <summary>
        /// Asks the local database for the stored file path, with the thumbnail flag set to true.
        /// </summary>
        public async Task<string> GetThumbnail(int InternalAttachmentId, AttachmentInfo AttInf = null)
        {
            return await RepoDBManager.RepoDBManager.DBAttachment.GetAttachmentFilePathAsync(InternalAttachmentId, true);
        }

        /// <summary>
        /// A supplied AttachmentInfo saves the remote lookup. Otherwise it is fetched, and if it
        /// cannot be resolved the method returns null before touching the cache.
        /// </summary>
        public async Task<string> GetThumbnailOnline(int InternalAttachmentId, AttachmentInfo AttInf = null)
        {
            AttachmentInfo attI = (AttInf==null)? await GetAttachmentInfoOnline(InternalAttachmentId) : AttInf;
            bool isCached = false;
            if (attI != null)
                isCached = Cache.IsAttachmentInCache(attI.ID, attI.FileName, true);
            else
                return null;
            // The cache check passes true for the thumbnail flag, so it looks for the thumbnail
            // entry and not the full file of the same attachment.
            if (!isCached)
            {
                // this thumbnail isn't stored in cache. Get it from the server!    
                return await StoreAttachmentInCache(attI, true);
            }
            else
            {
                // The thumbnail is stored in cache
                return Cache.ReadFromCache(attI.ID, attI.FileName, true);
            }
        }

        /// <summary>
        /// Downloads either a 100 by 100 thumbnail or the full content, then writes the bytes into
        /// the cache with their length and the thumbnail flag and returns what Cache.AddInCache
        /// gives back. If the downloaded content is null, nothing is cached and null is returned.
        /// </summary>
        private async Task<string> StoreAttachmentInCache(AttachmentInfo AttInf, bool isThumbnail)
        {
            byte[] AttachContent;
            if (isThumbnail)
                AttachContent = (await GetThumbnailFromServer(AttInf.ID)).Content;
            else
            AttachContent = await GetAttachmentContentFromServer(AttInf);
            if (AttachContent != null)
                return Cache.AddInCache(AttInf.ID
                    , AttInf.FileName
                    , AttachContent.Length
                    , isThumbnail
                    , AttachContent);
            return null;
        }

        /// <summary>
        /// The 100 by 100 size is fixed here for every thumbnail request, including those made
        /// while filling the cache.
        /// </summary>
        public async Task<Thumbnail> GetThumbnailFromServer(int attachmentId)
        {
            return await RepoRRManager.RRDownloadAttachments.GetThumbnail(attachmentId, 100, 100);
        }

        private async Task<byte[]> GetAttachmentContentFromServer(AttachmentInfo attachmentInfo)
        {
            return await RepoRRManager.RRDownloadAttachments.DownloadAttachmentContent(attachmentInfo);
        }



        public async Task<string> GetAttachment(int InternalAttachmentId)
        {
            return await RepoDBManager.RepoDBManager.DBAttachment.GetAttachmentFilePathAsync(InternalAttachmentId);
        }

        /// <summary>
        /// Looks up the AttachmentInfo remotely first, even when the file turns out to be cached,
        /// because the cache check needs the file name as well as the ID. Null info returns null.
        /// </summary>
        public async Task<string> GetAttachmentOnline(int InternalAttachmentId)
        {
            AttachmentInfo attachmentInfo = await GetAttachmentInfoOnline(InternalAttachmentId);
            bool attachmentAlreadyDownloaded;
            if (attachmentInfo != null)
                attachmentAlreadyDownloaded = Cache.IsAttachmentInCache(attachmentInfo.ID, attachmentInfo.FileName,false);
            else
                return null;
            if (!attachmentAlreadyDownloaded)
            {
                // this attachment isn't stored in cache. Get it from the server!    
                return await StoreAttachmentInCache(attachmentInfo, false);
            }
            else
            {
                // The attachment is stored in cache
                return Cache.ReadFromCache(attachmentInfo.ID, attachmentInfo.FileName,false);
            }
        }
        /// <summary>
        /// Only the ID of the given info is used for the local path lookup.
        /// </summary>
        public async Task<string> GetAttachment(AttachmentInfo attachmentInfo)
        {
            return await RepoDBManager.RepoDBManager.DBAttachment.GetAttachmentFilePathAsync(attachmentInfo.ID);
        }

        /// <summary>
        /// Skips the remote info lookup of the ID overload and relies on the caller's
        /// AttachmentInfo for the cache key. A miss still downloads the full content.
        /// </summary>
        public async Task<string> GetAttachmentOnline(AttachmentInfo attachmentInfo)
        {
            if(!Cache.IsAttachmentInCache(attachmentInfo.ID, attachmentInfo.FileName, false))
            {
                // this attachment isn't stored in cache. Get it from the server!    
                return await StoreAttachmentInCache(attachmentInfo, false);
            }
            else
            {
                // The attachment is stored in cache
                return Cache.ReadFromCache(attachmentInfo.ID, attachmentInfo.FileName, false);
            }
        }

        /// <summary>
        /// This method will try to get the attachment from a sqlite DB. Will not make http call in any case.
        /// </summary>
        /// <param name="attachmentInfo"></param>
        /// <param name="updateDromBKG"></param>
        public async Task<string> GetAttachmentBKG(AttachmentInfo attachmentInfo, ReturnFromBackground updateDromBKG)
        {
            return  await RepoDBManager.RepoDBManager.DBAttachment.GetAttachmentFilePathAsync(attachmentInfo.ID);
        }

        /// <summary>
        /// This method will try to get the attachment from the cache. Will not make http call in any case.
        /// </summary>
        /// <param name="attachmentInfo"></param>
        /// <param name="updateDromBKG"></param>
        public async Task<string> GetAttachmentBKGOnline(AttachmentInfo attachmentInfo, ReturnFromBackground updateDromBKG)
        {
            //We will not make http call fron background process.
            if (!Cache.IsAttachmentInCache(attachmentInfo.ID, attachmentInfo.FileName, false))
            {
                // this attachment isn't stored in cache. Return null!    
                return null;
            }
            else
            {
                // The attachment is stored in cache
                return Cache.ReadFromCache(attachmentInfo.ID, attachmentInfo.FileName, false);
            }
        }

        /// <summary>
        /// No caller in this class overrides OnlyAvailableOnDevice, so every local list query
        /// passes true.
        /// </summary>
        [Obsolete("This method accesses to sqlite database, and shouldn't be here!", false)]
        private async Task<List<rides.protocol.Attachment>> GetAttachmentList(int? contentID, int? activityID, int? scheduledActivityID, bool OnlyAvailableOnDevice=true)
        {
            return await RepoDBManager.RepoDBManager.DBAttachment.GetAttachmentsAsync(contentID, activityID, scheduledActivityID, OnlyAvailableOnDevice);            
        }

        /// <summary>
        /// Remote counterpart of GetAttachmentList; it takes no device-availability flag.
        /// </summary>
        private async Task<List<rides.protocol.Attachment>> GetAttachmentListOnline(int? contentID, int? activityID, int? scheduledActivityID)
        {
            return await RepoRRManager.RRDownloadAttachments.GetAttachmentsList(contentID, activityID, scheduledActivityID);
        }

        private async Task<List<int>> GetListToolsByActivity(int? activityID)
        {
            return await RepoRRManager.RRDownloadAttachments.GetListToolsByActivity(activityID);
        }
    }
}
