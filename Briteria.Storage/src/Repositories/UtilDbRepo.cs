/*
 * Stores key/value settings as DB_Prop rows, builds category and ride trees for a scanned QR code,
 * and keeps GUI and sync lock flags on ScheduledActivity rows. The property readers fall back to a
 * caller default or a fixed value when a row or its value is missing. The tree builders read the
 * Category, Ride and Ride_SparePart tables and shape their result by the shared
 * QrCodeHelper.CurrentQrCode. With no code they return the plain hierarchy; otherwise they keep or
 * lift out only the matching nodes, and some paths write a filter of the collected ids back onto
 * that same shared object. The lock methods work inside transactions, so a GUI lock and a sync
 * lock on one activity exclude each other, and they log failures instead of throwing them.
 */
using Briteria.Storage.Repositories;
using Briteria.Storage.Entities;
using System.Linq;
using System.Collections.Generic;
using SQLite;
using System;
using Briteria.Logger;

namespace Briteria.Storage.Repositories
{
    /// <summary>
    /// Repository over DB_Prop; the tree and lock methods query other tables straight through the
    /// inherited _db connection.
    /// </summary>
    public class UtilDbRepo : DbRepo<DB_Prop>
    {

        public UtilDbRepo(SQLiteConnection db) : base(db) { }

        /// <summary>
        /// Returns the integer stored under propId. A missing row and a row whose Vint is null both
        /// give defaultValue, so the caller cannot tell them apart.
        /// </summary>
        public int GetProp(string propId, int defaultValue)
        {
            DB_Prop entity = null;
            entity = Get(p => p.PropId == propId);
            if (entity == null)
                return defaultValue;
            return entity.Vint ?? defaultValue;
        }

        /// <summary>
        /// String twin of the integer overload. A row saved only through the integer SetProp has a
        /// null Vstring, so it also yields defaultValue.
        /// </summary>
        public string GetProp(string propId, string defaultValue)
        {
            DB_Prop entity = null;
            entity = Get(p => p.PropId == propId);
            if (entity == null)
                return defaultValue;
            return entity.Vstring ?? defaultValue;
        }

        /// <summary>
        /// Only a stored Vint of exactly 1 counts as initialized. A missing row, a null Vint or any
        /// other number gives false.
        /// </summary>
        public bool IsDbInitialized()
        {
            DB_Prop prop = Get(p => p.PropId == "dbinitialized");
            if (prop == null)
                return false;
            return prop.Vint == 1;
        }

        /// <summary>
        /// Missing row or null Vint both read as state 0, so 0 is also the state of a database
        /// never marked.
        /// </summary>
        public int GetDataMigrationState()
        {
            DB_Prop prop = Get(p => p.PropId == "datamigrationstate");
            if (prop == null)
                return 0;
            return prop.Vint ?? 0;
        }

        /// <summary>
        /// An absent row gives string.Empty, but a row that exists with a null Vstring returns
        /// null.
        /// </summary>
        public string GetDbVersion()
        {
            DB_Prop prop = Get(p => p.PropId == "dbversion");
            return prop != null ? prop.Vstring : string.Empty;
        }
        #region Common

        /// <summary>
        /// Builds a row with only Vint set and leaves Vstring at its default. The true flag is
        /// passed through to the base Insert unchanged.
        /// </summary>
        public void SetProp(string propId, int value)
        {
            Insert(new DB_Prop() { PropId = propId, Vint = value }, true);
        }

        public void SetProp(string propId, string value)
        {
            Insert(new DB_Prop() { PropId = propId, Vstring = value }, true);
        }

        /// <summary>
        /// Writes the value 1 that IsDbInitialized tests for under the same "dbinitialized" key.
        /// </summary>
        public void SetDbInitialized()
        {
            Insert(new DB_Prop() { PropId = "dbinitialized", Vint = 1 }, true);
        }

        public void SetDataMigrationState(int v)
        {
            Insert(new DB_Prop() { PropId = "datamigrationstate", Vint = v }, true);
        }

        public void SetDbVersion(string version)
        {
            Insert(new DB_Prop() { PropId = "dbversion", Vstring = version }, true);
        }

        #endregion

        #region OperaMobile

