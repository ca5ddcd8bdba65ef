/*
 * Stores spare parts and their links to tools in the SparePart and SparePart_Tool tables, and
 * builds SparePartEx views that combine those links with attachment files, warehouse stock and
 * recorded tool usage. The write methods run each batch inside RunInTransactionAsync, so a batch
 * commits or rolls back as a whole. On the read side, GetSparePartAttachmentsForRide turns a
 * filter into at most two SQL queries, and GetSparePartList folds the flat result rows into one
 * object per spare part. The two activity methods call it once per pass over suggested tools, lay
 * the user's usage on top, then filter by name in memory. They differ only in which activity id
 * column they match.
 */
using Briteria.Logger;
using Briteria.Storage.Entities;
using Briteria.Storage.VirtualEntities;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Enums;
using rides.protocol;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Briteria.Storage.Repositories
{
	/// <summary>
	/// Repository for DB_SparePart rows. Every query goes through _db, the async connection passed
	/// to the base class.
	/// </summary>
	public class SparePartDbRepoAsync : DbRepoAsync<DB_SparePart>
	{
		public SparePartDbRepoAsync(SQLiteAsyncConnection db) : base(db) { }

        /// <summary>
        /// Upserts each spare part and refreshes its tool links in one transaction. A null or empty
        /// list returns at once without touching the database. Example: part 7 arrives with tools 3
        /// and 5. The code runs DELETE … ToolId in (3,5) and then inserts those two links again,
        /// while any stored link from part 7 to tool 9 is left in place.
        /// </summary>
        public Task InsertSpareParts(List<SparePart> spareParts)
        {
			if (spareParts == null || spareParts.Count == 0)
				return Task.CompletedTask;

			return _db.RunInTransactionAsync((c) =>
			{
				foreach (var sp in spareParts)
				{
					var dbsp = new DB_SparePart();
					dbsp.SparePartId = sp.SparePartId;
					dbsp.SP_TabRef = sp.SP_TabRef;
					dbsp.FileDataId = sp.FileDataId;
					dbsp.LastModify = sp.LastModify;
					dbsp.Version = sp.Version;

					// InsertOrReplace overwrites a stored row with the same primary key, so
					// sending a part again updates it instead of failing.
					c.InsertOrReplace(dbsp);

					// Cancella quelli da aggiornare
					var delQuery = $"DELETE FROM SparePart_Tool WHERE SparePartId = ? AND ToolId in ({string.Join(",", sp.Tools.Select(t => t.ToolId))})";
					// Only the links named in the incoming list are removed. This keeps the
					// following InsertAll from leaving a second copy of a link that was already
					// stored.
					c.Execute(delQuery, sp.SparePartId);
					// One link row is built for each incoming tool, and it carries the tool's
					// SP_NumInTab position.
					var spatools = new List<DB_SparePart_Tool>();
					foreach (var spt in sp.Tools)
					{
						var dbspt = new DB_SparePart_Tool();
						dbspt.SparePartId = sp.SparePartId;
						dbspt.ToolId = spt.ToolId;
						dbspt.SP_NumInTab = spt.SP_NumInTab;

						spatools.Add(dbspt);
					}

					// Inserisce sempre
					c.InsertAll(spatools, true);

				}

			});
		}

		/// <summary>
		/// Deletes each listed spare part and all its tool links in a single transaction. A null or
		/// empty list is a no-op.
		/// </summary>
		public Task DeleteSpareParts(List<int> sparePartIds)
		{
			if (sparePartIds == null || sparePartIds.Count == 0)
				return Task.CompletedTask;

			return _db.RunInTransactionAsync((c) =>
			{
				foreach (var sparePartId in sparePartIds)
				{
					var spco = new DB_SparePart();
					spco.SparePartId = sparePartId;
					c.Delete(spco);
					c.Execute("DELETE FROM SparePart_Tool WHERE SparePartId = ?", sparePartId);
				}
				
			});
		}

        /// <summary>
        /// Removes only the listed part–tool links. A spare part is dropped as well once it has no
        /// links left. Example: part 7 is linked to tools 3 and 5. Removing tool 3 keeps the part,
        /// and removing tool 5 later brings the count to 0, so the part is deleted.
        /// </summary>
        public Task DeleteSparePartTools(List<SparePartLite> spareparts)
        {
			if (spareparts == null || spareparts.Count == 0)
				return Task.CompletedTask;

			return _db.RunInTransactionAsync((c) =>
			{
				foreach (var sp in spareparts)
				{
					foreach (var t in sp.Tools)
					{
						c.Execute("DELETE FROM SparePart_Tool WHERE SparePartId = ? AND ToolId = ?", sp.SparePartId, t.ToolId);
					}

					// The check runs after this part's deletes, so the count already reflects the
					// links removed just above.
					RemoveIfSparePartReferenceIsEmpty(c, sp.SparePartId);

				}
			});
		}

        /// <summary>
        /// Uses the transaction's own connection c, so the COUNT sees the uncommitted deletes made
        /// earlier in the same transaction. The SparePart row is removed only when that count is 0.
        /// </summary>
        private void RemoveIfSparePartReferenceIsEmpty(SQLiteConnection c, int sparePartId)
		{
			var checkquery = " SELECT COUNT(*) " +
							 "  FROM SparePart_Tool" +
							 " WHERE SparePartId = ?";

			var count = c.ExecuteScalar<int>(checkquery, sparePartId);
            if (count > 0)
				return;

			c.Execute("DELETE FROM SparePart WHERE SparePartId = ?", sparePartId);

		}

		/// <summary>
		/// Returns the newest spare part–tool pair. Rows are ordered by LastModify, with ties
		/// broken by the highest SparePartId and then the highest ToolId. Because of the inner
		/// join, a part with no tool links is never returned.
		/// </summary>
		public async Task<SparePartJoinedLite> GetMaxLastModify()
		{
			var query = " SELECT s.LastModify, s.SparePartId, st.ToolId " +
						"  FROM SparePart as s " +
						" JOIN SparePart_Tool as st ON s.SparePartId = st.SparePartId " +
						" ORDER BY s.LastModify DESC, s.SparePartId DESC , st.ToolId DESC " +
						" LIMIT 1 ";

			try
			{
				var lastSparePart = (await _db.QueryAsync<SparePartJoinedLite>(query)).FirstOrDefault();
				if (lastSparePart != null)
					return lastSparePart;
				// An empty table and a failed query (below) both give SparePartJoinedLite.Empty,
				// so callers cannot tell them apart.
				return SparePartJoinedLite.Empty;
			}
			catch (Exception)
			{
                return SparePartJoinedLite.Empty;
            }
        }

        /// <summary>
        /// Builds the spare part list shown for a scheduled activity, in three stages. First it
        /// picks a base set: either the parts behind the tools suggested for the activity, or the
        /// full ride configuration. Second, unless the filter type is None, it attaches the user's
        /// recorded usage and can keep only used tools. Third, under NameFilter, it narrows the
        /// result by table reference and by item text.
        /// </summary>
        public async Task<List<SparePartEx>> GetSparePartAttachmentsForActivity(SparePartFilterToApply filter)
        {
			var spartMap = new Dictionary<string, SparePartEx>();
			// The suggested branch builds its set from Activity_Suggested_Tool instead of from the
			// whole ride.
			if (filter.SparePartFilterType.HasFlag(SparePartFilterType.SuggestedOnly))
			{
				// Returns one row for each suggested tool and each spare part that contains it and
				// is linked to the given ride. A tool shared by two parts yields two rows.
				var querySuggested = " SELECT sp.ToolId, s.SP_TabRef, a.QtyToUse " +
									 "  FROM Activity_Suggested_Tool as a" +
									 " JOIN SparePart_Tool as sp on sp.ToolId = a.ToolId" +
									 " JOIN Ride_SparePart as r on r.SparePartId = sp.SparePartId" +
									 " JOIN SparePart as s on s.SparePartId = sp.SparePartId" +
									 " WHERE a.ScheduledActivityId = ? and r.RideId = ?";

				var spares = new List<SparePartEx>();
				// Records tools already placed under a ride-specific part, so the generic pass
				// below does not list them a second time.
				var toolsAdded = new List<int>();
				if (filter.SparePartFilterType.HasFlag(SparePartFilterType.AssetOnly))
				{
					var suggestedTools = await _db.QueryAsync<SparePartToolSuggested>(querySuggested, filter.ScheduledActivityId, filter.RideId);
					// Groups the rows by table reference. Example: rows (1,"A"), (2,"A") and
					// (3,"B") give groups A:[1,2] and B:[3]. These become the filter "(SP_TabRef
					// like %A% AND ToolId IN (1,2)) OR (SP_TabRef like %B% AND ToolId IN (3))".
					var suggetedToolsGrouped = suggestedTools.GroupBy(g => g.SP_TabRef).ToArray();
					if (suggetedToolsGrouped.Any())
					{
						var stFilter = filter.Clone();
						// The type is narrowed to AssetOnly so that GetSparePartAttachmentsForRide
						// runs only its ride-specific query.
						stFilter.SparePartFilterType = SparePartFilterType.AssetOnly;
						stFilter.FilterGroups = new List<SparePartFilterGroup>();
						foreach (var item in suggetedToolsGrouped)
						{
							var group = new SparePartFilterGroup()
							{
								GroupName = item.Key,
								Tools = item.Select(s => s.ToolId).ToList()
							};
							stFilter.FilterGroups.Add(group);
						}

						var sptmp = await GetSparePartAttachmentsForRide(stFilter);
						foreach (var item in sptmp)
						{
							// The map is keyed by SP_TabRef, while GetSparePartList groups by
							// SparePartId. When two parts share a table reference, the first one
							// kept here is the one used.
							if (!spartMap.ContainsKey(item.SP_TabRef))
								spartMap.Add(item.SP_TabRef, item);
						}
					}

					// For each suggested group, a new SparePartEx is built that holds only the
					// suggested tools. The tool objects are shared with the loaded part rather
					// than copied.
					foreach (var g in suggetedToolsGrouped)
					{
						var spFound = g.Key;
						var sparePart = spartMap.ContainsKey(spFound) ? spartMap[spFound] : null;
						if (sparePart == null)
							continue;

						var sp = new SparePartEx()
						{
							SparePartId = sparePart.SparePartId,
							SP_TabRef = sparePart.SP_TabRef,
							FileDataId = sparePart.FileDataId,
							FileDownloaded = sparePart.FileDownloaded,
							Filename = sparePart.Filename,
							FileNotFoundLocal = sparePart.FileNotFoundLocal,
							FileNotFoundRemote = sparePart.FileNotFoundRemote,
							FilePath = sparePart.FilePath,
						};
						// In this pass a part is added even if none of its suggested tools was
						// found. The generic pass below adds a part only when it has at least one
						// tool.
						spares.Add(sp);

						foreach (var spt in g)
						{
							var tool = sparePart.Tools.FirstOrDefault(t => t.ToolId == spt.ToolId);
							if (tool == null)
								continue;

							sp.Tools.Add(tool);
							toolsAdded.Add(spt.ToolId);
						}
					}
				}

				// The generic pass runs the same suggested query with the ride parameter fixed at
				// 100000 instead of filter.RideId.
				if (filter.SparePartFilterType.HasFlag(SparePartFilterType.GenericOnly))
				{
					var suggestedTools = await _db.QueryAsync<SparePartToolSuggested>(querySuggested, filter.ScheduledActivityId, 100000);
					var suggetedToolsGrouped = suggestedTools.GroupBy(g => g.SP_TabRef).ToArray();
					if (suggetedToolsGrouped.Any())
					{
						var stFilter = filter.Clone();
						stFilter.FilterGroups = new List<SparePartFilterGroup>();
						foreach (var item in suggetedToolsGrouped)
						{
							var group = new SparePartFilterGroup()
							{
								GroupName = item.Key,
								Tools = item.Select(s => s.ToolId).ToList()
							};
							stFilter.FilterGroups.Add(group);
						}

						// The type is set to GenericOnly after the groups are built, so the ride
						// query runs only its GenericOnly branch.
						stFilter.SparePartFilterType = SparePartFilterType.GenericOnly;
						var sptmp = await GetSparePartAttachmentsForRide(stFilter);
						foreach (var item in sptmp)
						{
							// Entries from the asset pass are already in the map. If the same
							// table reference shows up here, the lookup below returns the
							// asset-pass part.
							if (!spartMap.ContainsKey(item.SP_TabRef))
								spartMap.Add(item.SP_TabRef, item);
						}
					}

					foreach (var g in suggetedToolsGrouped)
					{
						var spFound = g.Key;
						var sparePart = spartMap.ContainsKey(spFound) ? spartMap[spFound] : null;
						if (sparePart == null)
							continue;

						var sp = new SparePartEx()
						{
							SparePartId = sparePart.SparePartId,
							SP_TabRef = sparePart.SP_TabRef,
							FileDataId = sparePart.FileDataId,
							FileDownloaded = sparePart.FileDownloaded,
							Filename = sparePart.Filename,
							FileNotFoundLocal = sparePart.FileNotFoundLocal,
							FileNotFoundRemote = sparePart.FileNotFoundRemote,
							FilePath = sparePart.FilePath,
						};

						foreach (var spt in g)
						{
							// Skips any tool already listed under a ride-specific part, so each
							// suggested tool appears at most once.
							if (toolsAdded.Contains(spt.ToolId))
								continue;


							var tool = sparePart.Tools.FirstOrDefault(t => t.ToolId == spt.ToolId);
							if (tool == null)
								continue;

							sp.Tools.Add(tool);

						}

						if (sp.Tools.Any())
							spares.Add(sp);
					}
				}

				// The map is rebuilt from the suggested result. Dictionary.Add requires every
				// SP_TabRef in spares to be distinct.
				spartMap = new Dictionary<string, SparePartEx>();
				foreach (var s in spares)
                {
					spartMap.Add(s.SP_TabRef, s);
                }
			}
			else
			{
				// Carica le informazioni di configurazione, che senza l'utente che ha partecipato sono indipendenti da lui.
				var sparesFromConfig = await GetSparePartAttachmentsForRide(filter);
				foreach (var up in sparesFromConfig)
				{
					if (!spartMap.ContainsKey(up.SP_TabRef))
						spartMap.Add(up.SP_TabRef, up);
				}
			}



			// This is an equality test, not a flag test. Only a type of exactly None skips the
			// usage overlay and the name filters.
			if (filter.SparePartFilterType == SparePartFilterType.None)
				return spartMap.Values.ToList();

			// Siamo durante il completamento di una attività
			var query = " SELECT s.SP_TabRef, t.ToolId, ap.UserId, u.UsedQty, u.WarehouseId" +
						"  FROM ActivityPartecipation as ap" +
						" JOIN ActivityPartecipation_Usage as u ON ap.ActivityPartecipationId = u.ActivityPartecipationId" +
						" JOIN Tool AS t ON t.ToolId = u.ToolId" +
						" JOIN SparePart_Tool AS st ON st.ToolId = t.ToolId" +
						" JOIN SparePart AS s ON s.SparePartId = st.SparePartId" +
						" WHERE ap.ScheduledActivityId = ? and ap.UserId = ?";


			var sparesWithUsages = new List<SparePartEx>();
			var flatSparePartToolUsages = await _db.QueryAsync<FlatSparePartToolUsages>(query, filter.ScheduledActivityId, filter.UserId);
			var groups = flatSparePartToolUsages.GroupBy(g => g.SP_TabRef).ToList();
			foreach (var group in spartMap.Values)
			{
				// Usage groups are matched to parts by their exact SP_TabRef string.
				var usages = groups.FirstOrDefault(w => w.Key.Equals(group.SP_TabRef));
				if (usages != null)
				{
					foreach (var flatSparePartToolUsage in usages)
					{
						var toolEx = group.Tools.FirstOrDefault(t => t.ToolId == flatSparePartToolUsage.ToolId);
						if (toolEx == null)
							continue;
						// A null warehouse is stored as -1. If the same tool has several usage
						// rows, each one overwrites the previous, so the last row read is the one
						// kept.
						toolEx.WarehouseUsageQuantity = new WarehouseUsageQuantity()
						{
							WarehouseId = flatSparePartToolUsage.WarehouseId ?? -1,
							Quantity = flatSparePartToolUsage.UsedQty
						};
					}
				}

				// UsedOnly keeps a copy of the part that holds only the tools used in a quantity
				// greater than 0, and drops parts left with no tools. Without UsedOnly the part
				// passes through whole, still carrying any usage that was attached to it.
				if (filter.SparePartFilterType.HasFlag(SparePartFilterType.UsedOnly))
				{
					var tempSpare = new SparePartEx()
					{
						SparePartId = group.SparePartId,
						SP_TabRef = group.SP_TabRef,
						FileDataId = group.FileDataId,
						FileDownloaded = group.FileDownloaded,
						Filename = group.Filename,
						FileNotFoundLocal = group.FileNotFoundLocal,
						FileNotFoundRemote = group.FileNotFoundRemote,
						FilePath = group.FilePath,
					};

					tempSpare.Tools.AddRange(group.Tools.Where(t => t.WarehouseUsageQuantity != null && t.WarehouseUsageQuantity.Quantity > 0));
					if (tempSpare.Tools.Count > 0)
						sparesWithUsages.Add(tempSpare);
				}
				else 
				{ 
					sparesWithUsages.Add(group); 
				}
			}
			
			spartMap = new Dictionary<string, SparePartEx>();
			foreach (var s in sparesWithUsages)
			{
				spartMap.Add(s.SP_TabRef, s);
			}

		
		
            // The name filters run in memory and ignore case. GroupName must appear inside the
            // table reference. ItemName must appear inside a tool's product code or description.
            // Example: ItemName "bolt" keeps a tool whose code is "BOLT-12".
            if (filter.SparePartFilterType.HasFlag(SparePartFilterType.NameFilter))
            {
				if (!string.IsNullOrEmpty(filter.GroupName))
				{
					var groupValues = spartMap.Where(l => l.Key.ToLowerInvariant().Contains(filter.GroupName.ToLowerInvariant()));
					spartMap = groupValues.ToDictionary(t => t.Key, t => t.Value);
                }
				if (!string.IsNullOrEmpty(filter.ItemName))
				{
					var itemsFiltered = new List<SparePartEx>();
					var toLowerWord = filter.ItemName.ToLowerInvariant();
					foreach (var sp in spartMap.Values)
					{
						// A new shell is built so that only the matching tools are kept, and the
						// part is dropped if none match.
						var sptmp = new SparePartEx();
						sptmp.SparePartId = sp.SparePartId;
						sptmp.SP_TabRef = sp.SP_TabRef;  
						sptmp.FileDataId = sp.FileDataId;
						sptmp.FileDownloaded = sp.FileDownloaded;
						sptmp.Filename = sp.Filename;
						sptmp.FileNotFoundLocal = sp.FileNotFoundLocal;
						sptmp.FileNotFoundRemote = sp.FileNotFoundRemote;
						sptmp.FilePath = sp.FilePath;

						foreach (var stool in sp.Tools)
						{
							if (stool.SP_ProductCode.ToLowerInvariant().Contains(toLowerWord) ||
								stool.ToolDescription.ToLowerInvariant().Contains(toLowerWord))
                            {
								sptmp.Tools.Add(stool);
                            }
						}

						if (sptmp.Tools.Any())
							itemsFiltered.Add(sptmp);
					}

					spartMap = new Dictionary<string, SparePartEx>();
					foreach (var s in itemsFiltered)
					{
						spartMap.Add(s.SP_TabRef, s);
					}
				}

			}
			

			return spartMap.Values.ToList();
		}

		/// <summary>
		/// Runs a query that returns one row per part–tool pair and folds the rows into one
		/// SparePartEx per SparePartId. Each tool gets the stock entries from onStock that have the
		/// same ToolId.
		/// </summary>
		private async Task<List<SparePartEx>> GetSparePartList(string query, List<WarehouseStockEx> onStock, params object[] param)
        {
			var flatSparePartTools = await _db.QueryAsync<FlatSparePartTool>(query, param);
			var spareParts = new Dictionary<int, SparePartEx>();
			foreach (var item in flatSparePartTools)
			{
				SparePartEx spEx = null;
				if (!spareParts.ContainsKey(item.SparePartId))
				{
					spEx = new SparePartEx()
					{
						SparePartId = item.SparePartId,
						SP_TabRef = item.SP_TabRef,
						FileDataId = item.FileDataId,
						Filename = item.FileName,
						FilePath = item.FullFilePath,
						FileDownloaded = item.FileLocalAvailable,
						FileNotFoundRemote = !item.FileRemoteAvailable,
						FileNotFoundLocal = string.IsNullOrWhiteSpace(item.FullFilePath) || !File.Exists(item.FullFilePath)
					};
					spareParts.Add(item.SparePartId, spEx);
				}

				// The part is looked up again so that a later row for an already-seen part adds
				// its tool to the existing object.
				spEx = spareParts[item.SparePartId];
				var toolsEx = new SparePartToolEx()
				{
					SP_NumInTab = item.SP_NumInTab,
					ToolId = item.ToolId,
					ToolDescription = item.Description,
					SP_ProductCode = item.SP_ProductCode,
					Um = item.Um,
					WarehouseStock = onStock.Where(s => s.ToolId == item.ToolId).ToList(),
				};

				spEx.Tools.Add(toolsEx);
			}

			return spareParts.Values.ToList();
		}

		/// <summary>
		/// Loads one WarehouseStockEx for each Warehouse_Tool row. Because of the inner join, stock
		/// rows whose warehouse is missing are left out.
		/// </summary>
		private async Task<List<WarehouseStockEx>> GetWarehouseStock()
        {
			var stocklist = new List<WarehouseStockEx>();
			var query = " SELECT wt.ToolId, wt.WarehouseId, w.Description, wt.Quantity " +
						"  FROM Warehouse_Tool as wt " +
						"  JOIN Warehouse as w on w.WarehouseId = wt.WarehouseId";

			var stockQuery = await _db.QueryAsync<FlatWarehouseTool>(query);

			foreach (var rec in stockQuery)
            {
				var sWarehouse = new WarehouseStockEx()
				{
					WarehouseId = rec.WarehouseId, 
					WarehouseDescription = rec.Description,
					ToolId = rec.ToolId,
					Quantity = rec.Quantity
				};

				stocklist.Add(sWarehouse);

			}

			return stocklist;
		}

		/// <summary>
		/// Loads stock for every tool. GetSparePartAttachmentsForRide uses it when the filter has
		/// no FilterGroups.
		/// </summary>
		private async Task<List<WarehouseStockEx>> GetWarehouseToolsStock()
		{
			var stocklist = new List<WarehouseStockEx>();
			var query = " SELECT wt.ToolId, wt.WarehouseId, w.Description, wt.Quantity" +
						"  FROM Warehouse_Tool as wt" +
						"  JOIN Warehouse as w on w.WarehouseId = wt.WarehouseId ";
			var stockQuery = await _db.QueryAsync<FlatWarehouseTool>(query);

			foreach (var rec in stockQuery)
			{
				var sWarehouse = new WarehouseStockEx()
				{
					WarehouseId = rec.WarehouseId,
					WarehouseDescription = rec.Description,
					ToolId = rec.ToolId,
					Quantity = rec.Quantity
				};

				stocklist.Add(sWarehouse);

			}

			return stocklist;
		}

		/// <summary>
		/// Carica i dati delle quantità caricate nel magazzino, solo per i tools specifici
		/// </summary>
		private async Task<List<WarehouseStockEx>> GetWarehouseToolsStock(IEnumerable<int> tools)
		{
			var stocklist = new List<WarehouseStockEx>();
			var query = " SELECT wt.ToolId, wt.WarehouseId, w.Description, wt.Quantity" +
						"  FROM Warehouse_Tool as wt" +
						"  JOIN Warehouse as w on w.WarehouseId = wt.WarehouseId" +
						"  WHERE wt.ToolId IN (" + string.Join(",", tools) + ")";
			var stockQuery = await _db.QueryAsync<FlatWarehouseTool>(query);

			foreach (var rec in stockQuery)
			{
				var sWarehouse = new WarehouseStockEx()
				{
					WarehouseId = rec.WarehouseId,
					WarehouseDescription = rec.Description,
					ToolId = rec.ToolId,
					Quantity = rec.Quantity
				};

				stocklist.Add(sWarehouse);

			}

			return stocklist;
		}

		/// <summary>
		/// Rebuilds spare parts from the link table alone. Each SparePart holds only its id and its
		/// tool ids, and parts with no links do not appear.
		/// </summary>
		public async Task<List<SparePart>> GetSparePartWithTool()
		{
			var listOfSparepart = new Dictionary<int, SparePart>();

			var query = await _db.Table<DB_SparePart_Tool>().ToListAsync();
			foreach (var row in query)
			{
				if (!listOfSparepart.ContainsKey(row.SparePartId))
				{
					listOfSparepart.Add(row.SparePartId, new SparePart()
					{
						SparePartId = row.SparePartId,
						Tools = new List<SparePartTool>()
					});
				}

				listOfSparepart[row.SparePartId].Tools.Add(new SparePartTool() { ToolId = row.ToolId });
			}


			return listOfSparepart.Values.ToList();
		}

        /// <summary>
        /// Works like GetSparePartAttachmentsForActivity, but both the suggested-tool query and the
        /// usage query match LocalScheduledActivityId instead of ScheduledActivityId.
        /// </summary>
        public async Task<List<SparePartEx>> GetSparePartAttachmentsForLocalActivity(SparePartFilterToApply filter)
        {
			var spartMap = new Dictionary<string, SparePartEx>();
			if (filter.SparePartFilterType.HasFlag(SparePartFilterType.SuggestedOnly))
			{
				var querySuggested = " SELECT sp.ToolId, s.SP_TabRef, a.QtyToUse " +
									 "  FROM Activity_Suggested_Tool as a" +
									 " JOIN SparePart_Tool as sp on sp.ToolId = a.ToolId" +
									 " JOIN Ride_SparePart as r on r.SparePartId = sp.SparePartId" +
									 " JOIN SparePart as s on s.SparePartId = sp.SparePartId" +
									 " WHERE a.LocalScheduledActivityId = ? and r.RideId = ?";

				var spares = new List<SparePartEx>();
				var toolsAdded = new List<int>();
				if (filter.SparePartFilterType.HasFlag(SparePartFilterType.AssetOnly))
				{
					// The asset pass binds the local activity id and filter.RideId.
					var suggestedTools = await _db.QueryAsync<SparePartToolSuggested>(querySuggested, filter.LocalScheduledActivityId, filter.RideId);
					var suggetedToolsGrouped = suggestedTools.GroupBy(g => g.SP_TabRef).ToArray();
					if (suggetedToolsGrouped.Any())
					{
						var stFilter = filter.Clone();
						stFilter.SparePartFilterType = SparePartFilterType.AssetOnly;
						stFilter.FilterGroups = new List<SparePartFilterGroup>();
						foreach (var item in suggetedToolsGrouped)
						{
							var group = new SparePartFilterGroup()
							{
								GroupName = item.Key,
								Tools = item.Select(s => s.ToolId).ToList()
							};
							stFilter.FilterGroups.Add(group);
						}

						var sptmp = await GetSparePartAttachmentsForRide(stFilter);
						foreach (var item in sptmp)
						{
							if (!spartMap.ContainsKey(item.SP_TabRef))
								spartMap.Add(item.SP_TabRef, item);
						}
					}

					foreach (var g in suggetedToolsGrouped)
					{
						var spFound = g.Key;
						var sparePart = spartMap.ContainsKey(spFound) ? spartMap[spFound] : null;
						if (sparePart == null)
							continue;

						var sp = new SparePartEx()
						{
							SparePartId = sparePart.SparePartId,
							SP_TabRef = sparePart.SP_TabRef,
							FileDataId = sparePart.FileDataId,
							FileDownloaded = sparePart.FileDownloaded,
							Filename = sparePart.Filename,
							FileNotFoundLocal = sparePart.FileNotFoundLocal,
							FileNotFoundRemote = sparePart.FileNotFoundRemote,
							FilePath = sparePart.FilePath,
						};
						spares.Add(sp);

						foreach (var spt in g)
						{
							var tool = sparePart.Tools.FirstOrDefault(t => t.ToolId == spt.ToolId);
							if (tool == null)
								continue;

							sp.Tools.Add(tool);
							toolsAdded.Add(spt.ToolId);
						}
					}
				}

				if (filter.SparePartFilterType.HasFlag(SparePartFilterType.GenericOnly))
				{
					// The generic pass fixes the ride parameter at 100000, as in the non-local
					// version.
					var suggestedTools = await _db.QueryAsync<SparePartToolSuggested>(querySuggested, filter.LocalScheduledActivityId, 100000);
					var suggetedToolsGrouped = suggestedTools.GroupBy(g => g.SP_TabRef).ToArray();
					if (suggetedToolsGrouped.Any())
					{
						var stFilter = filter.Clone();
						stFilter.FilterGroups = new List<SparePartFilterGroup>();
						foreach (var item in suggetedToolsGrouped)
						{
							var group = new SparePartFilterGroup()
							{
								GroupName = item.Key,
								Tools = item.Select(s => s.ToolId).ToList()
							};
							stFilter.FilterGroups.Add(group);
						}

						stFilter.SparePartFilterType = SparePartFilterType.GenericOnly;
						var sptmp = await GetSparePartAttachmentsForRide(stFilter);
						foreach (var item in sptmp)
						{
							if (!spartMap.ContainsKey(item.SP_TabRef))
								spartMap.Add(item.SP_TabRef, item);
						}
					}

					foreach (var g in suggetedToolsGrouped)
					{
						var spFound = g.Key;
						var sparePart = spartMap.ContainsKey(spFound) ? spartMap[spFound] : null;
						if (sparePart == null)
							continue;

						var sp = new SparePartEx()
						{
							SparePartId = sparePart.SparePartId,
							SP_TabRef = sparePart.SP_TabRef,
							FileDataId = sparePart.FileDataId,
							FileDownloaded = sparePart.FileDownloaded,
							Filename = sparePart.Filename,
							FileNotFoundLocal = sparePart.FileNotFoundLocal,
							FileNotFoundRemote = sparePart.FileNotFoundRemote,
							FilePath = sparePart.FilePath,
						};

						foreach (var spt in g)
						{
							// Skips tools already placed by the asset pass, so each appears once.
							if (toolsAdded.Contains(spt.ToolId))
								continue;


							var tool = sparePart.Tools.FirstOrDefault(t => t.ToolId == spt.ToolId);
							if (tool == null)
								continue;

							sp.Tools.Add(tool);

						}

						if (sp.Tools.Any())
							spares.Add(sp);
					}
				}

				// Dictionary.Add requires each SP_TabRef in spares to be distinct.
				spartMap = new Dictionary<string, SparePartEx>();
				foreach (var s in spares)
				{
					spartMap.Add(s.SP_TabRef, s);
				}
			}
			else
			{
				// Carica le informazioni di configurazione, che senza l'utente che ha partecipato sono indipendenti da lui.
				var sparesFromConfig = await GetSparePartAttachmentsForRide(filter);
				foreach (var up in sparesFromConfig)
				{
					if (!spartMap.ContainsKey(up.SP_TabRef))
						spartMap.Add(up.SP_TabRef, up);
				}
			}



			// Only a type of exactly None returns before the usage overlay.
			if (filter.SparePartFilterType == SparePartFilterType.None)
				return spartMap.Values.ToList();

			// Siamo durante il completamento di una attività
			var query = " SELECT s.SP_TabRef, t.ToolId, ap.UserId, u.UsedQty, u.WarehouseId" +
						"  FROM ActivityPartecipation as ap" +
						" JOIN ActivityPartecipation_Usage as u ON ap.ActivityPartecipationId = u.ActivityPartecipationId" +
						" JOIN Tool AS t ON t.ToolId = u.ToolId" +
						" JOIN SparePart_Tool AS st ON st.ToolId = t.ToolId" +
						" JOIN SparePart AS s ON s.SparePartId = st.SparePartId" +
						" WHERE ap.LocalScheduledActivityId = ? and ap.UserId = ?";


			var sparesWithUsages = new List<SparePartEx>();
			var flatSparePartToolUsages = await _db.QueryAsync<FlatSparePartToolUsages>(query, filter.LocalScheduledActivityId, filter.UserId);
			var groups = flatSparePartToolUsages.GroupBy(g => g.SP_TabRef).ToList();
			foreach (var group in spartMap.Values)
			{
				var usages = groups.FirstOrDefault(w => w.Key.Equals(group.SP_TabRef));
				if (usages != null)
				{
					foreach (var flatSparePartToolUsage in usages)
					{
						var toolEx = group.Tools.FirstOrDefault(t => t.ToolId == flatSparePartToolUsage.ToolId);
						if (toolEx == null)
							continue;
						// A null warehouse becomes -1, and if one tool has several usage rows, the
						// last one read is kept.
						toolEx.WarehouseUsageQuantity = new WarehouseUsageQuantity()
						{
							WarehouseId = flatSparePartToolUsage.WarehouseId ?? -1,
							Quantity = flatSparePartToolUsage.UsedQty
						};
					}
				}

				// UsedOnly keeps only the tools used in a quantity greater than 0 and drops parts
				// left with none.
				if (filter.SparePartFilterType.HasFlag(SparePartFilterType.UsedOnly))
				{
					var tempSpare = new SparePartEx()
					{
						SparePartId = group.SparePartId,
						SP_TabRef = group.SP_TabRef,
						FileDataId = group.FileDataId,
						FileDownloaded = group.FileDownloaded,
						Filename = group.Filename,
						FileNotFoundLocal = group.FileNotFoundLocal,
						FileNotFoundRemote = group.FileNotFoundRemote,
						FilePath = group.FilePath,
					};

					tempSpare.Tools.AddRange(group.Tools.Where(t => t.WarehouseUsageQuantity != null && t.WarehouseUsageQuantity.Quantity > 0));
					if (tempSpare.Tools.Count > 0)
						sparesWithUsages.Add(tempSpare);
				}
				else
				{
					sparesWithUsages.Add(group);
				}
			}

			spartMap = new Dictionary<string, SparePartEx>();
			foreach (var s in sparesWithUsages)
			{
				spartMap.Add(s.SP_TabRef, s);
			}

			// Applies the same case-insensitive substring filters on table reference and item text
			// as the non-local version.
			if (filter.SparePartFilterType.HasFlag(SparePartFilterType.NameFilter))
			{
				if (!string.IsNullOrEmpty(filter.GroupName))
				{
					var groupValues = spartMap.Where(l => l.Key.ToLowerInvariant().Contains(filter.GroupName.ToLowerInvariant()));
					spartMap = groupValues.ToDictionary(t => t.Key, t => t.Value);
				}

				if (!string.IsNullOrEmpty(filter.ItemName))
				{
					var itemsFiltered = new List<SparePartEx>();
					var toLowerWord = filter.ItemName.ToLowerInvariant();
					foreach (var sp in spartMap.Values)
					{
						var sptmp = new SparePartEx();
						sptmp.SparePartId = sp.SparePartId;
						sptmp.SP_TabRef = sp.SP_TabRef;
						sptmp.FileDataId = sp.FileDataId;
						sptmp.FileDownloaded = sp.FileDownloaded;
						sptmp.Filename = sp.Filename;
						sptmp.FileNotFoundLocal = sp.FileNotFoundLocal;
						sptmp.FileNotFoundRemote = sp.FileNotFoundRemote;
						sptmp.FilePath = sp.FilePath;

						foreach (var stool in sp.Tools)
						{
							if (stool.SP_ProductCode.ToLowerInvariant().Contains(toLowerWord) ||
								stool.ToolDescription.ToLowerInvariant().Contains(toLowerWord))
							{
								sptmp.Tools.Add(stool);
							}
						}

						if (sptmp.Tools.Any())
							itemsFiltered.Add(sptmp);
					}

					spartMap = new Dictionary<string, SparePartEx>();
					foreach (var s in itemsFiltered)
					{
						spartMap.Add(s.SP_TabRef, s);
					}
				}

			}


			return spartMap.Values.ToList();
		}

		/// <summary>
		/// Builds and runs up to two queries for a filter. When extraFilterType is given, it
		/// replaces the filter's own type for choosing which queries run.
		/// </summary>
		public async Task<List<SparePartEx>> GetSparePartAttachmentsForRide(SparePartFilterToApply filter, SparePartFilterType? extraFilterType = null)
		{
			var spareParts = new List<SparePartEx>();

			SparePartFilterType sparepartFilter;
			if (extraFilterType != null)
				sparepartFilter = extraFilterType.Value;
			else
				sparepartFilter = filter.SparePartFilterType;

			if (!sparepartFilter.HasFlag(SparePartFilterType.None))
				return spareParts;

			var onlyCurrentSQLFilter = string.Empty;
			var onlySuggestedSQLFilter = string.Empty;
			// AssetOnly loads the parts linked to filter.RideId, but only when that ride is not
			// 100000.
			if (sparepartFilter.HasFlag(SparePartFilterType.AssetOnly))
			{
				if (filter.RideId != 100000)
				{


					var singleRecordFilter2 = "";
					// This reads the static QrCodeHelper.CurrentQrCode state. When that code names
					// a spare part, the query is limited to that one SparePartId, so the same
					// filter can return different rows depending on that state.
					if (QrCodeHelper.CurrentQrCode.EntityCodeType == QrCodeEntityType.SparePart)
						singleRecordFilter2 = " AND s.SparePartId = " + QrCodeHelper.CurrentQrCode.EntityId;


					onlyCurrentSQLFilter = 
                        " SELECT DISTINCT s.SparePartId, s.SP_TabRef, st.SP_NumInTab, t.ToolId, t.SP_ProductCode, t.Description, a.FileName, a.FullFilePath, a.FileLocalAvailable, a.FileRemoteAvailable, a.FileDataId, t.Um" +
                        "  FROM Ride_SparePart AS rs" +
                        "  JOIN SparePart AS s ON s.SparePartId = rs.SparePartId" +
                        "  JOIN SparePart_Tool AS st ON st.SparePartId = rs.SparePartId" +
                        "  JOIN Tool AS t ON t.ToolId = st.ToolId" +
                        "  JOIN Attachment AS a ON a.FileDataId = s.FileDataId" +
                        "  WHERE rs.RideId = ? " + singleRecordFilter2;
				}
			}

            // GenericOnly always reads the parts linked to ride 100000. When filter.RideId equals
            // 100000 the ride is bound as a parameter; otherwise the number is written into the
            // SQL.
            if (sparepartFilter.HasFlag(SparePartFilterType.GenericOnly))
            {
				if (filter.RideId == 100000)
                {
					onlySuggestedSQLFilter =
						" SELECT DISTINCT s.SparePartId, s.SP_TabRef, st.SP_NumInTab, t.ToolId, t.SP_ProductCode, t.Description, a.FileName, a.FullFilePath, a.FileLocalAvailable, a.FileRemoteAvailable, a.FileDataId, t.Um, a.rideid" +
						"  FROM Ride_SparePart AS rs" +
						"  JOIN Attachment AS a ON a.FileDataId = s.FileDataId" +
						"  JOIN SparePart AS s ON s.SparePartId = rs.SparePartId" +
						"  JOIN SparePart_Tool AS st ON st.SparePartId = rs.SparePartId" +
						"  JOIN Tool AS t ON t.ToolId = st.ToolId" +
						"  WHERE rs.RideId = ? ";
                }
                else
                {
					onlySuggestedSQLFilter =
						" SELECT DISTINCT s.SparePartId, s.SP_TabRef, st.SP_NumInTab, t.ToolId, t.SP_ProductCode, t.Description, a.FileName, a.FullFilePath, a.FileLocalAvailable, a.FileRemoteAvailable, a.FileDataId, t.Um, a.rideid" +
						"  FROM Ride_SparePart AS rs" +
						"  JOIN SparePart_Tool AS st ON st.SparePartId = rs.SparePartId" +
						"  JOIN SparePart AS s ON s.SparePartId = rs.SparePartId" +
						"  JOIN Attachment AS a ON a.FileDataId = s.FileDataId" +
						"  JOIN Tool AS t ON t.ToolId = st.ToolId" +
						"  WHERE rs.RideId = 100000";
				}
			}

            var groupsqlfilter = "";
            var groupParams = new List<object>();
            if (!string.IsNullOrEmpty(filter.GroupName))
            {
                // The value is wrapped in % signs, so LIKE matches any table reference that
                // contains GroupName. SQLite's LIKE ignores case for ASCII letters.
                groupsqlfilter = " AND s.SP_TabRef like ?";
                groupParams.Add("%" + filter.GroupName + "%");
            }

            var itemsqlfilter = "";
            var itemParams = new List<object>();
            if (!string.IsNullOrEmpty(filter.ItemName))
            {
                // Both placeholders take the same wrapped ItemName, one for the product code and
                // one for the description.
                itemsqlfilter = " AND (t.SP_ProductCode like ? OR t.description like ?) ";
                itemParams.Add("%" + filter.ItemName + "%");
                itemParams.Add("%" + filter.ItemName + "%");
            }

            // FilterGroups replace the GroupName condition: groupParams is reset, so only the
            // per-group conditions, joined by OR, stay. Parameters are added in the same order as
            // their placeholders.
            if (filter.FilterGroups.Any())
            {
                var am = new StringBuilder();
                groupParams = new List<object>();
                for (int i = 0; i < filter.FilterGroups.Count; i++)
                {
                    var group = filter.FilterGroups[i];
                    am.Append(" (s.SP_TabRef like ? AND t.ToolId IN (" + string.Join(",", group.Tools) + ") ) ");
                    groupParams.Add("%" + group.GroupName + "%");
                    if (i != filter.FilterGroups.Count - 1)
                        am.Append(" OR ");
                }

                groupsqlfilter = " AND (" + am.ToString() + ") ";
            }

            List<WarehouseStockEx> warehouseStocks;
			// Stock is loaded only for the tools named in the groups when there are any, and for
			// every tool otherwise.
			if (filter.FilterGroups.Any())
            {
				warehouseStocks = await GetWarehouseToolsStock(filter.FilterGroups.SelectMany(s => s.Tools).Distinct());
			}
            else
            {
				warehouseStocks = await GetWarehouseToolsStock();
			}

			if (!string.IsNullOrEmpty(onlyCurrentSQLFilter))
			{
				onlyCurrentSQLFilter += groupsqlfilter + itemsqlfilter;
				// Parameters must follow the order of the placeholders. The ride id comes first
				// for "rs.RideId = ?", then the group values, then the item values.
				var tmp = await GetSparePartList(onlyCurrentSQLFilter, warehouseStocks, new object[] { filter.RideId }.Concat(groupParams).Concat(itemParams).ToArray());
				spareParts.AddRange(tmp);
			}

			if (!string.IsNullOrEmpty(onlySuggestedSQLFilter))
			{
				onlySuggestedSQLFilter += groupsqlfilter + itemsqlfilter;

                var paramsProcedure = new List<Object> { };
				// Only the query built for RideId 100000 has a ride placeholder. The other has the
				// number written in, so binding a ride id to it would shift the parameters that
				// follow.
				if (onlySuggestedSQLFilter.Contains("RideId = ?"))
                {
                    paramsProcedure.Add(filter.RideId);
                }
                paramsProcedure.AddRange(groupParams);
                paramsProcedure.AddRange(itemParams);
                var tmp = await GetSparePartList(onlySuggestedSQLFilter, warehouseStocks, paramsProcedure.ToArray());
				// Results from both queries are appended one after the other. A part linked to
				// both rides appears once from each query.
				spareParts.AddRange(tmp);
			}


			return spareParts;
		}

	}

}
