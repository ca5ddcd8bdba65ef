/*
 * Stores server categories in the local SQLite table through the generic async repository and
 * reports the most recent category change. Incoming protocol categories are mapped field by field
 * into DB rows before one bulk insert. Deletes are built from bare ids, so the rows handed to
 * DeleteAll carry only CategoryId. Null or empty input to either write completes at once without
 * touching the database.
 */
using System;
using SQLite;
using Briteria.Storage.Repositories;
using Briteria.Storage.Entities;
using rides.protocol;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DatabaseManager.DB
{
    public class CategoryDbRepoAsync : DbRepoAsync<DB_Category>
    {
        public CategoryDbRepoAsync(SQLiteAsyncConnection db) : base(db)
        {
        }

        public Task InsertCategories(List<Category> categories)
        {
            if (categories == null || categories.Count == 0)
            {
                return Task.CompletedTask;
            }

            var dbCategories = new List<DB_Category>();
            foreach (var c in categories)
            {
                var dbCategory = new DB_Category();

                dbCategory.CategoryId = c.CategoryId;
                dbCategory.Description = c.Description;
                dbCategory.RootCategoryId = c.RootCategoryId;
                dbCategory.Removed = c.Removed;
                dbCategory.LastModify = c.LastModify;
                dbCategory.Version = c.Version;
                dbCategories.Add(dbCategory);
            }

            // The whole list goes to the base repository in a single InsertAll call.
            return InsertAll(dbCategories, true);
        }

        public Task DeleteCategories(List<int> categoryIds)
        {
            if (categoryIds == null || categoryIds.Count == 0)
            {
                return Task.CompletedTask;
            }

            var dbCategories = new List<DB_Category>();
            foreach (var c in categoryIds)
            {
                var dbCategory = new DB_Category();

                // Only the key is set; every other field of the row stays at its default.
                dbCategory.CategoryId = c;
                dbCategories.Add(dbCategory);
            }

            return DeleteAll(dbCategories);
        }

        /// <summary>
        /// Ritorna la data + alto di LastModify su categoria
        /// La rilevazione dell'ultima modifica delle categorie é importante
        /// per stabilire se é necesario aggiornare l'eventuale ViewModel
        /// </summary>
        /// <returns>The max last modify.</returns>
        public async Task<Tuple<DateTime, int>> GetMaxLastModify()
        {
            try
            {
                DB_Category entityMax = await this.GetMaxLastModifyEntity(null);

                // Returns that row's LastModify together with its CategoryId.
                if (entityMax != null)
                    return Tuple.Create(entityMax.LastModify, entityMax.CategoryId);
                else
                    return Tuple.Create(DateTime.MinValue, 0);
            }
            catch(Exception)
            {
                // Any exception in the lookup is swallowed and gives (DateTime.MinValue, 0), the
                // same pair as when no row is found. Callers cannot tell a failure from an empty
                // table.
                return Tuple.Create(DateTime.MinValue,0);
            }
        }

    }
}