        /// <summary>
        /// Returns rides that have at least one Ride_SparePart link matching the current QR entity
        /// id.
        /// </summary>
        public List<DB_Ride> GetRideWithSpareParts(bool useRideId)
        {
            // The flag only chooses between two fixed column names, and the id itself is bound
            // through the ? parameter. For example, useRideId false with EntityId 12 returns every
            // ride linked to spare part 12.
            string query = " SELECT r.*" +
                " FROM Ride AS r" +
                " WHERE EXISTS (" +
                "      SELECT * " +
                "       FROM Ride_SparePart AS s " +
                "       WHERE r.RideId = s.RideId " +
                "           AND " + (useRideId ? "s.RideId" : "s.SparePartId") + " = ?)";
            var ds = _db.Query<DB_Ride>(query, QrCodeHelper.CurrentQrCode.EntityId);
            return ds;
        }

        /// <summary>
        /// With an id, the tree starts at that non-removed category; without one, it starts at an
        /// unnamed root. Only direct children are loaded, each with an empty ChildNodes list.
        /// </summary>
        public rides.protocol.CategoryNode GetCategoryTreeById(int? categoryId = null)
        {
            rides.protocol.CategoryNode rootNode = null;
            if (categoryId.HasValue)
            {
                var rootCat = _db.Table<DB_Category>().FirstOrDefault(c => c.CategoryId == categoryId.Value && !c.Removed);
                // Unknown or removed category: an empty node comes back early, and SetQrCodeFilter
                // is not called, so any previous filter stays on the shared QR object.
                if(rootCat == null)
                    return new rides.protocol.CategoryNode() { ChildNodes = new List<rides.protocol.CategoryNode>() };
                rootNode = new rides.protocol.CategoryNode();
                rootNode.CategoryId = rootCat.CategoryId;
                rootNode.Description = rootCat.Description;
            }

            // Runs before rootNode exists in the no-id case, so GetDirectChildNodes receives null
            // and takes its top-level branch.
            List<rides.protocol.CategoryNode> childNodes = GetDirectChildNodes(rootNode);

            if (!categoryId.HasValue)
                rootNode = new rides.protocol.CategoryNode();
            rootNode.ChildNodes = childNodes;
            // Recomputes the shared QR filter from this one level of nodes only.
            SetQrCodeFilter(childNodes);
            return rootNode;
        }

        /// <summary>
        /// Returns one level of nodes, categories first ordered by Description, then rides ordered
        /// by Name. A non-null parent must carry a CategoryId, or reading .Value throws.
        /// </summary>
        private List<rides.protocol.CategoryNode> GetDirectChildNodes(rides.protocol.CategoryNode parent)
        {
            var qrCode = QrCodeHelper.CurrentQrCode;
            var nodes = new List<rides.protocol.CategoryNode>();

            List<DB_Category> allc;
            List<DB_Ride> allr;

            // Category code with no parent: the top level is the scanned category itself, plus the
            // rides filed directly under it.
            if (qrCode.EntityCodeType == QrCodeEntityType.Category)
            {
                allc = parent != null ?
                    _db.Table<DB_Category>().Where(c => c.RootCategoryId == parent.CategoryId.Value && !c.Removed).ToList() :
                    _db.Table<DB_Category>().Where(c => c.CategoryId == qrCode.EntityId && !c.Removed).ToList();
                allr = parent != null ?
                    _db.Table<DB_Ride>().Where(c => c.RootCategoryId == parent.CategoryId.Value).ToList() :
                    _db.Table<DB_Ride>().Where(c => c.RootCategoryId == qrCode.EntityId).ToList();
            }
            else if (qrCode.EntityCodeType == QrCodeEntityType.Ride)
            {
                allc = new List<DB_Category>(); //non è necessario estrarle, non è possibile selezionarle
                // Ride code: whatever the parent is, the only candidate is the scanned ride.
                allr = _db.Table<DB_Ride>().Where(c => c.RideId == qrCode.EntityId).ToList();
            }
            else
            {
                // No code, or any other code type: top-level categories are those with no
                // RootCategoryId, and rides appear only under a parent.
                allc = parent != null ?
                    _db.Table<DB_Category>().Where(c => c.RootCategoryId == parent.CategoryId.Value && !c.Removed).ToList() :
                    _db.Table<DB_Category>().Where(c => c.RootCategoryId == null && !c.Removed).ToList();

                allr = parent != null ?
                    _db.Table<DB_Ride>().Where(c => c.RootCategoryId == parent.CategoryId.Value).ToList() :
                    new List<DB_Ride>();
            }


            foreach (var x in allc.OrderBy(o => o.Description))
            {
                // Keeps only the scanned category at the top level when a Category code is active.
                if (parent == null && qrCode.EntityCodeType == QrCodeEntityType.Category && qrCode.EntityId != x.CategoryId)
                    continue;
                rides.protocol.CategoryNode n = new rides.protocol.CategoryNode(parent);
                n.CategoryId = x.CategoryId;
                n.Description = x.Description;
                n.ChildNodes = new List<rides.protocol.CategoryNode>();
                nodes.Add(n);
            }


            foreach (var x in allr.OrderBy(o => o.Name))
            {
                // With a Ride code, any ride other than the scanned one is dropped.
                if (qrCode.EntityCodeType == QrCodeEntityType.Ride && qrCode.EntityId != x.RideId)
                    continue;
                
                rides.protocol.CategoryNode n = new rides.protocol.CategoryNode(parent);
                n.RideId = x.RideId;
                n.Description = x.Name;
                n.ChildNodes = new List<rides.protocol.CategoryNode>();
                nodes.Add(n);

            }
            return nodes;
        }

