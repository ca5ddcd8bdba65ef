using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Briteria.Storage.Entities;
using Briteria.UIEntities.Entities;
using SQLite;

namespace Briteria.Storage.Repositories
{
	/// <summary>
	/// Repository Async per la tabella <see cref="DB_Attachment" />.
	/// </summary>
	public class AttachmentDbRepoAsync:DbRepoAsync<DB_Attachment>
    {
        /// <summary>
        /// Async Class constructor
        /// </summary>
        public AttachmentDbRepoAsync(SQLiteAsyncConnection db)
          : base(db)
        {
        }

        /// <summary>
        /// Returns the first row whose server AttachmentId matches, or null when none does.
        /// </summary>
        public Task<DB_Attachment> FindByAttachmentId (int attachmentId)
        {
	        return AsQueryable ().Where (a => a.AttachmentId == attachmentId).FirstOrDefaultAsync ();
        }

        /// <summary>
        /// COALESCE turns the NULL that MIN yields on an empty table into 0, so an empty Attachment
        /// table returns 0 instead of a value the int conversion cannot take.
        /// </summary>
        public Task<int> GetMinAttachmentId()
        {
            return _db.ExecuteScalarAsync<int>("SELECT COALESCE(MIN(AttachmentId), 0) FROM Attachment");
        }

