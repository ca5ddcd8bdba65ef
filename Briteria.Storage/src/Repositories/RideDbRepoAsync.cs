/*
 * Keeps the local Ride table and its Ride_SparePart link rows in step with rides received from the
 * protocol layer. Incoming rides are written together with their spare-part links, deleted rides
 * lose both their row and their links, and GetMaxLastModify reports the newest stored change.
 * GetRidesWithSpareParts reads the shared QrCodeHelper.CurrentQrCode state, so its result depends
 * on which QR code is current when it is called.
 */
using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteria.Logger;
using Briteria.Storage.Entities;
using Briteria.Storage.Helpers;

namespace Briteria.Storage.Repositories
{
    public class RideDbRepoAsync : DbRepoAsync<DB_Ride>
    {
        public RideDbRepoAsync(SQLiteAsyncConnection db) : base(db)
        {
        }

        public Task InsertRides(List<rides.protocol.Ride> rides)
        {
            // A null or empty list returns an already completed task, so no transaction is opened.
            if (rides == null || rides.Count == 0)
            {
                return Task.CompletedTask;
            }

            // The whole batch runs in one transaction, so a failure on any ride leaves none of the
            // batch applied.
            return _db.RunInTransactionAsync(c =>
            {
                foreach (var ride in rides)
                {
                    var r = new DB_Ride();
                    r.RideId = ride.RideId;
                    r.RootCategoryId = ride.RootCategoryId;
                    r.Description = ride.Description;
                    r.Name = ride.Name;
                    r.LastModify = ride.LastModify;
                    r.Version = ride.Version;

                    c.InsertOrReplace(r);

                    // The ride's existing links are removed before the new ones are written, so
                    // the stored links become exactly the incoming SparePartIds rather than a
                    // merge with older ones.
                    c.Execute("DELETE FROM Ride_SparePart WHERE RideId = ?", ride.RideId);

                    var toolList = new List<DB_Ride_SparePart>();
                    foreach (var sp in ride.SparePartIds)
                    {
                        var entity = new DB_Ride_SparePart();
                        entity.RideId = ride.RideId;
                        entity.SparePartId = sp;
                        toolList.Add(entity);
                    }

                    c.InsertAll(toolList, true);
                }
            });
        }

        public Task DeleteRides(List<int> rideIds)
        {
            if (rideIds == null || rideIds.Count == 0)
            {
                return Task.CompletedTask;
            }

            return _db.RunInTransactionAsync(c =>
            {
                foreach (var rideId in rideIds)
                {
                    // A stub carrying only RideId is passed to Delete. The link rows are then
                    // removed with raw SQL in the same transaction.
                    var r = new DB_Ride();
                    r.RideId = rideId;
                    c.Delete(r);

                    c.Execute("DELETE FROM Ride_SparePart WHERE RideId = ?", rideId);
                }

            });
        }

        public async Task<Tuple<DateTime, int>> GetMaxLastModify()
        {
            // Both "no entity" and any exception give the same (DateTime.MinValue, 0) pair, so
            // callers cannot tell them apart.
            try
            {
                var ride = await GetMaxLastModifyEntity();
                if (ride != null)
                {
                    return new Tuple<DateTime, int>(ride.LastModify, ride.RideId);
                }

                return new Tuple<DateTime, int>(DateTime.MinValue, 0);
            }
            catch (Exception ex)
            {
                return new Tuple<DateTime, int>(DateTime.MinValue, 0);
            }
        }

        public Task<List<DB_Ride>> GetRidesWithSpareParts()
        {
            // With any other QR code type the string stays empty and every ride that has at least
            // one spare-part link is returned.
            string addQrCodeRideFilter = "";
            var qrCode = QrCodeHelper.CurrentQrCode;
            if (qrCode.EntityCodeType == QrCodeEntityType.Ride)
            {
                addQrCodeRideFilter = " AND (r.RideId=100000 OR r.RideId IN (" + qrCode.EntityId + "))";
            }
            else if (qrCode.EntityCodeType == QrCodeEntityType.Category || qrCode.EntityCodeType == QrCodeEntityType.SparePart)
            {
                // Keeps only comma-separated entries that parse as integers. For example, "3, x,7"
                // yields "3,7", so the clause becomes "r.RideId IN (3,7)".
                var joinedRideIds = (qrCode.Filter.JoinRideIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim()).Where(s => int.TryParse(s, out _));
                addQrCodeRideFilter = " AND (r.RideId=100000 OR r.RideId IN (" + String.Join(",", joinedRideIds) + "))";
            }

            // The QR filter is placed inside the EXISTS subquery, where it still refers to the
            // outer ride alias r.
            var query = @" SELECT r.*
                            FROM Ride AS r
                            WHERE EXISTS (
                                    SELECT *
                                    FROM Ride_SparePart AS s
                                    WHERE s.RideId = r.RideId
                                    " + addQrCodeRideFilter +
                            ") ORDER BY r.NAME";

            return _db.QueryAsync<DB_Ride>(query);
        }

        public async Task<Boolean> HasSpareParts(int rideId)
        {
            // Counts the link rows for the ride. Any count above zero means it has spare parts.
            var count = await _db.Table<DB_Ride_SparePart>().Where(s => s.RideId == rideId).CountAsync();
            return count > 0;            
        }
    }
}
