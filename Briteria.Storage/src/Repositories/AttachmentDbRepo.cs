/*
 * Keeps a local SQLite attachment table in step with a server and with attachments created in the
 * app. Server records come in through InsertOrUpdateAttachmentFromServer, which matches an
 * existing row first by AttachmentId and then by local row id plus the LocalToken that the app
 * insert methods stamp on each batch. Transfer state lives in row flags: MarkAttachmentUploaded
 * clears ToUpload, and GetAttachmentsToDownload returns flagged rows until
 * MarkAttachmentDownloaded marks them locally available. Most reads filter through AsQueryable;
 * the methods ending in Query apply the same ride or category filters as raw SQL.
 */
using rides.protocol;
using Briteria.Logger;
using Briteria.Storage.Entities;
using Briteria.UIEntities.Entities;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteria.Storage.Repositories
{
    public class AttachmentDbRepo : DbRepo<DB_Attachment>
    {
        public AttachmentDbRepo(SQLiteConnection db) : base(db)
        {
        }

        /// <summary>
        /// Looks up by the server-side AttachmentId, unlike FindById, which uses the local row id;
        /// both return null when no row matches.
        /// </summary>
        public DB_Attachment FindByAttachmentId(int attachmentId)
        {
            return AsQueryable().Where(a => a.AttachmentId == attachmentId).FirstOrDefault();
        }

        public DB_Attachment FindById(int Id)
        {
            return AsQueryable().Where(a => a.Id == Id).FirstOrDefault();
        }

        /// <summary>
        /// Both the file data id and the file name must match; null when none does.
        /// </summary>
        public DB_Attachment FindAttByFileDataId(int Id, string filename)
        {
            return AsQueryable().Where(a => a.FileDataId == Id && a.FileName.Equals(filename)).FirstOrDefault();
        }

        /// <summary>
        /// With the default excludeTools, rows that carry a ToolId are dropped; passing false
        /// returns every row for the ride.
        /// </summary>
        public List<DB_Attachment> GetRideAttachments(int rideId, bool excludeTools = true)
        {
            if (excludeTools == false)
                return AsQueryable().Where(a => a.RideId == rideId).ToList();

            return AsQueryable().Where(a => a.RideId == rideId && a.ToolId == null).ToList();
        }


        public List<DB_Attachment> GetCategoryAttachments(int categoryId, bool excludeTools = true)
        {
            if (excludeTools == false)
                return AsQueryable().Where(a => a.CategoryId == categoryId).ToList();

            return AsQueryable().Where(a => a.CategoryId == categoryId && a.ToolId == null).ToList();
        }

        /// <summary>
        /// Uses the same filter as GetRideAttachments but returns only the row count.
        /// </summary>
        public int CountRideAttachments(int rideId, bool excludeTools = true)
        {
            if (excludeTools == false)
                return AsQueryable().Where(a => a.RideId == rideId).Count();

            return AsQueryable().Where(a => a.RideId == rideId && a.ToolId == null).Count();
        }

        public int CountCategoryAttachments(int categoryId, bool excludeTools = true)
        {
            if (excludeTools == false)
                return AsQueryable().Where(a => a.CategoryId == categoryId).Count();

            return AsQueryable().Where(a => a.CategoryId == categoryId && a.ToolId == null).Count();
        }

        public List<DB_Attachment> GetActivityAttachments(int activityId)
        {
            return AsQueryable().Where(a => a.ActivityId == activityId).ToList();
        }

        public List<DB_Attachment> GetScheduledActivityAttachments(int scheduledActivityId)
        {
            return AsQueryable().Where(a => a.ScheduledActivityId == scheduledActivityId).ToList();
        }

        /// <summary>
        /// An activity carrying a LocalScheduledActivityId is matched on the id that
        /// LocalEntityHelper.GetScheduledActivityIdFromDb returns; otherwise its
        /// ScheduledActivityId is used directly.
        /// </summary>
        public List<DB_Attachment> GetScheduledActivityAttachments(ScheduledActivityEx activity)
        {
            if (activity.LocalScheduledActivityId != null)
            {
                int schedId = LocalEntityHelper.GetScheduledActivityIdFromDb(_db, activity);
                return AsQueryable().Where(a => a.ScheduledActivityId == schedId).ToList();
            }

            return AsQueryable().Where(a => a.ScheduledActivityId == activity.ScheduledActivityId).ToList();
        }

        /// <summary>
        /// Walks Attachment to Tool to the Activity_Tool link table, giving one result row per
        /// matching link; SQLite treats the aliases A and a as the same name.
        /// </summary>
        public List<DB_Attachment> GetActivityTools(int activityId)
        {
            string sql = "SELECT a.* " +
                        "FROM Attachment AS A " +
                            "JOIN Tool AS t ON a.ToolId = t.ToolId " +
                            "JOIN Activity_Tool AS at ON t.ToolId = at.ToolId " +
                        "WHERE at.ActivityId = ? ";

            return _db.Query<DB_Attachment>(sql, activityId);
        }

        public List<DB_Attachment> GetAttachmentsToUpload()
        {
            return AsQueryable().Where(a => a.ToUpload == true).ToList();
        }

        public List<DB_Attachment> GetAttachmentsToDownload()
        {
            return AsQueryable().Where(a => a.FileLocalAvailable == false && a.ToDownload).ToList();
        }

        /// <summary>
        /// Returns the UploadDate and AttachmentId of the entity from GetMaxLastModifyEntity; an
        /// empty table and any exception both yield (DateTime.MinValue, 0), so callers cannot tell
        /// them apart.
        /// </summary>
        public Tuple<DateTime, int> GetMaxLastModify()
        {
            try
            {
                var attachment = GetMaxLastModifyEntity();
                return attachment != null ? new Tuple<DateTime, int>(attachment.UploadDate, attachment.AttachmentId) : new Tuple<DateTime, int>(DateTime.MinValue, 0);
            }
            catch (Exception)
            {
                return new Tuple<DateTime, int>(DateTime.MinValue, 0);
            }
        }
        /// <summary>
        /// Finds a different attachment that shares the same file data, excluding rows with the
        /// given AttachmentId.
        /// </summary>
        public DB_Attachment FindAttachmentByFileDataId(DB_Attachment attachment)
        {
            return AsQueryable().Where(a => a.FileDataId == attachment.FileDataId && a.AttachmentId != attachment.AttachmentId).FirstOrDefault();
        }

        /// <summary>
        /// Set difference of remote ids minus local ids, so duplicates collapse: remote [5, 7, 7,
        /// 9] against local [7] gives [5, 9].
        /// </summary>
        public List<int> CompareRemoteAccessibleAttachmentWithLocal(List<int> remoteAttachmentIds)
        {
            string sql = " SELECT AttachmentId " +
                        " FROM Attachment ";

            List<int> localAttachmentIds = _db.Query<AttachmentIdSupport>(sql).Select((s) => { return s.AttachmentId; }).ToList();
            return remoteAttachmentIds.Except(localAttachmentIds).ToList();
        }

        /// <summary>
        /// The ToolId condition is appended only when excludeTools is true, giving the same result
        /// set as GetRideAttachments.
        /// </summary>
        public List<DB_Attachment> GetRideAttachmentsQuery(int rideId, bool excludeTools = true)
        {
            string sql = " SELECT a.* " +
                        " FROM Attachment AS a " +
                        " WHERE a.RideId is not null and a.RideId = ? ";

            if (excludeTools == true)
                sql += " AND a.ToolId is null";

            return _db.Query<DB_Attachment>(sql, rideId);
        }

        public List<DB_Attachment> GetCategoryAttachmentsQuery(int categoryId, bool excludeTools = true)
        {
            string sql = " SELECT a.* " +
                        " FROM Attachment AS a " +
                        " WHERE a.CategoryId is not null and a.CategoryId = ? ";

            if (excludeTools == true)
                sql += " AND a.ToolId is null";

            return _db.Query<DB_Attachment>(sql, categoryId);
        }

        public int CountRideAttachmentsQuery(int rideId, bool excludeTools = true)
        {
            // count() yields the number of matching rows, read back as a scalar int.
            string sql = " SELECT count() " +
                        " FROM Attachment AS a " +
                        " WHERE a.RideId is not null and a.RideId = ? ";

            if (excludeTools == true)
                sql += " AND a.ToolId is null";

            return _db.ExecuteScalar<int>(sql, rideId);
        }

        public int CountCategoryAttachmentsQuery(int categoryId, bool excludeTools = true)
        {
            string sql = " SELECT count() " +
                        " FROM Attachment AS a " +
                        " WHERE a.CategoryId is not null and a.CategoryId = ? ";

            if (excludeTools == true)
                sql += " AND a.ToolId is null";

            return _db.ExecuteScalar<int>(sql, categoryId);
        }


        /// <summary>
        /// Runs as one transaction so the lookup and the following update or insert happen
        /// together.
        /// </summary>
        public void InsertOrUpdateAttachmentFromServer(Attachment attachment)
        {
            _db.RunInTransaction(() =>
            {
                var att = _db.Find<DB_Attachment>(a => a.AttachmentId == attachment.AttachmentId);
                // A row created in the app has no server AttachmentId yet; when the server echoes
                // LocalAttachmentId and LocalToken, the row is found by local id and token
                // instead.
                if (att == null)
                {
                    if (attachment.LocalAttachmentId.HasValue)
                    {
                        if (attachment.LocalToken.HasValue)
                        {
                            att = _db.Find<DB_Attachment>(a => a.Id == attachment.LocalAttachmentId.Value && a.LocalToken == attachment.LocalToken.Value);
                        }
                    }
                }

                if (att == null)
                {
                    att = new DB_Attachment()
                    {
                        FileLocalAvailable = false,
                        ToDownload = !attachment.RideId.HasValue && !attachment.CategoryId.HasValue || (attachment.ToolId.HasValue)
                    };
                }

                // Server values overwrite every mapped field, so a null from the server clears the
                // local value; FullFilePath, ThumbFilePath and TempFilePath are left as they are.
                att.AttachmentId = attachment.AttachmentId;
                att.Note = attachment.Note;
                att.ContentId = attachment.ContentId;
                att.FileDataId = attachment.FileDataId;
                att.FileName = attachment.FileName;
                att.FileSize = attachment.Size;
                att.FileRemoteAvailable = !attachment.MissingOnFs;
                att.CategoryId = attachment.CategoryId;
                att.RideId = attachment.RideId;
                att.ToolId = attachment.ToolId;
                att.ActivityId = attachment.ActivityId;
                att.ScheduledActivityId = attachment.ScheduledActivityId;
                att.StepId = attachment.ScheduledActivityStepId;
                att.UploadDate = attachment.UploadDate;
                att.StepName = attachment.StepName;
                att.StepIndex = attachment.StepIndex;
                att.FieldName = attachment.FieldName;
                att.IsGenericSparePart = attachment.IsGenericSparePart;

                // A generic spare part without a ride is stored under RideId 100000 rather than
                // null, so ride queries for that id include it.
                if (att.IsGenericSparePart)
                {
                    if (!att.RideId.HasValue)
                    {
                        att.RideId = 100000;
                    }
                }

                // A positive Id means the row came from one of the lookups above, so it is updated
                // in place; a new row has no Id yet and is inserted.
                if (att.Id > 0)
                    _db.Update(att);
                else
                    _db.Insert(att);
            });
        }

        /// <summary>
        /// Every attachment in the call gets the same new token, which
        /// InsertOrUpdateAttachmentFromServer later uses to recognise the server copy. The
        /// scheduled activity id is resolved once, before the loop.
        /// </summary>
        public void InsertAttachmentsFromApp(List<DB_Attachment> attachments, ScheduledActivityEx scheduledActivityEx = null)
        {
            _db.RunInTransaction(() =>
            {
                var token = Guid.NewGuid();
                int? checkLocalId = null;
                if (scheduledActivityEx != null)
                {
                    checkLocalId = LocalEntityHelper.GetScheduledActivityIdFromDb(_db, scheduledActivityEx);
                }

                foreach (var attachment in attachments)
                {
                    attachment.LocalToken = token;

                    // Only attachments that already carry a ScheduledActivityId are moved to the
                    // resolved id.
                    if (attachment.ScheduledActivityId.HasValue && checkLocalId != null)
                    {
                        attachment.ScheduledActivityId = checkLocalId;
                    }

                    // A row is skipped when one already exists with the same scheduled activity
                    // and AttachmentId and with a FileName and FullFilePath containing the given
                    // values. LIKE with surrounding % matches substrings, and in SQLite it ignores
                    // ASCII case. Attachments without a ScheduledActivityId are always inserted.
                    if (attachment.ScheduledActivityId != null)
                    {
                        string insertOrIgnore = " SELECT AttachmentId " +
                                                " FROM ATTACHMENT " +
                                                " WHERE " +
                                                " ScheduledActivityId = ? AND " +
                                                " AttachmentId = ? AND " +
                                                " FileName LIKE ? AND " +
                                                " FullFilePath LIKE ? " +
                                                " LIMIT 1 ";
                        List<AttachmentIdSupport> exists = _db.Query<AttachmentIdSupport>(insertOrIgnore,
                            attachment.ScheduledActivityId.Value,
                            attachment.AttachmentId,
                            "%" + attachment.FileName + "%",
                            "%" + attachment.FullFilePath + "%");

                        if (exists.Any())
                        {
                            continue;
                        }
                    }


                    _db.Insert(attachment);
                }
            });
        }


        /// <summary>
        /// All rows share one token, and any row that has an ActivityId is moved to localTicketId
        /// when one is given.
        /// </summary>
        public void InsertTicketAttachmentsFromApp(List<DB_Attachment> attachments, int? localTicketId = null)
        {
            _db.RunInTransaction(() =>
            {
                var token = Guid.NewGuid();

                foreach (var attachment in attachments)
                {
                    if (attachment.ActivityId != null && localTicketId != null)
                    {
                        attachment.ActivityId = localTicketId;
                    }
                    attachment.LocalToken = token;
                    _db.Insert(attachment);
                }
            });
        }

        /// <summary>
        /// A null or empty list returns early, which also avoids sending an empty IN () list; the
        /// ids are written into the SQL text as numbers.
        /// </summary>
        public void DeleteAttachmentsFromServer(List<int> attachmentIds)
        {
            if (attachmentIds == null || attachmentIds.Count == 0)
                return;

            _db.Execute($"DELETE FROM Attachment WHERE AttachmentId IN ({string.Join(", ", attachmentIds)})");
        }

        /// <summary>
        /// Deletes by local _id, and only rows still waiting to upload; rows with ToUpload cleared
        /// stay.
        /// </summary>
        public void DeleteAttachmentsFromApp(List<int> ids)
        {
            if (ids == null || ids.Count == 0)
                return;

            _db.Execute($"DELETE FROM Attachment WHERE _id IN ({string.Join(", ", ids)}) AND ToUpload = ?", true);
        }

        /// <summary>
        /// After an upload, the row takes the server AttachmentId and FileDataId, leaves the upload
        /// queue and is marked as having its file locally.
        /// </summary>
        public void MarkAttachmentUploaded(int id, int newAttachmentId, int fileDataId, string fullFilePath)
        {
            _db.Execute(
                    "UPDATE Attachment SET ToUpload = ?, AttachmentId = ?, FileLocalAvailable = ?, FullFilePath = ?, FileDataId = ? WHERE _id = ?",
                    false, newAttachmentId, true, fullFilePath, fileDataId, id);
        }

        /// <summary>
        /// Each row takes the full and thumbnail paths of the first entry in copyFromThisList with
        /// the same FileDataId. If either path is non-empty it counts as locally available; with no
        /// match, both paths are null and FileLocalAvailable becomes false.
        /// </summary>
        public void MarkSharedAttachmentsToDownload(List<DB_Attachment> ids, List<DB_Attachment> copyFromThisList)
        {
            if (ids == null || ids.Count == 0)
                return;

            _db.RunInTransaction(() =>
            {
                foreach (var att in ids)
                {
                    var fullFilePath = copyFromThisList.Where(p => p.FileDataId == att.FileDataId).Select(q => q.FullFilePath).FirstOrDefault();
                    var thumbFilePath = copyFromThisList.Where(p => p.FileDataId == att.FileDataId).Select(q => q.ThumbFilePath).FirstOrDefault();
                    var locallyavailable = (!String.IsNullOrEmpty(fullFilePath) || !String.IsNullOrEmpty(thumbFilePath));
                    _db.Execute("UPDATE Attachment SET FileLocalAvailable = ?, FullFilePath = ?, ThumbFilePath = ? WHERE _id = ?", locallyavailable, fullFilePath, thumbFilePath, att.Id);
                }
            });
        }

        public void MarkAttachmentsToDownload(List<int> ids)
        {
            if (ids == null || ids.Count == 0)
                return;

            _db.RunInTransaction(() =>
            {
                foreach (var id in ids)
                {
                    _db.Execute("UPDATE Attachment SET ToDownload = ? WHERE _id = ?", true, id);
                }
            });
        }

        /// <summary>
        /// Keyed by FileDataId, so every row that shares the file data is updated together, here
        /// and in the two methods below.
        /// </summary>
        public void MarkAttachmentFileMissing(int fileDataId)
        {
            _db.Execute("UPDATE Attachment SET FileRemoteAvailable = ? WHERE FileDataId = ?", false, fileDataId);
        }

        public void MarkAttachmentDownloadStarted(int fileDataId, string tempFilePath)
        {
            _db.Execute("UPDATE Attachment SET TempFilePath = ? WHERE FileDataId = ?", tempFilePath, fileDataId);
        }

        public void MarkAttachmentDownloaded(int fileDataId, string fullFilePath, string thumbFilePath)
        {
            _db.Execute("UPDATE Attachment SET FileLocalAvailable = ?, FileRemoteAvailable = ?, ToDownload = ?, FullFilePath = ?, ThumbFilePath = ? WHERE FileDataId = ?", true, true, false, fullFilePath, thumbFilePath, fileDataId);
        }

        /// <summary>
        /// Same filter as FindAttachmentByFileDataId, read through _db.Table instead of
        /// AsQueryable.
        /// </summary>
        public DB_Attachment FindAttachmentByFileDataId_(DB_Attachment attachment)
        {
            return _db.Table<DB_Attachment>().Where(a => a.FileDataId == attachment.FileDataId && a.AttachmentId != attachment.AttachmentId).FirstOrDefault();
        }

        /// <summary>
        /// Rows whose StepId is negative are resolved through LocalEntityHelper.GetStepIdFromDb and
        /// written back only when the returned id differs. ToList builds the list before any of the
        /// updates run.
        /// </summary>
        public void UpdateStepAttachmentsFromApp(ScheduledActivityEx activity)
        {
            foreach (var stepAttNegative in GetScheduledActivityAttachments(activity).Where(s => s.StepId.HasValue && s.StepId.Value < 0).ToList())
            {
                int stepId = LocalEntityHelper.GetStepIdFromDb(_db, stepAttNegative.StepId.GetValueOrDefault());
                if (stepId != stepAttNegative.StepId.GetValueOrDefault())
                {
                    stepAttNegative.StepId = stepId;
                    _db.Update(stepAttNegative);
                }
            }
        }
    }
}
