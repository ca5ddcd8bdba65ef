using System.Threading.Tasks;
using Briteria.Common;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using rides.protocol;

namespace DatabaseManager.DB
{
    /// <summary>The users of the current user's database, through 008's UserDbRepoAsync.</summary>
    public class DBUser : IDBGenerics
    {
        /// <summary>
        /// Each read opens a new connection to the current user's database. UpdateUserPassword
        /// keeps one instance so that Get and Update share it.
        /// </summary>
        private UserDbRepoAsync Repo
        {
            get { return new UserDbRepoAsync(App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId)); }
        }

        public Task<User> GetUser(int userId)
        {
            return Repo.GetUser(userId);
        }

        public async Task UpdateUserPassword(int userId, string encPwd)
        {
            UserDbRepoAsync repo = Repo;
            DB_User user = await repo.Get(userId);
            if (user != null)
            {
                user.Password = encPwd;
                await repo.Update(user);
            }
        }
    }
}
