/*
 * Stores scheduled activities and their steps, participations, material usages, step states and
 * per-user permissions in a local SQLite database, and turns joined rows into the UI-side Ex
 * objects. Reads use hand-built SQL. The list and count queries share the same filter clauses, and
 * the single-activity read can also load every child list. Server data is merged in by
 * InsertOrUpdateScheduledActivityFromServer, which re-keys rows first created in the app under
 * timestamp ids. The FromApp methods create or edit rows and set Dirty so GetDirtyActivities can
 * pick them up. On activities with a nonzero ActivityId, a state change is parked in
 * ConflictedState instead of overwriting State, and queries read COALESCE(ConflictedState, State)
 * so the pending value wins.
 */
using rides.protocol;
using Briteria.Storage.Entities;
using Briteria.Storage.VirtualEntities;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Enums;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ActivityType = Briteria.UIEntities.Enums.ActivityType;

namespace Briteria.Storage.Repositories
{
    /// <summary>
    /// Repository for the ScheduledActivity table and its child tables. All queries run on the _db
    /// connection inherited from DbRepo, so they share whatever transaction is open on it.
    /// </summary>
    public class ActivityDbRepo : DbRepo<DB_ScheduledActivity>
    {
        /// <summary>
        /// Runs a caller-supplied SELECT, mapping rows to GenericData. Placeholders found in the
        /// text are filled from the scheduled activity and the user id before running.
        /// </summary>
        public List<GenericData> RunGerericQuery(string queryParam, int scheduledId, int userid)
        {
            // RegexUtils finds the placeholders in the query text; the dictionary's values are the
            // literal placeholder strings that get swapped out below.
            var parameters = RegexUtils.GetParameterKeyDictionary(queryParam);
            // With no placeholders, the text runs unchanged and without any bound arguments.
            if (!parameters.Any()) return _db.Query<GenericData>(queryParam);

            // The activity is loaded without details because only its header fields are needed for
            // parameter values; if no row matches, null is what gets passed on.
            var activity = GetScheduledActivity(scheduledId, null, false);
            // SelectorHelper builds the values in the order they will bind; SQLite binds "?"
            // markers by position, so this list must follow the order in which placeholders occur
            // in the text.
            var pars = SelectorHelper.GetSqlParameterValueList(parameters, activity, userid);

            var formatted = queryParam;
            // Distinct keeps a placeholder that is listed under several keys from being replaced
            // more than once. Replace swaps every occurrence of it, so a placeholder used twice
            // yields two markers that both need a value in pars.
            foreach (var parameter in parameters.Values.Distinct())
            {
                formatted = formatted.Replace(parameter, " ? ");
            }

            return _db.Query<GenericData>(formatted, pars);
        }

        public ActivityDbRepo(SQLiteConnection db)
            : base(db)
        {
        }

