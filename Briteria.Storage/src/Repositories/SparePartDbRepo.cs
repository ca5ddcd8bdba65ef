/*
 * Reads spare-part kits, their attachment files and their tool lists from the SQLite database, and
 * shapes them into SparePartEx objects for rides and scheduled activities.
 * GetSparePartAttachmentsForRide does the core work. It builds SQL from the filter, loads
 * warehouse stock, and passes each query to GetSparePartList, which folds flat join rows into one
 * SparePartEx per spare part. The suggested-part and used-part methods first get that attachment
 * list and then narrow it, by matching on SP_TabRef, to the tools an activity suggests or a user
 * recorded as used. Each public entry point takes the LocalScheduledActivityId path when that id
 * is non-zero and the ScheduledActivityId path otherwise.
 */
using Briteria.Logger;
using Briteria.Storage.Entities;
using Briteria.Storage.VirtualEntities;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Enums;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Briteria.Storage.Repositories
{
    /// <summary>
    /// Repository typed on DB_SparePart, though its query methods read Ride_SparePart, SparePart,
    /// SparePart_Tool, Tool, Attachment and the warehouse tables through raw SQL mapped onto flat
    /// row types.
    /// </summary>
    public class SparePartDbRepo : DbRepo<DB_SparePart>
    {
        public SparePartDbRepo(SQLiteConnection db) : base(db) { }

        /// <summary>
        /// Builds up to two queries: one bound to filter.RideId when AssetOnly is set, and one for
        /// GenericOnly. It appends the same group and item-name conditions to both and concatenates
        /// the two result lists. The lists are not merged, so a SparePartId returned by both
        /// queries appears twice.
        /// </summary>
        public List<SparePartEx> GetSparePartAttachmentsForRide(SparePartFilterToApply filter)
        {
            List<SparePartEx> ret = new List<SparePartEx>();
            if (!filter.SparePartFilterType.HasFlag(SparePartFilterType.None))
                return ret;


            //lavoro sulla lista completa con le filter conditions
            string baseQuery = string.Empty;
            // Stays empty unless GenericOnly is set; an empty string makes the block near the end
            // skip this query.
            string baseQueryUnassigned = string.Empty;
            // When filter.RideId is 100000 this query is not built, so only the GenericOnly branch
            // can add rows for that ride.
            if (filter.SparePartFilterType.HasFlag(SparePartFilterType.AssetOnly) && filter.RideId != 100000)
            {
                //lista kit
                baseQuery = " SELECT DISTINCT s.SparePartId, s.SP_TabRef, st.SP_NumInTab, t.ToolId, t.SP_ProductCode, t.Description, a.FileName, a.FullFilePath, a.FileLocalAvailable, a.FileRemoteAvailable, a.FileDataId, t.Um " +
                            " FROM Ride_SparePart AS rs " +
                            " JOIN SparePart AS s ON s.SparePartId = rs.SparePartId " +
                            " JOIN SparePart_Tool AS st ON st.SparePartId = rs.SparePartId " +
                            " JOIN Tool AS t ON t.ToolId = st.ToolId " +
                            " JOIN Attachment AS a ON a.FileDataId = s.FileDataId " +
                            " WHERE rs.RideId = ? ";




            }

            //kit non associati al mezzo
            if (filter.SparePartFilterType.HasFlag(SparePartFilterType.GenericOnly))
            {
                // When the filter's ride is 100000 the SQL keeps a ? placeholder bound to
                // filter.RideId; otherwise the ride id 100000 is written into the SQL itself. That
                // is why the parameter list later checks the text for the placeholder.
                if (filter.RideId == 100000)
                {
                    //deve mostrare la lista dei kit non associati a nessun mezzo
                    baseQueryUnassigned = " SELECT DISTINCT s.SparePartId, s.SP_TabRef, st.SP_NumInTab, t.ToolId, t.SP_ProductCode, t.Description, a.FileName, a.FullFilePath, a.FileLocalAvailable, a.FileRemoteAvailable, a.FileDataId, t.Um, a.rideid " +
                        " FROM Ride_SparePart AS rs " +
                        " JOIN Attachment AS a ON a.FileDataId = s.FileDataId " +
                        " JOIN SparePart AS s ON s.SparePartId = rs.SparePartId " +
                        " JOIN SparePart_Tool AS st ON st.SparePartId = rs.SparePartId " +
                        " JOIN Tool AS t ON t.ToolId = st.ToolId " +
                        " WHERE rs.RideId = ? ";
                }
                else
                {
                    //nella visualizzazione del mezzo mostro tutti i kit generici

                    baseQueryUnassigned = " SELECT DISTINCT s.SparePartId, s.SP_TabRef, st.SP_NumInTab, t.ToolId, t.SP_ProductCode, t.Description, a.FileName, a.FullFilePath, a.FileLocalAvailable, a.FileRemoteAvailable, a.FileDataId, t.Um, a.rideid " +
                        " FROM Ride_SparePart AS rs " +
                        " JOIN SparePart_Tool AS st ON st.SparePartId = rs.SparePartId " +
                        " JOIN SparePart AS s ON s.SparePartId = rs.SparePartId " +
                        " JOIN Attachment AS a ON a.FileDataId = s.FileDataId " +
                        " JOIN Tool AS t ON t.ToolId = st.ToolId " +
                        " WHERE rs.RideId = 100000";
                       
                }

            }


            //filtro ulteriori per i gruppi
            string queryGroupConditions = "";
            // Values for the ? placeholders in queryGroupConditions. They are kept apart so they
            // can be placed after the ride id and before the item-name values.
            List<object> groupParameters = new List<object>();

            // A non-empty GroupName adds a substring match on SP_TabRef, e.g. GroupName "A1" binds
            // "%A1%".
            if (!string.IsNullOrEmpty(filter.GroupName))
            {
                queryGroupConditions = " AND s.SP_TabRef like ?";
                groupParameters.Add($"%{filter.GroupName}%");
            }

            if (filter.FilterGroups.Any())
            {
                // FilterGroups replace the GroupName condition completely, so its parameter is
                // dropped here to keep the placeholder count equal to the new SQL.
                groupParameters.Clear();
                var stringBuilder = new Java.Lang.StringBuilder();
                for (int i = 0; i < filter.FilterGroups.Count; i++)
                {
                    var fg = filter.FilterGroups[i];

                    // Each group matches its tab reference through a LIKE parameter and its tools
                    // through an IN list written into the SQL from the integer ids. Example: group
                    // A with tools 3,4 and group B with tool 7 give ( (s.SP_TabRef like ? AND
                    // t.ToolId IN (3,4)) OR (s.SP_TabRef like ? AND t.ToolId IN (7)) ) with
                    // parameters %A%, %B%.
                    stringBuilder.Append($" (s.SP_TabRef like ? AND t.ToolId IN ({string.Join(",", fg.Tools)}) ) ");
                    groupParameters.Add($"%{fg.GroupName}%");

                    if (i != filter.FilterGroups.Count - 1)
                        stringBuilder.Append(" OR ");
                }

                queryGroupConditions = $" AND ({stringBuilder}) ";
            }

            //filtro ulteriori per i kit
            string queryKitConditions = "";
            List<object> kitParameters = new List<object>();
            if (!string.IsNullOrEmpty(filter.ItemName))
            {
                // Two placeholders, so the same pattern is added twice: a kit tool matches when
                // either its product code or its description contains ItemName.
                queryKitConditions = " AND (t.SP_ProductCode like ? OR t.description like ?) ";
                kitParameters.Add($"%{filter.ItemName}%");
                kitParameters.Add($"%{filter.ItemName}%");
            }

            List<WarehouseStockEx> onStock = null;
            if (filter.FilterGroups.Any())
            {
                // With groups present, stock is loaded only for the distinct tools they name;
                // otherwise it is loaded for every tool. Either way, both queries below share the
                // one list.
                onStock = GetWarehouseToolsStock(filter.FilterGroups.SelectMany(s => s.Tools).Distinct());
            }
            else
            {
                onStock = GetWarehouseToolsStock();
            }

            if (!string.IsNullOrEmpty(baseQuery))
            {
                baseQuery = baseQuery + queryGroupConditions + queryKitConditions;
                // Parameter order must follow placeholder order in the concatenated SQL: the ride
                // id, then the group values, then the item-name values.
                List<object> parameters = new List<object> { filter.RideId };
                parameters.AddRange(groupParameters);
                parameters.AddRange(kitParameters);
                var list = GetSparePartList(baseQuery, onStock, parameters.ToArray());
                ret.AddRange(list);

            }

            if (!string.IsNullOrEmpty(baseQueryUnassigned))
            {
                baseQueryUnassigned = baseQueryUnassigned + queryGroupConditions + queryKitConditions;

                List<object> parameters = new List<object>();
                // Only the RideId 100000 variant of this query has a ride placeholder. Adding the
                // ride id otherwise would shift every later value by one position.
                if (baseQueryUnassigned.Contains("RideId = ?"))
                {
                    parameters.Add(filter.RideId);
                }
                parameters.AddRange(groupParameters);
                parameters.AddRange(kitParameters);
                var list = GetSparePartList(baseQueryUnassigned, onStock, parameters.ToArray());
                ret.AddRange(list);
            }


            return ret;
        }

        /// <summary>
        /// Runs the query and groups its flat rows by SparePartId. The first row of each spare part
        /// supplies the attachment fields, and every row adds one tool. Example: rows (7, tool 1),
        /// (7, tool 2), (9, tool 1) give two entries, and spare part 7 holds two tools.
        /// </summary>
        private List<SparePartEx> GetSparePartList(string query, List<WarehouseStockEx> onStock, params object[] param)
        {
            var dict = new Dictionary<int, SparePartEx>();
            foreach (var fspt in _db.Query<FlatSparePartTool>(query, param))
            {
                SparePartEx spart = null;
                if (!dict.ContainsKey(fspt.SparePartId))
                {
                    // FileNotFoundLocal is set by checking the disk once per spare part: it is
                    // true when the path is blank or no file exists there. FileNotFoundRemote is
                    // the inverse of the stored remote flag.
                    spart = new SparePartEx()
                    {
                        SparePartId = fspt.SparePartId,
                        SP_TabRef = fspt.SP_TabRef,
                        FileDataId = fspt.FileDataId,
                        Filename = fspt.FileName,
                        FilePath = fspt.FullFilePath,
                        FileDownloaded = fspt.FileLocalAvailable,
                        FileNotFoundRemote = !fspt.FileRemoteAvailable,
                        FileNotFoundLocal = string.IsNullOrWhiteSpace(fspt.FullFilePath) || !System.IO.File.Exists(fspt.FullFilePath),
                    };

                    dict.Add(fspt.SparePartId, spart);
                }
                spart = dict[fspt.SparePartId];

                // WarehouseStock keeps only the stock rows for this row's tool, so onStock must
                // not be null. A tool without stock gets an empty list.
                var part = new SparePartToolEx()
                {
                    SP_NumInTab = fspt.SP_NumInTab,
                    ToolId = fspt.ToolId,
                    ToolDescription = fspt.Description,
                    SP_ProductCode = fspt.SP_ProductCode,
                    Um = fspt.Um,
                    WarehouseStock = onStock.Where(s => s.ToolId == fspt.ToolId).ToList()
                };

                spart.Tools.Add(part);
            }

            // Returns one SparePartEx per distinct SparePartId, each carrying every tool row the
            // query produced for it.
            return dict.Values.ToList();
        }
        /// <summary>
        /// Loads every tool's quantity in every warehouse, joined to the warehouse description, as
        /// WarehouseStockEx entries.
        /// </summary>
        private List<WarehouseStockEx> GetWarehouseToolsStock()
        {
            string queryWarehouseTools = " SELECT wt.ToolId, wt.WarehouseId, w.Description, wt.Quantity " +
                            " FROM Warehouse_Tool as wt " +
                            " JOIN Warehouse as w on w.WarehouseId = wt.WarehouseId ";

            return _db.Query<FlatWarehouseTool>(queryWarehouseTools).Select(fwt =>
                                {
                                    return new WarehouseStockEx
                                    {
                                        ToolId = fwt.ToolId,
                                        WarehouseId = fwt.WarehouseId,
                                        WarehouseDescription = fwt.Description,
                                        Quantity = fwt.Quantity
                                    };
                                }).ToList();
        }

        /// <summary>
        /// Same as the overload above, restricted to the given tool ids by writing them into an IN
        /// list. Example: tools {5, 9} give WHERE wt.ToolId IN (5,9).
        /// </summary>
        private List<WarehouseStockEx> GetWarehouseToolsStock(IEnumerable<int> tools)
        {
            string queryWarehouseTools = " SELECT wt.ToolId, wt.WarehouseId, w.Description, wt.Quantity " +
                            " FROM Warehouse_Tool as wt " +
                            " JOIN Warehouse as w on w.WarehouseId = wt.WarehouseId " +
                            $" WHERE wt.ToolId IN ({string.Join(",", tools)})";

            return _db.Query<FlatWarehouseTool>(queryWarehouseTools).Select(fwt =>
            {
                return new WarehouseStockEx
                {
                    ToolId = fwt.ToolId,
                    WarehouseId = fwt.WarehouseId,
                    WarehouseDescription = fwt.Description,
                    Quantity = fwt.Quantity
                };
            }).ToList();
        }

        /// <summary>
        /// A non-zero LocalScheduledActivityId selects the local path; otherwise
        /// ScheduledActivityId is used.
        /// </summary>
        public List<SparePartEx> GetSuggestedSparePart(SparePartFilterToApply filter)
        {
            if (filter.LocalScheduledActivityId != 0)
                return GetSuggestedSparePartForLocalActivity(filter);
            else
                return GetSuggestedSparePartForActivity(filter);
        }

        //SCHEDULED_ACTIVITY
        private List<SparePartEx> GetSuggestedSparePartForActivity(SparePartFilterToApply filter)
        {
            // Keyed by SP_TabRef and shared by both passes below. The first attachment stored for
            // a tab reference, from the asset pass if that ran, is the one both passes read tools
            // from.
            Dictionary<string, SparePartEx> alreadyAddedSparePart = new Dictionary<string, SparePartEx>();

            // Returns one row per suggested tool and per spare part that contains it and is linked
            // to the ride bound to the second placeholder.
            string queryKit = " SELECT sp.ToolId, s.SP_TabRef, a.QtyToUse " +
                " FROM Activity_Suggested_Tool as a " +
                " JOIN SparePart_Tool as sp on sp.ToolId = a.ToolId " +
                " JOIN Ride_SparePart as r on r.SparePartId = sp.SparePartId " +
                " JOIN SparePart as s on s.SparePartId = sp.SparePartId" +
                $" WHERE a.ScheduledActivityId = ? and r.RideId = ?";

            var ret = new List<SparePartEx>();
            var assigned = new List<int>();

            //seleziono i sp-tab associati al suggested tool
            if (filter.SparePartFilterType.HasFlag(SparePartFilterType.AssetOnly)) //devo filtrare solo pre-assigned data
            {
                // Suggested tools for this activity on the filter's ride, grouped by tab
                // reference.
                var grps = _db.Query<SparePartToolSuggested>(queryKit, filter.ScheduledActivityId, filter.RideId).GroupBy(g => g.SP_TabRef).ToArray();
                if (grps.Any())
                {
                    //Lista di SP con SP-TOOl.TOOLID in (TOOLID IN SUGGESTED LIST) 
                    //QUESTO ELENCO SERVE SOLO PER RICAVARE IL FILE DATA 
                    var spFilter = filter.Clone();

                    // AssetOnly alone makes the nested call run only the ride-bound query. Each
                    // group restricts it to the suggested tools of one tab reference.
                    spFilter.SparePartFilterType = SparePartFilterType.AssetOnly;
                    spFilter.FilterGroups = new List<SparePartFilterGroup>();
                    foreach (var grp in grps)
                    {
                        //add group to filter
                        var filtergrp = new SparePartFilterGroup
                        {
                            GroupName = grp.Key,
                            Tools = grp.Select(s => s.ToolId).ToList(),
                        };
                        spFilter.FilterGroups.Add(filtergrp);
                    }

                    // The nested call can return several spare parts with the same tab reference;
                    // only the first one seen is kept.
                    foreach (var p in GetSparePartAttachmentsForRide(spFilter))
                    {
                        if (!alreadyAddedSparePart.ContainsKey(p.SP_TabRef)) //prendo una sola attachment per tutti i kit
                            alreadyAddedSparePart.Add(p.SP_TabRef, p);
                    }


                }

                foreach (var grp in grps) //ora per ogni gruppo che contiene la lista di sp utilizzati nel ride
                {
                    //file data, sp_tabref and filename + tools in the ride (in warehouse)
                    string spTabRef = grp.Key;
                    // Groups with no matching attachment are skipped, so a suggestion without an
                    // attachment row never appears.
                    alreadyAddedSparePart.TryGetValue(spTabRef, out var sp);
                    if (sp == null)
                        continue;

                    //solo i tab suggeriti
                    var spart = new SparePartEx()
                    {
                        SparePartId = sp.SparePartId,
                        SP_TabRef = sp.SP_TabRef,
                        FileDataId = sp.FileDataId,
                        FileDownloaded = sp.FileDownloaded,
                        Filename = sp.Filename,
                        FileNotFoundLocal = sp.FileNotFoundLocal,
                        FileNotFoundRemote = sp.FileNotFoundRemote,
                        FilePath = sp.FilePath
                    };
                    // In this pass the kit is added even when none of its suggested tools were
                    // found in the attachment's tool list.
                    ret.Add(spart);

                    //aggiungo alla lista
                    foreach (var spt in grp)
                    {
                        var t = sp.Tools.FirstOrDefault(t => t.ToolId == spt.ToolId);
                        if (t != null)
                        {
                            spart.Tools.Add(t);
                            // Records the tool so the GenericOnly pass does not list it a second
                            // time.
                            assigned.Add(spt.ToolId);
                        }
                    }

                    
                }
            }

            if (filter.SparePartFilterType.HasFlag(SparePartFilterType.GenericOnly))
            {
                //Tutti i kit non assegnato ad alcun ride
                var grps = _db.Query<SparePartToolSuggested>(queryKit, filter.ScheduledActivityId, 100000).GroupBy(g => g.SP_TabRef).ToArray();
                if (grps.Any())
                {
                    //Lista di SP con SP-TOOl.TOOLID in (TOOLID IN SUGGESTED LIST) 
                    //QUESTO ELENCO SERVE SOLO PER RICAVARE IL FILE DATA 
                    var spFilter = filter.Clone();

                    spFilter.FilterGroups = new List<SparePartFilterGroup>();
                    foreach (var grp in grps)
                    {
                        //add group to filter
                        var filtergrp = new SparePartFilterGroup
                        {
                            GroupName = grp.Key,
                            Tools = grp.Select(s => s.ToolId).ToList(),
                        };
                        spFilter.FilterGroups.Add(filtergrp);
                    }
                    // GenericOnly alone makes the nested call skip the ride-bound query and run
                    // only the RideId 100000 query.
                    spFilter.SparePartFilterType = SparePartFilterType.GenericOnly;

                    foreach (var p in GetSparePartAttachmentsForRide(spFilter))
                    {
                        if (!alreadyAddedSparePart.ContainsKey(p.SP_TabRef)) //prendo una sola attachment per tutti i kit
                            alreadyAddedSparePart.Add(p.SP_TabRef, p);
                    }

                }

                foreach (var grp in grps) //ora per ogni gruppo che contiene la lista di sp utilizzati nel ride
                {
                    //file data, sp_tabref and filename + tools in the ride (in warehouse)
                    string id = grp.Key;
                    alreadyAddedSparePart.TryGetValue(id, out var sp);
                    if (sp == null)
                        continue;

                    var spart = new SparePartEx()
                    {
                        SparePartId = sp.SparePartId,
                        SP_TabRef = sp.SP_TabRef,
                        FileDataId = sp.FileDataId,
                        FileDownloaded = sp.FileDownloaded,
                        Filename = sp.Filename,
                        FileNotFoundLocal = sp.FileNotFoundLocal,
                        FileNotFoundRemote = sp.FileNotFoundRemote,
                        FilePath = sp.FilePath
                    };
                    
                    //aggiungo alla lista
                    foreach (var spt in grp)
                    {
                        //non deve ancora essere aggiunto
                        if (!assigned.Contains(spt.ToolId))
                        {
                            var t = sp.Tools.FirstOrDefault(t => t.ToolId == spt.ToolId);
                            if (t != null)
                            {
                                spart.Tools.Add(t);
                            }
                        }
                    }

                    // Unlike the asset pass, a kit is kept here only if some tool remains after
                    // dropping those already assigned. Example: suggested tools 3 and 4 with 3
                    // assigned earlier give a kit holding only tool 4; with both assigned the kit
                    // is dropped.
                    if (spart.Tools.Any())
                        ret.Add(spart);
                }
            }

            return ret;
        }
        /// <summary>
        /// Gets the attachment list once with the caller's filter unchanged, so that filter's ride,
        /// group and item-name conditions limit which kits can appear. It then keeps only the
        /// suggested tools of each kit, in the same two passes as the ScheduledActivityId variant.
        /// </summary>
        private List<SparePartEx> GetSuggestedSparePartForLocalActivity(SparePartFilterToApply filter)
        {
            //1) Prima la lista generale di kit attachment disponibili proveniente dal warehouse.
            //2) Ora la lista di kit-tool suggeriti dall'activity e del ride.
            //3) Incrocio le 2 liste di kit e aggiungo solo i tool suggeriti
            var allRideSp = GetSparePartAttachmentsForRide(filter);

            // Same shape as the ScheduledActivityId query, but keyed by LocalScheduledActivityId.
            string queryKit = " SELECT sp.ToolId, s.SP_TabRef, a.QtyToUse " +
                " FROM Activity_Suggested_Tool as a " +
                " JOIN SparePart_Tool as sp on sp.ToolId = a.ToolId " +
                " JOIN Ride_SparePart as r on r.SparePartId = sp.SparePartId " +
                " JOIN SparePart as s on s.SparePartId = sp.SparePartId" +
                $" WHERE a.LocalScheduledActivityId = ? and r.RideId = ?";

            var ret = new List<SparePartEx>();
            var assigned = new List<int>();

            //seleziono i sp-tab associati al suggested tool
            if (filter.SparePartFilterType.HasFlag(SparePartFilterType.AssetOnly)) //devo filtrare solo pre-assigned data
            {
                var grps = _db.Query<SparePartToolSuggested>(queryKit, filter.LocalScheduledActivityId, filter.RideId).GroupBy(g => g.SP_TabRef).ToArray(); //Lista dei SP suggeriti nell'activity
                foreach (var grp in grps) //ora per ogni gruppo che contiene la lista di SP
                {
                    //file data, sp_tabref and filename + tools in the ride (in warehouse)
                    string spTabRef = grp.Key;
                    // Takes the first attachment with the same tab reference; later entries
                    // sharing that tab reference are ignored.
                    var sp = allRideSp.FirstOrDefault(s => s.SP_TabRef.Equals(spTabRef));
                    if (sp == null)
                        continue;


                    //aggiungo alla lista gli attachment
                    var spart = new SparePartEx() //necessita per la conferma di sapere se il file è stato scaricato
                    {
                        SparePartId = sp.SparePartId,
                        SP_TabRef = sp.SP_TabRef,
                        FileDataId = sp.FileDataId,
                        FileDownloaded = sp.FileDownloaded,
                        Filename = sp.Filename,
                        FileNotFoundLocal = sp.FileNotFoundLocal,
                        FileNotFoundRemote = sp.FileNotFoundRemote,
                        FilePath = sp.FilePath
                    };
                    ret.Add(spart);

                    //aggiungo alla lista
                    foreach (var spt in grp)
                    {
                        var t = sp.Tools.FirstOrDefault(t => t.ToolId == spt.ToolId);
                        if (t != null)
                        {
                            spart.Tools.Add(t);
                            // Records the tool so the GenericOnly pass does not list it again.
                            assigned.Add(spt.ToolId);
                        }
                    }
                }
            }

            if (filter.SparePartFilterType.HasFlag(SparePartFilterType.GenericOnly))
            {
                // Suggestions for the same activity, bound to ride 100000.
                var grps = _db.Query<SparePartToolSuggested>(queryKit, filter.LocalScheduledActivityId, 100000).GroupBy(g => g.SP_TabRef).ToArray(); //Lista dei SP suggeriti nell'activity
                foreach (var grp in grps) //ora per ogni gruppo che contiene la lista di SP
                {
                    //file data, sp_tabref and filename + tools in the ride (in warehouse)
                    string spTabRef = grp.Key;
                    // Looked up in the same allRideSp list as the asset pass, so both passes share
                    // its attachment and tool objects.
                    var sp = allRideSp.FirstOrDefault(s => s.SP_TabRef.Equals(spTabRef));
                    if (sp == null)
                        continue;


                    //aggiungo alla lista gli attachment
                    var spart = new SparePartEx() //necessita per la conferma di sapere se il file è stato scaricato
                    {
                        SparePartId = sp.SparePartId,
                        SP_TabRef = sp.SP_TabRef,
                        FileDataId = sp.FileDataId,
                        FileDownloaded = sp.FileDownloaded,
                        Filename = sp.Filename,
                        FileNotFoundLocal = sp.FileNotFoundLocal,
                        FileNotFoundRemote = sp.FileNotFoundRemote,
                        FilePath = sp.FilePath
                    };

                    //aggiungo alla lista
                    foreach (var spt in grp)
                    {
                        //non deve ancora essere aggiunto
                        if (!assigned.Contains(spt.ToolId))
                        {
                            var t = sp.Tools.FirstOrDefault(t => t.ToolId == spt.ToolId);
                            if (t != null)
                            {
                                spart.Tools.Add(t);
                            }
                        }
                    }

                    // A kit whose remaining tools were all assigned in the asset pass, or never
                    // found, is dropped.
                    if (spart.Tools.Any())
                        ret.Add(spart);
                }
            }


            return ret;
        }

        /// <summary>
        /// Counts distinct ToolIds across all kits. Example: kits with tools {1,2} and {2,3} give
        /// 3. An empty list gives 0.
        /// </summary>
        public int GetDistinctUsedTools(List<SparePartEx> spExt)
        {
            List<int> toolsUsed = new List<int>();
            foreach (var s in spExt)
            {
                if (s.Tools.Any())
                {
                    foreach (var tool in s.Tools)
                    {
                        if (!toolsUsed.Contains(tool.ToolId))
                            toolsUsed.Add(tool.ToolId);
                    }
                }
            }

            return toolsUsed.Count;
        }

        public List<SparePartEx> GetUsedSpareParts(SparePartFilterToApply filter)
        {
            // A non-zero LocalScheduledActivityId selects the local path; otherwise
            // ScheduledActivityId is used.
            if (filter.LocalScheduledActivityId != 0)
                return GetUsedSparePartsForLocalScheduledActivity(filter);
            else
                return GetUsedSparePartsForScheduledActivity(filter);
        }

        private List<SparePartEx> GetUsedSparePartsForScheduledActivity(SparePartFilterToApply filter)
        {
            // Returns one row per usage record of this user in the activity and per spare part
            // containing the used tool, so one usage can appear under several tab references.
            string queryFlat = " SELECT s.SP_TabRef, t.ToolId, ap.UserId, u.UsedQty, u.WarehouseId " +
                        " FROM ActivityPartecipation as ap" +
                        " JOIN ActivityPartecipation_Usage as u ON ap.ActivityPartecipationId = u.ActivityPartecipationId" +
                        " JOIN Tool AS t ON t.ToolId = u.ToolId" +
                        " JOIN SparePart_Tool AS st ON st.ToolId = t.ToolId" +
                        " JOIN SparePart AS s ON s.SparePartId = st.SparePartId" +
                        " WHERE ap.ScheduledActivityId = ? and ap.UserId = ?";

            var res = new List<SparePartEx>();
            var flatUsages = _db.Query<FlatSparePartToolUsages>(queryFlat, filter.ScheduledActivityId, filter.UserId);
            // With no usage rows the method returns an empty list even when UsedOnly is not set.
            // The LocalScheduledActivityId variant still returns the attachments in that case.
            if (!flatUsages.Any())
                return res;

            var grpByTabRef = flatUsages.GroupBy(g => g.SP_TabRef).ToList();
            // The attachment list comes from the same filter, so its ride and filter conditions
            // decide which kits can carry usage.
            foreach (var group in GetSparePartAttachmentsForRide(filter))
            {
                var flatGroup = grpByTabRef.FirstOrDefault(w => w.Key.Equals(group.SP_TabRef));
                if (flatGroup != null)
                {
                    foreach (var flatSparePartToolUsage in flatGroup)
                    {
                        // Usage rows for tools the kit does not list are ignored.
                        var tool = group.Tools.FirstOrDefault(t => t.ToolId == flatSparePartToolUsage.ToolId);
                        if (tool == null)
                            continue;
                        // Writes the usage onto the tool object held in the attachment list. A
                        // null warehouse becomes -1. If a tool has several usage rows under one
                        // tab reference, the last one wins.
                        tool.WarehouseUsageQuantity = new WarehouseUsageQuantity
                        {
                            WarehouseId = flatSparePartToolUsage.WarehouseId ?? -1,
                            Quantity = flatSparePartToolUsage.UsedQty
                        };
                    }
                }

                // With UsedOnly, a copy of the kit keeps only tools with a positive used quantity
                // and is added only if at least one remains. Otherwise the whole kit is returned
                // with its tools annotated.
                if (filter.SparePartFilterType.HasFlag(SparePartFilterType.UsedOnly))
                {
                    var sp = new SparePartEx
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
                    // A tool counts as used only with a usage set and a quantity above 0, so
                    // zero-quantity records are filtered out.
                    sp.Tools.AddRange(group.Tools.Where(t => t.WarehouseUsageQuantity != null && t.WarehouseUsageQuantity.Quantity > 0));

                    if (sp.Tools.Count > 0)
                        res.Add(sp);
                }
                else
                {
                    //aggiungo alla lista gli attachment
                    res.Add(group);
                }
            }

            return res;
        }
        /// <summary>
        /// Same as the ScheduledActivityId variant, but keyed by LocalScheduledActivityId and with
        /// the attachment list loaded before the usage query.
        /// </summary>
        private List<SparePartEx> GetUsedSparePartsForLocalScheduledActivity(SparePartFilterToApply filter)
        {
            var allRideSp = GetSparePartAttachmentsForRide(filter);

            string queryFlat = " SELECT s.SP_TabRef, t.ToolId, ap.UserId, u.UsedQty, u.WarehouseId " +
                        " FROM ActivityPartecipation as ap" +
                        " JOIN ActivityPartecipation_Usage as u ON ap.ActivityPartecipationId = u.ActivityPartecipationId" +
                        " JOIN Tool AS t ON t.ToolId = u.ToolId" +
                        " JOIN SparePart_Tool AS st ON st.ToolId = t.ToolId" +
                        " JOIN SparePart AS s ON s.SparePartId = st.SparePartId" +
                        " WHERE ap.LocalScheduledActivityId = ? and ap.UserId = ?";

            var res = new List<SparePartEx>();
            // There is no early return here: without usage rows every attachment is still returned
            // when UsedOnly is not set.
            var grpByTabRef = _db.Query<FlatSparePartToolUsages>(queryFlat, filter.LocalScheduledActivityId, filter.UserId)
                .GroupBy(g => g.SP_TabRef).ToList();


            foreach (var group in allRideSp)
            {
                // Kits whose tab reference has no usage rows keep their tools unannotated.
                var flatGroup = grpByTabRef.FirstOrDefault(w => w.Key.Equals(group.SP_TabRef));
                if (flatGroup != null)
                {
                    foreach (var flatSparePartToolUsage in flatGroup)
                    {
                        var tool = group.Tools.FirstOrDefault(t => t.ToolId == flatSparePartToolUsage.ToolId);
                        if (tool == null)
                            continue;
                        // Last usage row per tool wins; a null warehouse becomes -1.
                        tool.WarehouseUsageQuantity = new WarehouseUsageQuantity
                        {
                            WarehouseId = flatSparePartToolUsage.WarehouseId ?? -1,
                            Quantity = flatSparePartToolUsage.UsedQty
                        };
                    }
                }

                // UsedOnly keeps only kits with at least one tool whose used quantity is above 0.
                if (filter.SparePartFilterType.HasFlag(SparePartFilterType.UsedOnly))
                {
                    var sp = new SparePartEx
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
                    sp.Tools.AddRange(group.Tools.Where(t => t.WarehouseUsageQuantity != null && t.WarehouseUsageQuantity.Quantity > 0));

                    if (sp.Tools.Count > 0)
                        res.Add(sp);
                }
                else
                {
                    //aggiungo alla lista gli attachment
                    res.Add(group);
                }
            }

            // Kits keep the order of the attachment list.
            return res;
        }
    }
}
