/*
 * Keeps entity filter codes (description, QR code, NFC) in SQLite, keyed by EntityId plus
 * EntityType, with a Dirty flag marking rows that need to be sent on. Incoming lists are merged so
 * that newer or clean data replaces local rows. Dirty rows are read with GetDirtyEntityFilter and
 * cleared with MarkCommitted. The GetMax methods report the newest LastModify per type.
 */
using Briteria.Storage.Entities;
using Briteria.UIEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briteria.Storage.Repositories
{
    using rides.protocol;
    using SQLite;

    public class EntityFilterCodeDbRepoAsync : DbRepoAsync<DB_EntityFilterCode>
    {
        public EntityFilterCodeDbRepoAsync(SQLiteAsyncConnection db)
            : base(db)
        {

        }

        public Task<List<DB_EntityFilterCode>> GetDirtyEntityFilter(int entity)
        {
            // The entity type number is written straight into the SQL text, and only rows with
            // Dirty = 1 are returned.
            string sql = $"SELECT * FROM {nameof(EntityFilterCode)} " +
            $@"WHERE {nameof(DB_EntityFilterCode.Dirty)} = 1 AND {nameof(DB_EntityFilterCode.EntityType)} = {entity}";

            return _db.QueryAsync<DB_EntityFilterCode>(sql);
        }

        public async Task InsertOrUpdateAssetFilterCode(List<EntityFilterCode> assetFilterCodeToList)
        {
            if (assetFilterCodeToList is null || assetFilterCodeToList.Count == 0)
                return;
            // The whole list is merged in one transaction, so an exception on any record rolls
            // back every insert and update made for this list.
            await _db.RunInTransactionAsync((c) =>
            {
                foreach (var afc in assetFilterCodeToList)
                {
                    // The enum is cast to int to match the incoming record's integer EntityType.
                    DB_EntityFilterCode dbAfc = c.Table<DB_EntityFilterCode>().FirstOrDefault(f => f.EntityId == afc.EntityId &&  (int)f.EntityType == afc.EntityType);
                    if (dbAfc is null)
                    {
                        dbAfc = new DB_EntityFilterCode
                        {
                            EntityId = afc.EntityId, 
                            EntityType = (QrCodeEntityType)afc.EntityType,
                            Description = afc.Description,
                            Dirty = false,
                            LastModify = afc.LastModify,
                            NFC = afc.Nfc,
                            QRCODE = afc.QrCode,
                        };
                        c.Insert(dbAfc);
                    }
                    else if (!dbAfc.Dirty || (dbAfc.LastModify <= afc.LastModify))
                    {
                        dbAfc.Description = afc.Description;
                        dbAfc.Dirty = false;
                        dbAfc.LastModify = afc.LastModify;
                        dbAfc.NFC = afc.Nfc;
                        dbAfc.QRCODE = afc.QrCode;
                        c.Update(dbAfc);
                    }
                }
            });
        }

        public async Task<DateTime> GetMaxLastModifyByType(int entityType)
        {
            var result = DateTime.MinValue;
            // The closure sets result, which stays DateTime.MinValue when no row of this type
            // exists.
            await _db.RunInTransactionAsync((c) =>
            {
                var row = c.Table<DB_EntityFilterCode>().Where(s => (int)s.EntityType == entityType).OrderByDescending(s => s.LastModify).FirstOrDefault();
                if (row != null)
                {
                    result = row.LastModify;
                }
            });
            return result;
        }

        /// <summary>
        /// Returns the LastModify and EntityId of the newest row of the type. It gives (MinValue,
        /// 0) when there is no such row or the query throws.
        /// </summary>
        public async Task<Tuple<DateTime, int>> GetMaxLastModify(int entityType)
        {
            try
            {

                string where = $" WHERE EntityType = {entityType}";
                var maxLm = await GetMaxLastModify(where);

                return maxLm != null ? new Tuple<DateTime, int>(maxLm.LastModify, maxLm.EntityId) : new Tuple<DateTime, int>(DateTime.MinValue, 0);
            }
            catch (Exception)
            {
                return new Tuple<DateTime, int>(DateTime.MinValue, 0);
            }
        }


        /// <summary>
        /// The where text is inserted as is and must carry its own WHERE keyword. Ties on
        /// LastModify go to the highest EntityId, and LIMIT 1 keeps only that row.
        /// </summary>
        public async Task<DB_EntityFilterCode> GetMaxLastModify(string @where = null)
        {
            var lastModify = EntityHelper.GetLastModifyPropName<DB_EntityFilterCode>();
            string sql = " SELECT *" +
                $" FROM {EntityHelper.GetTableName<DB_EntityFilterCode>()}" +
                $"{(string.IsNullOrWhiteSpace(where) ? "" : $" {where} ")}" +
                $" ORDER BY {lastModify} DESC,  {nameof(DB_EntityFilterCode.EntityId)} DESC " +
                $" LIMIT 1 ";

            var retVal = (await _db.QueryAsync<DB_EntityFilterCode>(sql)).FirstOrDefault();

            return retVal;
        }
        

        public async Task MarkCommitted(List<DB_EntityFilterCode> entities)
        {
            await _db.RunInTransactionAsync((c) =>
            {
                foreach (var entity in entities)
                {
                    // Each passed entity must still have a stored row with the same type and id,
                    // since the result is used without a null check.
                    var dbEntity = c.Table<DB_EntityFilterCode>().FirstOrDefault(s => s.EntityType == entity.EntityType && s.EntityId == entity.EntityId);
                    dbEntity.Dirty = false;
                    c.Update(dbEntity);
                }
            });
        }
    }
}
