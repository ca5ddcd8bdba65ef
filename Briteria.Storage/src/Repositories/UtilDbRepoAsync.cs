/*
 * Stores and reads single named settings, urgency codes, scheduled-activity locks and
 * category/ride trees, all through one shared SQLite async connection. The setting helpers read
 * and write rows of DB_Prop keyed by PropId. Lock methods run each read-modify-write inside one
 * transaction, so the GUI and sync flags on an activity row are checked and set together. The tree
 * builders read categories and rides and shape them according to QrCodeHelper.CurrentQrCode.
 * SetQrCodeFilter then walks the resulting nodes and writes a filter back onto that same QR state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;
using rides.protocol;
using Briteria.Storage.Entities;
using Briteria.Logger;

namespace Briteria.Storage.Repositories
{
    public class UtilDbRepoAsync : DbRepoAsync<DB_Prop>
    {
        public UtilDbRepoAsync(SQLiteAsyncConnection db) : base(db)
        {
        }

        /// <summary>
        /// Returns the integer stored under propId, or defaultValue when the lookup yields no
        /// value, for example when no row has that id.
        /// </summary>
        public async Task<int> GetProp(string propId, int defaultValue)
        {
            var prop = await Get(p => p.PropId == propId);
            return prop?.Vint ?? defaultValue;
        }

        public async Task<string> GetProp(string propId, string defaultValue)
        {
            var prop = await Get(p => p.PropId == propId);
            return prop?.Vstring ?? defaultValue;
        }

        /// <summary>
        /// A missing row reads as 0, so the database counts as uninitialized until a row with any
        /// non-zero Vint exists.
        /// </summary>
        public async Task<bool> IsDbInitialized()
        {
            var prop = await Get(p => p.PropId == "dbinitialized");
            return (prop?.Vint ?? 0) != 0;
        }

        /// <summary>
        /// With no stored row the state is 0, the same value a fresh database reports.
        /// </summary>
        public async Task<int> GetDataMigrationState()
        {
            var prop = await Get(p => p.PropId == "datamigrationstate");
            return (prop?.Vint ?? 0);
        }

        /// <summary>
        /// Writes through the base Insert with only Vint set, so Vstring is left at its default on
        /// the new row.
        /// </summary>
        public Task SetProp(string propId, int value)
        {
            return Insert(new DB_Prop { PropId = propId, Vint = value });
        }

        public Task SetProp(string propId, string value)
        {
            return Insert(new DB_Prop { PropId = propId, Vstring = value });
        }

        public Task SetDbInitialized()
        {
            return Insert(new DB_Prop { PropId = "dbinitialized", Vint = 1 });
        }

        public Task SetDataMigrationState(int v)
        {
            return Insert(new DB_Prop { PropId = "datamigrationstate", Vint = v });
        }

        /// <summary>
        /// A null or empty list finishes at once without touching the database.
        /// </summary>
        public Task InsertUrgencyCodes(List<UrgencyCode> urgencyCodes)
        {
            if ((urgencyCodes == null) || (urgencyCodes.Count == 0)) return Task.CompletedTask;
            var urgencyCodesDb = new List<DB_UrgencyCode>();
            foreach (var u in urgencyCodes)
            {
                // Each protocol code is copied field by field into a storage row; only these three
                // fields are kept.
                urgencyCodesDb.Add(new DB_UrgencyCode { UrgencyCodeId = u.UrgencyCodeId, Color = u.Color, Description = u.Description });
            }
            // A generic repository on the same connection inserts the whole batch in one InsertAll
            // call.
            var r = new DbRepoAsync<DB_UrgencyCode>(_db);
            return r.InsertAll(urgencyCodesDb);
        }

        public Task ClearUrgencyCodes()
        {
            // Removes every row of the UrgencyCode table; it is usually paired with
            // InsertUrgencyCodes to replace the set.
            return _db.ExecuteAsync("DELETE FROM UrgencyCode");
        }


        /// <summary>
        /// Tries to set one lock flag on an activity row and returns true when the caller may
        /// proceed. A Gui lock is refused while Sync holds the row, and the reverse. Taking a lock
        /// the caller already holds succeeds again, because only the other flag is checked.
        /// </summary>
        public async Task<bool> TakeLockByScheduledActivity(int scheduledActivityId, int? localScheduledActivityId, LockRequest type)
        {
            // This throw comes before the try, so it reaches the caller instead of being logged; a
            // single request must name exactly one owner.
            if (type == LockRequest.All) throw new InvalidDataException("Invalid lock parameter");

            var result = false;
            try
            {
                await _db.RunInTransactionAsync(c =>
                {
                    var sql = "";
                    DB_ScheduledActivity dbScheduled = null;

                    // The local id is preferred. The server id is used when no local id is given
                    // or when the local id matches no row. Example: local 5 finds nothing, so the
                    // row with ScheduledActivityId 12 is locked instead.
                    if (localScheduledActivityId.HasValue)
                    {
                        sql = $"SELECT * FROM ScheduledActivity WHERE LocalScheduledActivityId = ?";
                        dbScheduled = c.Query<DB_ScheduledActivity>(sql, localScheduledActivityId.Value).FirstOrDefault();
                    }
                    if (dbScheduled == null)
                    {
                        sql = $"SELECT * FROM ScheduledActivity WHERE ScheduledActivityId = ?";
                        dbScheduled = c.Query<DB_ScheduledActivity>(sql, scheduledActivityId).FirstOrDefault();
                    }

                    if (dbScheduled != null)
                    {
                        if (type == LockRequest.Gui && !dbScheduled.LockedBySync)
                        {
                            dbScheduled.LockedByGui = true;
                            c.Update(dbScheduled);
                            result = true;
                        }

                        if (type == LockRequest.Sync && !dbScheduled.LockedByGui)
                        {
                            dbScheduled.LockedBySync = true;
                            c.Update(dbScheduled);
                            result = true;
                        }
                    }
                    else
                    {
                        // A missing activity counts as success: there is no row to contend for, so
                        // the caller is not blocked.
                        result = true;
                    }
                });
            }
            catch (SQLiteException ex)
            {
                string extra;
                if (localScheduledActivityId.HasValue)
                    extra = $"Can not take lock for scheduled activity. LocalScheduledActivityId =  {localScheduledActivityId.Value}";
                else
                    extra = $"Can not take lock for scheduled activity. ScheduledActivityId = {scheduledActivityId}";
                Logger.Logger.Default.Log(extra, ex);
                return false;
            }
            catch (Exception ex)
            {
                string extra;
                if (localScheduledActivityId.HasValue)
                    extra = $"Can not take lock for scheduled activity. LocalScheduledActivityId =  {localScheduledActivityId.Value}";
                else
                    extra = $"Can not take lock for scheduled activity. ScheduledActivityId = {scheduledActivityId}";
                Logger.Logger.Default.Log(extra, ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Clears the requested flags on one activity. Errors are logged and never rethrown, so
        /// callers cannot tell whether the release happened.
        /// </summary>
        public async Task ReleaseLockByScheduledActivity(int scheduledActivityId, int? localScheduledActivityId, LockRequest type)
        {
            try
            {
                await _db.RunInTransactionAsync(c =>
                {
                    var sql = "";
                    DB_ScheduledActivity dbScheduled = null;

                    if (localScheduledActivityId.HasValue)
                    {
                        sql = $"SELECT * FROM ScheduledActivity WHERE LocalScheduledActivityId = ?";
                        dbScheduled = c.Query<DB_ScheduledActivity>(sql, localScheduledActivityId.Value).FirstOrDefault();
                    }
                    if (dbScheduled == null)
                    {
                        sql = $"SELECT * FROM ScheduledActivity WHERE ScheduledActivityId = ?";
                        dbScheduled = c.Query<DB_ScheduledActivity>(sql, scheduledActivityId).FirstOrDefault();
                    }

                    // Throwing inside the transaction aborts it before any update; the exception
                    // is then caught and logged below.
                    if (dbScheduled == null)
                    {
                        throw new InvalidDataException("Activity not found");
                    }

                    // HasFlag lets one call clear both flags when the value carries both bits.
                    if (type.HasFlag(LockRequest.Gui))
                    {
                        dbScheduled.LockedByGui = false;
                    }
                    if (type.HasFlag(LockRequest.Sync))
                    {
                        dbScheduled.LockedBySync = false;
                    }
                    c.Update(dbScheduled);
                });
            }
            catch (SQLiteException ex)
            {
                Logger.Logger.Default.Log("Db is currently locked", ex);
            }
            catch (InvalidDataException ex)
            {
                Logger.Logger.Default.Log("Invalid data exception", ex);
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log("Generic exception", ex);
            }
        }

        /// <summary>
        /// Clears lock flags on every activity row, by default for both owners. Clearing all flags
        /// this way undoes any locks left set on the rows.
        /// </summary>
        public async Task ReleaseLocks(LockRequest type = LockRequest.All)
        {
            try
            {
                await _db.RunInTransactionAsync(c =>
                {
                    if (type.HasFlag(LockRequest.Gui))
                    {
                        // WHERE 1=1 matches every row, so each activity's flag is reset regardless
                        // of its state.
                        var sql = $"UPDATE ScheduledActivity SET LockedByGui = 0 WHERE 1=1";
                        c.Execute(sql);
                    }
                    if (type.HasFlag(LockRequest.Sync))
                    {
                        var sql = $"UPDATE ScheduledActivity SET LockedBySync = 0 WHERE 1=1";
                        c.Execute(sql);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log("Exception during release locks", ex);
            }
        }


        /// <summary>
        /// Builds a one-level tree. With an id, the root is that non-removed category and its
        /// direct children are loaded. Without an id, the top-level entries are loaded under an
        /// empty root. A missing or removed category gives an empty root with an empty child list.
        /// </summary>
        public async Task<CategoryNode> GetCategoryTreeById(int? categoryId = null)
        {
            CategoryNode rootNode = null;

            if (categoryId.HasValue)
            {
                var command = _db.Table<DB_Category>().Where(c => (c.CategoryId == categoryId.Value) && (!c.Removed));

                DB_Category rootCategory = await command.FirstOrDefaultAsync();

                if (rootCategory == null)
                    return new CategoryNode() { ChildNodes = new List<CategoryNode>() };

                rootNode = new CategoryNode()
                {
                    CategoryId = rootCategory.CategoryId,
                    Description = rootCategory.Description,
                };
            }

            // rootNode is still null when no id was given; GetDirectChildNodes reads null as "top
            // level".
            var childCategories = await GetDirectChildNodes(rootNode);

            // The placeholder root is created only after the query, so the null parent above keeps
            // its meaning.
            if (!categoryId.HasValue)
                rootNode = new CategoryNode();

            rootNode.ChildNodes = childCategories;
            // Only the children feed the filter; the root's own CategoryId is not added.
            SetQrCodeFilter(childCategories);

            return rootNode;
        }


        /// <summary>
        /// Wraps one ride as a leaf node. A missing ride gives an empty node rather than null.
        /// </summary>
        public async Task<CategoryNode> GetAssetTreeById(int nodeId)
        {
            var ride = await _db.Table<DB_Ride>().Where(c => c.RideId == nodeId).FirstOrDefaultAsync();
            if (ride == null)
                return new CategoryNode() { ChildNodes = new List<CategoryNode>() };

            return new CategoryNode()
            {
                RideId = ride.RideId,
                Description = ride.Name,
                ChildNodes = new List<CategoryNode>()
            };
        }


        /// <summary>
        /// Builds the filter from a single ride node. For an unknown ride the node carries no ids,
        /// so the filter is built from empty lists.
        /// </summary>
        public async Task SetQrCodeByAssetId(int rideId)
        {
            var node = await GetAssetTreeById(rideId);

            if (node == null) return;
            SetQrCodeFilter(node);
        }


        /// <summary>
        /// Builds the full subtree under a non-removed category and turns it into the QR filter. A
        /// null, unknown or removed id returns without changing the filter.
        /// </summary>
        public async Task SetQrCodeByCategoryId(int? categoryId = null)
        {
            if (!categoryId.HasValue) return;

            var category = await _db.Table<DB_Category>().Where(c => (c.CategoryId == categoryId.Value) && (!c.Removed)).FirstOrDefaultAsync();
            if (category == null) return;

            CategoryNode node = new CategoryNode()
            {
                CategoryId = category.CategoryId,
                Description = category.Description,
                ChildNodes = new List<CategoryNode>()
            };

            var categoryNodes = await GetFullCategoryNodesById(categoryId.Value);
            // When the subtree is empty, the node keeps its own empty list, so GetFilters never
            // meets a null ChildNodes.
            if (categoryNodes.Any())
            {
                node.ChildNodes = categoryNodes;
            }
            SetQrCodeFilter(node);
        }


        /// <summary>
        /// Wraps the single node so that one recursive walk serves both overloads.
        /// </summary>
        public static void SetQrCodeFilter(CategoryNode node)
        {
            SetQrCodeFilter(new List<CategoryNode> { node });
        }


        public static void SetQrCodeFilter(List<CategoryNode> nodes)
        {
            // With no active QR entity there is nothing to narrow, and the existing filter is left
            // untouched.
            if (QrCodeHelper.CurrentQrCode.EntityCodeType == QrCodeEntityType.None) return;

            var rideIds = new List<int>();
            var rideDescriptions = new List<string>();
            var categoryIds = new List<int>();
            // Every CategoryNode in the forest must have a non-null ChildNodes, or the recursion
            // throws.
            GetFilters(nodes, ref rideIds, ref rideDescriptions, ref categoryIds);
            QrCodeHelper.CurrentQrCode.Filter = QrCodeFilter.Build(rideIds, rideDescriptions, categoryIds);
        }


        /// <summary>
        /// Walks depth first. Every category id and every ride id is collected, with each ride's
        /// description added at the same index as its id. A node carrying both ids is counted in
        /// both lists.
        /// </summary>
        private static void GetFilters(List<CategoryNode> nodes, ref List<int> rideIds, ref List<string> rideDescriptions, ref List<int> categoryIds)
        {
            foreach (CategoryNode node in nodes)
            {
                if (node.CategoryId.HasValue)
                {
                    categoryIds.Add(node.CategoryId.Value);
                }
                if (node.RideId.HasValue)
                {
                    rideIds.Add(node.RideId.Value);
                    rideDescriptions.Add(node.Description);
                }
                GetFilters(node.ChildNodes, ref rideIds, ref rideDescriptions, ref categoryIds);
            }
        }


        /// <summary>
        /// Returns one level of children, with categories sorted by description first and rides
        /// sorted by name after them. A non-null parent must carry a CategoryId, because its Value
        /// is read. Which rows qualify depends on the current QR entity type.
        /// </summary>
        async Task<List<CategoryNode>> GetDirectChildNodes(CategoryNode parent)
        {
            var qrCode = QrCodeHelper.CurrentQrCode;
            var categoryNodes = new List<CategoryNode>();

            List<DB_Category> categories;
            List<DB_Ride> rides;
            if (qrCode.EntityCodeType == QrCodeEntityType.Category)
            {
                // At the top level of a category QR, the scanned category itself takes the place
                // of the root categories, and the rides filed directly under it appear beside it.
                if (parent == null)
                {
                    categories = await _db.Table<DB_Category>().Where(c => (c.CategoryId == qrCode.EntityId) && (!c.Removed)).ToListAsync();
                }
                else
                {
                    categories = await _db.Table<DB_Category>().Where(c => (c.RootCategoryId == parent.CategoryId.Value) && (!c.Removed)).ToListAsync();
                }

                if (parent == null)
                {
                    rides = await _db.Table<DB_Ride>().Where(c => (c.RootCategoryId == qrCode.EntityId)).ToListAsync();
                }
                else
                {
                    rides = await _db.Table<DB_Ride>().Where(c => (c.RootCategoryId == parent.CategoryId.Value)).ToListAsync();
                }
            }
            else if (qrCode.EntityCodeType == QrCodeEntityType.Ride)
            {
                // A ride QR always yields just that ride, whatever the parent, and never any
                // categories.
                categories = new List<DB_Category>();
                rides = await _db.Table<DB_Ride>().Where(c => (c.RideId == qrCode.EntityId)).ToListAsync();
            }
            else
            {
                // For no QR entity and for any other type, the top level lists only non-removed
                // root categories; rides appear only beneath a category.
                if (parent == null)
                {
                    categories = await _db.Table<DB_Category>().Where(c => (c.RootCategoryId == null) && (!c.Removed)).ToListAsync();
                }
                else
                {
                    categories = await _db.Table<DB_Category>().Where(c => (c.RootCategoryId == parent.CategoryId.Value) && (!c.Removed)).ToListAsync();
                }

                if (parent == null)
                {
                    rides = new List<DB_Ride>();
                }
                else
                {
                    rides = await _db.Table<DB_Ride>().Where(c => (c.RootCategoryId == parent.CategoryId.Value)).ToListAsync();
                }
            }

            foreach (var c in categories.OrderBy(o => o.Description))
            {
                // At the top level of a category QR, any category other than the scanned one is
                // skipped.
                if ((parent == null) && (qrCode.EntityCodeType == QrCodeEntityType.Category) && (qrCode.EntityId != c.CategoryId))
                {
                    continue;
                }

                var childNode = new CategoryNode(parent)
                {
                    CategoryId = c.CategoryId,
                    Description = c.Description,
                    ChildNodes = new List<CategoryNode>()
                };

                categoryNodes.Add(childNode);
            }

            foreach (var r in rides.OrderBy(o => o.Name))
            {
                if ((qrCode.EntityCodeType == QrCodeEntityType.Ride) && (qrCode.EntityId != r.RideId))
                {
                    continue;
                }

                var childNode = new CategoryNode(parent)
                {
                    RideId = r.RideId,
                    Description = r.Name,
                    ChildNodes = new List<CategoryNode>()
                };

                categoryNodes.Add(childNode);
            }

            return categoryNodes;
        }


        /// <summary>
        /// Loads all categories and rides into memory and builds the complete subtree under
        /// categoryId. Nodes that match the QR entity anywhere below are also appended to the
        /// returned top-level list by GetChildNodes. Removed categories are skipped, but rides are
        /// not filtered on any removal flag.
        /// </summary>
        async Task<List<CategoryNode>> GetFullCategoryNodesById(int categoryId)
        {
            List<DB_Category> dbCategories = await _db.Table<DB_Category>().ToListAsync();
            List<DB_Ride> dbRides = await _db.Table<DB_Ride>().ToListAsync();
            // This list is passed on as the spare-part lookup that GetChildNodes consults for
            // SparePart QR codes.
            List<DB_Ride_SparePart> dbSparePart = new List<DB_Ride_SparePart>();

            var rootNode = new CategoryNode()
            {
                ChildNodes = new List<CategoryNode>()
            };

            // category children
            foreach (var childCategory in dbCategories.Where(c => (c.RootCategoryId == categoryId) && (!c.Removed)))
            {
                CategoryNode childcategoryNode = new CategoryNode
                {
                    CategoryId = childCategory.CategoryId,
                    Description = childCategory.Description
                };
                // The whole subtree is built before the QR test, so the deeper matches it finds
                // are already appended to rootNode.
                childcategoryNode.ChildNodes = GetChildNodes(childcategoryNode, dbCategories, dbRides, rootNode, dbSparePart);

                QrCodeEntity qrCodeEntity = QrCodeHelper.CurrentQrCode;
                // When a QR entity is set, only a direct child that is the scanned category is
                // kept at this level.
                if (qrCodeEntity.EntityCodeType != QrCodeEntityType.None)
                {
                    if (qrCodeEntity.EntityCodeType != QrCodeEntityType.Category)
                        continue;

                    if (qrCodeEntity.EntityId != childcategoryNode.CategoryId)
                        continue;
                }

                rootNode.ChildNodes.Add(childcategoryNode);
            }

            // category items
            List<CategoryNode> nodes = GetChildNodes(new CategoryNode() { CategoryId = categoryId }, dbCategories, dbRides, rootNode, dbSparePart);
            if (nodes.Any())
            {
                rootNode.ChildNodes.AddRange(nodes);
            }

            return rootNode.ChildNodes;
        }


        /// <summary>
        /// Recursively builds a parent's subtree from preloaded lists. rootNode is shared across
        /// the whole recursion: nodes matching the QR entity are moved up into it instead of
        /// staying in place. Example: with QR category 7 nested as 1 → 3 → 7, building 3 appends 7
        /// to rootNode rather than to 3's children.
        /// </summary>
        List<CategoryNode> GetChildNodes(CategoryNode parent, List<DB_Category> allCategories, List<DB_Ride> allRides, CategoryNode rootNode, List<DB_Ride_SparePart> sp)
        {
            var qrCode = QrCodeHelper.CurrentQrCode;
            var categoryNodes = new List<CategoryNode>();

            // category children
            foreach (var childCategory in allCategories.Where(c => (c.RootCategoryId == parent.CategoryId) && (!c.Removed)).ToList())
            {
                CategoryNode childcategoryNode = new CategoryNode(parent)
                {
                    CategoryId = childCategory.CategoryId,
                    Description = childCategory.Description
                };
                childcategoryNode.ChildNodes = GetChildNodes(childcategoryNode, allCategories, allRides, rootNode, sp);

                // A matched category is hoisted with its full subtree and left out of its parent's
                // list.
                if ((qrCode.EntityCodeType == QrCodeEntityType.Category) && (qrCode.EntityId == childcategoryNode.CategoryId))
                {
                    rootNode.ChildNodes.Add(childcategoryNode);
                    continue;
                }

                // For Ride and SparePart QR types, categories are not kept in the nested list at
                // all.
                if ((qrCode.EntityCodeType == QrCodeEntityType.None) || (qrCode.EntityCodeType == QrCodeEntityType.Category))
                {
                    categoryNodes.Add(childcategoryNode);
                }
            }

            // category items
            foreach (var childRide in allRides.Where(r => r.RootCategoryId == parent.CategoryId).ToList())
            {
                CategoryNode node = new CategoryNode(parent)
                {
                    RideId = childRide.RideId,
                    Description = childRide.Name,
                    ChildNodes = new List<CategoryNode>()
                };

                // A matched ride is hoisted in the same way as a matched category.
                if ((qrCode.EntityCodeType == QrCodeEntityType.Ride) && (qrCode.EntityId == node.RideId))
                {
                    rootNode.ChildNodes.Add(node);
                    continue;
                }

                if ((qrCode.EntityCodeType == QrCodeEntityType.None) || (qrCode.EntityCodeType == QrCodeEntityType.Category))
                {
                    categoryNodes.Add(node);

                }
                else if (qrCode.EntityCodeType == QrCodeEntityType.SparePart)
                {
                    // For a spare-part QR, a ride is hoisted when one of its spare-part rows has
                    // the scanned id. The node is added once per matching row.
                    foreach (var s in sp.Where(x => x.RideId.Equals(node.RideId.Value)).ToList())
                    {
                        if (s.SparePartId == qrCode.EntityId)
                        {
                            rootNode.ChildNodes.Add(node);
                        }
                    }
                }
            }

            return categoryNodes;
        }
    }
}
