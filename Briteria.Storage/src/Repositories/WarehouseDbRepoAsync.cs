/*
 * Copies warehouse lists received as protocol objects into the Warehouse table and its
 * Warehouse_Tool stock rows, deletes warehouses together with their stock, and reads back the
 * newest warehouse stock change. Both write methods run all their statements in one transaction on
 * the connection held by the base class.
 */
using Briteria.Storage.Entities;

using rides.protocol;

using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briteria.Storage.Repositories
{
    public class WarehouseDbRepoAsync : DbRepoAsync<DB_Warehouse>
    {
        public WarehouseDbRepoAsync(SQLiteAsyncConnection db) : base(db)
        {
        }


        /// <summary>
        /// Null or empty input returns a completed task without opening a transaction.
        /// </summary>
        public Task InsertOrUpdateWarehouse(List<Warehouse> warehouses)
        {
             if (warehouses == null || warehouses.Count == 0)
            {
                return Task.CompletedTask;
            }           

            return _db.RunInTransactionAsync(c =>
            {
                foreach(var warehouse in warehouses) {

                    var dbWarehouse = new DB_Warehouse();

                    dbWarehouse.WarehouseId = warehouse.WarehouseId;
                    dbWarehouse.Description = warehouse.Description;
                    dbWarehouse.IsDefault = warehouse.IsDefault;
                    dbWarehouse.LastModify = warehouse.LastModify; 

                    c.InsertOrReplace(dbWarehouse);
                                  


                    //insert or replace warehouse stock
                    //delete the stock rows present in the list

                    //crea una str del tipo:toolid,toolid,toolid
                    var sqlDeleteStockCheaps = "DELETE FROM Warehouse_Tool WHERE WarehouseId = ? AND ToolId in (" + string.Join(",", warehouse.WarehouseStock.Select(t => t.ToolId)) + ")";

                    // Deletes only this warehouse's stock rows whose ToolId is in the incoming
                    // list, for example IN (4,7), before reinserting them; stock rows for other
                    // tools stay.
                    c.Execute(sqlDeleteStockCheaps, warehouse.WarehouseId);

                    var dbStockCheaps = new List<DB_Warehouse_Tool>();

                    foreach (var stockCheap in warehouse.WarehouseStock)
                    {
                        var dbStock = new DB_Warehouse_Tool();

                        // The stock row takes WarehouseId from the stock item, not from the
                        // enclosing warehouse.
                        dbStock.WarehouseId = stockCheap.WarehouseId;
                        dbStock.ToolId = stockCheap.ToolId;
                        dbStock.Quantity = stockCheap.Quantity;


                        dbStockCheaps.Add(dbStock);
                    }

                    // The true argument wraps the batch in its own transaction, which nests inside
                    // the outer one.
                    c.InsertAll(dbStockCheaps, true);

                }





            });
        }

        /// <summary>
        /// Each id deletes the warehouse by primary key through a stub holding only WarehouseId,
        /// then deletes all its stock rows; unknown ids delete nothing.
        /// </summary>
        public Task DeleteWarehouses(List<int> warehouses)
        {
            if (warehouses == null || warehouses.Count == 0)
            {
                return Task.CompletedTask;
            }

            return _db.RunInTransactionAsync(c =>
            {
                foreach (var warehouseId in warehouses)
                {
                    var dbWarehouse = new DB_Warehouse();

                    dbWarehouse.WarehouseId = warehouseId;

                    c.Delete(dbWarehouse);

                    c.Execute("DELETE FROM Warehouse_Tool WHERE WarehouseId = ?", warehouseId);

                }
            });
        }


        /// <summary>
        /// Because this is an inner join, warehouses without stock rows never appear. Ties on
        /// LastModify go to the higher WarehouseId, then to the higher ToolId.
        /// </summary>
        public async Task<WarehouseJoinedLite> GetMaxLastModify()
        {
            // Costruisci la query per recuperare w.LastModify e wt.ToolId
            string query = @" SELECT w.LastModify, w.WarehouseId, wt.ToolId" +
                          "   FROM Warehouse as w" +
                          "  JOIN Warehouse_Tool as wt ON w.WarehouseId = wt.WarehouseId" +
                          "  ORDER BY w.LastModify DESC, w.WarehouseId DESC, wt.ToolId DESC" +
                          "  LIMIT 1 ";

            // Any query error, like an empty result, yields Empty instead of an exception.
            try
            {
                // Esegui la query e ottieni i risultati come oggetti di tipo WarehouseJoinedLite
                var results = await _db.QueryAsync<WarehouseJoinedLite>(query);

                // Ritorna il primo risultato, che rappresenta il massimo LastModify
                return results.FirstOrDefault() ?? WarehouseJoinedLite.Empty;

            }
            catch (Exception) 
            { 
                return WarehouseJoinedLite.Empty;
            }


        }


    }

    public class WarehouseJoinedLite
    {
        /// <summary>
        /// Each read returns a new instance with LastModify set to DateTime.MinValue and null ids.
        /// </summary>
        public static WarehouseJoinedLite Empty => new() { LastModify = DateTime.MinValue, WarehouseId = default, ToolId = default };

        public DateTime LastModify { get; set; }

        public int? WarehouseId { get; set; }

        public int? ToolId { get; set; }
    }



}