        /// <summary>
        /// Returns one page of the activities a user holds a permission row for, filtered, sorted
        /// and enriched with urgency, category and ride labels plus two conflict flags.
        /// GetScheduledActivitiesCount must apply the same filters so that paging totals match
        /// these rows.
        /// </summary>
        public List<ScheduledActivityEx> GetScheduledActivities(int userId, DateTime fromDate,
            DateTime toDate, string activityName, List<ActivityState> states, List<ActivityUrgency> priorities,
            List<int> rideIds, List<int> categoryIds, ActivitySorting sorting, int skip = 0, int take = 0)
        {
            // HasConflicts1 is 1 when some step has step-state rows with more than one distinct
            // nonzero State, for example rows 2 and 3 for the same StepId; rows 2 and 0 give 0
            // because State 0 is excluded. HasConflicts2 is 1 when any step-state row has
            // ConflictedState set. The inner JOIN on the permission table restricts the list to
            // activities visible to userId. The LEFT JOINs keep activities whose urgency, category
            // or ride row is missing, with null labels.
            var sb = new StringBuilder(@"
SELECT a.*,
(SELECT CASE WHEN EXISTS (
	SELECT *
	FROM ActivityStepState AS ass
	WHERE ass.ScheduledActivityId = a.ScheduledActivityId
		AND ass.State <> 0
	GROUP BY ass.StepId
	HAVING COUNT(DISTINCT(ass.State)) > 1
	LIMIT 1)
THEN 1
ELSE 0 
END) AS HasConflicts1,
(SELECT CASE WHEN EXISTS (
	SELECT *
	FROM ActivityStepState AS ass
	WHERE ass.ScheduledActivityId = a.ScheduledActivityId
		AND ass.ConflictedState IS NOT NULL
	LIMIT 1)
THEN 1
ELSE 0 
END) AS HasConflicts2,
u.Description AS UrgencyCodeDescription,
u.Color AS UrgencyCodeColor,
c.Description AS CategoryDescription,
r.Name AS RideName
FROM ScheduledActivity AS a
JOIN ScheduledActivity_User_Permission AS p ON p.ScheduledActivityId = a.ScheduledActivityId
LEFT JOIN UrgencyCode AS u ON u.UrgencyCodeId = a.UrgencyCodeId
LEFT JOIN Category AS c ON c.CategoryId = a.CategoryId
LEFT JOIN Ride AS r ON r.RideId = a.RideId
WHERE p.UserId = ? ");
            // Positional arguments for the "?" markers. Only userId and the name pattern are
            // bound; dates and id lists are written into the SQL text.
            var args = new List<object> { userId };

            // DateTime.MinValue and DateTime.MaxValue act as "no bound". The bound is written as
            // Ticks, so the comparison relies on ExecutionDate being stored as a tick count.
            if (fromDate != DateTime.MinValue && fromDate != DateTime.MaxValue)
                sb.AppendFormat("AND a.ExecutionDate >= {0} ", fromDate.Ticks);
            if (toDate != DateTime.MinValue && fromDate != DateTime.MaxValue)
                sb.AppendFormat("AND a.ExecutionDate < {0} ", toDate.Ticks);
            if (!string.IsNullOrEmpty(activityName))
            {
                // The name filter matches ShortDescr, not ScheduledActivityName.
                sb.Append("AND a.ShortDescr LIKE ? ");
                // Wrapping the text in % makes it a substring match. "pump" becomes "%pump%" and
                // matches any ShortDescr that contains it, subject to SQLite's LIKE case rules.
                args.Add("%" + activityName + "%");
            }
            // Filters on the effective state: ConflictedState when set, otherwise State. A row
            // with State 1 and ConflictedState 3 matches only when 3 is in the list. Enum values
            // are joined as integers, so values 1 and 3 give "IN (1, 3)".
            if (states != null && states.Count > 0)
                sb.AppendFormat("AND COALESCE(a.ConflictedState, a.State) IN ({0}) ",
                    string.Join(", ", states.Select(s => (int)s)));
            // ActivityUrgency values are compared directly with UrgencyCodeId, so the enum's
            // integer values must equal the urgency code ids.
            if (priorities != null && priorities.Count > 0)
                sb.AppendFormat("AND a.UrgencyCodeId IN ({0}) ",
                    string.Join(", ", priorities.Select(p => (int)p)));

            // Ride and category lists are combined with OR. An activity passes when its category
            // is in one list or its ride is in the other, not only when both match.
            if ((rideIds != null && rideIds.Count > 0) || (categoryIds != null && categoryIds.Count > 0))
            {
                var restraintSb = new StringBuilder("AND (");
                if (categoryIds != null)
                    restraintSb.AppendFormat("a.CategoryId IN ({0})", string.Join(", ", categoryIds));
                if (categoryIds != null && rideIds != null)
                    restraintSb.Append(" OR ");
                if (rideIds != null)
                    restraintSb.AppendFormat("a.RideId IN ({0})", string.Join(", ", rideIds));
                restraintSb.Append(") ");
                sb.Append(restraintSb);
            }

            // Sorting values without a case here add no ORDER BY, so rows come back in whatever
            // order SQLite returns them.
            switch (sorting)
            {
                case ActivitySorting.ExecutionDateUp:
                    sb.Append("ORDER BY a.ExecutionDate ");
                    break;
                case ActivitySorting.ExecutionDateDown:
                    sb.Append("ORDER BY a.ExecutionDate DESC ");
                    break;
                case ActivitySorting.StateUp:
                    sb.Append("ORDER BY COALESCE(a.ConflictedState, a.State) ");
                    break;
                case ActivitySorting.StateDown:
                    sb.Append("ORDER BY COALESCE(a.ConflictedState, a.State) DESC ");
                    break;
                case ActivitySorting.PriorityUp:
                    sb.Append("ORDER BY a.UrgencyCodeId ");
                    break;
                case ActivitySorting.PriorityDown:
                    sb.Append("ORDER BY a.UrgencyCodeId DESC ");
                    break;
                case ActivitySorting.CategoryUp:
                    // Category sorting groups by ride first and orders categories within each
                    // ride.
                    sb.Append("ORDER BY a.RideId, a.CategoryId ");
                    break;
                case ActivitySorting.CategoryDown:
                    sb.Append("ORDER BY a.RideId DESC, a.CategoryId DESC ");
                    break;
            }

            // SQLite's "LIMIT offset, count" form. With skip 20 and take 10, rows 21 to 30 come
            // back. A skip without a positive take adds no LIMIT and so is ignored, and take 0
            // returns every matching row.
            if (skip > 0 && take > 0)
                sb.AppendFormat("LIMIT {0}, {1} ", skip, take);
            else if (take > 0)
                sb.AppendFormat("LIMIT {0} ", take);

            var result = new List<ScheduledActivityEx>();
            // VirtualActivity holds the ScheduledActivity columns plus the computed and joined
            // aliases from the SELECT, which map by column name.
            var query = _db.Query<VirtualActivity>(sb.ToString(), args.ToArray());
            foreach (var resultEntity in query)
            {
                var scheduledActivity = new ScheduledActivityEx
                {
                    ScheduledActivityId = resultEntity.ScheduledActivityId,
                    LocalScheduledActivityId = resultEntity.LocalScheduledActivityId,
                    ScheduledActivityName = resultEntity.ScheduledActivityName,
                    Conflicted = resultEntity.Conflicted,
                    HasConflicts1 = resultEntity.HasConflicts1,
                    HasConflicts2 = resultEntity.HasConflicts2,
                    ExecutionDate = resultEntity.ExecutionDate,
                    State = (ActivityState)resultEntity.State,
                    StateLastModify = resultEntity.StateLastModify,
                    Ticket = resultEntity.Ticket,
                };
                // The conflicted pair is copied only when a conflicted state exists, so both Ex
                // fields keep their defaults otherwise.
                if(resultEntity.ConflictedState != null)
                {
                    scheduledActivity.ConflictedState = (ActivityState)resultEntity.ConflictedState;
                    scheduledActivity.ConflictedStateLastModify = resultEntity.ConflictedStateLastModify;
                }
                scheduledActivity.ActivityId = resultEntity.ActivityId;
                scheduledActivity.ActivityShortDescr = resultEntity.ShortDescr;
                scheduledActivity.ActivityLongDescr = resultEntity.LongDescr;
                scheduledActivity.ActivityNoteParticularAttention = resultEntity.NoteParticularAttention;
                scheduledActivity.ActivityNoteTools = resultEntity.NoteTools;
                scheduledActivity.ActivityNoteSparePartsNeeded = resultEntity.NoteSparePartsNeeded;
                scheduledActivity.ActivityInsertByOperator = resultEntity.InsertByOperator;
                // Maps the stored integer to ActivityType by scanning the enum values. An id that
                // matches no member leaves ActivityType at its default.
                foreach (ActivityType type in Enum.GetValues(typeof(ActivityType)))
                {
                    if ((int)type == resultEntity.ActivityTypeId)
                    {
                        scheduledActivity.ActivityType = type;
                        break;
                    }
                }

                // UrgencyCode is always created and carries the raw id, even 0; Description and
                // Color are filled only for a positive id.
                scheduledActivity.UrgencyCode = new rides.protocol.UrgencyCode();
                scheduledActivity.UrgencyCode.UrgencyCodeId = resultEntity.UrgencyCodeId;
                if (resultEntity.UrgencyCodeId > 0)
                {
                    scheduledActivity.UrgencyCode.Description = resultEntity.UrgencyCodeDescription;
                    scheduledActivity.UrgencyCode.Color = resultEntity.UrgencyCodeColor;
                }

                // Ride and Category objects are created only for positive ids, so 0 leaves them
                // unset instead of holding empty objects.
                if (resultEntity.RideId > 0)
                {
                    scheduledActivity.Ride = new rides.protocol.Ride();
                    scheduledActivity.Ride.RideId = resultEntity.RideId;
                    scheduledActivity.Ride.Name = resultEntity.RideName;
                }

                if (resultEntity.CategoryId > 0)
                {
                    scheduledActivity.Category = new rides.protocol.Category();
                    scheduledActivity.Category.CategoryId = resultEntity.CategoryId;
                    scheduledActivity.Category.Description = resultEntity.CategoryDescription;
                }

                result.Add(scheduledActivity);
            }

            return result;
        }

        /// <summary>
        /// Counts the rows GetScheduledActivities would return for the same filters, ignoring
        /// sorting and paging. It skips the label joins and conflict subqueries because they do not
        /// change which activities match. Filter changes have to be made in both methods.
        /// </summary>
        public int GetScheduledActivitiesCount(int userId, DateTime fromDate,
            DateTime toDate, string activityName, List<ActivityState> states, List<ActivityUrgency> priorities,
            List<int> rideIds, List<int> categoryIds)
        {
            var sb = new StringBuilder(@"
SELECT COUNT(*)
FROM ScheduledActivity AS a
JOIN ScheduledActivity_User_Permission AS p ON p.ScheduledActivityId = a.ScheduledActivityId
WHERE p.UserId = ? ");
            // Only userId and the LIKE pattern are bound; the other filters are written into the
            // SQL text exactly as in the list query.
            var args = new List<object> { userId };

            if (fromDate != DateTime.MinValue && fromDate != DateTime.MaxValue)
                sb.AppendFormat("AND a.ExecutionDate >= {0} ", fromDate.Ticks);
            if (toDate != DateTime.MinValue && fromDate != DateTime.MaxValue)
                sb.AppendFormat("AND a.ExecutionDate < {0} ", toDate.Ticks);
            if (!string.IsNullOrEmpty(activityName))
            {
                sb.Append("AND a.ShortDescr LIKE ? ");
                args.Add("%" + activityName + "%");
            }
            if (states != null && states.Count > 0)
                sb.AppendFormat("AND COALESCE(a.ConflictedState, a.State) IN ({0}) ",
                    string.Join(", ", states.Select(s => (int)s)));
            if (priorities != null && priorities.Count > 0)
                sb.AppendFormat("AND a.UrgencyCodeId IN ({0}) ",
                    string.Join(", ", priorities.Select(p => (int)p)));

            if ((rideIds != null && rideIds.Count > 0) || (categoryIds != null && categoryIds.Count > 0))
            {
                var restraintSb = new StringBuilder("AND (");
                if (categoryIds != null)
                    restraintSb.AppendFormat("a.CategoryId IN ({0})", string.Join(", ", categoryIds));
                if (categoryIds != null && rideIds != null)
                    restraintSb.Append(" OR ");
                if (rideIds != null)
                    restraintSb.AppendFormat("a.RideId IN ({0})", string.Join(", ", rideIds));
                restraintSb.Append(") ");
                sb.Append(restraintSb);
            }

            // COUNT(*) always yields one row, so ExecuteScalar gets a number even when nothing
            // matches.
            return _db.ExecuteScalar<int>(sb.ToString(), args.ToArray());
        }

        /// <summary>
        /// Loads one activity by server id, or by local id when localScheduledActivityId is given;
        /// in that case scheduledActivityId is ignored. Returns null when no row matches. With
        /// includeDetails it also fills steps, participations with their usages, and step states,
        /// each with user names where the user row exists.
        /// </summary>
        public ScheduledActivityEx GetScheduledActivity(int scheduledActivityId, int? localScheduledActivityId, bool includeDetails = true)
        {
            bool isLocalId = localScheduledActivityId != null;
            // Same SELECT as the list query except for the permission join, so this read does not
            // check whether any user may see the activity.
            var sb = @"
SELECT a.*,
(SELECT CASE WHEN EXISTS (
	SELECT *
	FROM ActivityStepState AS ass
	WHERE ass.ScheduledActivityId = a.ScheduledActivityId
		AND ass.State <> 0
	GROUP BY ass.StepId
	HAVING COUNT(DISTINCT(ass.State)) > 1
	LIMIT 1)
THEN 1
ELSE 0 
END) AS HasConflicts1,
(SELECT CASE WHEN EXISTS (
	SELECT *
	FROM ActivityStepState AS ass
	WHERE ass.ScheduledActivityId = a.ScheduledActivityId
		AND ass.ConflictedState IS NOT NULL
	LIMIT 1)
THEN 1
ELSE 0 
END) AS HasConflicts2,
u.Description AS UrgencyCodeDescription,
u.Color AS UrgencyCodeColor,
c.Description AS CategoryDescription,
r.Name AS RideName
FROM ScheduledActivity AS a
LEFT JOIN UrgencyCode AS u ON u.UrgencyCodeId = a.UrgencyCodeId
LEFT JOIN Category AS c ON c.CategoryId = a.CategoryId
LEFT JOIN Ride AS r ON r.RideId = a.RideId ";

            string wherePart = "WHERE a.ScheduledActivityId = ?";
            int whereId = scheduledActivityId;
            if (isLocalId)
            {
                // The IS NOT NULL test limits the match to rows created in the app, which carry a
                // local id.
                wherePart = "WHERE a.LocalScheduledActivityId IS NOT NULL AND  a.LocalScheduledActivityId = ?";
                whereId = localScheduledActivityId.Value;
            }

            var formattedSB = sb + wherePart;
            var result = _db.Query<VirtualActivity>(formattedSB, whereId);
            // Only the first matching row is used; another row with the same id would be ignored.
            if (result.Count > 0)
            {
                var resultEntity = result[0];
                var scheduledActivity = new ScheduledActivityEx
                {
                    ScheduledActivityId = resultEntity.ScheduledActivityId,
                    LocalScheduledActivityId = resultEntity.LocalScheduledActivityId,
                    ScheduledActivityName = resultEntity.ScheduledActivityName,
                    Conflicted = resultEntity.Conflicted,
                    HasConflicts1 = resultEntity.HasConflicts1,
                    HasConflicts2 = resultEntity.HasConflicts2,
                    ExecutionDate = resultEntity.ExecutionDate,
                    State = (ActivityState)resultEntity.State,
                    StateLastModify = resultEntity.StateLastModify,
                };
                if (resultEntity.ConflictedState != null)
                {
                    scheduledActivity.ConflictedState = (ActivityState)resultEntity.ConflictedState;
                    scheduledActivity.ConflictedStateLastModify = resultEntity.ConflictedStateLastModify;
                }
                scheduledActivity.ActivityId = resultEntity.ActivityId;
                scheduledActivity.ActivityShortDescr = resultEntity.ShortDescr;
                scheduledActivity.ActivityLongDescr = resultEntity.LongDescr;
                scheduledActivity.ActivityNoteParticularAttention = resultEntity.NoteParticularAttention;
                scheduledActivity.ActivityNoteTools = resultEntity.NoteTools;
                scheduledActivity.ActivityNoteSparePartsNeeded = resultEntity.NoteSparePartsNeeded;
                scheduledActivity.ActivityInsertByOperator = resultEntity.InsertByOperator;
                // Ticket is copied here along with the detail fields, and the rest of the mapping
                // matches GetScheduledActivities.
                scheduledActivity.Ticket = resultEntity.Ticket;
                foreach (ActivityType type in Enum.GetValues(typeof(ActivityType)))
                {
                    if ((int)type == resultEntity.ActivityTypeId)
                    {
                        scheduledActivity.ActivityType = type;
                        break;
                    }
                }

                scheduledActivity.UrgencyCode = new rides.protocol.UrgencyCode();
                scheduledActivity.UrgencyCode.UrgencyCodeId = resultEntity.UrgencyCodeId;
                if (resultEntity.UrgencyCodeId > 0)
                {
                    scheduledActivity.UrgencyCode.Description = resultEntity.UrgencyCodeDescription;
                    scheduledActivity.UrgencyCode.Color = resultEntity.UrgencyCodeColor;
                }

                if (resultEntity.RideId > 0)
                {
                    scheduledActivity.Ride = new rides.protocol.Ride();
                    scheduledActivity.Ride.RideId = resultEntity.RideId;
                    scheduledActivity.Ride.Name = resultEntity.RideName;
                }

                if (resultEntity.CategoryId > 0)
                {
                    scheduledActivity.Category = new rides.protocol.Category();
                    scheduledActivity.Category.CategoryId = resultEntity.CategoryId;
                    scheduledActivity.Category.Description = resultEntity.CategoryDescription;
                }

                // Each child list comes from LocalEntityHelper, which gets the local-id flag and
                // both ids, with a null local id passed as 0.
                if (includeDetails)
                {
                    var steps = LocalEntityHelper.GetListActivityStep_LocalExtended(
                        _db, isLocalId, resultEntity.ScheduledActivityId, resultEntity.LocalScheduledActivityId ?? 0);
                    // Steps are added in ascending Index order, so the UI list follows the step
                    // sequence and not the storage order.
                    foreach (var stepEntity in steps.OrderBy(s => s.Index))
                    {
                        var step = new ActivityStepEx();
                        step.Id = stepEntity.Id;
                        step.StepId = stepEntity.StepId;
                        step.Index = stepEntity.Index;
                        step.ShortDescr = stepEntity.ShortDescr;
                        step.LongDescr = stepEntity.LongDescr;
                        step.Attach1 = stepEntity.Attach1;
                        step.Attach2 = stepEntity.Attach2;
                        step.Attach3 = stepEntity.Attach3;
                        step.Attach4 = stepEntity.Attach4;
                        step.DescrizioneMisura = stepEntity.DescrizioneMisura;
                        step.ValoreMassimo = stepEntity.ValoreMassimo;
                        step.ValoreMinimo = stepEntity.ValoreMinimo;
                        step.PictureRequired = stepEntity.PictureRequired;
                        step.LocalStepId = stepEntity.LocalStepId;
                        step.ScheduledActivityId = stepEntity.ScheduledActivityId;
                        step.LocalScheduledActivityId = stepEntity.LocalScheduledActivityId;
                        scheduledActivity.Steps.Add(step);
                    }

                    var partecipations = LocalEntityHelper.GetListActivityPartecipation_LocalExtended(
                        _db, isLocalId, resultEntity.ScheduledActivityId, resultEntity.LocalScheduledActivityId ?? 0);
                    foreach (var partecipationEntity in partecipations)
                    {
                        var partecipation = new ActivityPartecipationEx();
                        partecipation.Id = partecipationEntity.Id;
                        partecipation.ActivityPartecipationId = partecipationEntity.ActivityPartecipationId;
                        partecipation.LocalActivityPartecipationId = partecipationEntity.LocalActivityPartecipationId;
                        partecipation.Date = partecipationEntity.Date;
                        partecipation.Hour = partecipationEntity.Hour;
                        partecipation.Minute = partecipationEntity.Minute;
                        partecipation.Note = partecipationEntity.Note;
                        partecipation.HourExtra = partecipationEntity.HourExtra;
                        partecipation.TravelGoingHour = partecipationEntity.TravelGoingHour;
                        partecipation.TravelReturnHour = partecipationEntity.TravelReturnHour;
                        partecipation.Km = partecipationEntity.Km;
                        partecipation.Receipt = partecipationEntity.Receipt;
                        partecipation.Vehicle = partecipationEntity.Vehicle;
                        partecipation.User = new UserForUI();
                        partecipation.User.UserId = partecipationEntity.UserId;
                        // One Find per participation. A missing user row leaves only UserId set,
                        // with null name fields.
                        var user = _db.Find<DB_User>(partecipationEntity.UserId);
                        if (user != null)
                        {
                            partecipation.User.UserName = user.Username;
                            partecipation.User.FirstName = user.FirstName;
                            partecipation.User.LastName = user.LastName;
                        }

                        // The local flag for usages comes from the participation's own local id,
                        // not the activity's. An app-created participation under a server activity
                        // is therefore still looked up by its local id.
                        var usages = LocalEntityHelper.GetListActivityPartecipationUsage_LocalExtended(
                            _db, partecipation.LocalActivityPartecipationId != null,
                            partecipation.ActivityPartecipationId, partecipation.LocalActivityPartecipationId ?? 0);
                        foreach (var usageEntity in usages)
                        {
                            var usage = new ActivityPartecipationUsagesEx();
                            usage.Id = usageEntity.Id;
                            usage.ActivityPartecipationId = usageEntity.ActivityPartecipationId;
                            usage.LocalActivityPartecipationId = usageEntity.LocalActivityPartecipationId;
                            usage.ToolId = usageEntity.ToolId;
                            usage.WarehouseId = usageEntity.WarehouseId;
                            usage.UsedQty = usageEntity.UsedQty;
                            partecipation.PartecipationUsages.Add(usage);
                        }

                        scheduledActivity.Partecipations.Add(partecipation);
                    }

                    // Step states are loaded in storage order and keep both State and
                    // ConflictedState, so the UI can show per-user disagreement.
                    var stateStates = LocalEntityHelper.GetListActivityStepState_LocalExtended(
                        _db, isLocalId, resultEntity.ScheduledActivityId, resultEntity.LocalScheduledActivityId ?? 0);
                    foreach (var stepState in stateStates)
                    {
                        var state = new ActivityStepStateEx();
                        state.Id = stepState.Id;
                        state.ScheduledActivityId = stepState.ScheduledActivityId;
                        state.StepId = stepState.StepId;
                        state.State = stepState.State;
                        state.StateLastModify = stepState.StateLastModify;
                        state.ConflictedState = stepState.ConflictedState;
                        state.ConflictedStateLastModify = stepState.ConflictedStateLastModify;
                        state.Note = stepState.Note;
                        state.LocalScheduledActivityId = stepState.LocalScheduledActivityId;
                        state.LocalStepId = stepState.LocalStepId;
                        state.ValoreMisurato = stepState.ValoreMisurato;
                        state.User = new UserForUI();
                        state.User.UserId = stepState.UserId;
                        // Same user lookup as for participations: one Find per step state, with
                        // name fields left null when the user row is missing.
                        var user = _db.Find<DB_User>(stepState.UserId);
                        if (user != null)
                        {
                            state.User.UserName = user.Username;
                            state.User.FirstName = user.FirstName;
                            state.User.LastName = user.LastName;
                        }

                        scheduledActivity.StepStates.Add(state);
                    }
                }

                return scheduledActivity;
            }

            return null;
        }

        /// <summary>
        /// Returns every step row of one activity, matched by server id, or by local id when one is
        /// given, with no ordering applied.
        /// </summary>
        public List<DB_ActivityStep> GetActivityStepById(int scheduledActivityId, int? localScheduledActivityId)
        {
            var sb = @"SELECT * FROM ActivityStep ";
            string wherePart = "WHERE ScheduledActivityId = ?";
            int whereId = scheduledActivityId;
            if (localScheduledActivityId != null)
            {
                wherePart = "WHERE LocalScheduledActivityId IS NOT NULL AND LocalScheduledActivityId = ?";
                whereId = localScheduledActivityId.Value;
            }

            var formattedSB = sb + wherePart;
            var result = _db.Query<DB_ActivityStep>(formattedSB, whereId);
            return result;
        }

        /// <returns>The dirty activities.</returns>
        public List<DB_ScheduledActivity> GetDirtyActivities()
        {
            // The app-side write methods here set Dirty, so this returns the rows still waiting to
            // be sent.
            var query = AsQueryable();
            return query.Where(a => a.Dirty).ToList();
        }

        /// <summary>
        /// Merges one activity from the server into the local database inside a single transaction,
        /// so an exception rolls back every write below. The activity is matched by server id, or
        /// else by the timestamp id and token the app created it with. A matched activity is
        /// rewritten under the server id along with its children, and a new one is inserted with
        /// fresh children. userId gains or keeps a permission row either way.
        /// </summary>
        public void InsertOrUpdateScheduledActivityFromServer(ScheduledActivity scheduled, int userId)
        {
            _db.RunInTransaction(() =>
            {
                // The first lookup is by server id, through the table's primary key.
                var dbEntity = _db.Find<DB_ScheduledActivity>(scheduled.ScheduledActivityId);
                int oldId = 0;
                bool hasLocalId = false;
                int localScheduledActivityId = 0;
                if (dbEntity != null)
                    oldId = dbEntity.ScheduledActivityId;
                else if (scheduled.LocalScheduledActivityId != null && scheduled.LocalToken != null)
                {
                    // App-created activities use their timestamp id as both ScheduledActivityId
                    // and LocalScheduledActivityId. The server echoes that id back as
                    // LocalScheduledActivityId, and the LocalToken check keeps a different row
                    // with the same number from matching.
                    dbEntity = _db.Find<DB_ScheduledActivity>(
                        a => a.ScheduledActivityId == scheduled.LocalScheduledActivityId.Value
                        && a.LocalToken == scheduled.LocalToken.Value);
                    if (dbEntity != null)
                    {
                        oldId = dbEntity.ScheduledActivityId;
                        hasLocalId = true;
                        localScheduledActivityId = dbEntity.LocalScheduledActivityId ?? 0;
                    }
                }

                // oldId 0 means "new activity". Every branch below keys off it, and the spare-part
                // and tool cleanup runs with it too.
                if (dbEntity == null)
                {
                    oldId = 0;
                    dbEntity = new DB_ScheduledActivity();
                }

                dbEntity.ScheduledActivityId = scheduled.ScheduledActivityId;
                // The last argument tells the helper whether the row is new.
                EntityHelper.AlignDbEntityWithProtocolEntity(ref dbEntity, scheduled, true, oldId == 0);

                // The row's key is changing, so the old row must be deleted; InsertOrReplace on
                // the new key would otherwise leave it behind. For example, an app row 1234
                // confirmed by the server as 88 ends up as row 88 only.
                if (oldId != 0 && oldId != scheduled.ScheduledActivityId)
                    _db.Delete<DB_ScheduledActivity>(new DB_ScheduledActivity() { ScheduledActivityId = oldId });

                _db.InsertOrReplace(dbEntity);

                // For an existing activity, each incoming child is matched against the children
                // stored under the old id and updated in place, so local Id keys and app-side
                // fields survive. Stored children that match nothing in the message are left as
                // they are.
                if (oldId != 0)
                {
                    var oldSteps = LocalEntityHelper.GetListActivityStep_LocalExtended(
                        _db, hasLocalId, oldId, localScheduledActivityId);                    
                    foreach (var step in scheduled.ActivitySteps)
                    {
                        // Steps are matched first by server step id. If the message also carries a
                        // local step id and token, that match replaces the first, so steps created
                        // in the app are found under their timestamp id.
                        var stepEntity = oldSteps.FirstOrDefault(p => p.StepId == step.ActivityStepId);
                        if (step.LocalActivityStepId != 0 && step.LocalToken != null)
                            stepEntity = oldSteps.FirstOrDefault(s => s.StepId == step.LocalActivityStepId
                                && s.LocalToken == step.LocalToken.Value);
                        if (stepEntity == null)
                            stepEntity = new DB_ActivityStep();
                        // The matched step is re-keyed to the server activity and step ids before
                        // InsertOrReplace, completing its move from local ids.
                        stepEntity.ScheduledActivityId = scheduled.ScheduledActivityId;
                        stepEntity.StepId = step.ActivityStepId;
                        EntityHelper.AlignDbEntityWithProtocolEntity(ref stepEntity, step, true);
                        _db.InsertOrReplace(stepEntity);
                    }

                    var oldPartecipations = LocalEntityHelper.GetListActivityPartecipation_LocalExtended(
                        _db, hasLocalId, oldId, localScheduledActivityId);                    
                    foreach (var partecipation in scheduled.ActivityPartecipation)
                    {
                        // Participations are matched by UserId alone, so at most one stored
                        // participation per user is reused.
                        var parEntity = oldPartecipations.FirstOrDefault(p => p.UserId == partecipation.UserId);
                        if (parEntity == null)
                            parEntity = new DB_ActivityPartecipation();
                        parEntity.ScheduledActivityId = scheduled.ScheduledActivityId;
                        parEntity.UserId = partecipation.UserId;
                        EntityHelper.AlignDbEntityWithProtocolEntity(ref parEntity, partecipation, true);
                        _db.InsertOrReplace(parEntity);
                    }

                    var oldStates = LocalEntityHelper.GetListActivityStepState_LocalExtended(
                        _db, hasLocalId, oldId, localScheduledActivityId);
                    foreach (var state in scheduled.ActivityPartecipationSteps)
                    {
                        // The state's user comes from the participation with the same
                        // ActivityPartecipationId in the message. If none matches, FirstOrDefault
                        // returns null, the .UserId access throws, and the whole transaction rolls
                        // back.
                        var stateUserId = scheduled.ActivityPartecipation.FirstOrDefault(p =>
                            p.ActivityPartecipationId == state.ActivityPartecipationId).UserId;

                        // Step states are keyed by step and user, matching the per-user rows that
                        // HasConflicts1 compares.
                        var stateEntity = oldStates.FirstOrDefault(p => p.StepId == state.ActivityStepId && p.UserId == stateUserId);
                        bool entityJustCreated = false;
                        if (stateEntity == null)
                        {
                            stateEntity = new DB_ActivityStepState();
                            entityJustCreated = true;
                        }

                        stateEntity.ScheduledActivityId = scheduled.ScheduledActivityId;
                        stateEntity.UserId = stateUserId;
                        stateEntity.StepId = state.ActivityStepId;
                        // entityJustCreated and the syncing userId go to the helper, which is told
                        // whether a local state row existed.
                        EntityHelper.AlignDbEntityWithProtocolEntity(ref stateEntity, state, true, entityJustCreated, userId);
                        _db.InsertOrReplace(stateEntity);
                    }

                    // The permission row is looked up under the old id and re-pointed to the new
                    // one. If userId had none, one is created so the activity appears in that
                    // user's list queries.
                    var permissionEntity = _db.Find<DB_ScheduledActivity_User_Permission>(
                        a => a.ScheduledActivityId == oldId && a.UserId == userId);
                    if (permissionEntity == null)
                    {
                        permissionEntity = new DB_ScheduledActivity_User_Permission();
                        permissionEntity.UserId = userId;
                    }

                    permissionEntity.ScheduledActivityId = scheduled.ScheduledActivityId;
                    _db.InsertOrReplace(permissionEntity);
                }
                else
                {
                    // New activity: every child is inserted fresh, with no matching against
                    // existing rows.
                    foreach (var step in scheduled.ActivitySteps)
                    {
                        var stepEntity = new DB_ActivityStep();
                        stepEntity.ScheduledActivityId = scheduled.ScheduledActivityId;
                        stepEntity.StepId = step.ActivityStepId;
                        EntityHelper.AlignDbEntityWithProtocolEntity(ref stepEntity, step, true);
                        _db.Insert(stepEntity);
                    }

                    foreach (var partecipation in scheduled.ActivityPartecipation)
                    {
                        var parEntity = new DB_ActivityPartecipation();
                        parEntity.ScheduledActivityId = scheduled.ScheduledActivityId;
                        parEntity.UserId = partecipation.UserId;
                        EntityHelper.AlignDbEntityWithProtocolEntity(ref parEntity, partecipation, true);
                        _db.Insert(parEntity);
                    }

                    foreach (var state in scheduled.ActivityPartecipationSteps)
                    {
                        // Same participation lookup as above. A state whose participation is
                        // missing from the message throws and rolls back the insert.
                        var stateUserId = scheduled.ActivityPartecipation.FirstOrDefault(p =>
                            p.ActivityPartecipationId == state.ActivityPartecipationId).UserId;

                        var stateEntity = new DB_ActivityStepState();
                        stateEntity.ScheduledActivityId = scheduled.ScheduledActivityId;
                        stateEntity.UserId = stateUserId;
                        stateEntity.StepId = state.ActivityStepId;
                        EntityHelper.AlignDbEntityWithProtocolEntity(
                            ref stateEntity, state, true, true, userId);
                        _db.Insert(stateEntity);
                    }

                    var permissionEntity = new DB_ScheduledActivity_User_Permission();
                    permissionEntity.ScheduledActivityId = scheduled.ScheduledActivityId;
                    permissionEntity.UserId = userId;
                    _db.Insert(permissionEntity);
                }

                // Spare-part and tool links are replaced wholesale. The rows under the old id are
                // deleted, then the lists from the message are inserted under the server id. For a
                // new activity oldId is 0, so the delete targets ActivityId 0.
                _db.Execute("DELETE FROM Activity_SparePart WHERE ActivityId = ?", oldId);
                _db.Execute("DELETE FROM Activity_Tool WHERE ActivityId = ?", oldId);

                var sparepartEntities = new List<DB_Activity_SparePart>();
                // SparePartToolsIds may be null, which means no spare-part links. Each tuple holds
                // the spare part id, tool id and NumbInTab, in that order.
                if (scheduled.SparePartToolsIds != null)
                {
                    foreach (var sparepartEx in scheduled.SparePartToolsIds)
                    {
                        var sparepartEntity = new DB_Activity_SparePart();
                        sparepartEntity.ActivityId = scheduled.ScheduledActivityId;
                        sparepartEntity.SparePartId = sparepartEx.Item1;
                        sparepartEntity.ToolId = sparepartEx.Item2;
                        sparepartEntity.NumbInTab = sparepartEx.Item3;
                        sparepartEntities.Add(sparepartEntity);
                    }
                }

                // The true argument makes sqlite-net wrap the batch insert in its own transaction,
                // nested inside the outer one.
                _db.InsertAll(sparepartEntities, true);

                var toolEntities = new List<DB_Activity_Tool>();
                // InstrumentsIds has no null check, so the server message must always carry it;
                // null throws and rolls back the merge.
                foreach (var toolEx in scheduled.InstrumentsIds)
                {
                    var toolEntity = new DB_Activity_Tool();
                    toolEntity.ActivityId = scheduled.ScheduledActivityId;
                    toolEntity.ToolId = toolEx;
                    toolEntities.Add(toolEntity);
                }

                _db.InsertAll(toolEntities, true);
            });
        }

        /// <summary>
        /// Creates an activity in the app together with its creator's participation, one default
        /// step and the creator's permission, all in one transaction. It then reloads the activity
        /// with details by its local id. The shared timestamp ids and LocalToken are what the
        /// server merge later uses to find these rows again.
        /// </summary>
        public ScheduledActivityEx InsertScheduledActivityFromApp(CreateNewActivityParameter cp)
        {
            int newId = 0;
            int? newLocalId = null;
            _db.RunInTransaction(() =>
            {
                // insert
                var activityEntity = new DB_ScheduledActivity();
                // The timestamp id fills both the server and the local id field until the server
                // assigns its own id.
                int id1 = LocalEntityHelper.GetNewTimeStampId();
                activityEntity.ScheduledActivityId = id1;
                activityEntity.LocalScheduledActivityId = id1;
                activityEntity.ScheduledActivityName = cp.Description;
                activityEntity.ShortDescr = cp.Description;
                activityEntity.LongDescr = cp.Description;
                activityEntity.ActivityCreatorUserId = cp.UserId;
                // ActivityId is not set, so it keeps its default. UpdateScheduledActivityState
                // then writes state changes straight into State for these activities instead of
                // parking them in ConflictedState.
                activityEntity.InsertByOperator = true;
                activityEntity.Ticket = cp.IsTicket;
                activityEntity.RideId = cp.CategoryRide.RideId ?? 0;
                activityEntity.CategoryId = cp.CategoryRide.CategoryId ?? 0;
                activityEntity.UrgencyCodeId = cp.PriorityId;
                activityEntity.ActivityTypeId = cp.TypeId;
                // ExecutionDate is today's UTC date at midnight, so the list queries' date bounds
                // compare it by day.
                activityEntity.ExecutionDate = DateTime.UtcNow.Date;
                activityEntity.State = ActivityState.ToPerform;
                activityEntity.StateLastModify = DateTime.UtcNow;
                // A fresh token per activity lets the server merge tell this row from another with
                // the same timestamp id.
                activityEntity.LocalToken = Guid.NewGuid();
                activityEntity.Dirty = true;
                _db.Insert(activityEntity);

                // insert
                var partecipationEntity = new DB_ActivityPartecipation();
                int id2 = LocalEntityHelper.GetNewTimeStampId();
                partecipationEntity.ActivityPartecipationId = id2;
                partecipationEntity.LocalActivityPartecipationId = id2;
                partecipationEntity.ScheduledActivityId = activityEntity.ScheduledActivityId;
                partecipationEntity.LocalScheduledActivityId = activityEntity.LocalScheduledActivityId;
                partecipationEntity.UserId = cp.UserId;
                partecipationEntity.Date = DateTime.UtcNow;
                partecipationEntity.Note = cp.Notes;
                // Hour and Minute are taken from the optional time; without it they keep their
                // defaults.
                if (cp.Time != null)
                {
                    partecipationEntity.Hour = cp.Time.Value.Hour;
                    partecipationEntity.Minute = cp.Time.Value.Minute;
                }
                partecipationEntity.Dirty = true;
                _db.Insert(partecipationEntity);

                // insert
                var stepEntity = new DB_ActivityStep();
                int id3 = LocalEntityHelper.GetNewTimeStampId();
                stepEntity.StepId = id3;
                stepEntity.LocalStepId = id3;
                stepEntity.ScheduledActivityId = activityEntity.ScheduledActivityId;
                stepEntity.LocalScheduledActivityId = activityEntity.LocalScheduledActivityId;
                stepEntity.ShortDescr = cp.Description;
                stepEntity.LongDescr = cp.Description;
                // The single step gets Index 0 and the activity's description, so detail views
                // always have one step to record state against.
                stepEntity.Index = 0;
                stepEntity.PictureRequired = false;
                // The step reuses the activity's token, which the server merge checks when it
                // matches steps by local id.
                stepEntity.LocalToken = activityEntity.LocalToken;
                _db.Insert(stepEntity);

                // insert
                var permissionEntity = new DB_ScheduledActivity_User_Permission();
                permissionEntity.UserId = cp.UserId;
                permissionEntity.ScheduledActivityId = activityEntity.ScheduledActivityId;
                _db.Insert(permissionEntity);
                
                // The ids are copied out of the lambda so the reload after the commit can find the
                // row.
                newId = activityEntity.ScheduledActivityId;
                newLocalId = activityEntity.LocalScheduledActivityId;
            });

            // The reload happens after the transaction has committed, and it queries by local id
            // because newLocalId is never null here.
            return GetScheduledActivity(newId, newLocalId);
        }

        /// <summary>
        /// Adds a participation for userId to an existing activity and returns it as a UI object
        /// with the user's names filled in. Hours, notes and usages stay empty until
        /// UpdatePartecipationFromApp or the usage methods fill them.
        /// </summary>
        public ActivityPartecipationEx InsertPartecipationFromApp(
            ScheduledActivityEx scheduledActivity, int userId)
        {
            var entity = new DB_ActivityPartecipation();
            int id = LocalEntityHelper.GetNewTimeStampId();
            entity.ActivityPartecipationId = id;
            entity.LocalActivityPartecipationId = id;
            entity.ScheduledActivityId = scheduledActivity.ScheduledActivityId;
            entity.UserId = userId;
            entity.Date = DateTime.UtcNow;
            entity.Dirty = true;
            entity.LocalScheduledActivityId = scheduledActivity.LocalScheduledActivityId;
            _db.Insert(entity);
            int lastId = entity.Id ?? 0;

            var partecipation = new ActivityPartecipationEx();
            partecipation.Id = lastId;
            partecipation.ActivityPartecipationId = entity.ActivityPartecipationId;
            partecipation.LocalActivityPartecipationId = entity.LocalActivityPartecipationId;
            partecipation.ScheduledActivityId = entity.ScheduledActivityId;
            partecipation.LocalScheduledActivityId = entity.LocalScheduledActivityId;
            partecipation.Date = entity.Date;
            partecipation.User = new UserForUI();
            partecipation.User.UserId = userId;
            // When no user row exists, the returned object carries only UserId.
            var user = _db.Find<DB_User>(entity.UserId);
            if (user != null)
            {
                partecipation.User.UserName = user.Username;
                partecipation.User.FirstName = user.FirstName;
                partecipation.User.LastName = user.LastName;
            }

            return partecipation;
        }

        /// <summary>
        /// Copies the editable participation fields onto the stored row and flags it Dirty. The row
        /// must exist under partecipation.Id; otherwise Find returns null and the next line throws.
        /// Date, user and ids are not changed.
        /// </summary>
        public void UpdatePartecipationFromApp(ActivityPartecipationEx partecipation)
        {
            var entity = _db.Find<DB_ActivityPartecipation>(partecipation.Id ?? 0);
            entity.Dirty = true;
            entity.Hour = partecipation.Hour;
            entity.Minute = partecipation.Minute;
            entity.Note = partecipation.Note;
            entity.HourExtra = partecipation.HourExtra;
            entity.TravelGoingHour = partecipation.TravelGoingHour;
            entity.TravelReturnHour = partecipation.TravelReturnHour;
            entity.Receipt = partecipation.Receipt;
            entity.Km = partecipation.Km;
            entity.Vehicle = partecipation.Vehicle;
            _db.Update(entity);
        }

        /// <summary>
        /// Creates an empty step-state row for userId on the given step, with a fresh LocalToken,
        /// and returns it. State and Note keep their defaults until UpdateStepStateFromApp writes
        /// them.
        /// </summary>
        public ActivityStepStateEx InsertStepStateFromApp(ActivityStepEx step, int userId)
        {
            var entity = new DB_ActivityStepState();
            entity.ScheduledActivityId = step.ScheduledActivityId;
            entity.StepId = step.StepId;
            entity.UserId = userId;
            entity.Dirty = true;
            entity.LocalToken = Guid.NewGuid();
            entity.LocalScheduledActivityId = step.LocalScheduledActivityId;
            entity.LocalStepId = step.LocalStepId;
            _db.Insert(entity);
            // The generated Id is returned so later updates can find this row with Find.
            int lastId = entity.Id ?? 0;

            var state = new ActivityStepStateEx();
            state.Id = lastId;
            state.ScheduledActivityId = step.ScheduledActivityId;
            state.StepId = step.StepId;
            state.User = new UserForUI();
            state.User.UserId = userId;
            state.LocalScheduledActivityId = step.LocalScheduledActivityId;
            state.LocalStepId = step.LocalStepId;
            var user = _db.Find<DB_User>(entity.UserId);
            if (user != null)
            {
                state.User.UserName = user.Username;
                state.User.FirstName = user.FirstName;
                state.User.LastName = user.LastName;
            }
            return state;
        }

        /// <summary>
        /// Writes the user's new step state and note, then flags the parent activity too, so the
        /// change is sent with it. The row must exist under stepState.Id, or the Dirty assignment
        /// throws.
        /// </summary>
        public void UpdateStepStateFromApp(
            ActivityStepStateEx stepState, double? latitude = 0, double? longitude = 0)
        {
            var entity = _db.Find<DB_ActivityStepState>(stepState.Id ?? 0);
            entity.Dirty = true;
            entity.State = stepState.State;
            entity.StateLastModify = DateTime.UtcNow;
            entity.Note = stepState.Note;            
            
            _db.Update(entity);
            // The activity is flagged through the ScheduledActivityId stored on the step-state
            // row, not the one on the Ex object.
            MarkScheduledActivityToBeCommitted(entity.ScheduledActivityId);
        }

        // The activity goes on the next commit with what changed under it (step states, usages).
        public void MarkScheduledActivityToBeCommitted(int scheduledActivityId)
        {
            // An id that matches no row updates nothing and raises no error.
            _db.Execute("UPDATE ScheduledActivity SET Dirty = 1 WHERE ScheduledActivityId = ?", scheduledActivityId);
        }

        /// <summary>
        /// Settles a step-state conflict by making the chosen value the State and clearing both
        /// conflicted fields. The row then stops counting toward HasConflicts2. Only the step-state
        /// row is flagged Dirty.
        /// </summary>
        public void ResolveStepStateConflict(ActivityStepStateEx stepStateEx, StepCheckState newState,
            double? latitude = default(double?), double? longitude = default(double?))
        {
            int stepStateId = stepStateEx.Id ?? 0;
            var stepState = _db.Find<DB_ActivityStepState>(stepStateId);
            stepState.Dirty = true;
            stepState.State = newState;
            stepState.StateLastModify = DateTime.UtcNow;
            stepState.ConflictedState = null;
            stepState.ConflictedStateLastModify = null;
            _db.Update(stepState);
        }
        /// <summary>
        /// Stores a measured value on the step state of one step, activity and user. If no such row
        /// exists, it returns without writing anything.
        /// </summary>
        public void UpdateValoreMisurato(int stepId, double vm, int scheduledActivityId, int userid)
        {
            var stepState = _db.FindWithQuery<DB_ActivityStepState>(
                "SELECT * FROM ActivityStepState WHERE StepId = ? AND ScheduledActivityId = ? AND UserId = ?",
                stepId, scheduledActivityId, userid);
            if (stepState == null)
                return;
            stepState.ValoreMisurato = vm;
            _db.Update(stepState);
        }
        /// <summary>
        /// Applies a state change by server id. If the activity has an ActivityId and the state
        /// differs from the stored one, the new value goes into ConflictedState and State is kept.
        /// Otherwise State is replaced and any conflict is cleared. For example, stored A with
        /// ActivityId 7 and new B gives ConflictedState B, and the list queries show B. The row
        /// must exist or Find returns null and the next line throws.
        /// </summary>
        public void UpdateScheduledActivityState(int scheduledActivityId, ActivityState newState, ActivityState oldState)
        {
            var entity = _db.Find<DB_ScheduledActivity>(scheduledActivityId);
            entity.Dirty = true;
            if (newState != entity.State && entity.ActivityId != 0)
            {
                entity.ConflictedState = newState;
                entity.ConflictedStateLastModify = DateTime.UtcNow;
            }
            else
            {
                entity.State = newState;
                entity.StateLastModify = DateTime.UtcNow;
                entity.ConflictedState = null;
                entity.ConflictedStateLastModify = null;
            }

            _db.Update(entity);
        }
        /// <summary>
        /// This method takes in consideration LocalScheduledActivityId and conflicts; for alignment use
        /// the other UpdateScheduledActivityState method.
        /// </summary>
        public void UpdateScheduledActivityState(
            ScheduledActivityEx scheduledActivity, ActivityState newState, ActivityState oldState, string gps = null)
        {
            // An activity with a local id first has its current row id resolved through
            // LocalEntityHelper, since the id held in memory may be out of date after a server
            // merge has re-keyed the row.
            if (scheduledActivity.LocalScheduledActivityId != null)
            {
                int scheduledActivityId = LocalEntityHelper.GetScheduledActivityIdFromDb(
                    _db, scheduledActivity);
                var entity = _db.Find<DB_ScheduledActivity>(scheduledActivityId);
                entity.Dirty = true;
                if (newState != entity.State && entity.ActivityId != 0)
                {
                    entity.ConflictedState = newState;
                    entity.ConflictedStateLastModify = DateTime.UtcNow;
                }
                else
                {
                    entity.State = newState;
                    entity.StateLastModify = DateTime.UtcNow;
                    entity.ConflictedState = null;
                    entity.ConflictedStateLastModify = null;
                }
                // CoordinateGPS is overwritten on every call, so calling without gps clears any
                // stored position.
                entity.CoordinateGPS = gps;

                _db.Update(entity);
            }
            else
            {
                // This branch uses the in-memory id directly and otherwise applies the same state
                // rule as the local branch.
                var entity = _db.Find<DB_ScheduledActivity>(scheduledActivity.ScheduledActivityId);
                entity.Dirty = true;
                if (newState != entity.State && entity.ActivityId != 0)
                {
                    entity.ConflictedState = newState;
                    entity.ConflictedStateLastModify = DateTime.UtcNow;
                }
                else
                {
                    entity.State = newState;
                    entity.StateLastModify = DateTime.UtcNow;
                    entity.ConflictedState = null;
                    entity.ConflictedStateLastModify = null;
                }
                entity.CoordinateGPS = gps;

                _db.Update(entity);
            }
        }

        /// <summary>
        /// Rewrites name, descriptions, ride, category, urgency and type from the edit form and
        /// flags the row Dirty. A null ride or category id in the node is stored as 0, which the
        /// read methods treat as "none". The row must exist under scheduledActivityId.
        /// </summary>
        public void UpdateScheduledActivityInfo(int scheduledActivityId,
            string descr, CategoryNode categoryRide, int priorityId, int typeId)
        {
            var entity = _db.Find<DB_ScheduledActivity>(scheduledActivityId);
            entity.ScheduledActivityName = descr;
            entity.ShortDescr = descr;
            entity.LongDescr = descr;
            // ScheduledActivityName, ShortDescr and LongDescr all get the same text, as in
            // InsertScheduledActivityFromApp.
            entity.RideId = categoryRide.RideId ?? 0;
            entity.CategoryId = categoryRide.CategoryId ?? 0;
            entity.UrgencyCodeId = priorityId;
            entity.ActivityTypeId = typeId;
            entity.Dirty = true;            

            _db.Update(entity);
        }

        /// <summary>
        /// Removes userId's permission rows for the given activities, which hides them from that
        /// user's list and count queries. The activity rows and their children stay.
        /// </summary>
        public void DeleteActivityAuthorizationsForUser(
            List<int> activityIds, int userId)
        {
            // Null or empty input returns before any transaction is opened.
            if (activityIds == null || activityIds.Count == 0) return;
            // One DELETE per id inside a single transaction, so either all removals apply or none
            // do.
            _db.RunInTransaction(() =>
            {
                foreach (var activityId in activityIds)
                {
                    _db.Execute(@"DELETE FROM ScheduledActivity_User_Permission 
WHERE ScheduledActivityId = ? AND UserId = ?", activityId, userId);
                }
            });
        }

        /// <summary>
        /// Inserts a material usage row built from the UI object, flagged Dirty and stamped with
        /// the current UTC time. It returns a copy carrying the generated Id that
        /// UpdatePartecipationUsagesFromApp needs.
        /// </summary>
        public ActivityPartecipationUsagesEx InsertActivityPartecipationUsagesFromApp(ActivityPartecipationUsagesEx partecipationUsages, int userId)
        {
            var entity = new DB_ActivityPartecipationUsage();
            // Both the server and local usage ids are taken from the caller as given; nothing here
            // generates them.
            entity.ActivityPartecipationUsageId = partecipationUsages.ActivityPartecipationUsageId;
            entity.LocalActivityPartecipationUsageId = partecipationUsages.LocalActivityPartecipationUsageId;
            entity.ActivityPartecipationId = partecipationUsages.ActivityPartecipationId;
            entity.LocalActivityPartecipationId = partecipationUsages.LocalActivityPartecipationId;
            entity.Dirty = true;
            entity.ToolId = partecipationUsages.ToolId;
            entity.UsedQty = partecipationUsages.UsedQty;
            entity.WarehouseId = partecipationUsages.WarehouseId;
            entity.LastModify = DateTime.UtcNow;
            _db.Insert(entity);
            int lastId = entity.Id ?? 0;

            var partecipationUsagesEx = new ActivityPartecipationUsagesEx();
            partecipationUsagesEx.Id = lastId;
            partecipationUsagesEx.ActivityPartecipationUsageId = entity.ActivityPartecipationUsageId;
            partecipationUsagesEx.LocalActivityPartecipationUsageId = entity.LocalActivityPartecipationUsageId;
            partecipationUsagesEx.ActivityPartecipationId = entity.ActivityPartecipationId;
            partecipationUsagesEx.LocalActivityPartecipationId = entity.LocalActivityPartecipationId;
            partecipationUsagesEx.ToolId = entity.ToolId;
            partecipationUsagesEx.WarehouseId = entity.WarehouseId;
            partecipationUsagesEx.UsedQty = entity.UsedQty;

            return partecipationUsagesEx;
        }

        /// <summary>
        /// Re-keys local child rows after the activity has been matched to a server row. Only
        /// activities with a local id are handled. The current id is read back from the database
        /// and compared with the in-memory id.
        /// </summary>
        public void UpdateScheduledActivityDetailFromApp(ScheduledActivityEx activity)
        {
            if (activity.LocalScheduledActivityId == null) return;            
            int scheduledActivityId = LocalEntityHelper.GetScheduledActivityIdFromDb(
                _db, activity);            
            // Both ids negative: the activity has no usable row id yet, so nothing is re-keyed.
            if (activity.ScheduledActivityId < 0 && scheduledActivityId < 0)
                return;
            // Negative in-memory id but positive stored id: participations, steps and step states
            // still keyed by the local activity id are moved to the stored id. For example, with
            // an in-memory id of -5, a local id of 1234 and a stored id of 120, rows with
            // ScheduledActivityId 1234 become 120.
            if (activity.ScheduledActivityId < 0 && scheduledActivityId > 0)
            {
                string sql1 = "UPDATE ActivityPartecipation SET ScheduledActivityId = ? WHERE ScheduledActivityId = ?";
                _db.Execute(sql1, scheduledActivityId, activity.LocalScheduledActivityId);
                foreach (var step in activity.Steps)
                {
                    // Each step's current id comes from the database by way of the helper, and
                    // both the step and its states are moved from the local step id to it.
                    int stepId = LocalEntityHelper.GetStepIdFromDb(_db, step);
                    string sql2 = "UPDATE ActivityStep SET ScheduledActivityId = ?, StepId = ? WHERE ScheduledActivityId = ? and StepId = ?";
                    _db.Execute(sql2, scheduledActivityId, stepId, 
                        activity.LocalScheduledActivityId, step.LocalStepId);
                    string sql3 = "UPDATE ActivityStepState SET ScheduledActivityId = ?, StepId = ? WHERE ScheduledActivityId = ? and StepId = ?";
                    _db.Execute(sql3, scheduledActivityId, stepId, 
                        activity.LocalScheduledActivityId, step.LocalStepId);
                }
            }
            else if (activity.ScheduledActivityId > 0)
            {
                foreach (var step in activity.Steps)
                {
                    int stepId = LocalEntityHelper.GetStepIdFromDb(_db, step);
                    string sql2 = "UPDATE ActivityStep SET StepId = ? WHERE ScheduledActivityId = ? and StepId = ?";
                    _db.Execute(sql2, stepId, scheduledActivityId, step.LocalStepId);
                    string sql3 = "UPDATE ActivityStepState SET StepId = ? WHERE ScheduledActivityId = ? and StepId = ?";
                    _db.Execute(sql3, stepId, scheduledActivityId, step.LocalStepId);
                }
            }
        }

        /// <summary>
        /// Returns the participation's usage row for one tool, or null when there is none. Only the
        /// first match is used, so more than one row for the same tool would hide the rest.
        /// </summary>
        public ActivityPartecipationUsagesEx GetActivityPartecipationUsages(ActivityPartecipationEx activityPartecipation, int toolId)
        {
            ActivityPartecipationUsagesEx partecipationUsageEx = null;
            var partecipationUsage = LocalEntityHelper.GetListActivityPartecipationUsage_LocalExtended(
                _db,
                activityPartecipation.LocalActivityPartecipationId != null,
                activityPartecipation.ActivityPartecipationId, 
                activityPartecipation.LocalActivityPartecipationId ?? 0).FirstOrDefault(u => u.ToolId == toolId);
            if (partecipationUsage != null)
            {
                partecipationUsageEx = new ActivityPartecipationUsagesEx();
                partecipationUsageEx.Id = partecipationUsage.Id;
                partecipationUsageEx.LocalActivityPartecipationId = partecipationUsage.LocalActivityPartecipationId;
                partecipationUsageEx.ActivityPartecipationId = partecipationUsage.ActivityPartecipationId;
                partecipationUsageEx.ToolId = partecipationUsage.ToolId;
                partecipationUsageEx.WarehouseId = partecipationUsage.WarehouseId;
                partecipationUsageEx.UsedQty = partecipationUsage.UsedQty;
            }

            return partecipationUsageEx;
        }

        /// <summary>
        /// Updates quantity and warehouse on an existing usage row, found by its local Id, and
        /// flags it Dirty with a fresh UTC timestamp. The tool and participation links are not
        /// changed. A missing row makes Find return null and the next line throw.
        /// </summary>
        public void UpdatePartecipationUsagesFromApp(ActivityPartecipationUsagesEx usage)
        {
            var entity = _db.Find<DB_ActivityPartecipationUsage>(usage.Id);
            entity.Dirty = true;
            entity.UsedQty = usage.UsedQty;
            entity.WarehouseId = usage.WarehouseId;
            entity.LastModify = DateTime.UtcNow;
            _db.Update(entity);
        }
    }
}
