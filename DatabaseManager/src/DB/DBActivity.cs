/*
 * Maps scheduled activities between rides.protocol objects and the local DB_ entity tables reached
 * through Database.DB, and reads them back. A write turns one ScheduledActivity into a header row
 * plus child rows for assigned users, steps, tools and participations, all keyed by its
 * ScheduledActivityId. Reads rebuild the protocol object through AssembleScheduledActivity, which
 * queries the urgency code, ride, category, step, tool and participation tables again. Updates and
 * deletes select all child rows with that id and remove them, and updates then insert fresh rows.
 * Several methods filter by AppSettings.CurrentUser, so a current user must be set before they
 * run, and the DB_UTCdate row with id 1 holds a minute offset that the UTC insert, update and get
 * methods share.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using rides.protocol;
using Briteria.Storage.Entities;
using Briteria.DBManager.Database;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Briteria.Common;
using Briteria.RepoDBManager;

namespace DatabaseManager.DB
{
    /// <summary>
    /// Holds no state of its own: every method works on the tables reached through Database.DB.
    /// Results therefore depend only on what is stored there and, for the permission and user-link
    /// methods, on AppSettings.CurrentUser.
    /// </summary>
    public class DBActivity : IDBActivity, IDBGenerics
    {
        #region public methods

        /// <summary>
        /// Stores a batch of activities one at a time, and a null list is ignored. Each activity
        /// must have non-null ActivitySteps, SpareParts, Instrument and ActivityPartecipation
        /// lists, because they are enumerated without checks. As an async void method it hands
        /// control back to the caller at its first incomplete await, so the caller cannot await its
        /// completion or catch its exceptions.
        /// </summary>
        public async void InsertScheduledActivities(List<ScheduledActivity> SActList)
        {
            if (SActList != null)
            {
                foreach (rides.protocol.ScheduledActivity act in SActList)
                {
                    // The header row is built and inserted first, and every child row below copies
                    // its ScheduledActivityId so the rows can later be found, updated or deleted
                    // by that id.
                    DB_ScheduledActivity db_sched = AssembleDB_ScheduledActivity(act);
                    List<DB_ActivityStep> db_actSteps = new List<DB_ActivityStep>();
                    List<DB_Tool> db_actTools = new List<DB_Tool>();
                    Database.DB.Insert(db_sched, true);
                    if (act.Group != null)
                    {
                        foreach (rides.protocol.Group g in act.Group)
                        {
                            if (g.User != null)
                            {
                                foreach (rides.protocol.User u in g.User)
                                {
                                    DB_ScheduledActivity_User db_sched_user = new DB_ScheduledActivity_User();
                                    db_sched_user.UserId = u.UserId;
                                    // The key joins the activity id and the user id with an
                                    // underscore: activity 42 and user 7 give "42_7". A user
                                    // listed in two groups of the same activity produces the same
                                    // key twice.
                                    db_sched_user.ScheduledActivity_User_Id = db_sched.ScheduledActivityId.ToString() + "_" + u.UserId.ToString();
                                    db_sched_user.ScheduledActivityId = db_sched.ScheduledActivityId;
                                    Database.DB.Insert(db_sched_user, true);
                                }
                            }
                        }
                    }
                    // Steps are collected into a list and written with one InsertAll call. Unlike
                    // the single-activity and update paths, this one also copies
                    // LocalScheduledActivityId from the header onto each step.
                    foreach (ActivityStep step in act.ActivitySteps)
                    {
                        DB_ActivityStep db_actStep = new DB_ActivityStep();
                        db_actStep.ScheduledActivityId = db_sched.ScheduledActivityId;
                        db_actStep.LocalScheduledActivityId = db_sched.LocalScheduledActivityId;
                        db_actStep.StepId = step.ActivityStepId;
                        db_actStep.Index = step.Index;
                        db_actStep.LongDescr = step.LongDescr;
                        db_actStep.PictureRequired = step.PictureRequired;
                        db_actStep.Attach1 = step.Attach1;
                        db_actStep.Attach2 = step.Attach2;
                        db_actStep.Attach3 = step.Attach3;
                        db_actStep.Attach4 = step.Attach4;
                        db_actStep.DescrizioneMisura = step.DescrizioneMisura;
                        db_actStep.ValoreMassimo = step.ValoreMassimo;
                        db_actStep.ValoreMinimo = step.ValoreMinimo;
                        db_actStep.ShortDescr = step.ShortDescr;
                        db_actSteps.Add(db_actStep);
                    }
                    Database.DB.InsertAll<DB_ActivityStep>(db_actSteps, true);

                    // get spare parts and instruments
                    List<Tool> tools = new List<Tool>();
                    // Enumerable.Any throws ArgumentNullException on a null source, so SpareParts
                    // and Instrument must both be set, even if empty. Spare parts go into the
                    // combined list first, then instruments.
                    if (act.SpareParts.Any())
                    {
                        tools.AddRange(act.SpareParts);
                    }

                    if (act.Instrument.Any())
                    {
                        tools.AddRange(act.Instrument);
                    }

                    // Each DB_Tool keeps IsSparePart from its source, and
                    // AssembleScheduledActivity later uses that flag to split tools back into
                    // SpareParts and Instrument.
                    foreach (Tool tool in tools)
                    {
                        DB_Tool db_t = new DB_Tool();
                        db_t.ToolId = tool.ToolId;
                        db_t.ScheduledActivityId = db_sched.ScheduledActivityId;
                        db_t.Code = tool.Code;
                        db_t.Description = tool.Description;
                        db_t.InsertDate = tool.InsertDate;
                        db_t.IsSparePart = tool.IsSparePart;
                        db_t.Note = tool.Note;
                        db_t.SP_ProductCode = tool.SP_ProductCode;
                        db_t.SP_TimeSupply = tool.SP_TimeSupply;
                        db_t.Um = tool.Um;
                        db_actTools.Add(db_t);
                    }
                    Database.DB.InsertAll<DB_Tool>(db_actTools, true);

                    // ScheduledActivityId comes from the protocol activity and UserId from the
                    // nested User, which must be non-null for every participation.
                    foreach (ActivityPartecipation activityPart in act.ActivityPartecipation)
                    {
                        DB_ActivityPartecipation db_actPart = new DB_ActivityPartecipation();
                        db_actPart.ActivityPartecipationId = activityPart.ActivityPartecipationId;
                        db_actPart.Date = activityPart.Date;
                        db_actPart.Hour = activityPart.Hour;
                        db_actPart.Minute = activityPart.Minute;
                        db_actPart.Note = activityPart.Note;
                        db_actPart.HourExtra = activityPart.HourExtra;
                        db_actPart.TravelGoingHour = activityPart.TravelGoingHour;
                        db_actPart.TravelReturnHour = activityPart.TravelReturnHour;
                        db_actPart.Km = activityPart.Km;
                        db_actPart.Receipt = activityPart.Receipt;
                        db_actPart.Vehicle = activityPart.Vehicle;
                        db_actPart.ScheduledActivityId = act.ScheduledActivityId;
                        db_actPart.UserId = activityPart.User.UserId;
                        // Skips a participation whose activity id and participation id pair is
                        // already stored, so sending the same activity twice does not duplicate
                        // it. Each check reloads the whole participation table.
                        if (!await IfItemExist(act.ScheduledActivityId, activityPart.ActivityPartecipationId))
                        {
                            Database.DB.Insert(db_actPart, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-activity form of InsertScheduledActivities, writing the same child tables in the
        /// same order. There is no null check on act, and each of its lists must be non-null. Steps
        /// here get no LocalScheduledActivityId, and participations are written with an awaited
        /// InsertAsync.
        /// </summary>
        public async void InsertScheduledActivity(ScheduledActivity act)
        {
            DB_ScheduledActivity db_sched = AssembleDB_ScheduledActivity(act);
            List<DB_ActivityStep> db_actSteps = new List<DB_ActivityStep>();
            List<DB_Tool> db_actTools = new List<DB_Tool>();
            Database.DB.Insert(db_sched, true);
            if (act.Group != null)
            {
                foreach (rides.protocol.Group g in act.Group)
                {
                    if (g.User != null)
                    {
                        foreach (rides.protocol.User u in g.User)
                        {
                            DB_ScheduledActivity_User db_sched_user = new DB_ScheduledActivity_User();
                            db_sched_user.UserId = u.UserId;
                            db_sched_user.ScheduledActivity_User_Id = db_sched.ScheduledActivityId.ToString() + "_" + u.UserId.ToString();
                            db_sched_user.ScheduledActivityId = db_sched.ScheduledActivityId;
                            Database.DB.Insert(db_sched_user, true);
                        }
                    }
                }
            }
            foreach (ActivityStep step in act.ActivitySteps)
            {
                DB_ActivityStep db_actStep = new DB_ActivityStep();
                db_actStep.ScheduledActivityId = db_sched.ScheduledActivityId;
                db_actStep.StepId = step.ActivityStepId;
                db_actStep.Index = step.Index;
                db_actStep.LongDescr = step.LongDescr;
                db_actStep.PictureRequired = step.PictureRequired;
                db_actStep.ShortDescr = step.ShortDescr;
                db_actStep.Attach1 = step.Attach1;
                db_actStep.Attach2 = step.Attach2;
                db_actStep.Attach3 = step.Attach3;
                db_actStep.Attach4 = step.Attach4;
                db_actStep.DescrizioneMisura = step.DescrizioneMisura;
                db_actStep.ValoreMassimo = step.ValoreMassimo;
                db_actStep.ValoreMinimo = step.ValoreMinimo;
                db_actSteps.Add(db_actStep);
            }

            Database.DB.InsertAll<DB_ActivityStep>(db_actSteps, true);

            // get spare parts and instruments
            List<Tool> tools = new List<Tool>();
            // As in the batch form, SpareParts and Instrument must be non-null lists for Any to
            // succeed. Spare parts precede instruments in the merged list.
            if (act.SpareParts.Any())
            {
                tools.AddRange(act.SpareParts);
            }

            if (act.Instrument.Any())
            {
                tools.AddRange(act.Instrument);
            }

            foreach (Tool tool in tools)
            {
                DB_Tool db_t = new DB_Tool();
                db_t.ToolId = tool.ToolId;
                db_t.ScheduledActivityId = db_sched.ScheduledActivityId;
                db_t.Code = tool.Code;
                db_t.Description = tool.Description;
                db_t.InsertDate = tool.InsertDate;
                db_t.IsSparePart = tool.IsSparePart;
                db_t.Note = tool.Note;
                db_t.SP_ProductCode = tool.SP_ProductCode;
                db_t.SP_TimeSupply = tool.SP_TimeSupply;
                db_t.Um = tool.Um;
                db_actTools.Add(db_t);
            }
            Database.DB.InsertAll<DB_Tool>(db_actTools, true);

            foreach (ActivityPartecipation activityPart in act.ActivityPartecipation)
            {
                DB_ActivityPartecipation db_actPart = new DB_ActivityPartecipation();
                db_actPart.ActivityPartecipationId = activityPart.ActivityPartecipationId;
                db_actPart.Date = activityPart.Date;
                db_actPart.Hour = activityPart.Hour;
                db_actPart.Minute = activityPart.Minute;
                db_actPart.Note = activityPart.Note;
                db_actPart.HourExtra = activityPart.HourExtra;
                db_actPart.TravelGoingHour = activityPart.TravelGoingHour;
                db_actPart.TravelReturnHour = activityPart.TravelReturnHour;
                db_actPart.Km = activityPart.Km;
                db_actPart.Receipt = activityPart.Receipt;
                db_actPart.Vehicle = activityPart.Vehicle;
                db_actPart.ScheduledActivityId = act.ScheduledActivityId;
                db_actPart.UserId = activityPart.User.UserId;
                // The existence check is awaited before each awaited insert, so rows inserted
                // earlier in this loop are seen by later checks. Two input entries with the same
                // participation id store one row.
                if (!await IfItemExist(act.ScheduledActivityId, activityPart.ActivityPartecipationId))
                {
                    await Database.DB.InsertAsync(db_actPart, true);
                }
            }
        }

        /// <summary>
        /// Removes an activity and its dependent rows table by table. Each step loads the table,
        /// filters it to this id, and calls DeleteAllAsync only when something matched, so an id
        /// with no rows anywhere just runs the queries. User links and permission rows are removed
        /// only for AppSettings.CurrentUser, so rows belonging to other users stay.
        /// </summary>
        public async void DeleteScheduledActivity(int scheduledActivityId)
        {
            var table = from t in await Database.DB.TableAsync<DB_ActivityPartecipation>()
                        where t.ScheduledActivityId == scheduledActivityId
                        select t;
            List<DB_ActivityPartecipation> deleteList = table.ToList();
            if (deleteList.Any())
            {
                await Database.DB.DeleteAllAsync<DB_ActivityPartecipation>(deleteList);
            }
            // Steps and their recorded step states are removed before the header, which is deleted
            // near the end of this sequence.
            var stepsQuery = from t in await Database.DB.TableAsync<DB_ActivityStep>()
                         where t.ScheduledActivityId == scheduledActivityId
                         select t;
            List<DB_ActivityStep> steps = stepsQuery.ToList();
            if (steps.Any())
            {
                await Database.DB.DeleteAllAsync<DB_ActivityStep>(steps);
            }
            var stepStatesQuery = from t in await Database.DB.TableAsync<DB_ActivityStepState>()
                         where t.ScheduledActivityId == scheduledActivityId
                         select t;
            List<DB_ActivityStepState> stepStates = stepStatesQuery.ToList();
            if (stepStates.Any())
            {
                await Database.DB.DeleteAllAsync<DB_ActivityStepState>(stepStates);
            }
            // Group links are matched on their ActivityId column, compared with the scheduled
            // activity id passed in.
            var groupsQuery = from t in await Database.DB.TableAsync<DB_Activity_Group>()
                         where t.ActivityId == scheduledActivityId
                         select t;
            List<DB_Activity_Group> groups = groupsQuery.ToList();
            if (groups.Any())
            {
                await Database.DB.DeleteAllAsync<DB_Activity_Group>(groups);
            }
            var attachmentsQuery = from t in await Database.DB.TableAsync<DB_Attachment>()
                         where t.ScheduledActivityId == scheduledActivityId
                         select t;
            List<DB_Attachment> attachments = attachmentsQuery.ToList();
            if (attachments.Any())
            {
                // Files go before their rows, and only paths that are non-null and exist on disk
                // are deleted. If File.Delete throws, for example on a locked file, the method
                // stops there: this attachment's rows and all later tables stay as they were.
                foreach (DB_Attachment d in attachments)
                {
                    if ((d.FullFilePath != null) && (System.IO.File.Exists(d.FullFilePath)))
                    {
                        System.IO.File.Delete(d.FullFilePath);
                    }
                    if ((d.ThumbFilePath != null) && (System.IO.File.Exists(d.ThumbFilePath)))
                    {
                        System.IO.File.Delete(d.ThumbFilePath);
                    }
                }
                await Database.DB.DeleteAllAsync<DB_Attachment>(attachments);
            }
            // Matches on both the activity and AppSettings.CurrentUser.UserId, so CurrentUser must
            // be non-null when this runs.
            var usersQuery = from t in await Database.DB.TableAsync<DB_ScheduledActivity_User>()
                         where t.ScheduledActivityId == scheduledActivityId && t.UserId == AppSettings.CurrentUser.UserId
                         select t;
            List<DB_ScheduledActivity_User> activityUsers = usersQuery.ToList();
            if (activityUsers.Any())
            {
                await Database.DB.DeleteAllAsync<DB_ScheduledActivity_User>(activityUsers);
            }
            var toolsQuery = from t in await Database.DB.TableAsync<DB_Tool>()
                         where t.ScheduledActivityId == scheduledActivityId
                         select t;
            List<DB_Tool> tools = toolsQuery.ToList();
            if (tools.Any())
            {
                await Database.DB.DeleteAllAsync<DB_Tool>(tools);
            }
            // The header row is removed only after its participations, steps, states, groups,
            // attachments, user links and tools.
            var activitiesQuery = from t in await Database.DB.TableAsync<DB_ScheduledActivity>()
                         where t.ScheduledActivityId == scheduledActivityId
                         select t;
            List<DB_ScheduledActivity> activities = activitiesQuery.ToList();
            if (activities.Any())
            {
                await Database.DB.DeleteAllAsync<DB_ScheduledActivity>(activities);
            }
            // Permission rows are matched on the activity and the current user, like the user
            // links above, and are removed last.
            List<DB_ScheduledActivity_User_Permission> dbDel = (from t in await Database.DB.TableAsync<DB_ScheduledActivity_User_Permission>()
                                                                where t.ScheduledActivityId == scheduledActivityId
                                                                && t.UserId == AppSettings.CurrentUser.UserId
                                                                select t).ToList();
            if (dbDel.Any())
            {
                await Database.DB.DeleteAllAsync<DB_ScheduledActivity_User_Permission>(dbDel);
            }
        }

        /// <summary>
        /// Writes one DB_ActivityStepState row per user id in each step's CheckedBy list, and steps
        /// with a null or empty CheckedBy write nothing. A single entity instance is reused for
        /// every insert, and its fields are overwritten on each pass. A null stepstateList throws
        /// on enumeration.
        /// </summary>
        public async void InsertStepState(int ScheduledActivityId, List<StepState> stepstateList)
        {
            DB_ActivityStepState nStepState = new DB_ActivityStepState();
            foreach (StepState stepState in stepstateList)
            {
                if ((stepState.CheckedBy != null) && (stepState.CheckedBy.Count > 0))
                {
                    foreach (int userId in stepState.CheckedBy)
                    {
                        nStepState.ScheduledActivityId = ScheduledActivityId;
                        nStepState.StepId = stepState.ActivityStepId;
                        nStepState.State = stepState.State;
                        if (stepState.CheckedByNote != null)
                        {
                            // CheckedByNote is indexed by user id, the same shape as the
                            // Dictionary<int, string> that GetStepState builds. When it is present
                            // it needs an entry for every id in CheckedBy, or the lookup throws
                            // KeyNotFoundException.
                            nStepState.Note = stepState.CheckedByNote[userId];
                        }
                        nStepState.UserId = userId;
                        // CheckedByDateUtc is read with the same user id when present. When it is
                        // absent, the row is stamped with the current UTC time instead.
                        if (stepState.CheckedByDateUtc != null)
                        {
                            nStepState.StateLastModify = stepState.CheckedByDateUtc[userId];
                        }
                        else
                        {
                            nStepState.StateLastModify = DateTime.UtcNow;
                        }
                        Database.DB.Insert(nStepState, true);
                    }
                }
            }
        }

        /// <summary>
        /// A null list is ignored. Each code becomes one row carrying its id, color and
        /// description.
        /// </summary>
        public async void InsertUrgencyCodes(List<UrgencyCode> UCList)
        {
            if (UCList != null)
            {
                foreach (rides.protocol.UrgencyCode UC in UCList)
                {
                    DB_UrgencyCode db_uc = new DB_UrgencyCode();
                    db_uc.Color = UC.Color;
                    db_uc.Description = UC.Description;
                    db_uc.UrgencyCodeId = UC.UrgencyCodeId;
                    Database.DB.Insert(db_uc, true);
                }
            }
        }

        /// <summary>
        /// Writes the minute offset into the row whose id is fixed at 1. UpdateUTCdate replaces
        /// this same row, and GetUtcdate reads it.
        /// </summary>
        public void InsertUTCdate(int minuti)
        {
            DB_UTCdate db_Activity = new DB_UTCdate();
            db_Activity.UTCdateId = 1;
            db_Activity.DiffMinuti = minuti;
            Database.DB.Insert(db_Activity, true);
        }

        /// <summary>
        /// Replaces the offset row by deleting any row with id 1 and then inserting a new one. For
        /// example, passing 60 leaves a single row with DiffMinuti 60, whatever was stored before.
        /// </summary>
        public async void UpdateUTCdate(int minuti)
        {
            var utcDatesQuery = from t in await Database.DB.TableAsync<DB_UTCdate>() where t.UTCdateId == 1 select t;
            List<DB_UTCdate> toBeDel = utcDatesQuery.ToList();
            if (toBeDel.Count > 0)
            {
                await Database.DB.DeleteAllAsync<DB_UTCdate>(toBeDel);
            }
            DB_UTCdate db_Activity = new DB_UTCdate();
            db_Activity.UTCdateId = 1;
            db_Activity.DiffMinuti = minuti;
            Database.DB.Insert(db_Activity, true);
        }

        /// <summary>
        /// Updates the activities strictly one after another, awaiting each, so an exception from
        /// one stops the rest of the list. A null list throws on enumeration.
        /// </summary>
        public async Task UpdateScheduledActivities(List<ScheduledActivity> scheduledActivities)
        {
            foreach (ScheduledActivity schedAct in scheduledActivities)
            {
                await UpdateScheduledActivity(schedAct);
            }
        }

        /// <summary>
        /// Replaces the stored data of one activity. The header is written again; then, for users,
        /// steps, tools and participations in turn, all rows with this id are deleted and rebuilt
        /// from the input. A null activity does nothing. Its lists must be non-null, as in the
        /// insert methods.
        /// </summary>
        public async Task UpdateScheduledActivity(ScheduledActivity scheduledActivity)
        {
            if (scheduledActivity != null)
            {
                DB_ScheduledActivity db_sched_NEW = AssembleDB_ScheduledActivity(scheduledActivity);
                List<DB_ActivityStep> db_actSteps = new List<DB_ActivityStep>();
                List<DB_Tool> db_actTools = new List<DB_Tool>();
                // The header is inserted before the child tables are cleared. Every later query
                // uses its ScheduledActivityId, which AssembleDB_ScheduledActivity copied from the
                // input, so it equals scheduledActivity.ScheduledActivityId.
                Database.DB.Insert(db_sched_NEW, true);
                var usersQuery = from t in await Database.DB.TableAsync<DB_ScheduledActivity_User>()
                             where t.ScheduledActivityId == db_sched_NEW.ScheduledActivityId
                             select t;
                List<DB_ScheduledActivity_User> usersToDelete = usersQuery.ToList();
                if (usersToDelete.Count > 0)
                {
                    await Database.DB.DeleteAllAsync(usersToDelete);
                }

                // User links are rebuilt from the groups with the same "activity_user" key as the
                // insert methods. If the input has no groups, the activity is left with no user
                // links.
                if (scheduledActivity.Group != null)
                {
                    foreach (rides.protocol.Group gr in scheduledActivity.Group)
                    {
                        if (gr.User != null)
                        {
                            foreach (rides.protocol.User u in gr.User)
                            {
                                DB_ScheduledActivity_User db_sched_user = new DB_ScheduledActivity_User();
                                db_sched_user.UserId = u.UserId;
                                db_sched_user.ScheduledActivity_User_Id = db_sched_NEW.ScheduledActivityId.ToString() + "_" + u.UserId.ToString();
                                db_sched_user.ScheduledActivityId = db_sched_NEW.ScheduledActivityId;
                                Database.DB.Insert(db_sched_user, true);
                            }
                        }
                    }
                }

                // The old steps are deleted first, then each new step is inserted with its own
                // awaited InsertAsync call.
                var table = from t in await Database.DB.TableAsync<DB_ActivityStep>() where t.ScheduledActivityId == db_sched_NEW.ScheduledActivityId select t;
                List<DB_ActivityStep> toBeDel = table.ToList();
                if (toBeDel.Count > 0)
                {
                    await Database.DB.DeleteAllAsync<DB_ActivityStep>(toBeDel);
                }
                foreach (ActivityStep step in scheduledActivity.ActivitySteps)
                {
                    DB_ActivityStep db_actStep = new DB_ActivityStep();
                    db_actStep.ScheduledActivityId = scheduledActivity.ScheduledActivityId;
                    db_actStep.StepId = step.ActivityStepId;
                    db_actStep.Index = step.Index;
                    db_actStep.LongDescr = step.LongDescr;
                    db_actStep.PictureRequired = step.PictureRequired;
                    db_actStep.ShortDescr = step.ShortDescr;
                    db_actStep.Attach1 = step.Attach1;
                    db_actStep.Attach2 = step.Attach2;
                    db_actStep.Attach3 = step.Attach3;
                    db_actStep.Attach4 = step.Attach4;
                    db_actStep.DescrizioneMisura = step.DescrizioneMisura;
                    db_actStep.ValoreMassimo = step.ValoreMassimo;
                    db_actStep.ValoreMinimo = step.ValoreMinimo;
                    db_actSteps.Add(db_actStep);
                    await Database.DB.InsertAsync(db_actStep, true);
                }

                var toolsQuery = from t in await Database.DB.TableAsync<DB_Tool>() where t.ScheduledActivityId == db_sched_NEW.ScheduledActivityId select t;
                List<DB_Tool> toolsToDelete = toolsQuery.ToList();
                if (toolsToDelete.Count > 0)
                {
                    await Database.DB.DeleteAllAsync<DB_Tool>(toolsToDelete);

                }
                // Rebuilt tool rows take their ScheduledActivityId from the input. A tool present
                // in both SpareParts and Instrument yields two DB_Tool objects with the same
                // ToolId.
                List<Tool> tools = new List<Tool>();
                // get spare parts and instruments
                if (scheduledActivity.SpareParts.Any())
                {
                    tools.AddRange(scheduledActivity.SpareParts);
                }

                if (scheduledActivity.Instrument.Any())
                {
                    tools.AddRange(scheduledActivity.Instrument);
                }

                foreach (Tool tool in tools)
                {
                    DB_Tool db_t = new DB_Tool();
                    db_t.ToolId = tool.ToolId;
                    db_t.ScheduledActivityId = scheduledActivity.ScheduledActivityId;
                    db_t.Code = tool.Code;
                    db_t.Description = tool.Description;
                    db_t.InsertDate = tool.InsertDate;
                    db_t.IsSparePart = tool.IsSparePart;
                    db_t.Note = tool.Note;
                    db_t.SP_ProductCode = tool.SP_ProductCode;
                    db_t.SP_TimeSupply = tool.SP_TimeSupply;
                    db_t.Um = tool.Um;
                    db_actTools.Add(db_t);
                }
                Database.DB.InsertAll(db_actTools, true);
                // Participations are cleared and then inserted without the IfItemExist check,
                // since the delete just before leaves none for this activity.
                var partecipationsQuery = from t in await Database.DB.TableAsync<DB_ActivityPartecipation>() where t.ScheduledActivityId == db_sched_NEW.ScheduledActivityId select t;
                List<DB_ActivityPartecipation> partecipationsToDelete = partecipationsQuery.ToList();
                if (partecipationsToDelete.Count > 0)
                {
                    await Database.DB.DeleteAllAsync<DB_ActivityPartecipation>(partecipationsToDelete);
                }
                foreach (ActivityPartecipation activityPart in scheduledActivity.ActivityPartecipation)
                {
                    DB_ActivityPartecipation db_actPart = new DB_ActivityPartecipation();
                    db_actPart.ActivityPartecipationId = activityPart.ActivityPartecipationId;
                    db_actPart.Date = activityPart.Date;
                    db_actPart.Hour = activityPart.Hour;
                    db_actPart.Minute = activityPart.Minute;
                    db_actPart.Note = activityPart.Note;
                    db_actPart.HourExtra = activityPart.HourExtra;
                    db_actPart.TravelGoingHour = activityPart.TravelGoingHour;
                    db_actPart.TravelReturnHour = activityPart.TravelReturnHour;
                    db_actPart.Km = activityPart.Km;
                    db_actPart.Receipt = activityPart.Receipt;
                    db_actPart.Vehicle = activityPart.Vehicle;
                    db_actPart.ScheduledActivityId = scheduledActivity.ScheduledActivityId;
                    db_actPart.UserId = activityPart.User.UserId;
                    await Database.DB.InsertAsync(db_actPart, true);
                }
            }
        }

        /// <summary>
        /// Filters the whole scheduled-activity table in memory, keeps only activities that UserId
        /// holds a permission row for, and rebuilds each match through AssembleScheduledActivity.
        /// Null or empty priority, ride and category lists turn their filters off, and a null
        /// _activityName or an empty string turns the name filter off.
        /// </summary>
        public async Task<List<ScheduledActivity>> GetActivities(int UserId, DateTime _fromDate, DateTime _toDate,
            bool _isPaused, bool _isRunning, bool _isTopPerform, bool _isFinished, string _activityName,
            List<UrgencyCode> _priorityId, List<int> _ridesList, List<int> _categoriesList)
        {
            var table = (from t in await Database.DB.TableAsync<DB_ScheduledActivity>() select t);
            // Both date bounds are inclusive, so an activity whose ExecutionDate equals _toDate
            // exactly is kept.
            var result = from t in table
                         where t.ExecutionDate.CompareTo(_fromDate) >= 0
                         && t.ExecutionDate.CompareTo(_toDate) <= 0
                         select t;

            // The state flags are combined with OR, so passing all four as false returns an empty
            // list. _isFinished also covers Approving and Rejected: _isPaused and _isFinished set
            // together keep Paused, Finished, Approving and Rejected.
            result = from t in result
                     where (_isPaused && t.State == ActivityState.Paused)
                     || (_isRunning && t.State == ActivityState.Running)
                     || (_isTopPerform && t.State == ActivityState.ToPerform)
                     || (_isFinished && (t.State == ActivityState.Finished || t.State == ActivityState.Approving || t.State == ActivityState.Rejected))
                     select t;

            if (!string.IsNullOrEmpty(_activityName))
            {
                // string.Contains compares ordinally and is case-sensitive, so "Pump" does not
                // match a ShortDescr containing only "pump".
                result = from t in result
                         where t.ShortDescr.Contains(_activityName)
                         select t;
            }

            if (_priorityId != null && _priorityId.Count > 0)
            {
                // Only UrgencyCodeId is compared, and the color and description of the passed
                // codes play no part.
                result = from t in result
                         where _priorityId.Exists(tt => tt.UrgencyCodeId == t.UrgencyCodeId)
                         select t;
            }

            if (_ridesList != null && _ridesList.Count > 0)
            {
                result = from t in result
                         where _ridesList.Exists(tt => tt == t.RideId)
                         select t;
            }

            if (_categoriesList != null && _categoriesList.Count > 0)
            {
                // When rides were also given, a row passes the category step if its CategoryId or
                // its RideId appears in the respective list. Without rides, it needs a category
                // match.
                if (_ridesList != null && _ridesList.Count > 0)
                {
                    result = from t in result
                             where _categoriesList.Exists(tt => tt == t.CategoryId) || _ridesList.Exists(tt => tt == t.RideId)
                             select t;
                }
                else
                {
                    result = from t in result
                             where _categoriesList.Exists(tt => tt == t.CategoryId)
                             select t;
                }
            }

            var permissionsQuery = from t in await Database.DB.TableAsync<DB_ScheduledActivity_User_Permission>()
                         select t;
            // An in-memory cross join with the permission rows keeps the activities that have a
            // permission row for UserId. An activity with two such rows would appear twice.
            List<DB_ScheduledActivity> activities = (from s in result
                                                     from su in permissionsQuery
                                                     where s.ScheduledActivityId == su.ScheduledActivityId
                                                     && su.UserId == UserId
                                                     select s).ToList();
            List<ScheduledActivity> activitiesOut = new List<ScheduledActivity>();
            // Activities are assembled one after another, and each assembly queries several tables
            // again.
            for (int i = 0; i < activities.Count; i++)
            {
                DB_ScheduledActivity activity = activities[i];
                ScheduledActivity actOut = await AssembleScheduledActivity(activity);
                activitiesOut.Add(actOut);
            }
            return activitiesOut;
        }

        /// <summary>
        /// Returns the scheduled instances of one ActivityId that are linked to the user through
        /// DB_ScheduledActivity_User rows. This differs from the date-range overload, which checks
        /// the permission table instead.
        /// </summary>
        public async Task<List<ScheduledActivity>> GetActivities(int UserId, int ActivityId)
        {
            var table = from t in await Database.DB.TableAsync<DB_ScheduledActivity>()
                        where t.ActivityId == ActivityId
                        select t;
            List<DB_ScheduledActivity> dbActivities = table.ToList();

            var usersQuery = from t in await Database.DB.TableAsync<DB_ScheduledActivity_User>()
                         select t;
            List<DB_ScheduledActivity_User> activityUsers = usersQuery.ToList();

            // Both full lists are joined in memory, so each matching user link adds one entry;
            // duplicate links for the same user and activity would add duplicates.
            var query = (from s in dbActivities
                         from su in activityUsers
                         where s.ScheduledActivityId == su.ScheduledActivityId
                         && su.UserId == UserId
                         select s).ToList();

            List<ScheduledActivity> activitiesOut = new List<ScheduledActivity>();
            List<DB_ScheduledActivity> activities = query;
            for (int i = 0; i < activities.Count; i++)
            {
                DB_ScheduledActivity activity = activities[i];
                ScheduledActivity actOut = await AssembleScheduledActivity(activity);
                activitiesOut.Add(actOut);
            }
            return activitiesOut;
        }

        /// <summary>
        /// Returns 0 when no row with id 1 exists, so a missing row and a stored offset of 0 look
        /// the same to callers.
        /// </summary>
        public async Task<int> GetUtcdate()
        {
            int utc = 0;
            var utcDatesQuery = from t in await Database.DB.TableAsync<DB_UTCdate>() where t.UTCdateId == 1 select t;
            List<DB_UTCdate> utcDates = utcDatesQuery.ToList();
            if ((utcDates != null) && (utcDates.Count > 0))
            {
                utc = utcDates[0].DiffMinuti;
            }
            return utc;
        }

        /// <summary>
        /// Loads the whole table and returns null when no row has this id. Otherwise the first
        /// match is assembled into a protocol object.
        /// </summary>
        public async Task<rides.protocol.ScheduledActivity> GetActivity(int schedAsctId)
        {
            List<DB_ScheduledActivity> items = await Database.DB.TableAsync<DB_ScheduledActivity>();
            rides.protocol.ScheduledActivity activity = null;
            if (items.Any(s => s.ScheduledActivityId == schedAsctId))
            {
                DB_ScheduledActivity db_Sched = items.Where(s => s.ScheduledActivityId == schedAsctId).First();
                activity = await AssembleScheduledActivity(db_Sched);
            }
            return activity;
        }

        /// <summary>
        /// Returns null, not an empty list, when the permission table has no rows. When rows exist
        /// but none belong to userId, it returns an empty list, so callers must handle both.
        /// </summary>
        public async Task<List<DB_ScheduledActivity_User_Permission>> GetActivityListAuthorized(int userId)
        {
            List<DB_ScheduledActivity_User_Permission> list = null;
            List<DB_ScheduledActivity_User_Permission> items = await Database.DB.TableAsync<DB_ScheduledActivity_User_Permission>();
            if ((items != null) && items.Any())
            {
                list = items.Where(p => p.UserId == userId).ToList();
            }
            return list;
        }

        /// <summary>
        /// Adds a permission row for the current user and this activity unless one already exists.
        /// Existing rows are read through RepoDBManager.DBActivity.GetActivityListAuthorized. A
        /// null or empty result leads straight to the insert in the else branch.
        /// </summary>
        public async void InsertAuthorizedActivityList(ScheduledActivity scheduledActivity)
        {
            DB_ScheduledActivity_User_Permission db_schedPerm = new DB_ScheduledActivity_User_Permission();
            db_schedPerm.UserId = AppSettings.CurrentUser.UserId;
            db_schedPerm.ScheduledActivityId = scheduledActivity.ScheduledActivityId;
            List<DB_ScheduledActivity_User_Permission> list = await RepoDBManager.DBActivity.GetActivityListAuthorized(AppSettings.CurrentUser.UserId);
            if ((list != null) && list.Any())
            {
                if (list.Exists(p => p.ScheduledActivityId == scheduledActivity.ScheduledActivityId &&
                    p.UserId == AppSettings.CurrentUser.UserId) == false)
                {
                    Database.DB.Insert(db_schedPerm, true);
                }
            }
            else
            {
                Database.DB.Insert(db_schedPerm, true);
            }
        }

        /// <summary>
        /// Builds one StepState per stored step of the activity and folds in every state row that
        /// any user recorded for that step. Both tables are loaded in full and then filtered in
        /// memory.
        /// </summary>
        public async Task<List<StepState>> GetStepState(int ScheduledActivityId)
        {
            List<DB_ActivityStep> db_actStep_temp = await Database.DB.TableAsync<DB_ActivityStep>();
            List<DB_ActivityStepState> db_actStateStep_temp = await Database.DB.TableAsync<DB_ActivityStepState>();

            List<DB_ActivityStep> db_actStep = db_actStep_temp.Where(t => t.ScheduledActivityId == ScheduledActivityId).ToList();
            List<DB_ActivityStepState> db_actStateStep = db_actStateStep_temp.Where(t => t.ScheduledActivityId == ScheduledActivityId).ToList();
            List<StepState> stepStates = new List<StepState>();
            foreach (DB_ActivityStep db_ss in db_actStep)
            {
                StepState db_outState = new StepState();
                db_outState.ActivityStepId = db_ss.StepId;
                List<DB_ActivityStepState> searchedDBState = db_actStateStep.Where(t => t.StepId == db_ss.StepId).ToList();
                Dictionary<int, string> noteDict = new Dictionary<int, string>();
                // Dictionary.Add throws ArgumentException when two state rows for the same step
                // share a user id, so each user can have at most one row per step.
                foreach (DB_ActivityStepState state in searchedDBState.ToList())
                {
                    noteDict.Add(state.UserId, state.Note);
                }
                if (searchedDBState.Count > 0)
                {
                    List<int> users = searchedDBState.Select(t => t.UserId).ToList();
                    if (users.Count > 0)
                    {
                        db_outState.CheckedBy = users;
                    }
                    // State and Note come from the first matching row in the order the table
                    // returned them. With rows from users 3 and 8 stored in that order, the step
                    // reports user 3's state and note, while CheckedByNote holds both notes.
                    DB_ActivityStepState DBstate = searchedDBState.FirstOrDefault();
                    if (DBstate != null)
                    {
                        db_outState.Note = DBstate.Note;
                        db_outState.CheckedByNote = noteDict;
                        db_outState.State = DBstate.State;
                    }
                    else
                    {
                        db_outState.Note = null;
                        db_outState.State = StepCheckState.None;
                    }
                }
                else
                {
                    // A step with no state rows reports StepCheckState.None, a null Note and no
                    // CheckedBy list.
                    db_outState.Note = null;
                    db_outState.State = StepCheckState.None;
                }
                stepStates.Add(db_outState);
            }
            return stepStates;
        }

        /// <summary>
        /// Same shape as GetStepState, but the rows of UserId are left out so the result shows only
        /// what other users recorded. It also fills CheckedUtcDate with each listed user's
        /// StateLastModify.
        /// </summary>
        public async Task<List<StepState>> GetOtherStepState(int ScheduledActivityId, int UserId)
        {
            List<DB_ActivityStep> db_actStep_temp = await Database.DB.TableAsync<DB_ActivityStep>();
            List<DB_ActivityStepState> db_actStateStep_temp = await Database.DB.TableAsync<DB_ActivityStepState>();

            List<DB_ActivityStep> db_actStep = db_actStep_temp.Where(t => t.ScheduledActivityId == ScheduledActivityId).ToList();
            List<DB_ActivityStepState> db_actStateStep = db_actStateStep_temp.Where(t => t.ScheduledActivityId == ScheduledActivityId && t.UserId != UserId).ToList();
            List<StepState> stepStates = new List<StepState>();
            foreach (DB_ActivityStep db_ss in db_actStep)
            {
                StepState db_outState = new StepState();
                db_outState.ActivityStepId = db_ss.StepId;
                List<DB_ActivityStepState> searchedDBState = db_actStateStep.Where(t => t.StepId == db_ss.StepId).ToList();
                if (searchedDBState.Count > 0)
                {
                    List<int> users = searchedDBState.Where(t => t.UserId != UserId).Select(k => k.UserId).ToList();
                    // CheckedBy and CheckedUtcDate are built from the same rows in the same order,
                    // so index i in both lists refers to the same user.
                    List<DateTime> checkedUtcDataList = searchedDBState.Where(t => t.UserId != UserId).Select(k => k.StateLastModify).ToList();
                    Dictionary<int, string> noteDict = new Dictionary<int, string>();
                    foreach (DB_ActivityStepState state in searchedDBState.Where(t => t.UserId != UserId).ToList())
                    {
                        noteDict.Add(state.UserId, state.Note);
                    }
                    if (users.Count > 0)
                    {
                        db_outState.CheckedBy = users;
                    }
                    DB_ActivityStepState DBstate = searchedDBState.FirstOrDefault();
                    if (DBstate != null)
                    {
                        db_outState.Note = DBstate.Note;
                        db_outState.CheckedByNote = noteDict;
                        db_outState.State = DBstate.State;
                        db_outState.CheckedUtcDate = checkedUtcDataList;
                    }
                    else
                    {
                        db_outState.Note = null;
                        db_outState.State = StepCheckState.None;
                    }
                }
                else
                {
                    db_outState.Note = null;
                    db_outState.State = StepCheckState.None;
                }
                stepStates.Add(db_outState);
            }
            return stepStates;
        }

        /// <summary>
        /// Keeps the 50 newest finished activities (Finished, Approving or Rejected, ordered by
        /// ExecutionDate descending) and deletes the rest together with their attachment rows. For
        /// example, 53 finished rows delete the 3 oldest, and exactly 50 gives an empty range. Only
        /// attachment rows and activity headers are deleted here. The method returns true in every
        /// path.
        /// </summary>
        public async Task<bool> RemoveOldFinishedActivities()
        {
            List<DB_ScheduledActivity> finishedActivity = (from t in await Database.DB.TableAsync<DB_ScheduledActivity>()
                                                           where t.State == ActivityState.Finished || t.State == ActivityState.Approving || t.State == ActivityState.Rejected
                                                           orderby t.ExecutionDate descending
                                                           select t).ToList();
            if (finishedActivity.Count() >= 50)
            {
                // GetRange(50, count - 50) takes every row after the first 50 of the descending
                // order, that is, the oldest ones.
                List<DB_ScheduledActivity> toBeDeleted = finishedActivity.GetRange(50, finishedActivity.Count() - 50);
                // Remove the attachment too.
                List<DB_Attachment> db_attachment = await Database.DB.TableAsync<DB_Attachment>();
                foreach (DB_ScheduledActivity del in toBeDeleted)
                {
                    // Attachments are matched against one snapshot of the table that was read
                    // before the loop.
                    List<DB_Attachment> delAtt = db_attachment.Where(t => t.ScheduledActivityId == del.ScheduledActivityId).ToList();
                    await Database.DB.DeleteAllAsync<DB_Attachment>(delAtt);
                }
                await Database.DB.DeleteAllAsync<DB_ScheduledActivity>(toBeDeleted);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Deletes the activity's steps, then its header, using an entity rebuilt from the protocol
        /// object with the same ScheduledActivityId. Only these two tables are touched, and the
        /// method returns true when no exception is thrown.
        /// </summary>
        public async Task<bool> RemoveScheduledActivity(ScheduledActivity scheduledActivity)
        {
            DB_ScheduledActivity activity = AssembleDB_ScheduledActivity(scheduledActivity);
            List<DB_ActivityStep> db_actSteps = (from t in await Database.DB.TableAsync<DB_ActivityStep>() where t.ScheduledActivityId == scheduledActivity.ScheduledActivityId select t).ToList();
            if (db_actSteps.Count > 0)
            {
                await Database.DB.DeleteAllAsync<DB_ActivityStep>(db_actSteps);
            }
            await Database.DB.DeleteAsync(activity);
            return true;
        }

        /// <summary>
        /// Rebuilds a protocol ScheduledActivity from a header row by reading the related tables.
        /// Urgency code, ride and category keep just their id when no matching row is found.
        /// </summary>
        public async Task<ScheduledActivity> AssembleScheduledActivity(DB_ScheduledActivity act)
        {
            ScheduledActivity schedOut = new ScheduledActivity();
            schedOut.ScheduledActivityId = act.ScheduledActivityId;
            schedOut.Conflicted = act.Conflicted;
            schedOut.ExecutionDate = act.ExecutionDate;
            schedOut.State = act.State;

            schedOut.ActivityId = act.ActivityId;
            schedOut.ActivityType = new rides.protocol.ActivityType();
            schedOut.ActivityType.ActivityTypeId = act.ActivityTypeId;
            schedOut.ActivityLongDescr = act.LongDescr;
            schedOut.ActivityNoteParticularAttention = act.NoteParticularAttention;
            schedOut.ActivityNoteTools = act.NoteTools;
            schedOut.ActivityShortDescr = act.ShortDescr;

            schedOut.UrgencyCode = new rides.protocol.UrgencyCode();
            schedOut.UrgencyCode.UrgencyCodeId = act.UrgencyCodeId;
            DB_UrgencyCode db_uc = (from s in await Database.DB.TableAsync<DB_UrgencyCode>() where s.UrgencyCodeId == act.UrgencyCodeId select s).FirstOrDefault();
            if (db_uc != null)
            {
                schedOut.UrgencyCode.Color = db_uc.Color;
                schedOut.UrgencyCode.Description = db_uc.Description;
            }

            schedOut.Ride = new rides.protocol.Ride();
            schedOut.Ride.RideId = act.RideId;
            DB_Ride db_Ride = (from s in await Database.DB.TableAsync<DB_Ride>() where s.RideId == act.RideId select s).FirstOrDefault();
            if (db_Ride != null)
            {
                schedOut.Ride.Description = db_Ride.Description;
                schedOut.Ride.Name = db_Ride.Name;
            }

            schedOut.Category = new rides.protocol.Category();
            schedOut.Category.CategoryId = act.CategoryId;
            DB_Category db_Category = (from s in await Database.DB.TableAsync<DB_Category>() where s.CategoryId == act.CategoryId select s).FirstOrDefault();
            if (db_Category != null)
            {
                schedOut.Category.Description = db_Category.Description;
            }

            List<DB_ActivityStep> db_actSteps = (from s in await Database.DB.TableAsync<DB_ActivityStep>() where s.ScheduledActivityId == act.ScheduledActivityId select s).ToList();
            List<ActivityStep> actSteps = new List<rides.protocol.ActivityStep>();
            foreach (DB_ActivityStep st in db_actSteps)
            {
                rides.protocol.ActivityStep actStep = new rides.protocol.ActivityStep();
                actStep.ActivityStepId = st.StepId;
                actStep.Index = st.Index;
                actStep.LongDescr = st.LongDescr;
                actStep.PictureRequired = st.PictureRequired;
                actStep.ShortDescr = st.ShortDescr;
                actStep.Attach1 = st.Attach1;
                actStep.Attach2 = st.Attach2;
                actStep.Attach3 = st.Attach3;
                actStep.Attach4 = st.Attach4;
                actStep.DescrizioneMisura = st.DescrizioneMisura;
                actStep.ValoreMassimo = st.ValoreMassimo;
                actStep.ValoreMinimo = st.ValoreMinimo;
                actSteps.Add(actStep);
            }
            schedOut.ActivitySteps = actSteps;

            // Tool ids come from DB_Activity_Tool rows whose ActivityId equals the scheduled
            // activity id, and the matching DB_Tool rows are then loaded by those ids.
            List<int> toolIds = (from s in await Database.DB.TableAsync<DB_Activity_Tool>() where s.ActivityId == act.ScheduledActivityId select s.ToolId).ToList();
            List<DB_Tool> db_tools = (from s in await Database.DB.TableAsync<DB_Tool>() where toolIds.Contains(s.ToolId) select s).ToList();
            List<Tool> tools = new List<Tool>();
            foreach (DB_Tool tool in db_tools)
            {
                Tool tostock = new rides.protocol.Tool();
                tostock.Code = tool.Code;
                tostock.Description = tool.Description;
                tostock.InsertDate = tool.InsertDate;
                tostock.IsSparePart = tool.IsSparePart;
                tostock.Note = tool.Note;
                tostock.SP_ProductCode = tool.SP_ProductCode;
                tostock.SP_TimeSupply = tool.SP_TimeSupply;
                tostock.ToolId = tool.ToolId;
                tostock.Um = tool.Um;
                tools.Add(tostock);
            }

            // Tools are split by IsSparePart. When none are found, SpareParts and Instrument stay
            // as the new ScheduledActivity initialised them.
            if ((tools != null) && tools.Any())
            {
                schedOut.SpareParts = tools.Where(p => p.IsSparePart == true).ToList();
                schedOut.Instrument = tools.Where(p => p.IsSparePart == false).ToList();
            }

            List<DB_ActivityPartecipation> db_actPart = (from s in await Database.DB.TableAsync<DB_ActivityPartecipation>() where s.ScheduledActivityId == act.ScheduledActivityId select s).ToList();
            List<ActivityPartecipation> actPartOut = new List<ActivityPartecipation>();
            foreach (DB_ActivityPartecipation aPart in db_actPart)
            {
                // Each participation performs one user lookup. GetUser must return a user, because
                // its first and last names are read without a null check.
                User uPrec = await RepoDBManager.DBUser.GetUser(aPart.UserId);

                ActivityPartecipation act2 = new rides.protocol.ActivityPartecipation();
                act2.ActivityPartecipationId = aPart.ActivityPartecipationId;
                act2.Date = aPart.Date;
                act2.Hour = aPart.Hour;
                act2.Minute = aPart.Minute;
                act2.Note = aPart.Note;
                act2.HourExtra = aPart.HourExtra;
                act2.TravelGoingHour = aPart.TravelGoingHour;
                act2.TravelReturnHour = aPart.TravelReturnHour;
                act2.Km = aPart.Km;
                act2.Receipt = aPart.Receipt;
                act2.Vehicle = aPart.Vehicle;
                act2.User = new rides.protocol.User();
                act2.User.UserId = aPart.UserId;
                act2.User.FirstName = uPrec.FirstName;
                act2.User.LastName = uPrec.LastName;
                // The nested ScheduledActivity carries only its id, and its other fields stay at
                // their defaults.
                act2.ScheduledActivity = new rides.protocol.ScheduledActivity();
                act2.ScheduledActivity.ScheduledActivityId = aPart.ScheduledActivityId;
                actPartOut.Add(act2);
            }
            schedOut.ActivityPartecipation = actPartOut;
            return schedOut;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Copies the header fields of a protocol activity into a new entity. When ActivityType,
        /// Category, Ride or UrgencyCode is null, the matching id keeps its default. Steps, users,
        /// tools and participations are not copied here, so callers write those separately.
        /// </summary>
        DB_ScheduledActivity AssembleDB_ScheduledActivity(rides.protocol.ScheduledActivity act)
        {
            DB_ScheduledActivity db_sched = new DB_ScheduledActivity();
            db_sched.ActivityId = act.ActivityId;
            if (act.ActivityType != null)
            {
                db_sched.ActivityTypeId = act.ActivityType.ActivityTypeId;
            }
            if (act.Category != null)
            {
                db_sched.CategoryId = act.Category.CategoryId;
            }
            db_sched.InsertByOperator = act.ActivityInsertByOperator;
            db_sched.Ticket = act.Ticket;
            db_sched.LongDescr = act.ActivityLongDescr;
            db_sched.NoteParticularAttention = act.ActivityNoteParticularAttention;
            db_sched.NoteSparePartsNeeded = act.ActivityNoteSparePartsNeeded;
            db_sched.NoteTools = act.ActivityNoteTools;
            db_sched.ShortDescr = act.ActivityShortDescr;
            if (act.Ride != null)
            {
                db_sched.RideId = act.Ride.RideId;
            }
            if (act.Category != null)
            {
                db_sched.CategoryId = act.Category.CategoryId;
            }
            if (act.UrgencyCode != null)
            {
                db_sched.UrgencyCodeId = act.UrgencyCode.UrgencyCodeId;
            }
            db_sched.Conflicted = act.Conflicted;
            db_sched.ExecutionDate = act.ExecutionDate;
            db_sched.ScheduledActivityId = act.ScheduledActivityId;
            db_sched.State = act.State;
            return db_sched;
        }
        /// <summary>
        /// Returns true when a participation row with both this activity id and this participation
        /// id is stored. Each call reloads the whole participation table.
        /// </summary>
        async Task<bool> IfItemExist(int ScheduledActivityId, int activityPartecipationId)
        {
            var table = from t in await Database.DB.TableAsync<DB_ActivityPartecipation>()
                        where t.ScheduledActivityId == ScheduledActivityId && t.ActivityPartecipationId == activityPartecipationId
                        select t;
            return table.Any();
        }
        #endregion
    }
}
