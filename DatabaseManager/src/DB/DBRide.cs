/*
 * Stores, deletes and updates ride rows the same way DBCategory handles categories, and reports
 * the newest LastModify among stored rides for the current user.
 */
using Briteria.DBManager.Database;
using Briteria.Storage.Entities;
using rides.protocol;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using Briteria.Common;

namespace DatabaseManager.DB
{
    public class DBRide : IDBRide, IDBGenerics
    {
        /// <summary>
        /// Copies RideId, RootCategoryId, Description and Name of each ride into a new row and
        /// inserts them all in one InsertAll call.
        /// </summary>
        public void InsertRides(List<Ride> rides)
        {
            List<DB_Ride> dbRides = new List<DB_Ride>();
            foreach (Ride ride in rides)
            {
                DB_Ride dbRide = new DB_Ride();
                dbRide.RideId = ride.RideId;
                dbRide.RootCategoryId = ride.RootCategoryId;
                dbRide.Description = ride.Description;
                dbRide.Name = ride.Name;
                
                dbRides.Add(dbRide);
            }
            Database.DB.InsertAll(dbRides, true);
        }
        public void DeleteRides(List<int> rideIds)
        {
            List<DB_Ride> dbRides = new List<DB_Ride>();
            foreach (int rideId in rideIds)
            {
                // Rows carry only RideId, so deletion depends on the id alone.
                dbRides.Add(new DB_Ride { RideId = rideId });
            }
            Database.DB.DeleteAll(dbRides);
        }

        /// <summary>
        /// Moves a ride under newCategoryId and renames it. With a rideId of zero or below, no
        /// query runs, the list stays empty and nothing is written; a positive id that matches no
        /// row also writes nothing.
        /// </summary>
        public async Task UpdateRidesAsync(int rideId, int newCategoryId, string newName)
        {
            List<DB_Ride> rides = new List<DB_Ride>();
            if (rideId > 0)
            {
                rides = await Database.DB.QueryAsync<DB_Ride>("SELECT * FROM Ride WHERE RideId = ?", rideId);
            }
            if (rides.Any())
            {
                foreach (var ride in rides)
                {
                    ride.RootCategoryId = newCategoryId;
                    ride.Name = newName;
                }
                await Database.DB.UpdateAllAsync(rides);
            }
        }

        /// <summary>
        /// Reads the newest LastModify over a fresh per-user connection. An empty table or any
        /// exception gives DateTime.MinValue, and the connection is disposed either way.
        /// </summary>
        public DateTime GetMaxLastModify()
        {
            SQLite.SQLiteConnection connection = null;
            try
            {
                connection = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId);
                var result = connection.Table<DB_Ride>().OrderByDescending(r => r.LastModify).FirstOrDefault();
                return result != null ? result.LastModify : DateTime.MinValue;
            }
            catch (Exception ex)
            {
                return DateTime.MinValue;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Async variant with the same DateTime.MinValue fallback.
        /// </summary>
        public async Task<DateTime> GetMaxLastModifyAsync()
        {
            try
            {
                var result = await App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId).Table<DB_Ride>().OrderByDescending(r => r.LastModify).FirstOrDefaultAsync();
                return result != null ? result.LastModify : DateTime.MinValue;
            }
            catch (Exception ex)
            {
                return DateTime.MinValue;
            }
        }
    }
}