        /// <summary>
        /// Returns the subtree under categoryId, built in memory from full copies of the three
        /// tables. In QR modes it also collects matches found at any depth.
        /// </summary>
        public List<rides.protocol.CategoryNode> GetFullCategoryNodesById(int categoryId)
        {
            //estraggo tutte le categorie 
            List<DB_Category> allCategories = _db.Table<DB_Category>().ToList();
            List<DB_Ride> allRides = _db.Table<DB_Ride>().ToList();

            // Ride-to-spare-part links, needed by GetChildNodes to match a SparePart code.
            List<DB_Ride_SparePart> sp = _db.Table<DB_Ride_SparePart>().ToList();

            rides.protocol.CategoryNode rootNode = new rides.protocol.CategoryNode();
            rootNode.ChildNodes = new List<rides.protocol.CategoryNode>();

            //estraggo tutte le categorie figlio
            foreach (var cat in allCategories.Where(c => c.RootCategoryId == categoryId && !c.Removed))
            {
                rides.protocol.CategoryNode n = new rides.protocol.CategoryNode();
                n.CategoryId = cat.CategoryId;
                n.Description = cat.Description;
                // The whole subtree is built before the QR check, because that recursion lifts
                // matches into rootNode even when n itself is skipped below.
                n.ChildNodes = GetChildNodes(n, allCategories, allRides, rootNode, sp);

                var qrCode = QrCodeHelper.CurrentQrCode;
                // Under any active code, only a category equal to a scanned category id is kept.
                // Ride and spare-part matches reach the result only through the lifting inside
                // GetChildNodes.
                if(qrCode.EntityCodeType != QrCodeEntityType.None)
                {
                    if (qrCode.EntityCodeType != QrCodeEntityType.Category)
                        continue;
                    else
                    {
                        if (!(qrCode.EntityId == n.CategoryId.Value))
                            continue;
                    }
                }
                
                rootNode.ChildNodes.Add(n);
            }

            // A bare node holding only the id makes GetChildNodes collect what is filed directly
            // under categoryId, rides included.
            var c1 = new rides.protocol.CategoryNode() { CategoryId = categoryId };
            var fn = GetChildNodes(c1, allCategories, allRides, rootNode, sp);
            // Unlike GetCategoryTree, this result is not sorted and does not update the shared QR
            // filter.
            if (fn.Any())
                rootNode.ChildNodes.AddRange(fn);
            return rootNode.ChildNodes;
        }



