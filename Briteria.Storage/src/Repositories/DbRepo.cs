using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite;

namespace Briteria.Storage.Repositories
{
    /// <summary>
    /// Database table repository.
    /// </summary>
    public class DbRepo<T> where T : class, new()
    {
        /// <summary>
        /// Database connection.
        /// </summary>
        protected SQLiteConnection _db;

        /// <summary>
        /// Constructir
        /// </summary>
        /// <param name="db">Reference to database</param>
        public DbRepo(SQLiteConnection db)
        {
            this._db = db;
        }

        /// <summary>
        /// Returns all for chainging (where, orderby)
        /// </summary>
        public TableQuery<T> AsQueryable()
        {
            // The query runs only when it is enumerated, so callers can keep adding Where and
            // OrderBy first.
            return _db.Table<T>();
        }

        /// <summary>
        /// Returns all
        /// </summary>
        public List<T> Get()
        {
            return _db.Table<T>().ToList();
        }

        /// <summary>
        /// Returns entities as specified.
        /// </summary>
        public List<T> Get<TValue>(Expression<System.Func<T, bool>> predicate = null, Expression<System.Func<T, TValue>> orderBy = null)
        {
            // Where and OrderBy return new queries, so the result has to be reassigned. A null
            // predicate or orderBy leaves the rows unfiltered or unordered.
            var table = _db.Table<T>();
            if(predicate != null)
                table = table.Where(predicate);
            if(orderBy != null)
                table = table.OrderBy(orderBy);

            return table.ToList();
        }

        /// <summary>
        /// Find entity by id.
        /// </summary>
        public T Get(int id)
        {
            // Gives null when no row has that primary key.
            return _db.Find<T>(id);
        }

        /// <summary>
        /// Find entity by given predicate
        /// </summary>
        public T Get(Expression<System.Func<T, bool>> predicate)
        {
            return _db.Find<T>(predicate);
        }

        /// <summary>
        /// Inserts new entity into table. Returns how many rows are added.
        /// </summary>
        public int Insert(T entity, bool replaceExisting = false)
        {
            if(replaceExisting == false)
                return _db.Insert(entity);
            else
                return _db.InsertOrReplace(entity);
        }

        /// <summary>
        /// Inserts new entities to database (with transaction)
        /// </summary>
        public void InsertAll(List<T> entities, bool replaceExisting = false)
        {
            // The loop joins the caller's open transaction if there is one, so the caller's Commit
            // or Rollback decides the outcome. Otherwise RunInTransaction wraps it, and an
            // exception on any entity leaves none of the batch inserted.
            var action = new System.Action(() => {
                foreach(var e in entities)
                {
                    // With replaceExisting, a row with the same primary key is overwritten.
                    // Without it, a duplicate key throws and stops the whole batch.
                    if(replaceExisting)
                        _db.InsertOrReplace(e);
                    else
                        _db.Insert(e);
                }
            });

            // IsIntranstion kushtin ba extensioni check does violate constraints kjo, eshte me e qarta per insert kejse
            // RunIntrantion nuk ka dallim vetem error mund te shkaktoj kejse eshte transaction
            if(_db.IsInTransaction)
                action();
            else
                _db.RunInTransaction(action);
        }

        /// <summary>
        /// Updates an entity and returns how many rows are updated.
        /// </summary>
        public int Update(T entity)
        {
            return _db.Update(entity);
        }

        /// <summary>
        /// Removes an entity and returns how many rows are deleted.
        /// </summary>
        public int Delete(T entity)
        {
            return _db.Delete(entity);
        }

        /// <summary>
        /// Deletes given entities from database in a transaction.
        /// </summary>
        public void DeleteAll(List<T> entities)
        {
            // Same transaction rule as InsertAll: it joins an open transaction, or else runs in
            // its own, so the deletes succeed or fail together.
            var action = new System.Action(() => {
                foreach(var e in entities)
                {
                    _db.Delete(e);
                }
            });

            // IsIntranstion kushtin ba extensioni check does violate constraints kjo, eshte me e qarta per insert kejse
            // RunIntrantion nuk ka dallim vetem error mund te shkaktoj kejse eshte transaction
            if(_db.IsInTransaction)
                action();
            else
                _db.RunInTransaction(action);
        }

        /// <summary>
        /// Return with max last modify entity
        /// </summary>
        public T GetMaxLastModifyEntity()
        {
            // Sorting by key descending breaks ties between equal last-modify values, so repeated
            // calls return the same row. An empty table gives null.
            var query = " SELECT * FROM " + EntityHelper.GetTableName<T>() +
                        " ORDER BY " + EntityHelper.GetLastModifyPropName<T>() + " DESC, " + EntityHelper.GetKeyProp<T>().Name + " DESC " +
                        " LIMIT 1 ";
            return _db.Query<T>(query).FirstOrDefault();
        }        

        #region Transaction based

        /// <summary>
        /// Begins only when no transaction is open, so a second call does not throw and nested
        /// callers share the outer transaction. The first Commit or Rollback then ends it for all
        /// of them.
        /// </summary>
        public void BeginTransaction() {
            // INFO: Pergjithesisht SQLite transaction nuk duhet shkaktuar edhee ose bere rollback
            if(_db.IsInTransaction == false) {
                _db.BeginTransaction();
            }
	    }

        public void Commit() {
            // Commit and Rollback do nothing when no transaction is open.
            if(_db.IsInTransaction) {
                _db.Commit();
            }
        }

        public void Rollback() {
            if(_db.IsInTransaction) {
                _db.Rollback();
            }
        }
        
        #endregion
    }
}
