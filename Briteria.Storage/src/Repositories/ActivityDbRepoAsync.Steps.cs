/*
 * Persists scheduled-activity data in SQLite: it rewrites client-side ids to server ids across the
 * related tables, clears Dirty flags once a sent commit is confirmed, and reads or writes step
 * states, step lists, activity data, participations and visibility permissions. The public methods
 * go through the shared async connection _db. Several of them wrap their statements in
 * RunInTransactionAsync so that a group of writes is applied together. The private helpers take a
 * synchronous SQLiteConnection instead, so they run inside whatever transaction the caller already
 * holds. Rows marked Dirty are what the "ToBeCommitted" queries return, and
 * MarkScheduledActivityCommitted resets that flag only on rows that still match what was sent.
 */
using System.Threading.Tasks;
using Briteria.Storage;
using Briteria.Storage.Entities;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using SQLite;
using Briteria.UIEntities.Entities;
using Briteria.Logger;
using Briteria.UIEntities;
using rides.protocol.Entities;
using rides.protocol;
using rides.protocol.Commands;

namespace Briteria.Storage.Repositories
{
    public partial class ActivityDbRepoAsync : DbRepoAsync<DB_ScheduledActivity>
    {
        #region private methods

        /// <summary>
        /// Moves every row tied to one scheduled activity from its client ids to the server ids in
        /// idMap. Each id pair is acted on only when ClientId differs from ServerId. An UPDATE
        /// whose WHERE finds no row simply changes nothing, so the method can be called even when
        /// some tables hold nothing for this activity. All statements run on the caller's
        /// connection c.
        /// </summary>
        private void UpdateScheduledActivityIdMapping(ActivityIdMap idMap, int userId, SQLiteConnection c)
        {
            // ScheduledActivityIds is dereferenced without a null check, so idMap must always
            // carry it; ActivityIds and ActivityPartecipationIds may be null, and a null pair
            // counts as unchanged.
            bool scheduledActivityIdHasChanged = idMap.ScheduledActivityIds.ClientId != idMap.ScheduledActivityIds.ServerId; ;
            bool activityIdHasChanged = idMap.ActivityIds != null && idMap.ActivityIds.ClientId != idMap.ActivityIds.ServerId;
            bool activityPartecipationIdHasChanged = idMap.ActivityPartecipationIds != null && idMap.ActivityPartecipationIds.ClientId != idMap.ActivityPartecipationIds.ServerId;

            //se l'attività proviene da un revert nel server, ma non ha avuto nessun refresh
            //mi aspetto che tutti gli ids rappresentino la stessa attività
            if (activityIdHasChanged)
            {
                // When the activity id changed, the same statement also moves ScheduledActivityId.
                // That is why the else-if below only handles the case where the scheduled id alone
                // changed. If the scheduled ids happen to be equal, setting ScheduledActivityId to
                // ServerId is a no-op.
                c.Execute("UPDATE ScheduledActivity SET ActivityId = ?, ScheduledActivityId = ? WHERE ScheduledActivityId = ?; ", idMap.ActivityIds.ServerId, idMap.ScheduledActivityIds.ServerId, idMap.ScheduledActivityIds.ClientId);
            }
            else if (scheduledActivityIdHasChanged)
            {
                // Only the scheduled-activity key changes here; ActivityId stays as it is.
                c.Execute("UPDATE ScheduledActivity SET ScheduledActivityId = ? WHERE ScheduledActivityId = ?; ", idMap.ScheduledActivityIds.ServerId, idMap.ScheduledActivityIds.ClientId);
            }

            //per sicurezza li aggiorno tutti come foreign key
            UpdateAttachmentForeignKeys(idMap, c);

            //aggiorno ActivityPartecipation Id (anche l'UserId, per qualsiasi caso)
            if (activityPartecipationIdHasChanged)
            {
                // The update is limited to the current user's participation row for this scheduled
                // activity, and that row is also repointed to the server scheduled id.
                c.Execute("UPDATE ActivityPartecipation SET ActivityPartecipationId = ?, ScheduledActivityId = ? WHERE ScheduledActivityId = ? AND UserId = ?; ", idMap.ActivityPartecipationIds.ServerId, idMap.ScheduledActivityIds.ServerId, idMap.ScheduledActivityIds.ClientId, userId);

                //e ActivityPartecipation_Usage Id
                c.Execute("UPDATE ActivityPartecipation_Usage SET ActivityPartecipationId = ? WHERE ActivityPartecipationId = ? ; ", idMap.ActivityPartecipationIds.ServerId, idMap.ActivityPartecipationIds.ClientId);
            }

            //CASI DI ID MAPPING - se una tupla non è presente sul database, saranno aggiornate 0 righe
            //ActivityStep e ActivityStepData
            if (idMap.ActivityStepIds != null)
            {
                // Step pairs whose ids are already equal are skipped. For example, pairs (5→5) and
                // (-2→14) leave only (-2→14) to update.
                var distinctStepIdsNoMatch = idMap.ActivityStepIds.Where(s => s.ClientId != s.ServerId).ToList();
                foreach (var stepIds in distinctStepIdsNoMatch)
                {

                    // The match needs both the client step id and the client scheduled id, so a
                    // step id that recurs under another activity is left alone.
                    c.Execute("UPDATE ActivityStep SET StepId = ?, ScheduledActivityId = ? WHERE StepId = ? AND ScheduledActivityId = ?; ", stepIds.ServerId, idMap.ScheduledActivityIds.ServerId, stepIds.ClientId, idMap.ScheduledActivityIds.ClientId);

                    // Step state rows use the same key pair as ActivityStep and are moved in the
                    // same way, so the two tables stay joined.
                    c.Execute("UPDATE ActivityStepState SET StepId = ?, ScheduledActivityId = ? WHERE StepId = ? AND ScheduledActivityId = ?; ", stepIds.ServerId, idMap.ScheduledActivityIds.ServerId, stepIds.ClientId, idMap.ScheduledActivityIds.ClientId);
                }
            }

            //ActivityPartecipation_Usage Id
            if (idMap.ActivityPartecipationUsageIds != null)
            {
                // Only usage pairs whose client and server ids differ are processed.
                var distinctUsageIdsNoMatch = idMap.ActivityPartecipationUsageIds.Where(s => s.ClientId != s.ServerId).ToList();
                foreach (var usageIds in distinctUsageIdsNoMatch)
                {
                    if (idMap.ActivityPartecipationIds != null)
                    {
                        // The WHERE clause compares ActivityPartecipationId with the server
                        // participation id. When the participation id changed, the statement
                        // further up has already moved usage rows to that value; when it did not
                        // change, client and server ids are equal.
                        c.Execute("UPDATE ActivityPartecipation_Usage SET ActivityPartecipationUsageId = ?, ActivityPartecipationId = ? WHERE ActivityPartecipationUsageId = ? AND ActivityPartecipationId = ?; ", usageIds.ServerId, idMap.ActivityPartecipationIds.ServerId, usageIds.ClientId, idMap.ActivityPartecipationIds.ServerId);
                    }
                    else
                    {
                        // quando per l'(sent) usage non abbiamo l'id di ActivityPartecipation
                        //lo vado a prendere a partire da Activity Partecipation
                        //così riesco a fare l'aggiornamento
                        var dbParte = c.Query<DB_ActivityPartecipation>(@" SELECT ap.*
                                        FROM ActivityPartecipation as ap
                                        JOIN ActivityPartecipation_Usage as apu on ap.LocalActivityPartecipationId = apu.LocalActivityPartecipationId
                                        WHERE apu.LocalActivityPartecipationUsageId = ?
                                        LIMIT 1", usageIds.ClientId).FirstOrDefault();
                        // With no participation row reachable through the local-id join, the usage
                        // is left unchanged.
                        if (dbParte != null)
                        {
                            // The participation found through the local join supplies both the new
                            // ActivityPartecipationId and the value matched in the WHERE clause.
                            c.Execute("UPDATE ActivityPartecipation_Usage SET ActivityPartecipationUsageId = ?, ActivityPartecipationId = ? WHERE ActivityPartecipationUsageId = ? AND ActivityPartecipationId = ?; ", usageIds.ServerId, dbParte.ActivityPartecipationId, usageIds.ClientId, dbParte.LocalActivityPartecipationId);

                        }
                    }
                }
            }

            //se il ScheduledActivity ha cambiato ID, va aggiornato anche il permesso di visibilità (attraverso ID locale)
            if (scheduledActivityIdHasChanged)
            {
                // Permission rows are keyed by ScheduledActivityId, so they must follow the rename
                // or the activity would no longer be found by the visibility queries further down.
                c.Execute("UPDATE ScheduledActivity_User_Permission SET ScheduledActivityId = ? WHERE ScheduledActivityId = ?; ", idMap.ScheduledActivityIds.ServerId, idMap.ScheduledActivityIds.ClientId);
            }
        }

        /// <summary>
        /// Rewrites Attachment foreign keys in this order: activity-detail attachments, then header
        /// attachments, then per-step attachments, then attachments keyed by the ticket id. The
        /// detail and header statements split rows on ActivityId IS NOT NULL versus ActivityId IS
        /// NULL AND StepId IS NULL, so the two never overlap.
        /// </summary>
        private void UpdateAttachmentForeignKeys(ActivityIdMap idMap, SQLiteConnection c)
        {
            //aggiornamento master-details: prima gli attachments di details

            //activity-detail
            if (idMap.ActivityIds != null && idMap.ActivityIds.ServerId != idMap.ActivityIds.ClientId)
            {
                // The WHERE clause picks every attachment of the client scheduled activity that
                // has any ActivityId. Those rows receive the server activity id and the server
                // scheduled id together.
                c.Execute("UPDATE Attachment SET ActivityId = ?, ScheduledActivityId = ? WHERE ScheduledActivityId = ? AND ActivityId IS NOT NULL; ", idMap.ActivityIds.ServerId, idMap.ScheduledActivityIds.ServerId, idMap.ScheduledActivityIds.ClientId);
            }

            //activity header
            if (idMap.ScheduledActivityIds != null && idMap.ScheduledActivityIds.ServerId != idMap.ScheduledActivityIds.ClientId)
            {
                // Header attachments carry neither an ActivityId nor a StepId; only their
                // scheduled id is changed.
                c.Execute("UPDATE Attachment SET ScheduledActivityId = ? WHERE ScheduledActivityId = ? AND ActivityId IS NULL AND StepId IS NULL; ", idMap.ScheduledActivityIds.ServerId, idMap.ScheduledActivityIds.ClientId);
            }

            // Unlike the mapping method, this loop does not skip step pairs whose ids are equal.
            // Such a pair still rewrites ScheduledActivityId on that step's attachments.
            if (idMap.ActivityStepIds != null)
            {
                //allegati su ActivityStep
                foreach (var step in idMap.ActivityStepIds)
                {
                    // The match needs the client scheduled id, so an attachment already moved by
                    // the detail statement above no longer matches here.
                    c.Execute("UPDATE Attachment SET ScheduledActivityId = ?, StepId = ? WHERE ScheduledActivityId = ? AND StepId = ? ; ", idMap.ScheduledActivityIds.ServerId, step.ServerId, idMap.ScheduledActivityIds.ClientId, step.ClientId);

                }
            }

            // Attachments whose ActivityId equals the ticket's client id get the ticket's server
            // id. The WHERE clause has no scheduled-activity filter.
            if (idMap.TicketIds != null && idMap.TicketIds.ServerId != idMap.TicketIds.ClientId)
            {
                //aggiornamento master-details: poi gli attachments di master
                c.Execute("UPDATE Attachment SET ActivityId = ? WHERE ActivityId = ? ", idMap.TicketIds.ServerId, idMap.TicketIds.ClientId);
            }

            //non penso che ActivityStepData mi serva, sarà recuperato dagli steps
        }
        /// <summary>
        /// Clears Dirty on each piece of a commit that the server accepted. Every UPDATE lists, in
        /// its WHERE clause, the fields as they were sent. A row the user changed after sending no
        /// longer matches, so it stays Dirty and is picked up by the next commit. Each section
        /// builds its own SqlParamBuilder, so the parameters gathered for one statement are never
        /// mixed with another's.
        /// </summary>
        private void MarkScheduledActivityCommitted(CmdCommitActivity sentSchedAct, int userId, SQLiteConnection c)
        {
            #region scheduled-activity
            // The fragments from SqlQueryEqualField are formatted into the WHERE clause in the
            // same order the builder collects their parameters. NotNullParams is then passed as
            // that statement's parameter list.
            SqlParamBuilder dbParam = new SqlParamBuilder();
            string sqVer = string.Format(@"UPDATE ScheduledActivity SET Dirty = 0 
                WHERE {0} AND 
                {1} AND 
                {2} ;", dbParam.SqlQueryEqualField(sentSchedAct.ScheduledActivityId, "ScheduledActivityId"), dbParam.SqlQueryEqualField(sentSchedAct.State, "State"), dbParam.SqlQueryEqualField(sentSchedAct.ConflictedState, "ConflictedState"));
            // The scheduled activity is matched on id, State and ConflictedState.
            c.Execute(sqVer, dbParam.NotNullParams);


            #endregion


            #region partecipation
            // Participation, usage rows and the other sections below are processed only when the
            // commit carried them.
            if (sentSchedAct.ActivityPartecipation != null)
            {
                // The participation row is matched on scheduled id, the current userId and every
                // editable field. A change to any one of them, for example Km, keeps the row
                // Dirty.
                var sentPart = sentSchedAct.ActivityPartecipation;
                SqlParamBuilder dbPartecipationParams = new SqlParamBuilder();
                string sqlpart = string.Format(@"UPDATE ActivityPartecipation SET Dirty = 0 
                    WHERE {0} 
                    AND {1} 
                    AND {2} 
                    AND {3} 
                    AND {4} 
                    AND {5} 
                    AND {6} 
                    AND {7}
                    AND {8}
                    AND {9}
                    AND {10}
                    AND {11};", dbPartecipationParams.SqlQueryEqualField(sentSchedAct.ScheduledActivityId, "ScheduledActivityId"),
                   dbPartecipationParams.SqlQueryEqualField(userId, "UserId"),
                   dbPartecipationParams.SqlQueryEqualField(sentPart.Note, "Note"),
                   dbPartecipationParams.SqlQueryEqualField(sentPart.Hour, "Hour"),
                   dbPartecipationParams.SqlQueryEqualField(sentPart.Minute, "Minute"),
                   dbPartecipationParams.SqlQueryEqualField(sentPart.Date.Ticks, "Date"),
                   dbPartecipationParams.SqlQueryEqualField(sentPart.TravelGoingHour, "TravelGoingHour"),
                   dbPartecipationParams.SqlQueryEqualField(sentPart.TravelReturnHour, "TravelReturnHour"),
              dbPartecipationParams.SqlQueryEqualField(sentPart.HourExtra, "HourExtra"),
              dbPartecipationParams.SqlQueryEqualField(sentPart.Receipt, "Receipt"),
              dbPartecipationParams.SqlQueryEqualField(sentPart.Km, "Km"),
              dbPartecipationParams.SqlQueryEqualField(sentPart.Vehicle, "Vehicle")
                    );
                c.Execute(sqlpart,
                    dbPartecipationParams.NotNullParams);

                #region usages
                //usages
                if (sentPart.ActivityPartecipationUsages != null)
                {
                    // Each sent usage gets its own UPDATE, matched on server and local ids plus
                    // ToolId and UsedQty.
                    foreach (var sentUsage in sentPart.ActivityPartecipationUsages)
                    {
                        SqlParamBuilder dbUsageParams = new SqlParamBuilder();
                        string sql = string.Format(@"UPDATE ActivityPartecipation_Usage SET Dirty = 0 
                    WHERE {0} 
                    AND {1} 
                    AND {2} 
                    AND {3} 
                    AND {4} 
                    AND {5} ;",
                  dbUsageParams.SqlQueryEqualField(sentUsage.ActivityPartecipationUsageId, "ActivityPartecipationUsageId"),
                  dbUsageParams.SqlQueryEqualField(sentUsage.ActivityPartecipationId, "ActivityPartecipationId"),
                  dbUsageParams.SqlQueryEqualField(sentUsage.LocalActivityPartecipationId, "LocalActivityPartecipationId"),
                  dbUsageParams.SqlQueryEqualField(sentUsage.LocalActivityPartecipationUsageId, "LocalActivityPartecipationUsageId"),
                  dbUsageParams.SqlQueryEqualField(sentUsage.ToolId, "ToolId"),
                  dbUsageParams.SqlQueryEqualField(sentUsage.UsedQty, "UsedQty")

                       );
                        c.Execute(sql,
                         dbUsageParams.NotNullParams);
                    }
                }
                #endregion

            }
            #endregion

            #region activity steps state
            // Step states are matched with StepId equal to the sent ActivityStepId, together with
            // the user, Note and State.
            if (sentSchedAct.ActivityPartecipationSteps != null)
            {
                foreach (var sentStep in sentSchedAct.ActivityPartecipationSteps)
                {
                    SqlParamBuilder dbStepStateParams = new SqlParamBuilder();
                    string sql = string.Format(@"UPDATE ActivityStepState SET Dirty = 0 
                    WHERE {0} 
                    AND {1} 
                    AND {2} 
                    AND {3} 
                    AND {4} ;",
                    dbStepStateParams.SqlQueryEqualField(sentSchedAct.ScheduledActivityId, "ScheduledActivityId"),
                    dbStepStateParams.SqlQueryEqualField(sentStep.ActivityStepId, "StepId"),
                    dbStepStateParams.SqlQueryEqualField(userId, "UserId"),
                    dbStepStateParams.SqlQueryEqualField(sentStep.Note, "Note"),
                    dbStepStateParams.SqlQueryEqualField(sentStep.State, "State")
                  );
                    c.Execute(sql,
                     dbStepStateParams.NotNullParams);
                }
            }
            #endregion

            #region step list
            // StepList rows have no id in this match; they are identified by scheduled id,
            // StepName and StepIndex plus the other sent fields.
            if (sentSchedAct.StepList != null)
            {
                foreach (var stepList in sentSchedAct.StepList)
                {
                    SqlParamBuilder dbStepListParams = new SqlParamBuilder();
                    string sql = string.Format(@"UPDATE StepList SET Dirty = 0 
                    WHERE {0} 
                    AND {1} 
                    AND {2} 
                    AND {3} 
                    AND {4} 
                    AND {5} ;",
                    dbStepListParams.SqlQueryEqualField(sentSchedAct.ScheduledActivityId, "ScheduledActivityId"),
                    dbStepListParams.SqlQueryEqualField(stepList.StepName, "StepName"),
                    dbStepListParams.SqlQueryEqualField(stepList.StepIndex, "StepIndex"),
                    dbStepListParams.SqlQueryEqualField(stepList.Critical, "Critical"),
                    dbStepListParams.SqlQueryEqualField(stepList.PicRequired, "PicRequired"),
                     dbStepListParams.SqlQueryEqualField(stepList.StepTitle, "StepTitle")
                  );
                    c.Execute(sql,
                     dbStepListParams.NotNullParams);
                }
            }
            #endregion

            #region custom step data
            // ActivityData rows are matched field by field, including every Value column. The sent
            // StepTaskExecUtcDate is compared with the StepTaskExecDate column.
            if (sentSchedAct.ActivityDataList != null)
            {
                foreach (var ad in sentSchedAct.ActivityDataList)
                {
                    SqlParamBuilder dbActivityDataLsitParams = new SqlParamBuilder();
                    string sql = string.Format(@"UPDATE ActivityData SET Dirty = 0 
                    WHERE {0} 
                    AND {1} 
                    AND {2} 
                    AND {3} 
                    AND {4} 
                    AND {5} 
                    AND {6} 
                    AND {7}
                    AND {8}
                    AND {9}
                    AND {10}  ;",
                   dbActivityDataLsitParams.SqlQueryEqualField(sentSchedAct.ScheduledActivityId, "ScheduledActivityId"),
                  dbActivityDataLsitParams.SqlQueryEqualField(ad.StepName, "StepName"),
                  dbActivityDataLsitParams.SqlQueryEqualField(ad.StepIndex, "StepIndex"),
                  dbActivityDataLsitParams.SqlQueryEqualField(ad.FieldName, "FieldName"),
                  dbActivityDataLsitParams.SqlQueryEqualField(ad.StepTaskExecUtcDate, "StepTaskExecDate"),
                  dbActivityDataLsitParams.SqlQueryEqualField(ad.ValueInt32, "ValueInt32"),
                  dbActivityDataLsitParams.SqlQueryEqualField(ad.ValueFloat, "ValueFloat"),
                  dbActivityDataLsitParams.SqlQueryEqualField(ad.ValueString, "ValueString"),
                  dbActivityDataLsitParams.SqlQueryEqualField(ad.ValueBool, "ValueBool"),
                  dbActivityDataLsitParams.SqlQueryEqualField(ad.ValueDateTime, "ValueDateTime"),
                  dbActivityDataLsitParams.SqlQueryEqualField(ad.ValueReferenceTable, "ValueReferenceTable")
                          );
                    c.Execute(sql,
                      dbActivityDataLsitParams.NotNullParams);
                }

            }

            #endregion

        }
        #endregion

        #region Activities
        /// <summary>
        /// Passes the local scheduled id to the helper, or 0 when it is null, along with a flag
        /// that says whether a local id was supplied. The last argument is false, whereas
        /// GetActPartStepsToBeCommitted forwards its useDirty there.
        /// </summary>
        public Task<List<DB_ActivityStep>> GetActivitySteps(int schedActId, int? localScheduledActivityId)
        {
            return LocalEntityHelper.GetListActivityStep_LocalExtended(_db, localScheduledActivityId != null, schedActId, localScheduledActivityId ?? 0, false);
        }
        #endregion

        #region Activity Visibility
        /// <summary>
        /// Returns the scheduled ids this user has permission for, but only where the joined
        /// activity's State is not 3. GetHistActivityVisibility covers State equal to 3. A
        /// permission row with no matching ScheduledActivity has a NULL State, so neither query
        /// returns it.
        /// </summary>
        public async Task<List<int>> GetPendingActivityVisibility(int userId)
        {
            List<int> schedActIds;
            string sql = @" SELECT ScheduledActivity_User_Permission.*
                FROM ScheduledActivity_User_Permission
                LEFT JOIN ScheduledActivity 
                ON  ScheduledActivity_User_Permission.ScheduledActivityId = ScheduledActivity.ScheduledActivityId " +
         " WHERE UserId = ?" +
         " AND scheduledactivity.State <> 3";
            var result = await _db.QueryAsync<DB_ScheduledActivity_User_Permission>(sql, userId);
            // Each permission row yields one id, so the list can hold repeats if the user has
            // several rows for the same activity.
            schedActIds = result.Select(s => s.ScheduledActivityId).ToList();
            return schedActIds;
        }
        /// <summary>
        /// Same query as GetPendingActivityVisibility, with the opposite State condition, State =
        /// 3.
        /// </summary>
        public async Task<List<int>> GetHistActivityVisibility(int userId)
        {
            List<int> schedActIds;
            string sql = @" SELECT ScheduledActivity_User_Permission.*
                FROM ScheduledActivity_User_Permission
                LEFT JOIN ScheduledActivity 
                ON  ScheduledActivity_User_Permission.ScheduledActivityId = ScheduledActivity.ScheduledActivityId " +
       " WHERE UserId = ?" +
       " AND scheduledactivity.State = 3";


            var result = await _db.QueryAsync<DB_ScheduledActivity_User_Permission>(sql, userId);
            schedActIds = result.Select(s => s.ScheduledActivityId).ToList();
            return schedActIds;
        }

        public Task DeleteActivityAuthorizationsForUser(List<int> activityIds, int userId)
        {
            // A null or empty list returns at once, without opening a transaction.
            if (activityIds == null || activityIds.Count == 0) { return Task.CompletedTask; }

            // All deletes run in one transaction, so a failure part-way leaves every permission
            // row in place.
            return _db.RunInTransactionAsync((c =>
            {
                foreach (var scheduledActivityId in activityIds)
                {
                    c.Execute("DELETE FROM ScheduledActivity_User_Permission WHERE ScheduledActivityId = ? AND UserId = ?", scheduledActivityId, userId);
                }
            }));
        }
        #endregion

        #region Activity Steps States
        //restituisce la lista di step delle step state di un attività (step specifici dell'attività)
        public Task<List<DB_ActivityStepState>> GetActPartStepsToBeCommitted(int schedActId, int? localScheduledActivityId, bool useDirty = true)
        {
            // Same helper pattern as GetActivitySteps: the local id becomes a flag plus the value
            // or 0. useDirty is passed on, defaulting to true.
            return LocalEntityHelper.GetListActivityStepState_LocalExtended(_db, localScheduledActivityId != null, schedActId, localScheduledActivityId ?? 0, useDirty);
        }
        /// <summary>
        /// Creates a new Dirty step state for userId and returns a UI copy of it. The copy is
        /// filled inside the transaction lambda and returned only after the await completes.
        /// </summary>
        public async Task<ActivityStepStateEx> InsertStepStateFromApp(ActivityStepEx step, int userId)
        {
            ActivityStepStateEx stepState = null;

            await _db.RunInTransactionAsync(c =>
            {

                DB_ActivityStepState stepStateDB = new DB_ActivityStepState();
                stepStateDB.ScheduledActivityId = step.ScheduledActivityId;
                stepStateDB.StepId = step.StepId;
                stepStateDB.UserId = userId;
                stepStateDB.Dirty = true;
                // A fresh LocalToken is generated for each inserted step state.
                stepStateDB.LocalToken = Guid.NewGuid();
                stepStateDB.LocalScheduledActivityId = step.LocalScheduledActivityId;
                stepStateDB.LocalStepId = step.LocalStepId;
                c.Insert(stepStateDB);
                // The Id is read from the entity after Insert; it becomes 0 if it is still null.
                var newId = stepStateDB.Id.GetValueOrDefault();

                stepState = new ActivityStepStateEx();
                stepState.Id = newId;
                stepState.ScheduledActivityId = step.ScheduledActivityId;
                stepState.StepId = step.StepId;
                stepState.User = new Briteria.UIEntities.Entities.UserForUI();
                stepState.User.UserId = userId;
                stepState.LocalScheduledActivityId = step.LocalScheduledActivityId;
                stepState.LocalStepId = step.LocalStepId;

                //recuopero dettagli UTENTE
                var user = c.Find<DB_User>(stepStateDB.UserId);
                // When no user row exists, the returned User carries only the UserId, and its name
                // fields keep their defaults.
                if (user != null)
                {
                    stepState.User.UserName = user.Username;
                    stepState.User.FirstName = user.FirstName;
                    stepState.User.LastName = user.LastName;
                }
            });
            return stepState;
        }

        /// <summary>
        /// Loads the stored step state by Id (0 when the Id is null) and overwrites State and Note.
        /// It stamps StateLastModify with the current UTC time and sets Dirty, so the row is sent
        /// again. MarkScheduledActivityCommitted keeps it Dirty if State or Note changes after
        /// sending.
        /// </summary>
        public async Task UpdateStepStateFromApp(ActivityStepStateEx stepState, double? latitude = null, double? longitude = null)
        {
            DB_ActivityStepState stepStateDB = await _db.FindAsync<DB_ActivityStepState>(stepState.Id.GetValueOrDefault());

            stepStateDB.Dirty = true;
            stepStateDB.State = stepState.State;
            stepStateDB.StateLastModify = DateTime.UtcNow;

            stepStateDB.Note = stepState.Note;

            await _db.UpdateAsync(stepStateDB);
        }

        /// <summary>
        /// Merges incoming step states into the database in one transaction and returns those still
        /// marked Dirty. A state whose Id is null or not found is inserted with a new LocalToken.
        /// An existing one is overwritten only when StateLastModify or Note differs. A difference
        /// in State alone leaves the stored row untouched.
        /// </summary>
        public async Task<List<DB_ActivityStepState>> CheckActivityStepStatesAreDistinct(List<DB_ActivityStepState> dbActStepStates)
        {
            List<DB_ActivityStepState> result = new List<DB_ActivityStepState>();
            await _db.RunInTransactionAsync((c) =>
            {
                foreach (var actStepState in dbActStepStates)
                {
                    //does already exists on current-state-db
                    var dbActStepState = actStepState.Id == null ? null :
                c.Find<DB_ActivityStepState>(actStepState.Id);
                    if (dbActStepState == null)
                    {
                        //insert
                        actStepState.LocalToken = Guid.NewGuid();
                        c.Insert(actStepState);
                    }
                    else
                    {
                        //change has been made meanwhile
                        if (dbActStepState.StateLastModify != actStepState.StateLastModify || dbActStepState.Note != actStepState.Note)
                        {
                            // The stored row takes State, StateLastModify, Note and Dirty from the
                            // incoming copy.
                            dbActStepState.State = actStepState.State;
                            dbActStepState.StateLastModify = actStepState.StateLastModify;
                            dbActStepState.Note = actStepState.Note;
                            dbActStepState.Dirty = actStepState.Dirty;
                            c.Update(dbActStepState);
                        }
                    }
                }

                // The second pass mirrors StateLastModify, Note and Dirty onto the ActivityStep
                // whose key equals the state's StepId. Entries inserted in the first pass count
                // here as well if Insert set their Id.
                foreach (var actStepState in dbActStepStates)
                {
                    if (actStepState.Id != null)
                    {
                        var actStep = c.Find<DB_ActivityStep>(actStepState.StepId);
                        if (actStep != null)
                        {
                            //change has been made
                            if (actStep.StateLastModify != actStepState.StateLastModify || actStep.Note != actStepState.Note)
                            {
                                actStep.StateLastModify = actStepState.StateLastModify;
                                actStep.Note = actStepState.Note;
                                actStep.Dirty = actStepState.Dirty;
                                c.Update(actStep);
                            }

                        }
                    }
                }

                // The list is filtered again after the transaction; both filters keep the same
                // entries.
                result = dbActStepStates.Where(r => r.Dirty).ToList();
            });
            return result.Where(r => r.Dirty).ToList();
        }

        #endregion

        #region Steps List
        public Task<List<DB_StepList>> GetStepListToBeCommitted(int schedActId)
        {
            // Returns only the step-list rows still marked Dirty for this scheduled activity.
            string sql = "SELECT * FROM StepList WHERE ScheduledActivityId = ? AND Dirty = 1";
            return _db.QueryAsync<DB_StepList>(sql, schedActId);
        }
        #endregion

        #region Activity Data
        public Task<List<DB_ActivityData>> GetActDataToBeCommitted(int schedActId)
        {
            // Rows whose AttachmentId is NULL or positive are included; 0 or negative values are
            // left out. For example, AttachmentId 12 or NULL is returned, while 0 or -5 is not.
            string sql = "SELECT * FROM ActivityData WHERE ScheduledActivityId = ? AND Dirty = 1 AND (AttachmentId IS NULL OR AttachmentId > 0)";
            return _db.QueryAsync<DB_ActivityData>(sql, schedActId);
        }

        #endregion

        #region Custom Step
        /// <summary>
        /// Moves a custom step to newIndex. Its ActivityData and Attachment rows are found by the
        /// step's current ScheduledActivityId, StepName and StepIndex. Those rows must be
        /// re-indexed before stepToShift.StepIndex changes; otherwise the queries would look for
        /// the new index and miss them.
        /// </summary>
        private void ShiftCustomStep(DB_StepList stepToShift, int newIndex, SQLiteConnection c, bool disambiguateName, int userId)
        {
            // The query results are materialized with ToList, so the rows are loaded before each
            // one is rewritten with InsertOrReplace.
            var actsData = c.Table<DB_ActivityData>().Where(d => d.ScheduledActivityId == stepToShift.ScheduledActivityId &&
                d.StepName == stepToShift.StepName &&
                d.StepIndex == stepToShift.StepIndex).ToList();
            foreach (var actData in actsData)
            {
                actData.StepIndex = newIndex;
                c.InsertOrReplace(actData);
            }

            var atts = c.Table<DB_Attachment>().Where(d => d.ScheduledActivityId == stepToShift.ScheduledActivityId &&
                d.StepName == stepToShift.StepName &&
                d.StepIndex == stepToShift.StepIndex).ToList();
            foreach (var at in atts)
            {
                at.StepIndex = newIndex;
                c.InsertOrReplace(at);
            }

            // Only StepIndex and, optionally, StepTitle change; StepName stays the same, so data
            // and attachments still join by name.
            stepToShift.StepIndex = newIndex;
            if (disambiguateName)
            {
                // For example, title "Check" with userId 7 becomes "Check_A - u7".
                stepToShift.StepTitle += $"_A - u{userId}";
            }
            c.InsertOrReplace(stepToShift);
        }
        #endregion
        #region Activity Partecipation
        /// <summary>
        /// Returns this user's participation rows for one scheduled activity.
        /// </summary>
        public Task<List<DB_ActivityPartecipation>> GetActivityPartecipations(int scheduledActivityId, int userId)
        {
            string sql = @" SELECT *
                FROM ActivityPartecipation " +
      @" WHERE UserId = ?" +
      @" AND ScheduledactivityId= ?";
            // The arguments follow the placeholder order: userId first, then scheduledActivityId.
            return _db.QueryAsync<DB_ActivityPartecipation>(sql, userId, scheduledActivityId);
        }
        #endregion
    }
}