        /// <summary>
        /// Builds the full tree from the top-level categories. Under a QR code, the root's children
        /// become the matching nodes found at any depth.
        /// </summary>
        public rides.protocol.CategoryNode GetCategoryTree()
        {
            List<DB_Category> allCategories = _db.Table<DB_Category>().ToList();
            List<DB_Ride> allRides = _db.Table<DB_Ride>().ToList();
            List<DB_Ride_SparePart> sp = _db.Table<DB_Ride_SparePart>().ToList();

            // Sorting in place before the walk gives children in name order, because GetChildNodes
            // keeps list order when it filters. A null Description or Name throws here.
            allCategories.Sort((p, q) => { return p.Description.CompareTo(q.Description); });
            allRides.Sort((p, q) => { return p.Name.CompareTo(q.Name); });

            rides.protocol.CategoryNode rootNode = new rides.protocol.CategoryNode();
            rootNode.ChildNodes = new List<rides.protocol.CategoryNode>();

            //estraggo tutte le categorie root
            foreach (var cat in allCategories.Where(c => (c.RootCategoryId == null && !c.Removed)))
            {
                rides.protocol.CategoryNode n = new rides.protocol.CategoryNode();
                n.CategoryId = cat.CategoryId;
                n.Description = cat.Description;
                n.ChildNodes = GetChildNodes(n, allCategories, allRides, rootNode, sp);


                // Example with a Ride code for ride 7: every top-level category is skipped here.
                // The walk inside GetChildNodes still adds ride 7's node directly to rootNode, so
                // it becomes the only child.
                var qrCode = QrCodeHelper.CurrentQrCode;
                if (qrCode.EntityCodeType != QrCodeEntityType.None)
                {
                    if (qrCode.EntityCodeType != QrCodeEntityType.Category)
                        continue;
                    else
                    {
                        if (!(qrCode.EntityId == n.CategoryId.Value))
                            continue;
                    }
                }

                rootNode.ChildNodes.Add(n);
            }

            // Records the ids and names of everything left in the tree on the shared QR object,
            // for later filtering.
            SetQrCodeFilter(rootNode.ChildNodes);

            return rootNode;
        }

        /// <summary>
        /// Returns a single ride node with no loaded children. For an unknown id it returns an
        /// empty node with an empty ChildNodes list.
        /// </summary>
        public rides.protocol.CategoryNode GetAssetTreeById(int nodeId)
        {
            var ride = _db.Table<DB_Ride>().FirstOrDefault(c => c.RideId == nodeId);
            if (ride == null)
                return new rides.protocol.CategoryNode() { ChildNodes = new List<rides.protocol.CategoryNode>() };
            return new rides.protocol.CategoryNode() { RideId = ride.RideId, Description = ride.Name };
        }

        /// <summary>
        /// Removed child categories do not count, while any ride filed under the category does,
        /// since rides are not checked for removal.
        /// </summary>
        public bool CategoryHasAnyChild(int cateogryId)
        {
            if (_db.Table<DB_Category>().Any(c => c.RootCategoryId == cateogryId && !c.Removed))
                return true;
            if (_db.Table<DB_Ride>().Any(r => r.RootCategoryId == cateogryId))
                return true;
            return false;
        }

        /// <summary>
        /// Recursive depth-first walk over the in-memory lists. RootCategoryId links must form a
        /// tree, because a cycle would recurse until the stack overflows. Matches for the current
        /// QR code are added straight to rootNode.ChildNodes rather than to the returned list.
        /// </summary>
        private List<rides.protocol.CategoryNode> GetChildNodes(rides.protocol.CategoryNode parent, List<DB_Category> allCategories, List<DB_Ride> allRides, rides.protocol.CategoryNode rootNode, List<DB_Ride_SparePart> sp)
        {
            var qrCode = QrCodeHelper.CurrentQrCode;
            List<rides.protocol.CategoryNode> list = new List<rides.protocol.CategoryNode>();
            foreach (var cat in allCategories.Where(c => (c.RootCategoryId == parent.CategoryId && !c.Removed)).ToList())
            {
                rides.protocol.CategoryNode n = new rides.protocol.CategoryNode(parent);
                n.CategoryId = cat.CategoryId;
                n.Description = cat.Description;
                // Recursion happens before any filtering, so matches deep inside a category are
                // found even when that category is not kept.
                n.ChildNodes = GetChildNodes(n, allCategories, allRides, rootNode, sp);

                // The scanned category is lifted to the top of the tree, still linked to its
                // parent, and left out of its parent's list.
                if (qrCode.EntityCodeType == QrCodeEntityType.Category && qrCode.EntityId == n.CategoryId.Value)
                {
                    rootNode.ChildNodes.Add(n);
                    continue;
                }
                // Under Ride and SparePart codes, categories are dropped from the list, yet their
                // lifted descendants survive.
                if(qrCode.EntityCodeType == QrCodeEntityType.None || qrCode.EntityCodeType == QrCodeEntityType.Category)
                {
                    list.Add(n);
                }
            }

            foreach (var ride in allRides.Where(c => (c.RootCategoryId == parent.CategoryId)).ToList())
            {
                rides.protocol.CategoryNode node = new rides.protocol.CategoryNode(parent);

                node.RideId = ride.RideId;
                node.Description = ride.Name;
                node.ChildNodes = new List<rides.protocol.CategoryNode>();

                if (qrCode.EntityCodeType == QrCodeEntityType.Ride && qrCode.EntityId == node.RideId.Value)
                {
                    rootNode.ChildNodes.Add(node);
                    continue;
                }

                if (qrCode.EntityCodeType == QrCodeEntityType.None || qrCode.EntityCodeType == QrCodeEntityType.Category)
                {
                    list.Add(node);
                }
                else if(qrCode.EntityCodeType == QrCodeEntityType.SparePart)
                {
                    // With a SparePart code, the ride is added to rootNode once for each link row
                    // naming the scanned spare part.
                    List<DB_Ride_SparePart> tmp = sp.Where(x => x.RideId.Equals(node.RideId.Value)).ToList();
                    foreach(DB_Ride_SparePart x in tmp)
                    {
                        if(x.SparePartId == qrCode.EntityId)
                            rootNode.ChildNodes.Add(node);
                    }
                    
                }
            }
            return list;
        }

