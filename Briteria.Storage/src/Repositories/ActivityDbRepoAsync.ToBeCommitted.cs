/*
 * Reads scheduled activities from the local SQLite database for one user, by counting them through
 * a filter, by loading one of them with its steps, participations and step states, and by picking
 * the ones with unsent changes. All queries are built as SQL text and run through the shared _db
 * connection. Activity identity is handled in two forms, the server ScheduledActivityId and the
 * nullable LocalScheduledActivityId, and child rows are looked up by whichever form the caller
 * chose. GetActivitiesToBeCommitted merges the dirty-activity query with the step-based lookup,
 * keeping each ScheduledActivityId once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteria.Storage.Entities;
using Briteria.UIEntities.Entities;
using SQLite;
using System.Threading.Tasks;
using System.Text;
using Briteria.Storage.VirtualEntities;
using rides.protocol;
using Briteria.UIEntities.Enums;
using ActivityType = Briteria.UIEntities.Enums.ActivityType;


namespace Briteria.Storage.Repositories
{
    public partial class ActivityDbRepoAsync : DbRepoAsync<DB_ScheduledActivity>
    {

		/// <summary>
		/// Counts the activities the user has permission on that pass the filter, returning the
		/// COUNT(*) scalar. State is always tested as COALESCE(ConflictedState, State), so a
		/// pending conflicted state wins over the stored one.
		/// </summary>
		public Task<int> GetPendingScheduledActivitiesCount(ScheduledActivityFilter filter)
		{
			// Every fragment appended below starts with AND and ends with a space, so they can be
			// chained onto this WHERE clause in any combination.
			var queryBuilder = new StringBuilder("SELECT COUNT(*) " +
												 "FROM ScheduledActivity AS a " +
												 "JOIN ScheduledActivity_User_Permission AS p ON p.ScheduledActivityId = a.ScheduledActivityId " +
												 "WHERE p.UserId = ? " + QrCodeExtendedWhere);
			// Positional arguments must stay in the same order as the ? placeholders in the text:
			// UserId first, then the LIKE pattern if a name is given. Other values are formatted
			// straight into the SQL.
			var queryArgs = new List<object> { filter.UserId };

			// MinValue and MaxValue both mean no lower bound, so only a real date adds a
			// condition.
			if (filter.FromDate != DateTime.MinValue && filter.FromDate != DateTime.MaxValue)
			{
				// When running or paused activities are wanted, the date bound applies only to
				// ToPerform rows; running and paused ones pass whatever their date.
				if (filter.IncludeRunning || filter.IncludePaused)
				{
					var conditions = new List<int>();
					if (filter.IncludeRunning)
						conditions.Add((int)ActivityState.Running);
					if (filter.IncludePaused)
						conditions.Add((int)ActivityState.Paused);

					// Example: FromDate set, IncludeRunning and IncludeScheduled true gives AND
					// ((ExecutionDate >= FromDate.Ticks AND state = ToPerform) OR state IN
					// (Running)). ExecutionDate is compared with DateTime.Ticks, so the column
					// holds tick values.
					if (filter.IncludeScheduled)
					{
						queryBuilder.AppendFormat(
							"AND    (" +
							"       (" +
							"              a.ExecutionDate >= {0} AND" +
							"            COALESCE(a.ConflictedState, a.State) = {1}" +
							"       )" +
							"        OR" +
							"        (" +
							"          COALESCE(a.ConflictedState, a.State) in ({2})" +
							"        )" +
							"   )" +
							"   ",
							filter.FromDate.Ticks, (int)ActivityState.ToPerform, string.Join(",", conditions));
					}
					else
					{
						// Without IncludeScheduled the date bound is dropped entirely and only the
						// running/paused state list is kept.
						queryBuilder.AppendFormat(
							"AND        (" +
							"          COALESCE(a.ConflictedState, a.State) in ({0})" +
							"        )" +
							"   "
							, string.Join(",", conditions));
					}
				}
				else
				{
					// With neither running nor paused wanted, the date bound applies to all rows.
					queryBuilder.AppendFormat("AND a.ExecutionDate >= {0} ", filter.FromDate.Ticks);
				}
			}

			// Mirrors the FromDate block with an exclusive upper bound (ExecutionDate <
			// ToDate.Ticks).
			if (filter.ToDate != DateTime.MinValue && filter.ToDate != DateTime.MaxValue)
			{
				if (filter.IncludeRunning || filter.IncludePaused)
				{
					var conditions = new List<int>();
					if (filter.IncludeRunning)
						conditions.Add((int)ActivityState.Running);
					if (filter.IncludePaused)
						conditions.Add((int)ActivityState.Paused);

					if (filter.IncludeScheduled)
					{
						queryBuilder.AppendFormat(
							"AND    (" +
							"       (" +
							"              a.ExecutionDate < {0} AND" +
							"            COALESCE(a.ConflictedState, a.State) = {1}" +
							"       )" +
							"        OR" +
							"        (" +
							"          COALESCE(a.ConflictedState, a.State) in ({2})" +
							"        )" +
							"   )" +
							"   ",
							filter.ToDate.Ticks, (int)ActivityState.ToPerform, string.Join(",", conditions));
					}
					else
					{
						queryBuilder.AppendFormat(
							"AND        (" +
							"          COALESCE(a.ConflictedState, a.State) in ({0})" +
							"        )" +
							"   "
							, string.Join(",", conditions));
					}
				}
				else
				{
					queryBuilder.AppendFormat("AND a.ExecutionDate < {0} ", filter.ToDate.Ticks);
				}
			}

			// The name matches anywhere in ScheduledActivityName; the wildcards are added to the
			// bound value, not to the SQL.
			if (!string.IsNullOrEmpty(filter.ActivityName))
			{
				queryBuilder.Append("AND a.ScheduledActivityName LIKE ? ");
				queryArgs.Add("%" + filter.ActivityName + "%");
			}

			// The state block ORs together one test per enabled flag; the OR separators are
			// emitted only when a later flag is also on, so the group never ends with a dangling
			// OR.
			if (filter.IncludeScheduled || filter.IncludeRunning || filter.IncludePaused)
			{
				var statusBuilder = new StringBuilder("AND (");

				if (filter.IncludeRunning)
				{
					statusBuilder.AppendFormat("COALESCE(a.ConflictedState, a.State) = {0} ", (int)ActivityState.Running);
					if (filter.IncludePaused || filter.IncludeScheduled) statusBuilder.Append("OR ");
				}

				if (filter.IncludePaused)
				{
					statusBuilder.AppendFormat("COALESCE(a.ConflictedState, a.State) = {0} ", (int)ActivityState.Paused);
					if (filter.IncludeScheduled) statusBuilder.Append("OR ");
				}

				if (filter.IncludeScheduled)
				{
					// With no lower date and a real upper date, a ToPerform row counts only if no
					// other occurrence of the same ActivityId falls after it and before ToDate.
					// Example: occurrences on days 1, 3 and 5 with ToDate on day 4 — day 1 is
					// dropped because day 3 follows it, day 3 counts, and day 5 was already
					// removed by the ToDate bound.
					if (filter.FromDate == DateTime.MinValue && filter.ToDate != DateTime.MinValue)
					{
						string subQuery = "SELECT * FROM ScheduledActivity AS a2 " +
							"WHERE a2.ActivityId = a.ActivityId " +
							"AND a2.ExecutionDate > a.ExecutionDate " +
							"AND a2.ExecutionDate < {0} LIMIT 1 ";
						statusBuilder.AppendFormat("(COALESCE(a.ConflictedState, a.State) = {0} " +
												   "AND NOT EXISTS (", (int)ActivityState.ToPerform);
						// The subquery text holds its own {0} placeholder, filled here with the
						// ToDate ticks.
						statusBuilder.AppendFormat(subQuery, filter.ToDate.Ticks);
						statusBuilder.Append(")) ");
					}
					else
					{
						statusBuilder.AppendFormat("COALESCE(a.ConflictedState, a.State) = {0} ",
							(int)ActivityState.ToPerform);
					}
				}

				statusBuilder.Append(") ");
				queryBuilder.Append(statusBuilder);
			}
			else
			{
				// With no state flag set, this always-false condition makes the count zero.
				queryBuilder.Append("AND 0 = 1 ");
			}


			if (filter.ActivityPriorities != null && filter.ActivityPriorities.Any())
			{
				// Priorities are enum values cast to int and compared with UrgencyCodeId.
				queryBuilder.AppendFormat("AND a.UrgencyCodeId IN ({0}) ",
					string.Join(", ", filter.ActivityPriorities.Select(p => (int)p)));
			}

			// Category and ride selections are ORed, so an activity matching either list counts.
			if (filter.AnyRideIds || filter.AnyCategoryIds)
			{
				var entityFilterBuilder = new StringBuilder("AND (");

				if (filter.AnyCategoryIds)
				{
					entityFilterBuilder.AppendFormat("a.CategoryId IN ({0})", string.Join(", ", filter.SelectedCategoryIds));
					if (filter.AnyRideIds) entityFilterBuilder.Append(" OR ");
				}

				if (filter.AnyRideIds)
				{
					entityFilterBuilder.AppendFormat("a.RideId IN ({0})", string.Join(", ", filter.SelectedRideIds));
				}

				entityFilterBuilder.Append(") ");
				queryBuilder.Append(entityFilterBuilder);
			}

			return _db.ExecuteScalarAsync<int>(queryBuilder.ToString(), queryArgs.ToArray());
		}

        /// <summary>
        /// Loads one activity by server id, or by local id when localScheduledActivityId has a
        /// value, and returns null if no row matches. With includeDetails it also loads steps,
        /// participations and step states.
        /// </summary>
        public async Task<ScheduledActivityEx> GetScheduledActivity(int scheduledActivityId, int? localScheduledActivityId,
            bool includeDetails = true)
        {
	        var useLocalScheduledId = localScheduledActivityId.HasValue;

	        // HasConflicts1 is 1 when some step has rows with more than one distinct non-zero
	        // State; ConflictedLocal is 1 when any step state has a ConflictedState. The LEFT
	        // JOINs keep the activity when its urgency code, category or ride row is absent,
	        // leaving those columns null.
	        var query = "SELECT a.*, " +
                        "(SELECT CASE WHEN " +
                            "EXISTS (SELECT * FROM ActivityStepState AS ass WHERE ass.ScheduledActivityId = a.ScheduledActivityId " +
                                         "AND ass.State <> 0 GROUP BY ass.StepId HAVING COUNT(DISTINCT(ass.State)) > 1 " +
                                         "LIMIT 1) " +
                            "THEN 1 ELSE 0 END) AS HasConflicts1, " +
                        "(SELECT CASE WHEN " +
                            "EXISTS (SELECT * FROM ActivityStepState AS ass WHERE ass.ScheduledActivityId = a.ScheduledActivityId " +
                                "AND ass.ConflictedState IS NOT NULL LIMIT 1) THEN 1 ELSE 0 END) " +
                            "AS ConflictedLocal, " +
                        "u.Description AS UrgencyCodeDescription, u.Color AS UrgencyCodeColor, " +
                        "c.Description AS CategoryDescription, " +
                        "r.Name AS RideName " +
                        "FROM ScheduledActivity AS a " +
                        "JOIN ScheduledActivity_User_Permission AS SP ON SP.ScheduledActivityId = a.ScheduledActivityId " +
                        "LEFT JOIN UrgencyCode AS u ON u.UrgencyCodeId = a.UrgencyCodeId " +
                        "LEFT JOIN Category AS c ON c.CategoryId = a.CategoryId " +
                        "LEFT JOIN Ride AS r ON r.RideId = a.RideId ";
	        var whereClause = "WHERE a.ScheduledActivityId = ?";

	        var idType = scheduledActivityId;

	        if (useLocalScheduledId)
	        {
		        // The IS NOT NULL test restricts the match to rows that actually carry a local id.
		        whereClause = "WHERE a.LocalScheduledActivityId IS NOT NULL AND  a.LocalScheduledActivityId = ?";
		        idType = localScheduledActivityId.GetValueOrDefault();
	        }

	        query += whereClause;
            var dbActivities = (await _db.QueryAsync<VirtualActivity>(query, idType));
            if (dbActivities.Count <= 0)
                return null;
            // The permission join can return one row per permitted user; only the first row is
            // used.
            var dbActivity = dbActivities[0];

            var scheduled = new ScheduledActivityEx();
            scheduled.ScheduledActivityId = dbActivity.ScheduledActivityId;
            scheduled.LocalScheduledActivityId = dbActivity.LocalScheduledActivityId;
            scheduled.ScheduledActivityName = dbActivity.ScheduledActivityName;
            scheduled.Conflicted = dbActivity.Conflicted;
            scheduled.HasConflicts1 = dbActivity.HasConflicts1;
            scheduled.HasConflicts2 = dbActivity.HasConflicts2;
            scheduled.ExecutionDate = dbActivity.ExecutionDate;
            scheduled.State = (ActivityState) dbActivity.State;
            scheduled.StateLastModify = dbActivity.StateLastModify;
            // ConflictedState and its timestamp are copied only when a conflicted state exists;
            // otherwise both stay at their defaults.
            if (dbActivity.ConflictedState.HasValue)
            {
                scheduled.ConflictedState = (ActivityState) dbActivity.ConflictedState.Value;
                scheduled.ConflictedStateLastModify = dbActivity.ConflictedStateLastModify;
            }

            scheduled.ActivityId = dbActivity.ActivityId;
            scheduled.ActivityShortDescr = dbActivity.ShortDescr;
            scheduled.ActivityLongDescr = dbActivity.LongDescr;
            scheduled.ActivityNoteParticularAttention = dbActivity.NoteParticularAttention;
            scheduled.ActivityNoteTools = dbActivity.NoteTools;
            scheduled.ActivityNoteSparePartsNeeded = dbActivity.NoteSparePartsNeeded;
            scheduled.ActivityInsertByOperator = dbActivity.InsertByOperator;
            // Looks for the enum member whose integer equals ActivityTypeId; when none matches,
            // ActivityType keeps its default value.
            foreach (var enumVal in Enum.GetValues(typeof(ActivityType)))
            {
                if ((int) enumVal == dbActivity.ActivityTypeId)
                {
                    scheduled.ActivityType = (ActivityType)enumVal;
                    break;
                }
            }

            // An UrgencyCode object is always created so its id is available, but description and
            // color are filled only for a positive id.
            scheduled.UrgencyCode = new UrgencyCode();
            scheduled.UrgencyCode.UrgencyCodeId = dbActivity.UrgencyCodeId;
            if (dbActivity.UrgencyCodeId > 0)
            {
                scheduled.UrgencyCode.Description = dbActivity.UrgencyCodeDescription;
                scheduled.UrgencyCode.Color = dbActivity.UrgencyCodeColor;
            }

            // Ride and Category stay unset when their id is zero or negative.
            if (dbActivity.RideId > 0)
            {
                scheduled.Ride = new Ride();
                scheduled.Ride.RideId = dbActivity.RideId;
                scheduled.Ride.Name = dbActivity.RideName;
            }

            if (dbActivity.CategoryId > 0)
            {
                scheduled.Category = new Category();
                scheduled.Category.CategoryId = dbActivity.CategoryId;
                scheduled.Category.Description = dbActivity.CategoryDescription;
            }

            if (includeDetails)
            {
                // Child rows are matched by local id only when the caller asked by local id and
                // the loaded row has one; otherwise they are matched by the server id read from
                // the row.
                var dbHasLocalScheduledActivityId = dbActivity.LocalScheduledActivityId.HasValue;
                var stepQuery = "SELECT * FROM ActivityStep ";
                var whereStepClause = "WHERE ScheduledActivityId = ?";
                var typeStepId = dbActivity.ScheduledActivityId;

                if (useLocalScheduledId && dbHasLocalScheduledActivityId)
                {
	                whereStepClause = "WHERE LocalScheduledActivityId IS NOT NULL AND LocalScheduledActivityId = ?";
                    typeStepId = dbActivity.LocalScheduledActivityId.GetValueOrDefault();
                }

                stepQuery += whereStepClause;
                var steps = await _db.QueryAsync<DB_ActivityStep>(stepQuery, typeStepId);

                // Steps are ordered by Index in memory, since the query has no ORDER BY.
                foreach (var step in steps.OrderBy(s => s.Index))
                {
                    var stepEx = new ActivityStepEx();
                    stepEx.Id = step.Id;
                    stepEx.StepId = step.StepId;
                    stepEx.Index = step.Index;
                    stepEx.ShortDescr = step.ShortDescr;
                    stepEx.LongDescr = step.LongDescr;
                    stepEx.PictureRequired = step.PictureRequired;
                    stepEx.LocalStepId = step.LocalStepId;
                    stepEx.ScheduledActivityId = step.ScheduledActivityId;
                    stepEx.LocalScheduledActivityId = step.LocalScheduledActivityId;
                    stepEx.Attach1 = step.Attach1;
                    stepEx.Attach2 = step.Attach2;
                    stepEx.Attach3 = step.Attach3;
                    stepEx.Attach4 = step.Attach4;
                    stepEx.DescrizioneMisura = step.DescrizioneMisura;
                    stepEx.ValoreMassimo = step.ValoreMassimo;
                    stepEx.ValoreMinimo = step.ValoreMinimo;
                    scheduled.Steps.Add(stepEx);
                }

                
                var partecipationQuery = "SELECT * FROM ActivityPartecipation ";
                var wherepartecipationClause = "WHERE ScheduledActivityId = ?";
	            var typePartecipationId = dbActivity.ScheduledActivityId;

				if (useLocalScheduledId && dbHasLocalScheduledActivityId)
				{
					wherepartecipationClause = "WHERE LocalScheduledActivityId IS NOT NULL AND LocalScheduledActivityId = ?";
                    typePartecipationId = dbActivity.LocalScheduledActivityId.GetValueOrDefault();
				}

                partecipationQuery += wherepartecipationClause;
                var partecipations = await _db.QueryAsync<DB_ActivityPartecipation>(partecipationQuery, typePartecipationId);

                foreach (var pc in partecipations)
                {
                    var partecipation = new ActivityPartecipationEx();
                    partecipation.Id = pc.Id;
                    partecipation.ActivityPartecipationId = pc.ActivityPartecipationId;
                    partecipation.LocalActivityPartecipationId = pc.LocalActivityPartecipationId;
                    partecipation.Date = pc.Date;
                    partecipation.Hour = pc.Hour;
                    partecipation.Minute = pc.Minute;
                    partecipation.Note = pc.Note;
                    partecipation.HourExtra = pc.HourExtra;
                    partecipation.TravelGoingHour = pc.TravelGoingHour;
                    partecipation.TravelReturnHour = pc.TravelReturnHour;
                    partecipation.Km = pc.Km;
                    partecipation.Receipt = pc.Receipt;
                    partecipation.Vehicle = pc.Vehicle;
                    partecipation.ScheduledActivityId = pc.ScheduledActivityId;
                    partecipation.LocalScheduledActivityId = pc.LocalScheduledActivityId;
                    partecipation.User = new UserForUI();
                    partecipation.User.UserId = pc.UserId;
                    // Each participant is looked up separately by primary key; if no user row
                    // exists, only UserId is set on the UI user.
                    var user = await _db.FindAsync<DB_User>(pc.UserId);
                    if (user != null)
                    {
                        partecipation.User.UserName = user.Username;
                        partecipation.User.FirstName = user.FirstName;
                        partecipation.User.LastName = user.LastName;
                    }
                    scheduled.Partecipations.Add(partecipation);
                }
                

                var stepStateQuery = "SELECT * FROM ActivityStepState ";
                var whereStepstateClause = "WHERE ScheduledActivityId = ?";
	            var typestepStateId = dbActivity.ScheduledActivityId;

				if (useLocalScheduledId && dbHasLocalScheduledActivityId)
				{
					whereStepstateClause = "WHERE LocalScheduledActivityId IS NOT NULL AND LocalScheduledActivityId = ?";
                    typestepStateId = dbActivity.LocalScheduledActivityId.GetValueOrDefault();
				}

                stepStateQuery += whereStepstateClause;
                var stepStates = await _db.QueryAsync<DB_ActivityStepState>(stepStateQuery, typestepStateId);

                foreach (var sts in stepStates)
                {
                    var stepState = new ActivityStepStateEx();
                    stepState.Id = sts.Id;
                    stepState.ScheduledActivityId = sts.ScheduledActivityId;
                    stepState.StepId = sts.StepId;
                    stepState.State = sts.State;
                    stepState.StateLastModify = sts.StateLastModify;
                    stepState.ConflictedState = sts.ConflictedState;
                    stepState.ConflictedStateLastModify = sts.ConflictedStateLastModify;
                    stepState.Note = sts.Note;
                    stepState.LocalScheduledActivityId = sts.LocalScheduledActivityId;
                    stepState.LocalStepId = sts.LocalStepId;
                    stepState.ValoreMisurato = sts.ValoreMisurato;
                    stepState.User = new UserForUI();
                    stepState.User.UserId = sts.UserId;
                    // Same per-row user lookup as for participations.
                    var user = await _db.FindAsync<DB_User>(sts.UserId);
                    if (user != null)
                    {
                        stepState.User.UserName = user.Username;
                        stepState.User.FirstName = user.FirstName;
                        stepState.User.LastName = user.LastName;
                    }
                    scheduled.StepStates.Add(stepState);
                }
            }

            return scheduled;
        }



		/// <summary>
		/// Returns the user's activities that have changes to send. Example: dirty activities with
		/// ids 1 and 2 and step-based ids 2 and 3 give 1, 2 and 3, with 2 taken from the
		/// dirty-activity list.
		/// </summary>
		public async Task<List<DB_ScheduledActivity>> GetActivitiesToBeCommitted(int userId)
		{
            var actDirty = await GetDirtyActivities(userId);
			// This call runs synchronously and returns once its queries have completed.
			var stepDirty = GetDirtyActivitiesByStepLocal(userId);
			List<DB_ScheduledActivity> acts = new List<DB_ScheduledActivity>();
			if (actDirty.Any() && stepDirty.Any())
			{
                // acts refers to the same list as actDirty, so the step-based entries are appended
                // to that list.
                acts = actDirty;				
				var actIds = actDirty.Select(s => s.ScheduledActivityId).ToList();
				var toAdd = stepDirty.Where(s => !actIds.Contains(s.ScheduledActivityId)).ToList();
                if (toAdd.Any())
                {
                    acts.AddRange(toAdd);					
                }
			}
            else if (actDirty.Any())
            {
                acts = actDirty;
            }
            else if (stepDirty.Any())
            {
                acts = stepDirty;
            }
			return acts;
		}

		/// <summary>
		/// Selects activities the user has permission on where the activity itself, a
		/// participation, a step state, a participation usage or activity data is marked dirty.
		/// </summary>
		private Task<List<DB_ScheduledActivity>> GetDirtyActivities(int userId)
		{
            // Because ActivityStepState is LEFT JOINed, an activity with no step states still
            // passes the ConflictedState IS NULL test; rows with a conflicted step state are
            // dropped, though the activity can still qualify through another joined row. Dirty
            // activity data counts only when AttachmentId is null or positive. The outer IN plus
            // DISTINCT returns each activity once despite the join fan-out.
            var query = "SELECT * FROM ScheduledActivity WHERE ScheduledActivityId IN " + 
                        "(" +
                        "   SELECT DISTINCT SchedAct.ScheduledActivityId " +
                        "   FROM ScheduledActivity AS SchedAct " +
                        "     JOIN ScheduledActivity_User_Permission AS SchedActPerm " +
                        "     ON SchedActPerm.ScheduledActivityId = SchedAct.ScheduledActivityId " +
                        "     LEFT JOIN ActivityPartecipation AS ActPart " +
                        "     ON ActPart.ScheduledActivityId = SchedAct.ScheduledActivityId " +
                        "     LEFT JOIN ActivityStepState AS ActPartStep " + //il collegamento tra DB_ScheduledActivity e DB_ActivityStepState
                        "     ON ActPartStep.ScheduledActivityId = SchedAct.ScheduledActivityId " +
                        "     LEFT JOIN ActivityData AS ActData " + //il collegamento tra DB_ScheduledActivity e DB_ActivityData
                        "     ON ActData.ScheduledActivityId = SchedAct.ScheduledActivityId" +
                        "    LEFT JOIN ActivityPartecipation_Usage AS ActPartUsage " +
                        "     ON ActPartUsage.ActivityPartecipationId = ActPart.ActivityPartecipationId " + 
                        "   WHERE " +
                        "        SchedActPerm.UserId = " + userId.ToString() + " AND " +
                        "        ActPartStep.ConflictedState IS NULL AND " +
                        "        ( " +
						"			SchedAct.Dirty OR " +
						"			ActPart.Dirty OR " +
						"			ActPartStep.Dirty OR " +
						"			ActPartUsage.Dirty OR " +
						"			(ActData.Dirty AND (ActData.AttachmentId IS NULL OR ActData.AttachmentId > 0)) " +
						"		) " +
                        ") ";
            return _db.QueryAsync<DB_ScheduledActivity>(query);
		}
        
        /// <summary>
        /// Selects permitted activities with a dirty StepList row, skipping joined rows whose step
        /// state is conflicted.
        /// </summary>
        private Task<List<DB_ScheduledActivity>> GetDirtyActivitiesByStep (int userId)
        {
            var query = "SELECT * FROM ScheduledActivity WHERE ScheduledActivityId IN " +
                        "(" +
                        "   SELECT DISTINCT SchedAct.ScheduledActivityId " +
                        "   FROM ScheduledActivity AS SchedAct " +
                        "     JOIN ScheduledActivity_User_Permission AS SchedActPerm " +
                        "     ON SchedActPerm.ScheduledActivityId = SchedAct.ScheduledActivityId " +
                        "     LEFT JOIN ActivityStepState AS ActPartStep " + //il collegamento tra DB_ScheduledActivity e DB_ActivityStepState
                        "     ON ActPartStep.ScheduledActivityId = SchedAct.ScheduledActivityId " +
                        "     LEFT JOIN StepList AS Step " +
                        "     ON Step.ScheduledActivityId = SchedAct.ScheduledActivityId " +
                        "   WHERE " +
                        "        SchedActPerm.UserId = " + userId.ToString() + " AND " +
                        "        ActPartStep.ConflictedState IS NULL AND " +
						"			Step.Dirty " +
                        ") ";
            return _db.QueryAsync<DB_ScheduledActivity>(query);
        }

        /// <summary>
        /// Builds the set of activities touched by dirty step data in three synchronous stages:
        /// dirty non-conflicted step states give server and local ids, dirty StepList rows give
        /// server ids, and a final query loads the matching activities the user has permission on.
        /// </summary>
        private List<DB_ScheduledActivity> GetDirtyActivitiesByStepLocal (int userId)
        {
	        var query0 = " SELECT ScheduledActivityId, LocalScheduledActivityId " +
	                     " FROM ActivityStepState " +
	                     "WHERE ConflictedState IS NULL AND Dirty ";
	        // Each row may carry a server id, a local id or both.
	        var actStepState =_db.QueryAsync<ScheduledActivityIndex>(query0).Result;
	        
	        var query1 = " SELECT ScheduledActivityId " +
	                     "  FROM StepList " +
	                     " WHERE Dirty";
	        
	        // StepList rows without a server id are discarded.
	        var stepList = _db.QueryAsync<ScheduledActivityIndex>(query1).Result.Where(s => s.ScheduledActivityId.HasValue).Select(s => s.ScheduledActivityId.Value).ToList();
	        // Nothing dirty in either table means an empty result without running the final query.
	        if (!actStepState.Any() && !stepList.Any())
		        return new List<DB_ScheduledActivity>();


	        var serverSchedActIndexes = new List<int>();
	        var localSchedActIndexes = new List<int>();


	        if (actStepState.Any())
	        {
		        if (actStepState.Any(s => s.ScheduledActivityId.HasValue))
		        {
			        // Ids are de-duplicated because several step states of one activity may be
			        // dirty.
			        serverSchedActIndexes = actStepState.Where(s => s.ScheduledActivityId.HasValue).Select(s => s.ScheduledActivityId.Value).Distinct().ToList();
		        }

		        if (actStepState.Any(s => s.LocalScheduledActivityId.HasValue))
		        {
			        localSchedActIndexes = actStepState.Where(s=>s.LocalScheduledActivityId.HasValue).Select(s=> s.LocalScheduledActivityId.Value).Distinct().ToList();
		        }
	        }

	        if (stepList.Any())
	        {
		        // Any activity with a conflicted step state is removed from the StepList ids. Ids
		        // taken from the step-state query already exclude conflicted rows by its own
		        // filter.
		        var query2 = " SELECT ScheduledActivityId FROM ActivityStepState " +
		                     "  WHERE ConflictedState IS NOT NULL";
		        
		        var conflicted = _db.QueryAsync<ScheduledActivityIndex>(query2).Result.Where(s => s.ScheduledActivityId.HasValue).Select(s => s.ScheduledActivityId.Value).ToList();
		        if (conflicted.Any())
		        {
			        stepList = stepList.Except(conflicted).ToList();
		        }
				
		        // Example: dirty step states (5, none) and (none, 12), dirty StepList ids 5 and 7,
		        // conflicted id 7 — server ids become 5 and local ids 12.
		        serverSchedActIndexes = serverSchedActIndexes.Union(stepList).Distinct().ToList();
	        }

	        var filter = " WHERE SchedActPerm.UserId = " + userId;
	        // Server and local ids are ORed, so an activity matching either form is returned; in
	        // the example the filter becomes ScheduledActivityId IN (5) OR
	        // LocalScheduledActivityId IN (12).
	        if (serverSchedActIndexes.Any() && localSchedActIndexes.Any())
	        {
		        filter += " AND (SchedAct.ScheduledActivityId IN ( " + string.Join(",", serverSchedActIndexes) +
		                  ") OR SchedAct.LocalScheduledActivityId IN (" +
		                  string.Join(",", localSchedActIndexes) + "))";
	        }
	        else if (serverSchedActIndexes.Any())
	        {
		        filter += " AND SchedAct.ScheduledActivityId IN ( " + string.Join(",", serverSchedActIndexes) + ")";
	        }
	        else
	        {
		        // Reached when the server list is empty, so only the local ids are tested.
		        filter += " AND SchedAct.LocalScheduledActivityId IN (" + string.Join(",", localSchedActIndexes) + ")";
	        }

	        var query3 = "SELECT * FROM ScheduledActivity AS SchedAct" +
	                     " JOIN ScheduledActivity_User_Permission AS SchedActPerm" +
	                     " ON SchedActPerm.ScheduledActivityId = SchedAct.ScheduledActivityId " +
	                     filter;
	        // The join limits the result to the given user's permission rows.
	        return _db.QueryAsync<DB_ScheduledActivity>(query3).Result;

        }
		
		/// <summary>
		/// Single-query form of the step-based lookup: step states are joined on either the server
		/// or the local id, and an activity qualifies when its StepList row or a non-conflicted
		/// step state is dirty.
		/// </summary>
		private Task<List<DB_ScheduledActivity>> GetDirtyActivitiesByStepLocal_old(int userId)
		{
			var query = "SELECT * FROM ScheduledActivity WHERE ScheduledActivityId IN " +
						"(" +
						"   SELECT DISTINCT SchedAct.ScheduledActivityId " +
						"   FROM ScheduledActivity AS SchedAct " +
						"     JOIN ScheduledActivity_User_Permission AS SchedActPerm " +
						"     ON SchedActPerm.ScheduledActivityId = SchedAct.ScheduledActivityId " +
						"     LEFT JOIN ActivityStepState AS ActPartStep " + //il collegamento tra DB_ScheduledActivity e DB_ActivityStepState
						"     ON ( ActPartStep.ScheduledActivityId = SchedAct.ScheduledActivityId OR ActPartStep.LocalScheduledActivityId = SchedAct.LocalScheduledActivityId)" +
						"    LEFT JOIN StepList AS Step " +
						"     ON Step.ScheduledActivityId = SchedAct.ScheduledActivityId " +
						"   WHERE " +
						"        SchedActPerm.UserId = " + userId.ToString() + " AND " +
						"        ActPartStep.ConflictedState IS NULL AND " +
						"        (	Step.Dirty " +
						" 			OR" +
						"            ActPartStep.Dirty" +
						"        )) ";
			return _db.QueryAsync<DB_ScheduledActivity>(query);
		}
	}
}
