using System.Threading.Tasks;
using System;
using System.Linq.Expressions;
using System.Linq;
using System.Collections.Generic;
using SQLite;

namespace Briteria.Storage.Repositories
{
    /// <summary>
    /// Async database repository
    /// </summary>
    public class DbRepoAsync<T> where T : class, new()
    {
        /// <summary>
        /// db async connection.
        /// </summary>
        protected SQLiteAsyncConnection _db;

        /// <summary>
        /// Constructor
        /// </summary>
        public DbRepoAsync(SQLiteAsyncConnection db)
        {
            this._db = db;
        }

        /// <summary>
        /// Returns all for chainging (where, orderby)
        /// </summary>
        public AsyncTableQuery<T> AsQueryable()
        {
            return _db.Table<T>();
        }

        /// <summary>
        /// Returns all
        /// </summary>
        public Task<List<T>> Get()
        {
            return _db.Table<T>().ToListAsync();
        }

        /// <summary>
        /// Returns entities as specified.
        /// </summary>
        public Task<List<T>> Get<TValue>(Expression<System.Func<T, bool>> predicate = null, Expression<System.Func<T, TValue>> orderBy = null)
        {
            // Each step returns a new query, so it has to be reassigned. Null arguments leave the
            // rows unfiltered or unordered.
            var table = _db.Table<T>();
            if(predicate != null)
                table = table.Where(predicate);
            if(orderBy != null)
                table = table.OrderBy(orderBy);

            return table.ToListAsync();
        }

        /// <summary>
        /// Find entity by id.
        /// </summary>
        public Task<T> Get(int id)
        {
            return _db.FindAsync<T>(id);
        }

        /// <summary>
        /// Find entity by given predicate
        /// </summary>
        public Task<T> Get(Expression<System.Func<T, bool>> predicate)
        {
            return _db.FindAsync<T>(predicate);
        }

        /// <summary>
        /// Inserts new entity into table. Returns how many rows are added.
        /// </summary>
        public Task<int> Insert(T entity, bool replaceExisting = false)
        {
            if(replaceExisting == false)
                return _db.InsertAsync(entity);
            else
                return _db.InsertOrReplaceAsync(entity);
        }

        /// <summary>
        /// Inserts new entities to database (with transaction)
        /// </summary>
        public Task InsertAll(List<T> entities, bool replaceExisting = false)
        {
            // RunInTransactionAsync hands over a synchronous connection that already has a
            // transaction open. DbRepo.InsertAll therefore sees IsInTransaction, runs its loop
            // inside this transaction, and does not open a second one.
            return _db.RunInTransactionAsync(c => {
                DbRepo<T> repo = new DbRepo<T>(c);
                repo.InsertAll(entities, replaceExisting);
            });
        }

        /// <summary>
        /// Updates an entity and returns how many rows are updated.
        /// </summary>
        public Task<int> Update(T entity)
        {
            return _db.UpdateAsync(entity);
        }

        /// <summary>
        /// Removes an entity and returns how many rows are deleted.
        /// </summary>
        public Task<int> Delete(T entity)
        {
            return _db.DeleteAsync(entity);
        }

        /// <summary>
        /// Deletes given entities from database in a transaction.
        /// </summary>
        public Task DeleteAll(List<T> entities)
        {
            // Deletes run inside this one transaction through DbRepo.DeleteAll, so either all
            // entities are removed or none are.
            return _db.RunInTransactionAsync(c => {
                DbRepo<T> repo = new DbRepo<T>(c);
                repo.DeleteAll(entities);
            });
        }

        /// <summary>
        /// Return with max last modify entity
        /// </summary>
        public async Task<T> GetMaxLastModifyEntity(string where = null)
        {
            // The where text is inserted verbatim between FROM and ORDER BY, so it must carry its
            // own WHERE keyword, e.g. "WHERE ParkId = 3". Null or whitespace adds no filter, and
            // ties on last-modify are broken by the key column.
            var query = " SELECT * FROM " + EntityHelper.GetTableName<T>() + 
                        (string.IsNullOrWhiteSpace(where) == true ? "" : " " + where + " ") +
                        " ORDER BY " + EntityHelper.GetLastModifyPropName<T>() + " DESC, " + EntityHelper.GetKeyColumnName<T>() + " DESC " +
                        " LIMIT 1 ";
            // Null when no row matches.
            return (await _db.QueryAsync<T>(query)).FirstOrDefault();
        }
    }    
}