        /// <summary>
        /// Does nothing when no code is active, so an earlier filter is left in place.
        /// </summary>
        public static void SetQrCodeFilter(List<rides.protocol.CategoryNode> nodes)
        {
            if (QrCodeHelper.CurrentQrCode.EntityCodeType == QrCodeEntityType.None)
                return;
            var rideIds = new List<int>();
            var rideDescriptions = new List<string>();
            var categoryIds = new List<int>();
            // The three lists are filled in a single depth-first pass. rideDescriptions stays
            // index-aligned with rideIds, so entry i names ride i.
            GetFilters(nodes, ref rideIds, ref rideDescriptions, ref categoryIds);
            QrCodeHelper.CurrentQrCode.Filter = QrCodeFilter.Build(rideIds, rideDescriptions, categoryIds);
        }

        /// <summary>
        /// Every node reached must have a non-null ChildNodes, because the recursive foreach would
        /// throw on null.
        /// </summary>
        private static void GetFilters(List<rides.protocol.CategoryNode> nodes, ref List<int> rideIds, ref List<string> rideDescriptions, ref List<int> categoryIds)
        {
            foreach (var node in nodes)
            {
                if (node.CategoryId.HasValue)
                    categoryIds.Add(node.CategoryId.Value);
                if (node.RideId.HasValue)
                {
                    rideIds.Add(node.RideId.Value);
                    rideDescriptions.Add(node.Description);
                }
                GetFilters(node.ChildNodes, ref rideIds, ref rideDescriptions, ref categoryIds);
            }
        }

        #endregion

