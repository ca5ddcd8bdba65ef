/*
 * Keeps a local SQLite-style Attachment table in step with attachment files on disk, and hands
 * rows back as UI-layer Attachment, Thumbnail and AttachmentInfo objects. Rows arrive either from
 * remote lists, which start with ToUpload false, or from files picked on the device, which are
 * copied under per-row folders in the current park's attachments and thumbnails paths and flagged
 * ToUpload. A row's local Id names its folders, so each insert is followed by a re-read of the
 * table to learn that Id before paths are set. AttachmentUploaded and AttachmentDownloaded later
 * flip the sync flags, and the upload and download queries select rows by those flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteria.Storage.Entities;
using Briteria.DBManager.Database;
using rides.protocol;
using Briteria.UIEntities.Entities;
using System.IO;
using Briteria.Common;

namespace DatabaseManager.DB
{
    /// <summary>
    /// All state lives in the shared Database.DB connection and on disk under
    /// AppSettings.CurrentPark, so instances hold no fields of their own.
    /// </summary>
    public class DBAttachment : IDBAttachment, IDBGenerics
	{
		/// <summary>
		/// Links the list to a scheduled activity only; the returned task of the private helper is
		/// not awaited here.
		/// </summary>
		public void InsertSchedActAttachment (List<Attachment> AttList, int SchedActId)
		{
			this.InsertAttachment (AttList, SchedActId, null, null);
		}

		/// <summary>
		/// Returns the new row's local Id on success and 0 when the row cannot be found again or
		/// the file copy fails, in which case the row is deleted.
		/// </summary>
		public async Task<int> InsertSchedActLocalAttachment (Attachment LocAtt, int SchedActId)
		{
			DB_Attachment db_att = new DB_Attachment ();
			// A local file has no remote id yet, so -1 is stored and also used below as part of
			// the key to find this row again.
			db_att.AttachmentId = -1;
			db_att.ContentId = LocAtt.Content.ContentId;
			db_att.ContentDescription = LocAtt.Content.Description;
			db_att.FileName = LocAtt.FileName;
			db_att.FileSize = LocAtt.Size;
			db_att.StepId = LocAtt.ScheduledActivityStepId;
			db_att.ToUpload = true;
			db_att.FileLocalAvailable = true;
			db_att.ScheduledActivityId = SchedActId;
            Database.DB.InsertAutoPK(db_att);
			// The row is looked up by AttachmentId, FileName and ScheduledActivityId; a second
			// unsent local file with the same name on the same scheduled activity would also
			// match, and FirstOrDefault takes the first.
			List<DB_Attachment> AlreadyPresentAttaList = (await Database.DB.TableAsync<DB_Attachment> ()).ToList ();
            int resAttId = 0;
            DB_Attachment res = AlreadyPresentAttaList.FirstOrDefault((t) => t.AttachmentId == db_att.AttachmentId && t.FileName.Equals(db_att.FileName) && t.ScheduledActivityId==db_att.ScheduledActivityId);
            if (res == null)
                return 0;
            
     
                try
                {
                    int destID = res.Id;
                    string filePath = LocAtt.FilePath;
                    if (LocAtt.FilePath.Contains("file://"))
                    {
                        filePath = LocAtt.FilePath.Remove(0, "file://".Length);
                    }
                    string localFileName = System.IO.Path.GetFileName(LocAtt.FileName);
                    // Only the file name part is kept, so both copies land in a folder named after
                    // the row's local Id, e.g. Id 42 gives AttachmentsPath/42/a.jpg.
                    string destFilePath = System.IO.Path.Combine(AppSettings.CurrentPark.AttachmentsPath, destID.ToString(), localFileName);
                    string thumbFilePath = System.IO.Path.Combine(AppSettings.CurrentPark.ThumbnailsPath, destID.ToString(), localFileName);

                    if (!System.IO.Directory.Exists(System.IO.Path.Combine(AppSettings.CurrentPark.AttachmentsPath, destID.ToString())))
                        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(AppSettings.CurrentPark.AttachmentsPath, destID.ToString()));
                    if (!System.IO.Directory.Exists(System.IO.Path.Combine(AppSettings.CurrentPark.ThumbnailsPath, destID.ToString())))
                        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(AppSettings.CurrentPark.ThumbnailsPath, destID.ToString()));

                    // The same source file is written both as the attachment and as its thumbnail;
                    // File.Copy throws if either target already exists, which sends control to the
                    // catch.
                    System.IO.File.Copy(filePath, destFilePath);
                    System.IO.File.Copy(filePath, thumbFilePath);

					// The stored size is replaced by the real length of the source file before the
					// row is updated with both paths.
					FileInfo fi = new FileInfo(filePath);
                    db_att.FileSize = fi.Length;
                    db_att.FullFilePath = destFilePath;
                    db_att.ThumbFilePath = thumbFilePath;
                    Database.DB.Update(db_att);

                    resAttId = res.Id;
                }
                catch (Exception)
                {
                    // Any failure in the copy block removes the just-inserted row, and resAttId
                    // stays 0.
                    await Database.DB.DeleteAsync(db_att);
                }

            return resAttId;
		}

		/// <summary>
		/// Same as the scheduled-activity variant but links each attachment to an activity and
		/// awaits the insert.
		/// </summary>
		public async Task InsertActAttAttachment (List<Attachment> AttList, int ActId)
		{
			await this.InsertAttachment (AttList, null, ActId, null);
		}

		/// <summary>
		/// Exactly one owner id is expected; when several are passed, the owner column is chosen as
		/// scheduled activity, then activity, then user, while the duplicate check below tries
		/// activity first.
		/// </summary>
		private async Task InsertAttachment (List<Attachment> AttList, int? schedActId, int? ActId, int? userId)
		{
			// Snapshot taken once before the loop, so two entries of AttList with the same key are
			// both inserted.
			List<DB_Attachment> AlreadyPresentAttaList = (await Database.DB.TableAsync<DB_Attachment> ()).ToList ();

			foreach (Attachment attachment in AttList) {
				DB_Attachment db_att = new DB_Attachment ();
				db_att.AttachmentId = attachment.AttachmentId;
				db_att.ContentId = attachment.Content.ContentId;
				db_att.ContentDescription = attachment.Content.Description;
				db_att.FileName = attachment.FileName;
				db_att.FileSize = attachment.Size;
				db_att.StepId = attachment.ScheduledActivityStepId;
				db_att.ToUpload = false;
                db_att.IsGenericSparePart = attachment.IsGenericSparePart;
				// Only the chosen owner column is set; the others keep their defaults.
				if (schedActId != null) {
					db_att.ScheduledActivityId = schedActId;
				} else if (ActId != null) {
					db_att.ActivityId = ActId;
				} else if (userId != null) {
					db_att.UserId = userId;
				}
				// Duplicate rule: same FileName on the same activity, or on the same scheduled
				// activity; with neither owner, same FileName and FileSize anywhere in the table.
				bool toInsert;
				if (ActId != null) {
					toInsert = !AlreadyPresentAttaList.Exists ((t) => t.FileName == db_att.FileName && t.ActivityId == ActId);

				} else if (schedActId != null) {
					toInsert = !AlreadyPresentAttaList.Exists ((t) => t.FileName == db_att.FileName && t.ScheduledActivityId == schedActId);

				} else {
					toInsert = !AlreadyPresentAttaList.Exists ((t) => t.FileName == db_att.FileName  && t.FileSize == db_att.FileSize );

				}
				if (toInsert) {
                    Database.DB.InsertAutoPK(db_att);

					// The table is read again with the same key to get the Id just assigned to the
					// row.
					DB_Attachment res;
					if (ActId != null) {
						res = (await Database.DB.TableAsync<DB_Attachment> ()).FirstOrDefault ((t) => t.FileName == db_att.FileName && t.ActivityId == ActId);
					} else if (schedActId != null) {
						res = (await Database.DB.TableAsync<DB_Attachment> ()).FirstOrDefault ((t) => t.FileName == db_att.FileName && t.ScheduledActivityId == schedActId);
					} else {
						res = (await Database.DB.TableAsync<DB_Attachment> ()).FirstOrDefault ((t) => t.FileName == db_att.FileName  && t.FileSize == db_att.FileSize);
					}


					if (res != null) {
						string localFileName = Path.GetFileName (attachment.FileName);
						string destFilePath = Path.Combine (AppSettings.CurrentPark.AttachmentsPath, res.Id.ToString (), localFileName);
						string thumbFilePath = Path.Combine (AppSettings.CurrentPark.ThumbnailsPath, res.Id.ToString (), localFileName);
						res.FullFilePath = destFilePath;
						res.ThumbFilePath = thumbFilePath;
						// Writes the row back with its existing Id kept, now carrying paths under
						// AttachmentsPath and ThumbnailsPath named after that Id; no file is
						// copied here.
						Database.DB.Insert(res, overrideID: true);
					}

				}
			}
		}

		/// <summary>
		/// Finds the row by local Id, marks it present on the device and not pending, and stores
		/// the remote id, with null stored as 0; FileName is not used and the result is always
		/// true.
		/// </summary>
		public async Task<bool> AttachmentUploaded (int? relativeAttachmentId, int absoluteAttachmentId, string FileName)
		{
			List<DB_Attachment> AlreadyPresentAttaList = (await Database.DB.TableAsync<DB_Attachment> ()).ToList ();
			DB_Attachment found = AlreadyPresentAttaList.FirstOrDefault ((t) => t.Id == absoluteAttachmentId);
			if (found != null) {
				found.FileLocalAvailable = true;
				found.ToUpload = false;
				found.AttachmentId = relativeAttachmentId.GetValueOrDefault ();
				Database.DB.Update (found);
			}

			return true;
		}

		public void InsertThumbnail (List<Attachment> AttList)
		{


		}

		/// <summary>
		/// Like AttachmentUploaded but keeps the row's AttachmentId; always returns true, also when
		/// no row has that Id.
		/// </summary>
		public async Task<bool> AttachmentDownloaded (int absoluteAttachmentId, string FileName)
		{
					List<DB_Attachment> AlreadyPresentAttaList = (await Database.DB.TableAsync<DB_Attachment> ()).ToList ();
            DB_Attachment found = AlreadyPresentAttaList.FirstOrDefault((t) => t.Id == absoluteAttachmentId );
			if (found != null) {
				found.FileLocalAvailable = true;
				found.ToUpload = false;
				Database.DB.Update (found);
			}

			return true;
		}

		/// <summary>
		/// Moves every attachment of schedActIdOld to schedActIdNew by updating a copy of each row
		/// with the same Id. Being async void, callers cannot await it, and any exception is caught
		/// and dropped.
		/// </summary>
		public async void UpdateAttachment (int schedActIdOld, int schedActIdNew)
		{
            try
            {
                List<DB_Attachment> AlreadyPresentAttaList = (await Database.DB.TableAsync<DB_Attachment>()).Where(t => t.ScheduledActivityId == schedActIdOld).ToList();
                if (AlreadyPresentAttaList != null && AlreadyPresentAttaList.Any())
                {
                    foreach (DB_Attachment att in AlreadyPresentAttaList)
                    {
                        DB_Attachment attClone = new DB_Attachment();
                        attClone.Id = att.Id;
                        attClone.AttachmentId = att.AttachmentId;
                        attClone.FileName = att.FileName;
                        attClone.FullFilePath = att.FullFilePath;
                        attClone.ThumbFilePath = att.ThumbFilePath;
                        attClone.Note = att.Note;
                        attClone.UploadDate = att.UploadDate;
                        attClone.ContentId = att.ContentId;
                        attClone.ContentDescription = att.ContentDescription;
                        attClone.IsThumbnail = att.IsThumbnail;
                        attClone.FileLocalAvailable = att.FileLocalAvailable;
                        attClone.FileSize = att.FileSize;
                        attClone.Extension = att.Extension;
                        attClone.ActivityId = att.ActivityId;
                        attClone.ScheduledActivityId = schedActIdNew;
                        attClone.StepId = att.StepId;
                        attClone.UserId = att.UserId;
                        attClone.RideId = att.RideId;
                        attClone.ToUpload = att.ToUpload;
                        attClone.IsGenericSparePart = att.IsGenericSparePart;
                        await Database.DB.UpdateAsync(attClone);

                    }
                }
            }
            catch(Exception)
            { }
		}

		/// <summary>
		/// Uses the first row with that UserId and returns null when there is none or its thumbnail
		/// file is not on disk.
		/// </summary>
		public async Task<Thumbnail> GetUserPhotoThumbnailAsync (int userId)
		{
			DB_Attachment att = (await Database.DB.QueryAsync<DB_Attachment> ("SELECT * FROM Attachment WHERE UserId = ?", userId)).FirstOrDefault ();
			if (att == null) {
				return null;
			}
			if (!string.IsNullOrEmpty (att.ThumbFilePath) && System.IO.File.Exists (att.ThumbFilePath)) {

				Thumbnail t = new Thumbnail ();
				t.FileName = att.FileName;
				using (BinaryReader br = new BinaryReader (System.IO.File.Open (att.ThumbFilePath, FileMode.Open))) {
					// Reads the whole file by the stream's length; a length above int.MaxValue
					// makes Convert.ToInt32 throw.
					t.Content = br.ReadBytes (Convert.ToInt32 (br.BaseStream.Length));
					br.Close ();
				}

				return t;
			}
			return null;
		}

		/// <summary>
		/// Looks the row up by primary key, unlike GetAttachmentFilePathAsync, which matches the
		/// AttachmentId column.
		/// </summary>
		public async Task<Thumbnail> GetThumbnailAsync (int internalAttachmentId)
		{
			DB_Attachment att = await Database.DB.FindAsync<DB_Attachment> (internalAttachmentId);
			if (att == null) {
				return null;
			}
			if (!string.IsNullOrEmpty (att.ThumbFilePath) && System.IO.File.Exists (att.ThumbFilePath)) {

				Thumbnail t = new Thumbnail ();
				t.FileName = att.FileName;
				using (BinaryReader br = new BinaryReader (System.IO.File.Open (att.ThumbFilePath, FileMode.Open))) {
					// The byte count comes from the stored FileSize, not the thumbnail file;
					// ReadBytes returns fewer bytes if the file is shorter, e.g. FileSize 2048 on
					// a 1500-byte file yields 1500.
					t.Content = br.ReadBytes (Convert.ToInt32 (att.FileSize));
					br.Close ();
				}

				return t;
			}
			return null;
		}

		/// <summary>
		/// Each non-null argument narrows the list, and the filters combine with AND; all nulls
		/// return every row.
		/// </summary>
		public async Task<List<Attachment>> GetAttachmentsAsync (int? contentId, int? activityId, int? scheduledActivityId, bool onlyAvailableOnDevice)
		{
			List<Attachment> outList = new List<Attachment> ();

			List<DB_Attachment> list = await Database.DB.TableAsync<DB_Attachment> ();

			if (contentId != null)
				list = list.Where ((t) => t.ContentId == contentId).ToList ();

			if (activityId != null)
				list = list.Where ((t) => t.ActivityId == activityId).ToList ();

			if (scheduledActivityId != null)
				list = list.Where ((t) => t.ScheduledActivityId == scheduledActivityId).ToList ();


			foreach (DB_Attachment att in list) {
				// With the flag set, rows whose FullFilePath is empty or missing on disk are
				// skipped; otherwise every filtered row is returned.
				if (onlyAvailableOnDevice == true) {
					if (!string.IsNullOrEmpty (att.FullFilePath) && System.IO.File.Exists (att.FullFilePath)) {
						Attachment a = new Attachment ();
						// The returned AttachmentId is the local row Id, while a positive remote
						// id is passed only as the TemporaryAttachmentID string.
						if (att.AttachmentId > 0) {
							a.TemporaryAttachmentID = att.AttachmentId.ToString ();
						}
						a.AttachmentId = att.Id;
						a.Content = new Content ();
						a.Content.ContentId = att.ContentId;
						a.Content.Description = att.ContentDescription;
						a.FileName = att.FileName;
						a.FilePath = att.FullFilePath;
						a.Size = att.FileSize;
						a.ScheduledActivityStepId = att.StepId;
						outList.Add (a);
					}

				} else {

					Attachment a = new Attachment ();
					if (att.AttachmentId > 0) {
						a.TemporaryAttachmentID = att.AttachmentId.ToString ();
					}
					a.AttachmentId = att.Id;
					a.Content = new Content ();
					a.Content.ContentId = att.ContentId;
					a.Content.Description = att.ContentDescription;
					a.FileName = att.FileName;
					a.FilePath = att.FullFilePath;
					a.ScheduledActivityStepId = att.StepId;
					a.Size = att.FileSize;
					outList.Add (a);


				}
			}

			return outList;
		}

		/// <summary>
		/// Returns null when no row has that primary key; ID echoes the argument, and LastModify
		/// comes from UploadDate.
		/// </summary>
		public async Task<AttachmentInfo> GetAttachmentInfoAsync (int internalAttachmentId)
		{
			DB_Attachment att = await Database.DB.FindAsync<DB_Attachment> (internalAttachmentId);
			if (att == null) {
				return null;
			}
			AttachmentInfo ai = new AttachmentInfo ();
			ai.AttachmentGuidSession = "Guid";
			ai.FileName = att.FileName;
			ai.Size = att.FileSize;
			ai.Extension = att.Extension;
			ai.LastModify = att.UploadDate;
			ai.ID = internalAttachmentId;
			return ai;
		}

		/// <summary>
		/// Matches on the AttachmentId column and returns a path only if that file exists; there is
		/// no fallback between thumbnail and full file.
		/// </summary>
		public async Task<string> GetAttachmentFilePathAsync (int internalAttachmentId, bool retrieveThumbnail = false)
		{
			DB_Attachment att = (await Database.DB.TableAsync<DB_Attachment> ()).FirstOrDefault ((t) => t.AttachmentId == internalAttachmentId);
			if (att == null) {
				return null;
			}
			if (retrieveThumbnail) {
				if (!string.IsNullOrEmpty (att.ThumbFilePath) && System.IO.File.Exists (att.ThumbFilePath)) {
					return att.ThumbFilePath;
				}
			} else {
				if (!string.IsNullOrEmpty (att.FullFilePath) && System.IO.File.Exists (att.FullFilePath)) {
					return att.FullFilePath;
				}
			}

			return null;
		}

		/// <summary>
		/// Rows flagged by InsertSchedActLocalAttachment and not yet cleared by AttachmentUploaded.
		/// </summary>
		public Task<List<DB_Attachment>> GetAttachmentsToUploadAsync ()
		{
			return Database.DB.QueryAsync<DB_Attachment> ("SELECT * FROM Attachment WHERE ToUpload = 1");
		}

		/// <summary>
		/// Rows whose FileLocalAvailable is false; AttachmentUploaded and AttachmentDownloaded set
		/// it to true.
		/// </summary>
		public Task<List<DB_Attachment>> GetAttachmentsToDownloadAsync ()
		{
			return Database.DB.QueryAsync<DB_Attachment> ("SELECT * FROM Attachment WHERE FileLocalAvailable = 0");
		}

		/// <summary>
		/// Scans the whole table in memory and returns null when no row has that Id.
		/// </summary>
		private async Task<DB_Attachment> FindAttachmentAsync (int id)
		{
			return (await Database.DB.TableAsync<DB_Attachment> ()).FirstOrDefault ((t) => t.Id == id);
		}
	}
}
