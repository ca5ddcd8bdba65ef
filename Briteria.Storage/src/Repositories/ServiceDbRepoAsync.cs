/*
 * Keeps per-park users and attachment records in SQLite through one async connection. Users from
 * the protocol list are upserted inside a single transaction, matched on park and user id.
 * Attachments are looked up by park plus either attachment id or file data id, recorded as new
 * rows once downloaded, and deleted or given a new thumbnail path through SQL with positional
 * parameters. The connection passed to the constructor is the only shared state.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using SQLite;
using System.Linq;
using Briteria.UIEntities;
using Briteria.Storage.Entities;

namespace Briteria.Storage.Repositories
{
    public class ServiceDbRepoAsync
    {
        #region Members

        SQLiteAsyncConnection _db;

        #endregion

        public ServiceDbRepoAsync(SQLiteAsyncConnection db)
        {
            this._db = db;
        }

        #region Specific repo methods

        #region Park Users

        /// <summary>
        /// Insert or update users in database.
        /// </summary>
        public Task InsertOrUpdateUsers(int parkInfoId, List<rides.protocol.User> users) {
            // A zero park id or a null or empty list returns a completed task without opening a
            // transaction.
            if(parkInfoId == 0 || users == null || users.Count == 0)
                return Task.CompletedTask;

            // The callback gets a synchronous connection, so every lookup, update and insert for
            // the list runs inside the same transaction.
            return _db.RunInTransactionAsync(c => {
                foreach(var user in users) {
                    // The match needs both ParkId and UserId. For example, user 12 sent again for
                    // park 5 updates its existing row instead of adding a second one.
                    var dbUser = c.Table<DB_ParkUser>().Where(u => u.ParkId == parkInfoId && u.UserId == user.UserId).FirstOrDefault();
                    if(dbUser != null) {
                        dbUser.Username = user.Username;
                        // The profile value is stored as its integer cast.
                        dbUser.UserProfileId = (int) user.UserProfile;
                        dbUser.PhotoAttachmentId = user.PhotoAttachmentId;
                        c.Update(dbUser);
                    } else {
                        dbUser = new DB_ParkUser();
                        dbUser.ParkId = parkInfoId;
                        dbUser.UserId = user.UserId;
                        dbUser.Username = user.Username;
                        dbUser.UserProfileId = (int) user.UserProfile;
                        dbUser.PhotoAttachmentId = user.PhotoAttachmentId;
                        c.Insert(dbUser);
                    }
                }
            });
        }

        /// <summary>
        /// Find user by username
        /// </summary>
        public Task<DB_ParkUser> FindUser(int parkInfoId, string username) {
            // Resolves to null when no row matches, or to the first match when several do.
            return _db.Table<DB_ParkUser>().Where(u => u.ParkId == parkInfoId && u.Username == username).FirstOrDefaultAsync();
        }

        #endregion

        #region Park Attachments

        /// <summary>
        /// Returns an attachment from database by given attachmentId & parkId
        /// </summary>
        public Task<DB_ParkAttachment> FindAttachmentByAttachmentId(int parkInfoId, int attachmentId) {
            return _db.Table<DB_ParkAttachment>().Where(u => u.ParkId == parkInfoId && u.AttachmentId == attachmentId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns an attachment from database by given fileDataId & parkId
        /// </summary>
        public Task<DB_ParkAttachment> FindAttachmentByFileDataId(int parkInfoId, int fileDataId) {
            // Returns only the first match, while FindAllAttachmentByFileDataId returns every row
            // for the same park and file data id.
            return _db.Table<DB_ParkAttachment>().Where(u => u.ParkId == parkInfoId && u.FileDataId == fileDataId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns attachments from database by given fileDataId & parkId
        /// </summary>
        public Task<List<DB_ParkAttachment>> FindAllAttachmentByFileDataId(int parkInfoId, int fileDataId) {
            return _db.Table<DB_ParkAttachment>().Where(u => u.ParkId == parkInfoId && u.FileDataId == fileDataId).ToListAsync();
        }

        /// <summary>
        /// Updating FullFilePath & ThumbFilePath for an attachment as downloaded
        /// </summary>
        public Task MarkAttachmentDownloaded(int parkInfoId, int attachmentId, int fileDataId, string fullFilePath, string thumbFilePath) {
            // Always builds a new row and inserts it. No existing record is looked up first.
            var dbAttachment = new DB_ParkAttachment();
            dbAttachment.ParkId = parkInfoId;
            dbAttachment.AttachmentId = attachmentId;
            dbAttachment.FileDataId = fileDataId;
            dbAttachment.FullFilePath = fullFilePath;
            dbAttachment.ThumbFilePath = thumbFilePath;

            return _db.InsertAsync(dbAttachment);
        }

        /// <summary>
        /// Deletes given attachment record from park's DB.
        /// </summary>
        public Task DeleteAttachmentFromServiceDb(int parkId, int attachmentId, int filedataId) {
            // The placeholders are bound in order: park id, attachment id, file data id. A row is
            // deleted only when all three match.
            string query = "DELETE FROM ParkAttachment WHERE ParkId = ? AND AttachmentId = ? And FileDataId = ?";

            return _db.ExecuteAsync(query, parkId, attachmentId, filedataId);
        }

        /// <summary>
        /// Update thumbnail file path for an attachment detail on database.
        /// </summary>
        public Task UpdateThumbnailForAttachmentId(int parkId, int attachmentId, string thumbFilePath) {
            // The path comes first in the argument list because its placeholder comes first in the
            // SQL text.
            string cmd = "UPDATE ParkAttachment SET ThumbFilePath = ? WHERE ParkId = ? AND AttachmentId = ?";

            return _db.ExecuteAsync(cmd, thumbFilePath, parkId, attachmentId);
        }

        /// <summary>
        /// Deletes attachments given by attachmentIds from database of park (info track).
        /// </summary>
        public Task DeleteAttachmentsIds(int parkId, List<int> attachmentIds) {
            // Returning early here also keeps an empty "IN ()" clause out of the SQL.
            if(attachmentIds == null || attachmentIds.Count == 0)
                return Task.CompletedTask;

            // The ids are written into the SQL text, so [3, 7] becomes "IN (3, 7)". Only the park
            // id is bound as a parameter.
            string query = "DELETE FROM ParkAttachment WHERE ParkId = ? AND AttachmentId IN (" + string.Join(", ", attachmentIds) + ")";
            return _db.ExecuteAsync(query, parkId);
        }

        #endregion

        #endregion
    }
}