        #region Data base lock management (OperaMobile specific)
        /// <summary>
        /// Returns true when the requested lock is held after the call, including when no activity
        /// exists. A GUI request on a row already locked by the GUI also succeeds.
        /// </summary>
        public bool TakeLockByScheduledActivity(int scheduledActivityId, int? localScheduledActivityId, LockRequest type)
        {
            // Thrown before the try block, so this exception reaches the caller instead of being
            // logged.
            if (type == LockRequest.All)
                throw new System.IO.InvalidDataException("Invalid lock parameter");
            bool retValue = false;
            try
            {
                _db.RunInTransaction(() =>
                {
                    string queryString;
                    DB_ScheduledActivity entity = null;
                    // The local id takes priority, and the server-side ScheduledActivityId is the
                    // fallback when it is null or matches nothing.
                    if (localScheduledActivityId != null)
                    {
                        queryString = "SELECT * FROM ScheduledActivity WHERE LocalScheduledActivityId = ?";
                        entity = _db.Query<DB_ScheduledActivity>(queryString, localScheduledActivityId.Value).FirstOrDefault();
                    }
                    if (entity == null)
                    {
                        queryString = "SELECT * FROM ScheduledActivity WHERE ScheduledActivityId = ?";
                        entity = _db.Query<DB_ScheduledActivity>(queryString, scheduledActivityId).FirstOrDefault();
                    }
                    if (entity != null)
                    {
                        // Each side may lock only while the other side's flag is clear. This
                        // shared check is what keeps a GUI lock and a sync lock from overlapping.
                        if (type == LockRequest.Gui && !(entity.LockedBySync))
                        {
                            entity.LockedByGui = true;
                            _db.Update(entity);
                            retValue = true;
                        }
                        if (type == LockRequest.Sync && !(entity.LockedByGui))
                        {
                            entity.LockedBySync = true;
                            _db.Update(entity);
                            retValue = true;
                            // This return only leaves the lambda, so RunInTransaction still
                            // commits.
                            return;
                        }
                    }
                    else
                    {
                        //non ci sono attività, pertanto si può anche dire che la lock sia avvenuta
                        retValue = true;
                    }
                });
            }
            catch (SQLiteException ex)
            {
                // A database error rolls the transaction back and reports failure, and the message
                // names whichever id was used for the lookup.
                string msg = (localScheduledActivityId != null) ?
                    string.Format("Can not take lock for scheduled activity. LocalScheduledActivityId =  {0}", localScheduledActivityId.Value) :
                    string.Format("Can not take lock for scheduled activity. ScheduledActivityId = {0}", scheduledActivityId);
                Briteria.Logger.Logger.Default.Log(msg, ex);
                return false;
            }
            catch (Exception ex)
            {
                string msg = (localScheduledActivityId != null) ?
                    string.Format("Can not take lock for scheduled activity. LocalScheduledActivityId =  {0}", localScheduledActivityId.Value) :
                    string.Format("Can not take lock for scheduled activity. ScheduledActivityId = {0}", scheduledActivityId);
                Briteria.Logger.Logger.Default.Log(msg, ex);
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Rilascia i lock in base alla tipologia richiesta
        /// </summary>
        public void ReleaseLockByScheduledActivity(int scheduledActivityId, int? localScheduledActivityId, LockRequest type)
        {
            try
            {
                _db.RunInTransaction(() =>
                {
                    string queryString;
                    DB_ScheduledActivity entity = null;
                    if (localScheduledActivityId != null)
                    {
                        queryString = "SELECT * FROM ScheduledActivity WHERE LocalScheduledActivityId = ?";
                        entity = _db.Query<DB_ScheduledActivity>(queryString, localScheduledActivityId.Value).FirstOrDefault();
                    }
                    if (entity == null)
                    {
                        queryString = "SELECT * FROM ScheduledActivity WHERE ScheduledActivityId = ?";
                        entity = _db.Query<DB_ScheduledActivity>(queryString, scheduledActivityId).FirstOrDefault();
                    }

                    // Thrown inside the transaction so it rolls back, then caught and logged
                    // below, so a caller cannot tell that nothing was released.
                    if (entity == null)
                        throw new System.IO.InvalidDataException("Activity not found");

                    if (type.HasFlag(LockRequest.Gui))
                        entity.LockedByGui = false;

                    if (type.HasFlag(LockRequest.Sync))
                        entity.LockedBySync = false;

                    _db.Update(entity);
                });
            }
            catch (SQLiteException ex)
            {
                Briteria.Logger.Logger.Default.Log("Db is currently locked", ex);
            }
            catch (System.IO.InvalidDataException ex)
            {
                Briteria.Logger.Logger.Default.Log("Invalid data exception", ex);
            }
            catch (Exception ex)
            {
                Briteria.Logger.Logger.Default.Log("Generic exception", ex);
            }
        }

        /// <summary>
        /// Clears lock flags on every ScheduledActivity row at once, in a single transaction; with
        /// the default All, both flags are tested.
        /// </summary>
        public void ReleaseLocks(LockRequest type = LockRequest.All)
        {
            try
            {
                _db.RunInTransaction(() =>
                {
                    if (type.HasFlag(LockRequest.Gui))
                    {
                        // WHERE 1=1 matches every row, so no activity keeps a GUI lock.
                        string queryString = "UPDATE ScheduledActivity SET LockedByGui = 0 WHERE 1=1";
                        _db.Execute(queryString);
                    }
                    if (type.HasFlag(LockRequest.Sync))
                    {
                        string queryString = "UPDATE ScheduledActivity SET LockedBySync = 0 WHERE 1=1";
                        _db.Execute(queryString);
                    }
                });
            }
            catch (Exception ex)
            {
                // A failure rolls back both updates together and is only logged.
                Briteria.Logger.Logger.Default.Log("Exception during release locks", ex);
            }
        }

        #endregion
    }
}
