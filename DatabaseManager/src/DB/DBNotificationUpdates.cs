/*
 * Records, reads and clears per-type change markers in the DB_NotificationUpdate table through the
 * shared Briteria.DBManager.Database.Database.DB connection. InsertUpdates writes one row for each
 * id, GetItemsUpdated returns the stored ids for a type, and DelItemsUpdated removes every row of
 * that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteria.Storage.Entities;
using SQLite;
using Briteria.Common;
using rides.protocol;
using System.Threading.Tasks;


namespace DatabaseManager.DB
{
    public class DBNotificationUpdates : IDBNotificationUpdates, IDBGenerics
    {
        public void InsertUpdates(NotificationTypes notificationType, List<int> ids)
        {
            // A null list stores a single row with Id -1 in place of per-id rows. An empty list
            // reaches InsertAll with no rows.
            if (ids == null) {
                
                DB_NotificationUpdate oDbActUpdate = new DB_NotificationUpdate() {
                    NotificationId = DateTime.Now,
                    NotificationType=notificationType,
                    Id = -1
                };
                Briteria.DBManager.Database.Database.DB.Insert(oDbActUpdate, true);
                return;
            }


            List<DB_NotificationUpdate> oActUpds = new List<DB_NotificationUpdate>();
            // DateTime.Now is read on each iteration, so rows in one batch can carry slightly
            // different NotificationId values.
            foreach (var nid in ids) {
                DB_NotificationUpdate oDbActUpdate = new DB_NotificationUpdate()
                {
                    NotificationId = DateTime.Now,
                    NotificationType=notificationType,
                    Id = nid
                    
                };

                oActUpds.Add(oDbActUpdate);
            }
       
            Briteria.DBManager.Database.Database.DB.InsertAll(oActUpds, true);
        }

        public async Task<List<int>> GetItemsUpdated(NotificationTypes notType)
        {
            // Duplicates are kept, and a type recorded with a null list yields -1 among the ids.
            List<DB_NotificationUpdate> oActUpds = (await Briteria.DBManager.Database.Database.DB.TableAsync<DB_NotificationUpdate>()).Where(tt => tt.NotificationType == notType).ToList();
            List<int> res = new List<int>();
            foreach (DB_NotificationUpdate nt in oActUpds)
            {
                res.Add(nt.Id);
            }

            return res;
        }

		public async Task DelItemsUpdated(NotificationTypes notType)
		{
			// The rows are reloaded here instead of reusing an earlier GetItemsUpdated result, so
			// rows added between the two calls are deleted as well.
			List<DB_NotificationUpdate> oActUpds = (await Briteria.DBManager.Database.Database.DB.TableAsync<DB_NotificationUpdate>()).Where(tt => tt.NotificationType == notType).ToList();
			await Briteria.DBManager.Database.Database.DB.DeleteAllAsync(oActUpds);
		}

    }
}