        /// <summary>
        /// Looks for a different row that points at the same file data, excluding the given
        /// attachment by its AttachmentId; null means no other row shares the file.
        /// </summary>
        public Task<DB_Attachment> FindAttachmentByFileDataId(DB_Attachment attachment)
        {
            return AsQueryable().Where(a => a.FileDataId == attachment.FileDataId && a.AttachmentId != attachment.AttachmentId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Unlike FindAttachmentByFileDataId, returns every row with this FileDataId;
        /// MarkAttachmentDownloaded uses it to update all rows that share one downloaded file.
        /// </summary>
        public Task<List<DB_Attachment>> FindListAttachmentByFileDataId(int FileDataId)
        {
            string sql = "SELECT * FROM Attachment WHERE FileDataId = ? ";
            return _db.QueryAsync<DB_Attachment>(sql, FileDataId);
        }

        public Task<List<DB_Attachment>> FindAttachmentByRideId(int RideId)
        {
	        string sql = "SELECT * FROM Attachment WHERE RideId = ? ";
	        return _db.QueryAsync<DB_Attachment>(sql, RideId);
        }

        public Task<List<DB_Attachment>> FindAttachmentByCategoryId(int CategoryId)
        {
	        string sql = "SELECT * FROM Attachment WHERE CategoryId = ? ";
	        return _db.QueryAsync<DB_Attachment>(sql, CategoryId);
        }

        /// <summary>
        /// Looks up the attachment stored for one step field of a scheduled activity and, when it
        /// is found, deletes that row before returning the object. The caller gets a copy no longer
        /// in the table, and a second call with the same keys returns null. Empty step or field
        /// names return null without querying.
        /// </summary>
        public async Task<DB_Attachment> GetLocalAttachment(string stepname, string fieldname, int stepindex,
            int schedId)
        {
	        if (string.IsNullOrEmpty (stepname) || string.IsNullOrEmpty (fieldname))
		        return null;

	        var att = await AsQueryable ()
		        .Where (a => a.StepName != null && a.FieldName != null && a.StepName.Equals (stepname) &&
		                     a.StepIndex == stepindex && a.FieldName.Equals (fieldname) && a.ScheduledActivityId == schedId)
		        .FirstOrDefaultAsync ();

	        if (att != null) {
		        // Deletes by the local _id primary key, so only the single row found is removed,
		        // even if other rows carry the same step keys.
		        await _db.ExecuteAsync (string.Format ("DELETE FROM Attachment WHERE _id = ?", att.Id));
	        }
	        return att;
        }
        
        /// <summary>
        /// Resolves the attachment for a step field in three stages and stops at the first hit.
        /// First, a row of this scheduled activity for the field whose AttachmentId differs from
        /// attachmentId. Next, a row for the same field tied to the ActivityId stored for schedId.
        /// Last, the row with exactly attachmentId. Example: with schedId 12 and attachmentId 7,
        /// where the only row for the field has AttachmentId 7, stage one skips it and stage three
        /// returns it. Unlike GetLocalAttachment, nothing is deleted.
        /// </summary>
        public async Task<DB_Attachment> GetLocalAttachmentByAttachmentId(string stepname, string fieldname, int stepindex, int schedId, int attachmentId)
        {
	        if (string.IsNullOrEmpty (stepname) || string.IsNullOrEmpty (fieldname))
		        return null;

	        var att = await AsQueryable ()
		        .Where (a => a.StepName != null && a.FieldName != null && a.StepName.Equals (stepname) &&
		                     a.StepIndex == stepindex && a.FieldName.Equals (fieldname) && a.ScheduledActivityId == schedId && a.AttachmentId != attachmentId)
		        .FirstOrDefaultAsync ();

	        if (att == null)
	        {
		        // Reads the ActivityId stored for schedId, so attachments registered against the
		        // activity rather than the scheduled instance can still match the field.
		        var activityId = await _db.ExecuteScalarAsync<int?>("SELECT ActivityId FROM ScheduledActivity Where ScheduledActivityId = ?", schedId);
		        
		        att = await AsQueryable ()
			        .Where (a => a.StepName != null && a.FieldName != null && a.StepName.Equals (stepname) &&
			                     a.StepIndex == stepindex && a.FieldName.Equals (fieldname) && a.ActivityId == activityId)
			        .FirstOrDefaultAsync ();
	        }
	        
	        // The last fallback runs only for a positive id, so 0 or negative ids never match by
	        // AttachmentId alone.
	        if (att == null && attachmentId > 0)
	        {
		        att = await AsQueryable ()
			        .Where (a => a.AttachmentId == attachmentId)
			        .FirstOrDefaultAsync ();
	        }
	        return att;
        }
        /// <summary>
        /// With excludeTools, the default, rows that belong to a tool (ToolId set) are left out;
        /// passing false returns every row of the ride.
        /// </summary>
        public Task<List<DB_Attachment>> GetRideAttachments (int rideId, bool excludeTools = true)
        {
	        if (!excludeTools)
				return AsQueryable ().Where (a => a.RideId == rideId).ToListAsync ();
	        
	        return AsQueryable ().Where (a => a.RideId == rideId & a.ToolId == null).ToListAsync ();
        }
        
        public Task<List<DB_Attachment>> GetCategoryAttachments (int categoryId, bool excludeTools = true)
        {
	        if (!excludeTools)
				return AsQueryable ().Where (a => a.CategoryId == categoryId).ToListAsync ();
	        
	        return AsQueryable ().Where (a => a.CategoryId == categoryId & a.ToolId == null).ToListAsync ();
        }
        
        /// <summary>
        /// Gives the same filter as GetCategoryAttachments, built as raw SQL. The ToolId condition
        /// is appended only when excludeTools is true, and its leading space keeps it apart from
        /// the parameter placeholder.
        /// </summary>
        public Task<List<DB_Attachment>> GetCategoryAttachmentsQuery (int categoryId, bool excludeTools = true)
        {
			var sql = " SELECT a.*" +
                         " FROM Attachment AS a " +
                         " WHERE a.CategoryId is not null and a.CategoryId = ? ";

			if (excludeTools)
				sql += " AND a.ToolId is null";
				
			return _db.QueryAsync<DB_Attachment> (sql, categoryId);
        }
        
        /// <summary>
        /// Raw SQL counterpart of GetRideAttachments with the same excludeTools rule.
        /// </summary>
        public Task<List<DB_Attachment>> GetRideAttachmentsQuery (int rideId, bool excludeTools = true)
        {
			var sql = " SELECT a.*" +
                         " FROM Attachment AS a " +
                         " WHERE a.RideId is not null and a.RideId = ? ";

			if (excludeTools)
				sql += " AND a.ToolId is null";
				
			return _db.QueryAsync<DB_Attachment> (sql, rideId);
        }
        /// <summary>
        /// Counts the rows GetRideAttachments would return, with the same tool filter, without
        /// loading them.
        /// </summary>
        public Task<int> CountRideAttachments (int rideId, bool excludeTools = true)
        {
	        if (!excludeTools)
				return AsQueryable ().Where (a => a.RideId == rideId).CountAsync ();
	       
	        return AsQueryable ().Where (a => a.RideId == rideId & a.ToolId == null).CountAsync ();
        }
        
        /// <summary>
        /// Category counterpart of CountRideAttachments, with the same tool filter.
        /// </summary>
        public Task<int> CountCategoryAttachments (int categoryId, bool excludeTools = true)
        {
	        if (!excludeTools)
				return AsQueryable ().Where (a => a.CategoryId == categoryId).CountAsync ();
	       
	        return AsQueryable ().Where (a => a.CategoryId == categoryId & a.ToolId == null).CountAsync ();
        }
        
        public Task<List<DB_Attachment>> GetActivityAttachments(int activityId)
        {
            return AsQueryable().Where(a => a.ActivityId == activityId).ToListAsync();
        }

        public Task<List<DB_Attachment>> GetAttachments()
        {
            return AsQueryable().ToListAsync();
        }

        /// <summary>
        /// When the entity has a LocalScheduledActivityId, the ScheduledActivityId stored in the
        /// database is resolved through LocalEntityHelper inside a transaction and used for the
        /// query. Otherwise the entity's own ScheduledActivityId is used directly.
        /// </summary>
        public async Task<List<DB_Attachment>> GetScheduledActivityAttachments(ScheduledActivityEx scheduledActivity)
        {
            if (scheduledActivity.LocalScheduledActivityId != null)
            {
                // Starts from the entity's value; the transaction body overwrites it with the id
                // read from the database.
                int? schedId = scheduledActivity.ScheduledActivityId;
                await _db.RunInTransactionAsync(c =>
                {
                    schedId = LocalEntityHelper.GetScheduledActivityIdFromDb(c, scheduledActivity);
                });
                return await AsQueryable().Where(a => a.ScheduledActivityId == schedId).ToListAsync();
            }
            else
                return await AsQueryable().Where(a => a.ScheduledActivityId == scheduledActivity.ScheduledActivityId).ToListAsync();
        }

        public Task<List<DB_Attachment>> GetScheduledActivityAttachments(int scheduledActivityId)
        {
            return AsQueryable().Where(a => a.ScheduledActivityId == scheduledActivityId).ToListAsync();
        }

        /// <summary>
        /// Returns attachments of tools linked to the activity through Activity_Tool. The inner
        /// joins mean rows without a ToolId never appear, and a row appears once for each matching
        /// Activity_Tool row.
        /// </summary>
        public Task<List<DB_Attachment>> GetActivityTools(int activityId)
        {
            const string sql = "SELECT a.* FROM Attachment AS A JOIN Tool AS t ON a.ToolId = t.ToolId JOIN Activity_Tool AS at ON t.ToolId = at.ToolId WHERE at.ActivityId = ? ";

            return _db.QueryAsync<DB_Attachment>(sql, activityId);
        }

        /// <summary>
        /// Returns rows waiting for upload (ToUpload = 1) whose Dirty value is null or 0. The LEFT
        /// JOIN keeps attachments that have no matching StepList row, and only the a.* columns are
        /// mapped into DB_Attachment.
        /// </summary>
        public Task<List<DB_Attachment>> GetAttachmentsToUpload()
        {
            // usiamo la StepList because when we finish we modify the state of activity and release step
            // in one transaction when we have relesed steo attachment can't be releated because the key is changed	
            const string sql = "SELECT a.* FROM Attachment AS a "
                    +
                    "LEFT JOIN StepList AS sl ON " +
                    "  a.StepName = sl.StepName AND " +
                    "  a.StepIndex = sl.StepIndex AND " +
                    "  a.ScheduledActivityId = sl.ScheduledActivityId " +
                    "WHERE (Dirty IS NULL OR Dirty = 0) AND ToUpload = 1; "
                ;

            return _db.QueryAsync<DB_Attachment>(sql);
        }

        /// <summary>
        /// Returns the rows themselves, and callers count them. It includes only rows of the
        /// scheduled activity that still await upload and have ContentId 4.
        /// </summary>
        public Task<List<DB_Attachment>> GetAttachmentsImagesCountToUpload(int scheduledActivityId)
        {
            return AsQueryable().Where(a => a.ScheduledActivityId == scheduledActivityId && a.ToUpload && a.ContentId == 4).ToListAsync();
        }

        public Task<List<DB_Attachment>> GetAttachmentsToDownload(bool onlyRemoteAvailable = false)
        {
            if(onlyRemoteAvailable)
                return AsQueryable().Where(a => a.FileRemoteAvailable == true && a.FileLocalAvailable == false && a.ToDownload == true).ToListAsync();
            else
                return AsQueryable().Where(a => a.FileLocalAvailable == false && a.ToDownload == true).ToListAsync();
        }

        /// <summary>
        /// Returns the UploadDate and AttachmentId of the row given by GetMaxLastModifyEntity. When
        /// that yields null or throws, it returns (DateTime.MinValue, 0), so callers always receive
        /// a value.
        /// </summary>
        public async Task<Tuple<DateTime, int>> GetMaxLastModify()
        {
            try
            {
                var att = await GetMaxLastModifyEntity(null);

                if (att != null)
                    return new Tuple<DateTime, int>(att.UploadDate, att.AttachmentId);
                else
                    return new Tuple<DateTime, int>(DateTime.MinValue, 0);
            }
            catch (Exception)
            {
                return new Tuple<DateTime, int>(DateTime.MinValue, 0);
            }
        }
        
        /// <summary>
        /// Deletes the attachment for one step field of a scheduled activity and returns true only
        /// when a row was found and removed. Empty step or field names return false without
        /// querying. The scheduled activity id comes before the step index here, the reverse of
        /// GetLocalAttachment.
        /// </summary>
        public async Task<bool> DeleteAttachmentCustom (string stepname, string fieldname, int scheduledactivityId, int stepindex)
        {
	        if (string.IsNullOrEmpty (stepname) || string.IsNullOrEmpty (fieldname))
		        return false;

	        var att = await AsQueryable ()
		        .Where (a => 
			                    a.StepName != null && a.FieldName != null && a.StepName.Equals (stepname) &&
		                        a.StepIndex == stepindex && a.FieldName.Equals (fieldname) && a.ScheduledActivityId == scheduledactivityId)
		        .FirstOrDefaultAsync ();

	        if (att != null) {
		        await _db.ExecuteAsync ("DELETE FROM Attachment WHERE _id = ?", att.Id);
	        }
	        return att != null;
        }

        public Task InsertOrUpdateAttachmentsFromServer(List<rides.protocol.Attachment> attachments, ServiceDbRepoAsync serviceDbRepo = null, int? parkId = null,  AttachmentDbRepo attRepo = null)
        {
            if (attachments == null || attachments.Count == 0)
                return Task.CompletedTask;

            return _db.RunInTransactionAsync(c =>
            {
                // Declared outside the loop so the catch block can log the record that was being
                // processed when the exception occurred.
                rides.protocol.Attachment attachment = null;
                try
                {
                    foreach (var att in attachments)
                    {
                        attachment = att;

                        var dbAttachment = c.Find<DB_Attachment>(a => a.AttachmentId == att.AttachmentId);
                        // The local-token match is tried only when the server returns both
                        // LocalAttachmentId and LocalToken. This is how a row created by
                        // InsertAttachmentsFromApp receives its server AttachmentId instead of
                        // being inserted a second time.
                        if (dbAttachment == null && attachment.LocalAttachmentId != null &&
                            attachment.LocalToken != null)
                        {
                            dbAttachment = c.Find<DB_Attachment>(a =>
                                a.Id == att.LocalAttachmentId.Value && a.LocalToken == att.LocalToken.Value);
                        }
                        if (dbAttachment == null)
                        {
                            dbAttachment = new DB_Attachment() {FileLocalAvailable = false};
                        }

                        dbAttachment.AttachmentId = attachment.AttachmentId;
                        dbAttachment.FileDataId = attachment.FileDataId;
                        // MissingOnFs from the server becomes the inverse remote-availability
                        // flag.
                        dbAttachment.FileRemoteAvailable = !attachment.MissingOnFs;

                        DB_ScheduledActivity schedAct = null;
                        // The scheduled activity is looked up only for records bound to a
                        // scheduled activity and not to an activity.
                        if (attachment.ActivityId == null && attachment.ScheduledActivityId != null)
                        {
                            // gestione attachment dallo stack del piano
                            // se il piano non eÌ€ in stato finale deve scaricare l'attachment
                            schedAct = c.Find<DB_ScheduledActivity>(p => 
                                p.ScheduledActivityId == attachment.ScheduledActivityId);
                        }
                        if (schedAct != null)
                        {
                            // Download is needed only while the scheduled activity's state is one
                            // that EntityHelper.IsFinishedApprovingSigning rejects.
                            dbAttachment.ToDownload = !EntityHelper.IsFinishedApprovingSigning(schedAct.State);
                        }
                        // gestione da fermi  operatori piano fermo----------------------------------------------------																					
                        else if (attachment.ActivityId != null)
                        {
                            dbAttachment.ToDownload = true; // da considerare solo se lo step corrente esige il download
                        }// gestione da interventi operatori piano attivo
                        else if ((attachment.RideId != null || attachment.CategoryId != null) && attachment.ToolId != null )
                        {
                            // Tool attachments of a ride or category are always downloaded.
                            dbAttachment.ToDownload = true;
                        }
                        else if (attachment.ToolId != null && attachment.ScheduledActivityId == null)
                        {
                            // Reaching this branch means neither ride nor category is set, so
                            // these are tool-only attachments outside any scheduled activity.
                            dbAttachment.ToDownload = true;
                        }
                        else if (attachment.RideId == null && attachment.CategoryId == null && attachment.ToolId == null &&
                                 attachment.ScheduledActivityId == null)
                        {
                            // Records with no link at all are downloaded as well.
                            dbAttachment.ToDownload = true;
                        }
                        else if (attachment.RideId != null || attachment.CategoryId != null)
                        {
                            // The remaining case is ride or category attachments without a tool,
                            // including any whose scheduled activity was not found locally. A
                            // sibling is a row of the same ride or category with the same
                            // ContentId and ToolId whose file is already local and not pending
                            // download.
                            DB_Attachment sibling = null;

                            if (attachment.RideId != null)
                            {
                                sibling = c.Find<DB_Attachment>(a =>
                                    a.RideId == attachment.RideId.Value && a.ContentId == attachment.ContentId &&
                                    a.ToolId == attachment.ToolId && a.ToDownload == false && a.FileLocalAvailable == true);
                            }
                            else if (attachment.CategoryId != null)
                            {
                                sibling = c.Find<DB_Attachment>(a =>
                                    a.CategoryId == attachment.CategoryId.Value && a.ContentId == attachment.ContentId &&
                                    a.ToolId == attachment.ToolId && a.ToDownload == false && a.FileLocalAvailable == true);
                            }

                            // useShared becomes true only when another local row has the same
                            // FileDataId, the file is remotely available, and the park list holds
                            // something other than exactly this attachment. Example: for record 8
                            // with FileDataId 3, the park list [{8,3}] gives false, while
                            // [{8,3},{9,3}] gives true.
                            var useShared = false;
                            // This branch reads serviceDbRepo and parkId.Value, so callers whose
                            // records can reach it must pass both. Result waits for the park query
                            // synchronously inside the transaction callback.
                            var parkAttachments = serviceDbRepo.FindAllAttachmentByFileDataId(parkId.Value, dbAttachment.FileDataId).Result;
                            var sharedAttachment = c.Query<DB_Attachment>(" SELECT * " +
                                                                          " FROM Attachment " +
                                                                          " WHERE FileDataId = ? AND AttachmentId <> ? " +
                                                                          " LIMIT 1", dbAttachment.FileDataId, dbAttachment.AttachmentId).FirstOrDefault();
                            if (sharedAttachment != null && dbAttachment.FileRemoteAvailable)
                            {
                                useShared = true;
                                if (!parkAttachments.Any())
                                {
                                    useShared = false;
                                }
                                else if (parkAttachments.Count == 1 && parkAttachments.Exists(p =>
                                             p.AttachmentId == dbAttachment.AttachmentId && p.FileDataId == dbAttachment.FileDataId))
                                {
                                    useShared = false;
                                }
                            }

                            // With no downloaded sibling, the file is not fetched. With a sibling,
                            // the shared row's file paths are reused when useShared allows it;
                            // otherwise the file is downloaded.
                            if (sibling == null)
                            {
                                dbAttachment.ToDownload = false;
                            }
                            else if (useShared)
                            {
                                dbAttachment.ToDownload = false;
                                dbAttachment.FileLocalAvailable = true;
                                dbAttachment.FullFilePath = sharedAttachment.FullFilePath;
                                dbAttachment.ThumbFilePath = sharedAttachment.ThumbFilePath;
                            }
                            else
                            {
                                dbAttachment.ToDownload = true;
                            }
                        }

                        // Server values overwrite these fields on both matched and new rows, after
                        // the download decision above.
                        dbAttachment.Note = attachment.Note;
                        dbAttachment.ContentId = attachment.ContentId;
                        dbAttachment.FileName = attachment.FileName;
                        dbAttachment.FileSize = attachment.Size;
                        dbAttachment.CategoryId = attachment.CategoryId;
                        dbAttachment.RideId = attachment.RideId;
                        dbAttachment.ToolId = attachment.ToolId;
                        dbAttachment.ActivityId = attachment.ActivityId;
                        dbAttachment.ScheduledActivityId = attachment.ScheduledActivityId;
                        dbAttachment.StepId = attachment.ScheduledActivityStepId;
                        dbAttachment.UploadDate = attachment.UploadDate;
                        dbAttachment.StepName = attachment.StepName;
                        dbAttachment.StepIndex = attachment.StepIndex;
                        dbAttachment.FieldName = attachment.FieldName;
                        dbAttachment.IsGenericSparePart = attachment.IsGenericSparePart;

                        // we force generic spare part ride Id to 100000, to force generic spare part in detach in inventory mode
                        if (dbAttachment.IsGenericSparePart == true)
                        {
                            if (dbAttachment.RideId == null)
                            {
                                dbAttachment.RideId = 100000;
                            }
                        }
                        // Points the ActivityData entry for this step field at the server
                        // AttachmentId, so the form value and the attachment share one id.
                        if(!string.IsNullOrEmpty(attachment.StepName) && !string.IsNullOrEmpty(attachment.FieldName))
                        {
                            c.Execute("UPDATE ActivityData SET AttachmentId = ? WHERE ScheduledActivityId = ? AND StepName = ? AND StepIndex = ? AND FieldName = ?", attachment.AttachmentId, attachment.ScheduledActivityId, attachment.StepName, attachment.StepIndex, attachment.FieldName);
                        }
                        // A row read from the table has a positive Id, while a new DB_Attachment
                        // keeps the default and is inserted.
                        if (dbAttachment.Id > 0)
                        {
                            var res = c.Update(dbAttachment);
                        }
                        else
                        {
                            var res = c.Insert(dbAttachment);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Builds a log line from the record being processed, then rethrows so the
                    // transaction rolls back.
                    var logText = $"Attachment ";
                    if(attachment != null)
                    {
                        logText += "details:" +
                                   $" [AttachmentId {attachment.AttachmentId}] " +
                                   $" [FileDataId {attachment.FileDataId}] " +
                                   $" [Filename {attachment.FileName}] " +
                                   $" [FilePath {attachment.FilePath}] " +
                                   $" [Missing {attachment.MissingOnFs}] ";
                    }else{
                        logText += "is NULL";
                    }
                    Logger.Logger.Default.Log(logText, Logger.LogType.Error, source:nameof(InsertOrUpdateAttachmentsFromServer));
                    Logger.Logger.Default.Log("Exception during attachment elaboration. AttachmentId "+(attachment?.AttachmentId.ToString() ?? "null"),ex,source:nameof(InsertOrUpdateAttachmentsFromServer));
                    throw;
                }
            });
        }

        /// <summary>
        /// Inserts app-created attachments in one transaction and stamps every row of the batch
        /// with the same new LocalToken. The server later returns that token along with the local
        /// Id, and InsertOrUpdateAttachmentsFromServer uses the pair to match its records to these
        /// rows.
        /// </summary>
        public Task InsertAttachmentsFromApp(List<DB_Attachment> attachments, ScheduledActivityEx sae = null)
        {
            return _db.RunInTransactionAsync(c =>
            {
		        var localToken = Guid.NewGuid ();

		        int? schedId = null;
		        if (sae != null) {
			        // Resolves the scheduled activity id stored in the database for sae. It
			        // replaces the id only on rows that already have a ScheduledActivityId, so
			        // rows without one stay unbound.
			        schedId = LocalEntityHelper.GetScheduledActivityIdFromDb (c, sae);
		        }
		        foreach (var att in attachments)
		        {
			        if (att.ScheduledActivityId != null && schedId != null) {
				        att.ScheduledActivityId = schedId;
			        }
			        att.LocalToken = localToken;
			        c.Insert(att);
		        }
	        });
        }
        
        /// <summary>
        /// Works like InsertAttachmentsFromApp, except that when localTicketId is given it replaces
        /// ActivityId on the rows that already carry one.
        /// </summary>
        public Task InsertTicketAttachmentsFromApp(List<DB_Attachment> attachments, int? localTicketId = null)
        {
	        return _db.RunInTransactionAsync(c =>
	        {
		        var localToken = Guid.NewGuid ();

		        foreach (var att in attachments)
		        {
			        if (att.ActivityId != null && localTicketId != null) {
				        att.ActivityId = localTicketId;
			        }
			        att.LocalToken = localToken;
			        c.Insert(att);
		        }
	        });
        }

        /// <summary>
        /// Removes rows by server AttachmentId, with the integer ids joined into the IN list; for
        /// example, [4, 7] gives "IN (4, 7)". Null or empty lists leave the table untouched.
        /// </summary>
        public Task DeleteAttachmentsFromServer(List<int> attachmentIds)
        {
            if (attachmentIds == null || attachmentIds.Count == 0)
                return Task.CompletedTask;

            return _db.ExecuteAsync(string.Format("DELETE FROM Attachment WHERE AttachmentId IN ({0})", string.Join(", ", attachmentIds)));
        }

        /// <summary>
        /// Removes rows by local _id, but only those still flagged ToUpload, so rows already
        /// uploaded are kept.
        /// </summary>
        public Task DeleteAttachmentsFromApp(List<int> ids)
        {
            if (ids == null || ids.Count == 0)
                return Task.CompletedTask;

            return _db.ExecuteAsync(string.Format("DELETE FROM Attachment WHERE _id IN ({0}) AND ToUpload = ?", string.Join(", ", ids)), true);
        }

        /// <summary>
        /// After a successful upload, records the server AttachmentId and FileDataId on the local
        /// row, clears ToUpload and marks the file as local. This happens in one transaction with
        /// the ActivityData update below.
        /// </summary>
        public Task MarkAttachmentUploaded(int id, int newAttachmentId,
            int fileDataId, string fullFilePath, int schedActId,
            string stepName, int stepIndex, string fieldName)
        {
            return _db.RunInTransactionAsync(c =>
            {
                c.Execute("UPDATE Attachment SET ToUpload = ?, AttachmentId = ?, FileLocalAvailable = ?, " +
                    "FullFilePath = ?, FileDataId = ? WHERE _id = ?",
                        false, newAttachmentId, true, fullFilePath, fileDataId, id);
                // Only step-field attachments have an ActivityData entry; that entry gets the new
                // id and its Dirty flag is cleared.
                if(!string.IsNullOrWhiteSpace(stepName) && !string.IsNullOrWhiteSpace(fieldName))
                {
                    c.Execute("UPDATE ActivityData SET AttachmentId = ? , Dirty = 0 WHERE ScheduledActivityId = ? AND StepName = ? AND StepIndex = ? AND FieldName = ?",
                        newAttachmentId, schedActId, stepName, stepIndex, fieldName);
                }
            });
        }

        /// <summary>
        /// Flags rows for download by server AttachmentId in one transaction; each id is expected
        /// to match a stored row.
        /// </summary>
        public Task MarkAttachmentsToDownload(List<int> ids)
        {
            if (ids == null || ids.Count == 0)
                return Task.CompletedTask;

            return _db.RunInTransactionAsync(c =>
            {
                foreach (var id in ids)
                {
                    var att = c.Find<DB_Attachment>(a => a.AttachmentId == id);
                    att.ToDownload = true;
                    c.Update(att);
                }
            });
        }

        /// <summary>
        /// Clears only FileLocalAvailable on rows found by local Id. Files and paths stay as they
        /// are, unlike MarkAttachmentsToBeCanceledByLocalUser.
        /// </summary>
        public Task MarkSharedAttachmentsToBeCanceledByLocalUser(List<int> ids)
        {
            if (ids == null || ids.Count == 0)
                return Task.CompletedTask;

            return _db.RunInTransactionAsync(c =>
            {
                foreach (var id in ids)
                {
                    var att = c.Find<DB_Attachment>(a => a.Id == id);
                    att.FileLocalAvailable = false;
                    c.Update(att);
                }
            });
        }

        /// <summary>
        /// For each row found by local Id, deletes the whole directory holding the full file and
        /// the one holding the thumbnail. It then resets the row to a remote-only state: no paths,
        /// nothing to upload or download, and the file available only on the server. A transaction
        /// rollback does not restore the deleted directories.
        /// </summary>
        public Task MarkAttachmentsToBeCanceledByLocalUser(List<int> ids)
        {
            if (ids == null || ids.Count == 0)
                return Task.CompletedTask;

            return _db.RunInTransactionAsync(c =>
            {
                foreach (var id in ids)
                {
                    var att = c.Find<DB_Attachment>(a => a.Id == id);
                    if (!string.IsNullOrEmpty(att.FullFilePath) && File.Exists(att.FullFilePath))
                    {
                        Directory.Delete(Directory.GetParent(att.FullFilePath).FullName, true); // delete the whole dir
                    }
                    if (!string.IsNullOrEmpty(att.ThumbFilePath) && File.Exists(att.ThumbFilePath))
                    {
                        Directory.Delete(Directory.GetParent(att.ThumbFilePath).FullName, true); // delete the whole dir
                    }
                    att.FullFilePath = null;
                    att.ThumbFilePath = null;
                    att.TempFilePath = null;
                    att.ToDownload = false;
                    att.FileLocalAvailable = false;
                    att.FileRemoteAvailable = true;
                    att.ToUpload = false;
                    c.Update(att);
                }
            });
        }

        /// <summary>
        /// Affects every row that shares the file data id, since the missing item is the file
        /// itself.
        /// </summary>
        public Task MarkAttachmentFileMissing(int fileDataId)
        {
            return _db.ExecuteAsync("UPDATE Attachment SET FileRemoteAvailable = ? WHERE FileDataId = ?", false, fileDataId);
        }

        /// <summary>
        /// Records the temporary path on every row that shares the file data id while the download
        /// is in progress.
        /// </summary>
        public Task MarkAttachmentDownloadStarted(int fileDataId, string tempFilePath)
        {
            return _db.ExecuteAsync("UPDATE Attachment SET TempFilePath = ? WHERE FileDataId = ?", tempFilePath, fileDataId);
        }

        public async Task MarkAttachmentDownloaded(int fileDataId, string fullFilePath, string thumbFilePath)
        {
            var listAttachment = await FindListAttachmentByFileDataId(fileDataId);
            if (listAttachment.Any())
            {
                var listDownload = listAttachment.Where(p => (p.ToDownload &&
                    (p.ActivityId != null ||
                     p.ScheduledActivityId != null ||
                     ((p.RideId != null || p.CategoryId != null) && p.ToolId != null))) ||
                    (p.RideId == null &&
                     p.CategoryId == null &&
                     p.ToolId != null &&
                     p.ScheduledActivityId == null &&
                     p.ActivityId == null)).ToList();

                // Modifichiamo solo gli attachment per cui è stato richiesto il download
                if (listDownload.Any())
                {
                    foreach (DB_Attachment att in listDownload)
                    {
                        att.FileRemoteAvailable = true;
                        att.ToDownload = false;
                        att.FullFilePath = fullFilePath;
                        att.ThumbFilePath = thumbFilePath;
                        att.FileLocalAvailable = true;
                        await _db.UpdateAsync(att);
                    }
                }
                else
                {
                    // verifichiamo se qualche allegato ha la richiesta di download
                    bool anyToDownload = listAttachment.Any(p => p.ToDownload == true &&
                                                                 p.ActivityId == null &&
                                                                 p.ScheduledActivityId == null &&
                                                                 p.RideId == null &&
                                                                 p.CategoryId == null &&
                                                                 p.ToolId == null &&
                                                                 p.StepId == null);
                    // Modifichiamo solo gli attachmanet di tipo riga mantenendo il download a true,
                    // in modo da scaricarli poi in bacground nel momento opportuno
                    foreach (DB_Attachment att in listAttachment)
                    {
                        att.FileRemoteAvailable = true;
                        att.FullFilePath = fullFilePath;
                        att.ThumbFilePath = thumbFilePath;
                        if (anyToDownload)
                        {
                            if (att.ToDownload)
                                att.FileLocalAvailable = true;
                            else att.FileLocalAvailable = false;
                        }
                        else att.FileLocalAvailable = true;
                        att.ToDownload = false;
                        // Each row is updated on its own, outside any transaction.
                        await _db.UpdateAsync(att);
                    }
                }
            }
        }

        /// <summary>
        /// There is no await inside, so the file is deleted synchronously before the task is
        /// returned. A missing file is ignored, and a failing delete is logged and rethrown.
        /// </summary>
        public async Task DeleteTransferedFileFromTemp(string uploadPath)
        {
            try
            {
                if (File.Exists(uploadPath))
                {
                    File.Delete(uploadPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log($"DeleteTransferedFileFromTemp fail to remove temporary file: {ex}", Logger.LogType.Error, source:nameof(DeleteTransferedFileFromTemp));
                throw;
            }
        }

        /// <summary>
        /// Moves a thumbnail into thumbnailsPath/FileDataId under a fresh name and stores the new
        /// path in ThumbFilePath. It throws InvalidDataException when no row has attachmentId. It
        /// returns null when the source file is missing or when the copy, delete or update fails,
        /// and on success it returns the original source path, not the new one.
        /// </summary>
        public async Task<string> MoveThumbnailFile(int attachmentId, string thumbnailsPath, string thumbImagePath)
        {
            var att = await FindByAttachmentId(attachmentId);
            if (att == null)
            {
                throw new InvalidDataException($"Attachment id {attachmentId} not found");
            }

            if (!File.Exists(thumbImagePath))
            {
                Logger.Logger.Default.Log($"MoveThumbnailFile file not found at {thumbImagePath}.", Logger.LogType.Info, source:nameof(MoveThumbnailFile));
                return null;
            }

            var thumbPath = Path.Combine(thumbnailsPath, att.FileDataId.ToString());
            var ext = Path.GetExtension(thumbImagePath);

            if (!Directory.Exists(thumbPath))
                Directory.CreateDirectory(thumbPath);

            // Example: thumbnailsPath "/thumbs", FileDataId 42 and source "a.jpg" give
            // "/thumbs/42/<32 hex digits>_thumb.jpg". The "N" format drops the hyphens, and the
            // random name keeps repeated moves from colliding.
            var path = Path.Combine(thumbPath, Guid.NewGuid().ToString("N") + "_thumb" + ext);
            try
            {
                // Copying before deleting means a failed copy leaves the source file in place.
                File.Copy(thumbImagePath, path);
                File.Delete(thumbImagePath);
                
                Logger.Logger.Default.Log($"MoveThumbnailFile moved thumbnail file from {thumbImagePath} to {path}", Logger.LogType.Info,
                    source:nameof(MoveThumbnailFile));

                // The number of updated rows only decides whether the log line is written; zero
                // updated rows still return the source path.
                if (await _db.ExecuteAsync("UPDATE Attachment SET ThumbFilePath = ? WHERE AttachmentId = ?", path, attachmentId) > 0)
                {
                    Logger.Logger.Default.Log($"Record updated", Logger.LogType.Info,
                        source:nameof(MoveThumbnailFile));
                }

                return thumbImagePath;
            }
            catch (Exception e)
            {
                Logger.Logger.Default.Log($"MoveThumbnailFile fail to move thumbnail: {e}", Logger.LogType.Error, source:nameof(MoveThumbnailFile));
            }

            return null;
        }

        /// <summary>
        /// Finds uploaded rows of one content id whose thumbnail path does not contain
        /// thumbnailBasePath anywhere. contentId is an int placed directly in the SQL. The base
        /// path is bound as a LIKE pattern, so any % or _ in it acts as a wildcard.
        /// </summary>
        public async Task<List<DB_Attachment>> GetAttachmentsWithIncorrectThumbnail(string thumbnailBasePath, int contentId)
        {
            var sql = " SELECT a.*" +
                         " FROM Attachment AS a " +
                         " WHERE ToUpload = 0 " +
                         " AND ThumbFilePath IS NOT NULL " + $" AND ContentId = {contentId} " +
                         " AND ThumbFilePath NOT LIKE ?";
            var res = await _db.QueryAsync<DB_Attachment>(sql, "%" + thumbnailBasePath + "%");
            return res;
        }

        /// <summary>
        /// Returns the remote ids that have no local row, and Except also drops duplicates. For
        /// example, remote [5, 6, 6, 9] with local [5, 9] gives [6].
        /// </summary>
        public async Task<List<int>> CompareRemoteAccessibleAttachmentWithLocal(List<int> remoteAttachmentIds)
        {
            const string sql = " SELECT AttachmentId " +
                         " FROM Attachment ";
            var res = await _db.QueryAsync<AttachmentIdSupport>(sql);
            var availableIds = res.Select(s => s.AttachmentId).ToList();
            var lostIds = remoteAttachmentIds.Except(availableIds).ToList();

            return lostIds;
        }

        /// <summary>
        /// Returns the ids of rows not awaiting upload, mapped into AttachmentIdSupport.
        /// </summary>
        public async Task<List<AttachmentIdSupport>> GetAttachmentIdsNotToUpload()
        {
            const string sql = " SELECT AttachmentId " +
                               " FROM Attachment " +
                               " WHERE ToUpload = 0 ";
            var res = await _db.QueryAsync<AttachmentIdSupport>(sql);
            return res;
        }
    }
}
