/*
 * Maps protocol User objects to and from DB_User rows in a SQLite table and queries them by id,
 * username, or username plus password. Writes go through the inherited insert and delete helpers,
 * and reads optionally join in a DB_Attachment row for the photo. GetMaxLastModify reports the
 * latest-modified user as a (LastModify, UserId) pair, and UserComparer orders rows by those same
 * two fields.
 */
using Briteria.Storage.Entities;
using rides.protocol;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using SQLite;
using System.Collections.Generic;

namespace Briteria.Storage.Repositories
{
    public class UserDbRepoAsync : DbRepoAsync<DB_User>
    {
        public UserDbRepoAsync(SQLiteAsyncConnection db)
            : base(db)
        {
        }


        public Task InsertUsers(List<User> users)
        {
            // A null or empty list returns an already completed task, so no database call is made.
            if (users == null || users.Count == 0)
            {
                return Task.CompletedTask;
            }

            var userList = new List<DB_User>();
            foreach (var user in users)
            {
                var dbUser = new DB_User();
                dbUser.UserId = user.UserId;
                dbUser.Username = user.Username;
                dbUser.FirstName = user.FirstName;
                dbUser.LastName = user.LastName;
                // The protocol's PhotoAttachmentId is stored in the row's AttachmentId column.
                dbUser.AttachmentId = user.PhotoAttachmentId;
                dbUser.LastModify = user.LastModify;
                dbUser.UserProfile = user.UserProfile;
                dbUser.Password = user.Password;

                userList.Add(dbUser);
            }

            // The whole batch goes in one InsertAll call with replaceExisting set to true.
            return InsertAll(userList, replaceExisting: true);
        }


        public async Task InsertOrUpdateUser(int userId, string username, string pwd, int attachmentId)
        {
            // Loading the existing row first means the fields this method does not set (FirstName,
            // LastName, LastModify, UserProfile) keep their stored values, while a new row starts
            // with only UserId filled in.
            var dbUser = await this.Get(userId) ?? new DB_User() { UserId = userId };
            dbUser.Username = username;
            dbUser.Password = pwd;
            dbUser.AttachmentId = attachmentId;

            await this.Insert(dbUser, replaceExisting: true);
        }


        public Task DeleteUsers(List<int> userIds)
        {
            if (userIds == null || userIds.Count == 0)
            {
                return Task.CompletedTask;
            }

            // Each stub carries only a UserId, so DeleteAll gets rows whose other fields are
            // defaults.
            var userList = new List<DB_User>();
            foreach (var userId in userIds)
            {
                var dbUser = new DB_User();
                dbUser.UserId = userId;

                userList.Add(dbUser);
            }

            return DeleteAll(userList);
        }

        public async Task<bool> UserExists(string username, string pwd)
        {
            // Both username and password must match the stored values exactly, and any count above
            // zero means true.
            var count = await this.AsQueryable()
                .Where(u => u.Username == username && u.Password == pwd)
                .CountAsync();

            return count > 0;
        }


        public async Task<User> GetUser(int userId, bool includePicture = false)
        {
            // Stays null when no row has this id, so callers get null rather than an exception.
            User user = null;

            DB_User dbUser = await this.Get(userId);
            if (dbUser != null)
            {
                user = new User();
                user.UserId = dbUser.UserId;
                user.Username = dbUser.Username;
                user.FirstName = dbUser.FirstName;
                user.LastName = dbUser.LastName;

                // The attachment lookup runs only when the row has a positive AttachmentId and the
                // caller asked for the picture. A missing DB_Attachment leaves Photo unset.
                if ((dbUser.AttachmentId > 0) & includePicture)
                {
                    var dbAttachment = await this._db.FindAsync<DB_Attachment>(dbUser.AttachmentId);
                    if (dbAttachment != null)
                    {
                        user.Photo = new Attachment() { AttachmentId = dbAttachment.Id, FilePath = dbAttachment.FullFilePath };
                    }
                }

            }

            return user;
        }


        public async Task<User> GetUser(string username, bool includePicture = false)
        {
            User user = null;

            // If several rows share the username, the first one the query returns is used.
            var dbUser = await this.AsQueryable()
                .Where(u => u.Username == username)
                .FirstOrDefaultAsync();

            if (dbUser != null)
            {
                // Only UserId and Username are copied here, so FirstName and LastName stay unset,
                // unlike the id overload.
                user = new User();
                user.UserId = dbUser.UserId;
                user.Username = dbUser.Username;

                if ((dbUser.AttachmentId > 0) & includePicture)
                {
                    var dbAttachment = await this._db.FindAsync<DB_Attachment>(dbUser.AttachmentId);
                    if (dbAttachment != null)
                    {
                        user.Photo = new Attachment() { AttachmentId = dbAttachment.Id, FilePath = dbAttachment.FullFilePath };
                    }
                }
            }

            return user;
        }


        public async Task<Tuple<DateTime, int>> GetMaxLastModify()
        {
            try
            {
                var userDb = await this.GetMaxLastModifyEntity();
                if (userDb != null)
                {
                    return new Tuple<DateTime, int>(userDb.LastModify, userDb.UserId);
                }
                else
                {
                    // When no entity is found, the pair is (DateTime.MinValue, 0), and any
                    // exception thrown above gives the same pair.
                    return new Tuple<DateTime, int>(DateTime.MinValue, 0);
                }
            }
            catch (Exception)
            {
                return new Tuple<DateTime, int>(DateTime.MinValue, 0);
            }
        }

        
        /// <summary>
        /// Orders by LastModify, with UserId breaking ties. For example, two users with equal
        /// LastModify and ids 3 and 7 compare as 3 before 7.
        /// </summary>
        public class UserComparer : IComparer<DB_User>
        {

            public int Compare(DB_User x, DB_User y)
            {
                if (x.LastModify == y.LastModify)
                {
                    return x.UserId.CompareTo(y.UserId);
                }

                return x.LastModify.CompareTo(y.LastModify);
            }
        }
    }
}
