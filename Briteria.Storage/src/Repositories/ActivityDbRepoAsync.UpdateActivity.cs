/*
 * Saves one scheduled activity received as a protocol object into the local SQLite store, either
 * merging it over a row already held or inserting it fresh. The async method first looks for the
 * existing row by the incoming id, then by the local id plus token, and the resulting oldId picks
 * the path: nonzero runs an update branch that matches steps, participations, usages and step
 * states against saved rows and re-keys them to the incoming ids, while zero runs a plain insert
 * branch. Custom step lists and their XML are handled before either branch, and the spare part,
 * tool and suggested tool join rows are rebuilt at the end. All work runs synchronously on one
 * connection inside Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Briteria.Storage.Entities;
using rides.protocol;
using rides.protocol.Entities;
using SQLite;

namespace Briteria.Storage.Repositories
{
    public partial class ActivityDbRepoAsync : DbRepoAsync<DB_ScheduledActivity>
    {
        /// <summary>
        /// Update an existing DB_ScheduledActivity and insert all the parts
        /// </summary>
        /// <param name="activity">ScheduledActivity object</param>
        /// <param name="userId">our user ID</param>
        /// <returns></returns>
        public async Task UpdateActivityAsync(ScheduledActivity activity, int userId)
        {
            // The connection is taken once and captured by the lambda, so every read and write
            // below goes through the same connection on a thread-pool thread; an exception thrown
            // inside reaches the caller through the await.
            SQLiteConnection conn = _db.GetConnection();
            await Task.Run(() =>
            {
                // In questa routine potremmo ricevere una SchedActivity già esistente su Android da sovrascrivere (aggiornare) 
                // oppure una SchedActivity da inserire totalmente.

                DB_ScheduledActivity old = conn.Find<DB_ScheduledActivity>(activity.ScheduledActivityId);
                // oldId stays 0 when no saved row is found, and 0 is what later selects the insert
                // branch. hasLocalId and localScheduledActivityId are passed to the
                // LocalEntityHelper lookups in the update branch.
                int oldId = 0;
                bool hasLocalId = false;
                var localScheduledActivityId = 0;
                if (old != null)
                {
                    // Found by primary key, so the saved row already carries the incoming id and
                    // no re-keying is needed.
                    oldId = old.ScheduledActivityId;
                }
                else if (activity.LocalScheduledActivityId != null && activity.LocalToken != null)
                {
                    // Second attempt: the row whose primary key equals the client-side id and
                    // whose token matches. A row found here is stored under a different key from
                    // the incoming one and is moved by the delete at 65 plus the write at 68.
                    old = conn.Find<DB_ScheduledActivity>(a => a.ScheduledActivityId == activity.LocalScheduledActivityId.Value &&
                                                               a.LocalToken == activity.LocalToken);

                    if (old != null)
                    {
                        oldId = old.ScheduledActivityId;
                        hasLocalId = true;
                        // GetValueOrDefault turns a null local id into 0.
                        localScheduledActivityId = old.LocalScheduledActivityId.GetValueOrDefault();
                    }
                }

                // Neither lookup matched, so a blank entity is filled from the payload and the
                // insert branch runs.
                if (old == null)
                {
                    oldId = 0;
                    old = new DB_ScheduledActivity();
                }
                // The key is set to the incoming id before alignment, so the row written at 68 is
                // stored under the incoming id whichever lookup found it.
                old.ScheduledActivityId = activity.ScheduledActivityId;
                // The last argument tells the alignment helper whether this is a new row (oldId
                // 0).
                EntityHelper.AlignDbEntityWithProtocolEntity(ref old, activity, true, oldId == 0);

                // Applies only when the row was found by local id and token with a key different
                // from the incoming id. For example, oldId 17 and incoming id 5042: row 17 is
                // deleted here and 68 writes the row as 5042.
                if (oldId != 0 && oldId != activity.ScheduledActivityId)
                {
                    if (!string.IsNullOrWhiteSpace(activity.XMLFile))
                    {
                        // Nothing has been written yet at this point, so throwing leaves the store
                        // as it was.
                        throw new ApplicationException($"SchedActId={activity.ScheduledActivityId}, OldId={oldId}. Ricevuta SchedActCustom creata su Android, funzione non implementata");
                    }
                    // Without this delete the row under the old key would stay next to the one the
                    // next line writes under the new key.
                    conn.Delete<DB_ScheduledActivity>(oldId);
                }

                conn.InsertOrReplace(old); // No transactions, always one operation

                // Update Delle StepList cambiate o aggiungere nuove
                bool hasStepCustom = !string.IsNullOrWhiteSpace(activity.XMLFile);
                // A non-blank XMLFile marks a custom activity. Its XML row and custom step list
                // rows are rewritten here for both the update and the insert path.
                if (hasStepCustom)
                {
                    // Aggiornamento del file XML: inserimento o update
                    var xmlFile = conn.Find<DB_ActivityXML>(activity.ScheduledActivityId);
                    // The XML row shares its key with the activity, so at most one XML row exists
                    // per activity.
                    if (xmlFile == null)
                    {
                        // crea nuovo xml associato
                        xmlFile = new DB_ActivityXML { ActivityXMLId = activity.ScheduledActivityId };
                    }

                    xmlFile.XMLfile = activity.XMLFile;
                    conn.InsertOrReplace(xmlFile);

                    // Update delle stip list custom
                    var allCustomStepList = conn.Table<DB_StepList>().Where(s => s.ScheduledActivityId == activity.ScheduledActivityId).ToList();
                    // Only dirty rows can be matched by name in the loop below, so every incoming
                    // step that matches no dirty row becomes a new row.
                    var dbCustomStepListsToUpdate = allCustomStepList.Where(s => s.Dirty == true).ToList();

                    foreach (CustomStep customStep in activity.StepList)
                    {
                        // Matching is by StepName among the dirty rows. When several dirty rows
                        // share a name, only the first one is used.
                        DB_StepList dbCustomStep = dbCustomStepListsToUpdate.FirstOrDefault(s => s.StepName == customStep.StepName);
                        if (dbCustomStep == null)
                        {
                            dbCustomStep = new DB_StepList();
                        }
                        else if (dbCustomStep.Dirty != null && dbCustomStep.Dirty == true)
                        {
                            // Prendo i passi massimi in locale e sul server, quello più elevato indica la condizione di shift
                            var customStepMax = activity.StepList.Where(s => s.Critical == false && s.StepIndex != -1).Select(s => s.StepIndex).DefaultIfEmpty(-1).Max() + 1;
                            // The same computation over the saved rows. For example, saved indices
                            // up to 4 give 5, and Math.Max(3, 5) gives 5 as the index the dirty
                            // row is moved to.
                            var stepListMax = allCustomStepList.Where(s => s.Critical == false && s.StepIndex != -1).Select(s => s.StepIndex).DefaultIfEmpty(-1).Max() + 1;
                            var localStepIndex = Math.Max(customStepMax, stepListMax);

                            // Tells ShiftCustomStep whether any incoming step has a fixed index.
                            var hasIsFixedIndex = activity.StepList.Any(c => c.IsFixedIndex == true);

                            // The dirty local row is handed to ShiftCustomStep with the computed
                            // index, the connection and the user id, and stays in the table. A
                            // fresh entity is then created below to hold the incoming version of
                            // the step.
                            ShiftCustomStep(dbCustomStep, localStepIndex, conn, hasIsFixedIndex, userId);
                            localStepIndex++;
                            dbCustomStep = new DB_StepList();
                        }

                        dbCustomStep.ScheduledActivityId = activity.ScheduledActivityId;
                        dbCustomStep.StepName = customStep.StepName;
                        dbCustomStep.StepIndex = customStep.StepIndex;
                        dbCustomStep.Critical = customStep.Critical;
                        dbCustomStep.PicRequired = customStep.PicRequired;
                        dbCustomStep.StepTitle = customStep.StepTitle;
                        // The row written from the payload is marked clean, so in a later run it
                        // is not matched in the dirty lookup at 91.
                        dbCustomStep.Dirty = false;                               
                        dbCustomStep.Guid = customStep.Guid;
                        conn.InsertOrReplace(dbCustomStep);
                    }

                    // Delete delle CustomStep non più esistenti...
                    foreach (var stepListId in allCustomStepList.Where(s => !dbCustomStepListsToUpdate.Any(s2 => s2.StepListId == s.StepListId)).Select(s => s.StepListId).ToList())
                    {
                        conn.Delete<DB_StepList>(stepListId);
                    }
                }


                // Update branch: child rows already saved for the activity are matched and
                // overwritten, and any left over are deleted.
                if (oldId != 0)
                {
                    // PROCEDURA DI UPDATE

                    var stepIdsMaps = new List<IdMap>();
                    // Saved steps are read using the old key together with the local-id flag and
                    // local key from the first lookup.
                    var listDbActivityStepWithLocalId = LocalEntityHelper.GetListActivityStep_LocalExtended(conn,
                        hasLocalId, oldId, localScheduledActivityId, false);
                    // Collects the row Ids of saved steps that the payload matched. Saved steps
                    // missing from this list are deleted after the loop.
                    var dbStepsConfirmedByServer = new List<int?>();
                    foreach (ActivityStep step in activity.ActivitySteps)
                    {
                        // The first match is by server step id.
                        var dbStep = listDbActivityStepWithLocalId.FirstOrDefault(s => s.StepId == step.ActivityStepId);

                        // Fallback for a step saved under a client-side id: the
                        // LocalActivityStepId plus LocalToken pair must both match.
                        if (dbStep == null &&
                            step.LocalActivityStepId != 0 && step.LocalToken != null)
                        {
                            dbStep = listDbActivityStepWithLocalId.FirstOrDefault(s => s.StepId == step.LocalActivityStepId &&
                                                                                                s.LocalToken == step.LocalToken);
                            if (dbStep != null)
                            {
                                // Records the saved id paired with the incoming server step id.
                                // The step-state lookup below and UpdateAttachmentForeignKeys both
                                // use these pairs.
                                stepIdsMaps.Add(new IdMap(dbStep.StepId, step.ActivityStepId));
                            }
                        }

                        if (dbStep == null)
                        {
                            dbStep = new DB_ActivityStep();
                        }
                        else
                        {
                            // Only steps that matched a saved row are recorded. New rows were not
                            // in the list read at 134, so they are never candidates for deletion.
                            dbStepsConfirmedByServer.Add(dbStep.Id);
                        }

                        dbStep.ScheduledActivityId = activity.ScheduledActivityId;
                        // Setting StepId to the server id re-keys a step that was matched by its
                        // local id.
                        dbStep.StepId = step.ActivityStepId;
                        EntityHelper.AlignDbEntityWithProtocolEntity(ref dbStep, step, true);
                        conn.InsertOrReplace(dbStep);
                    }

                    // Delete step creati in precedenza ma eliminati dal server
                    foreach (DB_ActivityStep stepToDel in listDbActivityStepWithLocalId.Where(s => !dbStepsConfirmedByServer.Any(s2 => s2 == s.Id)).ToList())
                    {
                        foreach (var stepStateToDel in conn.Table<DB_ActivityStepState>().Where(ss => ss.StepId == stepToDel.StepId).ToList())
                        {
                            conn.Delete<DB_ActivityStepState>(stepStateToDel.Id);
                        }

                        conn.Delete<DB_ActivityStep>(stepToDel.Id);
                    }

                    var dbActivityPartecipationsWithLocalId = LocalEntityHelper.GetListActivityPartecipation_LocalExtended(conn,
                             hasLocalId, oldId, localScheduledActivityId, false);
                    foreach (ActivityPartecipation activityPartecipation in activity.ActivityPartecipation)
                    {
                        // Participations are matched only by UserId, so each user has at most one
                        // participation row per activity in this lookup.
                        var dbActivityPartecipation = dbActivityPartecipationsWithLocalId.FirstOrDefault(s => s.UserId == activityPartecipation.UserId);
                        if (dbActivityPartecipation == null)
                        {
                            // A new participation gets the same timestamp-based value as both its
                            // id and its local id. This gives it a key before alignment, and the
                            // usage lookup below uses these ids.
                            int newTimeStampId = LocalEntityHelper.GetNewTimeStampId();
                            dbActivityPartecipation = new DB_ActivityPartecipation
                            {
                                ActivityPartecipationId = newTimeStampId,
                                LocalActivityPartecipationId = newTimeStampId,
                                UserId = activityPartecipation.UserId,
                                LocalScheduledActivityId = activity.LocalScheduledActivityId
                            };
                        }
                        dbActivityPartecipation.ScheduledActivityId = activity.ScheduledActivityId;
                        EntityHelper.AlignDbEntityWithProtocolEntity(ref dbActivityPartecipation, activityPartecipation, true);

                        //// Nuova gestione utilizzo tool tabella DB_ActivityPartecipationUsage
                        if (activityPartecipation.ActivityPartecipationUsages != null && activityPartecipation.ActivityPartecipationUsages.Any())
                        {
                            // The local-id flag passed to the usage lookup is true whenever the
                            // participation has a local id, which includes every participation
                            // created just above.
                            var listDbActivityPartecipationUsagesWithLocalId = LocalEntityHelper.GetListActivityPartecipationUsage_LocalExtended(conn,
                                    (dbActivityPartecipation.LocalActivityPartecipationId != null), dbActivityPartecipation.ActivityPartecipationId, dbActivityPartecipation.LocalActivityPartecipationId, false);
                            foreach (ActivityPartecipationUsage partecipationUsage in activityPartecipation.ActivityPartecipationUsages)
                            {
                                // Usages are matched by their local usage id, not by the server
                                // id.
                                var dbActivityPartecipationUsage = listDbActivityPartecipationUsagesWithLocalId.FirstOrDefault(
                                        u => u.LocalActivityPartecipationUsageId == partecipationUsage.LocalActivityPartecipationUsageId);
                                if (dbActivityPartecipationUsage == null)
                                {
                                    dbActivityPartecipationUsage = new DB_ActivityPartecipationUsage
                                    {
                                        LocalActivityPartecipationUsageId = partecipationUsage.LocalActivityPartecipationUsageId,
                                        LocalActivityPartecipationId = dbActivityPartecipation.LocalActivityPartecipationId,
                                        LastModify = DateTime.UtcNow
                                    };
                                }
                                dbActivityPartecipationUsage.ActivityPartecipationUsageId = partecipationUsage.ActivityPartecipationUsageId;
                                // Points the usage at the participation's current id, so usages
                                // follow a participation that was just created or re-keyed.
                                dbActivityPartecipationUsage.ActivityPartecipationId = dbActivityPartecipation.ActivityPartecipationId;
                                EntityHelper.AlignDbEntityWithProtocolEntity(ref dbActivityPartecipationUsage, partecipationUsage, true);
                                conn.InsertOrReplace(dbActivityPartecipationUsage);
                            }
                        }

                        // The participation is written after its usages, so the usages can
                        // reference ids that are not yet in the table at the time they are
                        // written.
                        conn.InsertOrReplace(dbActivityPartecipation);

                    }

                    // Elenco dei DB_ActivityStepState già salvati fra i DB_ActivityStep associati (che ci aspettiamo di poter aggiornare, ossia che abbiano già id ed ev. localtokenid)
                    var listDbActivityStepStatesWithLocalActvityId = LocalEntityHelper.GetListActivityStepState_LocalExtended(conn,
                            hasLocalId, oldId, localScheduledActivityId, false);

                    // For a custom activity, InsertOrUpdateActivityDataFromServer rewrites the
                    // activity data before the step states are merged.
                    if (hasStepCustom)
                    {
                        if (oldId != activity.ScheduledActivityId)
                        {
                            throw new ApplicationException($"SchedActId={activity.ScheduledActivityId}, OldId={oldId}. Ricevuta SchedActCustom creata su Android, funzione non implementata");
                        }
                        else
                        {
                            InsertOrUpdateActivityDataFromServer(conn, activity);
                        }
                    }

                    foreach (ActivityPartecipationStep state in activity.ActivityPartecipationSteps)
                    {
                        // The state's user is resolved through the participation in the incoming
                        // payload, not through the saved rows.
                        var partecipation = activity.ActivityPartecipation.FirstOrDefault(p => p.ActivityPartecipationId == state.ActivityPartecipationId);
                        var stateUserId = partecipation.UserId;
                        // PRIMA DI SOSTITUIRE, SI PUÒ PROVARE A TROVARE UN'EVENTUALE STEPSTATE GIA PRESENTE IN DB
                        bool newDbState = false;
                        // A state is identified by the pair of step id and user id.
                        var dbStepState = listDbActivityStepStatesWithLocalActvityId.FirstOrDefault(ss => ss.StepId == state.ActivityStepId && ss.UserId == stateUserId);
                        // When the direct lookup misses, the incoming step id is translated
                        // through the id pairs recorded at 148, first as ClientId and then as
                        // ServerId, and the saved states are searched by the translated step id.
                        if (dbStepState == null && stepIdsMaps.Any(m => m.ClientId == state.ActivityStepId))
                        {
                            dbStepState = listDbActivityStepStatesWithLocalActvityId.FirstOrDefault(ss => ss.StepId == stepIdsMaps.FirstOrDefault(m => m.ClientId == state.ActivityStepId).ServerId);
                        }
                        if (dbStepState == null && hasLocalId && stepIdsMaps.Any(m => m.ServerId == state.ActivityStepId))
                        {
                            dbStepState = listDbActivityStepStatesWithLocalActvityId.FirstOrDefault(ss => ss.StepId == stepIdsMaps.FirstOrDefault(m => m.ServerId == state.ActivityStepId).ClientId);
                        }

                        // newDbState is passed to alignment together with the caller's userId, so
                        // the helper can treat a new state differently from an updated one.
                        if (dbStepState == null)
                        {
                            dbStepState = new DB_ActivityStepState();
                            newDbState = true;
                        }
                        dbStepState.ScheduledActivityId = activity.ScheduledActivityId;
                        dbStepState.UserId = stateUserId;
                        // StepId is always set from the payload, so a state found through the id
                        // map is moved to the server step id.
                        dbStepState.StepId = state.ActivityStepId;
                        EntityHelper.AlignDbEntityWithProtocolEntity(ref dbStepState, state, true, newDbState, userId);

                        conn.InsertOrReplace(dbStepState);
                    }

                    // Update delle permission degli utenti all'ActivityScheduled
                    DB_ScheduledActivity_User_Permission userPermission = conn.Find<DB_ScheduledActivity_User_Permission>(a => a.ScheduledActivityId == oldId && a.UserId == userId);
                    if (userPermission == null)
                    {
                        userPermission = new DB_ScheduledActivity_User_Permission
                        {
                            UserId = userId
                        };
                    }
                    userPermission.ScheduledActivityId = activity.ScheduledActivityId;
                    conn.InsertOrReplace(userPermission);


                    // Pairs the old and new activity ids with the step id pairs so that attachment
                    // rows can be moved to the new keys. Activity ids are not remapped here.
                    var idmap = new ActivityIdMap
                    {
                        ScheduledActivityIds = new IdMap(oldId, activity.ScheduledActivityId),
                        ActivityIds = null,
                        ActivityStepIds = stepIdsMaps
                    };
                    UpdateAttachmentForeignKeys(idmap, conn);

                }
                else
                {
                    // PROCEDURA DI INSERT

                    foreach (ActivityStep step in activity.ActivitySteps)
                    {
                        // Insert branch: no saved rows exist for the activity, so each step,
                        // participation, usage and state from the payload is written with a plain
                        // Insert and no lookups.
                        DB_ActivityStep dbStep = new DB_ActivityStep();
                        dbStep.ScheduledActivityId = activity.ScheduledActivityId;
                        dbStep.StepId = step.ActivityStepId;
                        EntityHelper.AlignDbEntityWithProtocolEntity(ref dbStep, step, true);
                        conn.Insert(dbStep);
                    }

                    foreach (ActivityPartecipation activityPartecipation in activity.ActivityPartecipation)
                    {
                        DB_ActivityPartecipation dbActivityPartecipation = new DB_ActivityPartecipation();
                        dbActivityPartecipation.ScheduledActivityId = activity.ScheduledActivityId;
                        dbActivityPartecipation.UserId = activityPartecipation.UserId;
                        EntityHelper.AlignDbEntityWithProtocolEntity(ref dbActivityPartecipation, activityPartecipation, true);
                        conn.Insert(dbActivityPartecipation);

                        //// Nuova gestione utilizzo tool tabella DB_ActivityPartecipationUsage
                        foreach (ActivityPartecipationUsage partecipationUsage in activityPartecipation.ActivityPartecipationUsages ?? Enumerable.Empty<ActivityPartecipationUsage>())
                        {
                            DB_ActivityPartecipationUsage dbActivityPartecipationUsage = new DB_ActivityPartecipationUsage();
                            dbActivityPartecipationUsage.LocalActivityPartecipationUsageId = partecipationUsage.LocalActivityPartecipationUsageId;
                            // Unlike the update branch, the ids here come straight from the
                            // payload usage, not from the participation row just inserted.
                            dbActivityPartecipationUsage.LocalActivityPartecipationId = partecipationUsage.LocalActivityPartecipationId;
                            dbActivityPartecipationUsage.LastModify = DateTime.UtcNow;
                            dbActivityPartecipationUsage.ActivityPartecipationUsageId = partecipationUsage.ActivityPartecipationUsageId;
                            dbActivityPartecipationUsage.ActivityPartecipationId = partecipationUsage.ActivityPartecipationId;
                            EntityHelper.AlignDbEntityWithProtocolEntity(ref dbActivityPartecipationUsage, partecipationUsage, true);
                            conn.Insert(dbActivityPartecipationUsage);
                        }
                    }

                    // Custom activity data is written after participations and before step states,
                    // the same order as in the update branch.
                    if (hasStepCustom)
                    {
                        // Se hasStepCustom, vuol dire che è stata inviata dal cellulare e quindi eventualmente andranno aggiornate le foto...
                        InsertOrUpdateActivityDataFromServer(conn, activity);
                    }

                    foreach (ActivityPartecipationStep state in activity.ActivityPartecipationSteps)
                    {
                        // Same user resolution as in the update branch: the state's
                        // ActivityPartecipationId is looked up in the payload's participations.
                        var stateUserId = activity.ActivityPartecipation.FirstOrDefault(p => p.ActivityPartecipationId == state.ActivityPartecipationId).UserId;
                        DB_ActivityStepState dbStepState = new DB_ActivityStepState();
                        dbStepState.ScheduledActivityId = activity.ScheduledActivityId;
                        dbStepState.UserId = stateUserId;
                        dbStepState.StepId = state.ActivityStepId;
                        // The fourth argument is true because every state on this path is new.
                        EntityHelper.AlignDbEntityWithProtocolEntity(ref dbStepState, state, true, true, userId);
                        conn.Insert(dbStepState);
                    }

                    // Update delle permission degli utenti all'ActivityScheduled
                    conn.Insert(new DB_ScheduledActivity_User_Permission
                    {
                        ScheduledActivityId = activity.ScheduledActivityId,
                        UserId = userId
                    });
                }

                // InsertAllWithChildren e UpdateAllWilthChildren funzionano solo su chiave relazionale == chiave primaria...
                int howManyDeleted = conn.Execute("DELETE FROM Activity_SparePart WHERE ActivityId = ?", oldId);
                howManyDeleted = conn.Execute("DELETE FROM Activity_Tool WHERE ActivityId = ?", oldId);
                howManyDeleted = conn.Execute("DELETE FROM Activity_Suggested_Tool WHERE ScheduledActivityId = ?", oldId);

                // Inserire setssi di sparePart associati all'attività
                List<DB_Activity_SparePart> listSpareTools = new List<DB_Activity_SparePart>();
                if (activity.SparePartToolsIds != null)
                {
                    // Each tuple holds the spare part id, the tool id and the NumbInTab text, in
                    // that order.
                    foreach (Tuple<int, int, string> pair in activity.SparePartToolsIds)
                    {
                        DB_Activity_SparePart dAsp = new DB_Activity_SparePart();
                        dAsp.ActivityId = activity.ScheduledActivityId;
                        dAsp.SparePartId = pair.Item1;
                        dAsp.ToolId = pair.Item2;
                        dAsp.NumbInTab = pair.Item3;
                        listSpareTools.Add(dAsp);
                    }
                }
                // With runInTransaction set to true, InsertAll writes the whole list in one
                // transaction. An empty list writes nothing, so a null source only clears the old
                // rows.
                conn.InsertAll(listSpareTools, true);

                // Inserire setssi di Tool associati all'attività
                List<DB_Activity_Tool> listTools = new List<DB_Activity_Tool>();
                // A null InstrumentsIds leaves the list empty, so the activity ends up with no
                // tool rows.
                if (activity.InstrumentsIds != null)
                {
                    foreach (int instr in activity.InstrumentsIds)
                    {
                        DB_Activity_Tool dTt = new DB_Activity_Tool();
                        dTt.ActivityId = activity.ScheduledActivityId;
                        dTt.ToolId = instr;
                        listTools.Add(dTt);
                    }
                }
                conn.InsertAll(listTools, true);

                // Inserire setssi di Tool suggeriti per l'attività
                List<DB_Activity_Suggested_Tool> listSugTools = new List<DB_Activity_Suggested_Tool>();
                if (activity.ActivitySuggestedTools != null)
                {
                    foreach (ActivitySuggestedTool instr in activity.ActivitySuggestedTools)
                    {
                        DB_Activity_Suggested_Tool dTt = new DB_Activity_Suggested_Tool();
                        dTt.ScheduledActivityId = activity.ScheduledActivityId;
                        // Suggested tools also store the client-side activity id, which may be
                        // null.
                        dTt.LocalScheduledActivityId = activity.LocalScheduledActivityId;
                        dTt.ToolId = instr.ToolId;
                        dTt.QtyToUse = instr.QtyToUse;
                        listSugTools.Add(dTt);
                    }
                }
                // Written in its own transaction, separate from the two batches above, so a
                // failure here does not undo them.
                conn.InsertAll(listSugTools, true);
            });
        }
    }

}
