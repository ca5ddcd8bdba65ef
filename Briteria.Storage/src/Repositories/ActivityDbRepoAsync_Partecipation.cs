/*
 * Keeps app-side activity participations and linked query definitions in the local SQLite store.
 * New or edited participations are written with Dirty set, and the two lookups used at commit time
 * read back only dirty rows. A dirty row is matched either by its local id or by its server id.
 * Query links come in from protocol objects and are upserted in one transaction, and
 * GetQueryLinkedTo reads them back by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SQLite;
using rides.protocol;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Enums;
using Briteria.Storage.Entities;
using Briteria.Logger;

namespace Briteria.Storage.Repositories
{
	public partial class ActivityDbRepoAsync : DbRepoAsync<DB_ScheduledActivity>
	{


        /// <summary>
        /// Insert a new ActivityPartecipation
        /// to be manually committed
        /// </summary>
		public async Task<ActivityPartecipationEx> InsertPartecipationFromApp(
                ScheduledActivityEx scheduledActivity, 
                int userId)
		{
            // Stays null unless the transaction body gets as far as building the result, so
            // callers can receive null.
            ActivityPartecipationEx partecipation = null;

            // The row insert and the user lookup share one connection inside a transaction. This
            // method does not commit anything remotely; the row is only flagged for a later
            // commit.
            await _db.RunInTransactionAsync(c =>
                {
                    try
                    {
                        var db_act = new DB_ActivityPartecipation();

                        //get the new id
                        var newId = LocalEntityHelper.GetNewTimeStampId();

                        // The same timestamp id fills both the server and local participation ids
                        // until a server id replaces it.
                        db_act.ActivityPartecipationId = newId;
                        db_act.LocalActivityPartecipationId = newId;

                        // Both the server and local scheduled activity ids are copied, so
                        // GetActPartToBeCommitted can later match the row by either one.
                        db_act.ScheduledActivityId = scheduledActivity.ScheduledActivityId;
                        db_act.LocalScheduledActivityId = scheduledActivity.LocalScheduledActivityId;

                        db_act.UserId = userId;
                        db_act.Date = DateTime.UtcNow;

                        // Dirty marks the row as pending; GetActPartToBeCommitted only returns
                        // rows with this flag.
                        db_act.Dirty = true;

                        c.Insert(db_act);

                        // Id is read back after Insert. GetValueOrDefault gives 0 if no key was
                        // set.
                        int id = db_act.Id.GetValueOrDefault();

                        partecipation = new ActivityPartecipationEx();
                        partecipation.Id = id;

                        partecipation.ScheduledActivityId = db_act.ScheduledActivityId;
                        partecipation.LocalScheduledActivityId = db_act.LocalScheduledActivityId;

                        partecipation.ActivityPartecipationId = db_act.ActivityPartecipationId;
                        partecipation.LocalActivityPartecipationId = db_act.LocalActivityPartecipationId;
                        partecipation.Date = db_act.Date;

                        partecipation.User = new UserForUI();
                        partecipation.User.UserId = userId;

                        // The user row is optional; without it the result keeps only UserId and
                        // leaves the name fields unset.
                        var dbUser = c.Find<DB_User>(db_act.UserId);
                        if (dbUser != null)
                        {
                            partecipation.User.UserName = dbUser.Username;
                            partecipation.User.FirstName = dbUser.FirstName;
                            partecipation.User.LastName = dbUser.LastName;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and not rethrown, so the method returns whatever
                        // partecipation held at that point.
                        Logger.Logger.Default.Log(ex);
                    }

                    return;
                });

            return partecipation;
        }


        /// <summary>
        /// Copies only the editable time, travel, expense and note fields onto the stored row found
        /// by Id. Ids, user and date keep their stored values.
        /// </summary>
        public async Task UpdatePartecipationFromApp(ActivityPartecipationEx partecipation)
        {
            DB_ActivityPartecipation a = await _db.FindAsync<DB_ActivityPartecipation>(partecipation.Id.GetValueOrDefault());

            // Sets Dirty again so the edit is picked up by GetActPartToBeCommitted.
            a.Dirty = true;

            a.Hour = partecipation.Hour;
            a.Minute = partecipation.Minute;
            a.Note = partecipation.Note;

            a.HourExtra = partecipation.HourExtra;
            a.TravelGoingHour = partecipation.TravelGoingHour;
            a.TravelReturnHour = partecipation.TravelReturnHour;

            a.Receipt = partecipation.Receipt;
            a.Km = partecipation.Km;
            a.Vehicle = partecipation.Vehicle;

            await _db.UpdateAsync(a);
        }


        /// <returns>
        /// Remember to work on a transaction!
        /// </returns>
        public Task<DB_ActivityPartecipation> GetActPartToBeCommitted(int schedActId, int? localScheduledActivityId)
        {
            // When a local scheduled activity id is given, schedActId is ignored. The match then
            // uses the local id alone.
            if (localScheduledActivityId.HasValue)
            {
                return _db.Table<DB_ActivityPartecipation>().Where(s => s.LocalScheduledActivityId != null &&
                                                                  s.LocalScheduledActivityId == localScheduledActivityId.Value &&
                                                                  s.Dirty).
                                                             FirstOrDefaultAsync();
            }
            else
            {
                // Without a local id, the match falls back to the server scheduled activity id. In
                // both branches the first dirty row is returned, or null if none matches.
                return _db.Table<DB_ActivityPartecipation>().Where(s => s.ScheduledActivityId == schedActId &&                                                   
                                                                         s.Dirty).
                                                             FirstOrDefaultAsync();
            }

        }



        /// <returns>
        /// Remember to work on a transaction!
        /// </returns>
        public Task<List<DB_ActivityPartecipationUsage>> GetActPartUsagesToBeCommitted(int actPartId, int? localActivityPartecipationId)
        {
            // The flag decides whether the helper works by local id or by server id. When it is
            // false, the local id passed below is 0 from GetValueOrDefault.
            bool local = localActivityPartecipationId.HasValue;
            return LocalEntityHelper.GetListActivityPartecipationUsage_LocalExtended(_db,
                                                                                     local,
                                                                                     actPartId,
                                                                                     localActivityPartecipationId.GetValueOrDefault(),
                                                                                     true);


        }




        /// <summary>
        /// Pairs a server and a local scheduled activity id, either of which may be null.
        /// </summary>
        private class ScheduledActivityIndex
        {
            public int? ScheduledActivityId { get; set; }
            public int? LocalScheduledActivityId { get; set; }
        }



        public Task<List<DB_ActivityQueryLinkedTo>> GetQueryLinkedTo(string queryReference)
        {
            // A null or empty reference returns an empty list without touching the database.
            if (string.IsNullOrEmpty(queryReference)) return Task.FromResult(new List<DB_ActivityQueryLinkedTo>());

            // The reference is bound as a parameter. LIMIT 1 means the list holds at most one row.
            var query = " SELECT *" +
                        "  FROM ActivityQueryLinkedTo" +
                        "  WHERE QueryReference = ?" +
                        "  LIMIT 1";

            return _db.QueryAsync<DB_ActivityQueryLinkedTo>(query, queryReference);


        }

        public async Task<List<GenericData>> RunGerericQuery(string queryParam)
        {
           
            // The given SQL text runs unchanged with no parameters, and result columns are mapped
            // onto GenericData.
            return await _db.QueryAsync<GenericData>(queryParam);
        }


        public Task InsertOrUpdateQueryLinkTo(List<rides.protocol.ActivityQueryLinkedTo> activityQueryLinkedToList)
        {
            // A null or empty list returns a completed task and opens no transaction.
            if (activityQueryLinkedToList == null || activityQueryLinkedToList.Count==0)
            {
                return Task.CompletedTask;
            }
     
            // All items are written in one transaction, so the batch is stored together.
            return _db.RunInTransactionAsync(c =>
            {
                foreach (var item in activityQueryLinkedToList)
                { 
                    var localItem = new DB_ActivityQueryLinkedTo();
                    localItem.ActivityQueryLinkedToId = item.ActivityQueryLinkedToId;
                    localItem.QueryReference = item.QueryReference;
                    localItem.Query = item.Query;
                    localItem.Columns = item.Columns;
                    localItem.OutputFormat = item.OutputFormat;
                    
                    // InsertOrReplace overwrites a row that has the same primary key instead of
                    // adding a second one.
                    c.InsertOrReplace(localItem);
                }

                            
            });

        }
	}
}
