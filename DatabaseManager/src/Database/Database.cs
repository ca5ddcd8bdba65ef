using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Briteria.Common;
using SQLite;

namespace Briteria.DBManager.Database
{
    /// <summary>The database of the current user in the park in use (008 StorageManager), as all of 001 calls it.</summary>
    public static class Database
    {
        /// <summary>
        /// Each read opens a new UserDatabase for the user current at that moment. One kept in a
        /// variable stays bound to the earlier user after a switch.
        /// </summary>
        public static UserDatabase DB
        {
            get { return new UserDatabase(App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId)); }
        }
    }

    /// <summary>
    /// sqlite-net calls in sync and async form over one (pooled) connection. Insert with overrideID keeps the
    /// given key and replaces the row that has it; InsertAutoPK lets the table number the row.
    /// </summary>
    public class UserDatabase
    {
        private readonly SQLiteAsyncConnection _db;

        public UserDatabase(SQLiteAsyncConnection db)
        {
            _db = db;
        }

        /// <summary>
        /// Sync methods take this connection's Lock, so they do not interleave with other holders
        /// of that lock.
        /// </summary>
        private SQLiteConnectionWithLock Sync
        {
            get { return _db.GetConnection(); }
        }

        public Task<List<T>> TableAsync<T>() where T : new()
        {
            return _db.Table<T>().ToListAsync();
        }

        public TableQuery<T> Table<T>() where T : new()
        {
            return Sync.Table<T>();
        }

        public Task<List<T>> QueryAsync<T>(string sql, params object[] args) where T : new()
        {
            return _db.QueryAsync<T>(sql, args);
        }

        public Task<T> FindAsync<T>(object pk) where T : new()
        {
            return _db.FindAsync<T>(pk);
        }

        /// <summary>
        /// With overrideID true this issues INSERT OR REPLACE, so a row already holding the
        /// object's key is overwritten.
        /// </summary>
        public int Insert(object obj, bool overrideID)
        {
            SQLiteConnectionWithLock conn = Sync;
            using (conn.Lock())
                return overrideID ? conn.InsertOrReplace(obj) : conn.Insert(obj);
        }

        public Task<int> InsertAsync(object obj, bool overrideID)
        {
            return overrideID ? _db.InsertOrReplaceAsync(obj) : _db.InsertAsync(obj);
        }

        /// <summary>
        /// sqlite-net runs InsertAll in one transaction, so a failing row leaves none of the batch
        /// inserted.
        /// </summary>
        public int InsertAll<T>(IEnumerable<T> objects, bool overrideID)
        {
            SQLiteConnectionWithLock conn = Sync;
            using (conn.Lock())
                return overrideID ? conn.InsertAll(objects, "OR REPLACE") : conn.InsertAll(objects);
        }

        public int InsertAutoPK(object obj)
        {
            SQLiteConnectionWithLock conn = Sync;
            using (conn.Lock())
                return conn.Insert(obj);
        }

        public Task<int> InsertAutoPKAsync(object obj)
        {
            return _db.InsertAsync(obj);
        }

        public int Update(object obj)
        {
            SQLiteConnectionWithLock conn = Sync;
            using (conn.Lock())
                return conn.Update(obj);
        }

        public Task<int> UpdateAsync(object obj)
        {
            return _db.UpdateAsync(obj);
        }

        public Task<int> UpdateAllAsync(IEnumerable objects)
        {
            return _db.UpdateAllAsync(objects);
        }

        public Task<int> DeleteAsync(object obj)
        {
            return _db.DeleteAsync(obj);
        }

        /// <summary>
        /// All deletes share one transaction. If any Delete throws, the earlier ones roll back and
        /// the exception propagates.
        /// </summary>
        public void DeleteAll(IEnumerable objects)
        {
            SQLiteConnectionWithLock conn = Sync;
            using (conn.Lock())
                conn.RunInTransaction(() =>
                {
                    foreach (object obj in objects)
                        conn.Delete(obj);
                });
        }

        /// <summary>
        /// objects is enumerated when the transaction runs, not at call time.
        /// </summary>
        public Task DeleteAllAsync<T>(IEnumerable<T> objects)
        {
            return _db.RunInTransactionAsync(conn =>
            {
                foreach (T obj in objects)
                    conn.Delete(obj);
            });
        }
    }
}
