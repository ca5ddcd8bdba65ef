/*
 * Builds and runs SQLite queries that list a user's scheduled activities, either the closed ones
 * (history) or the pending ones, and turns each row into a ScheduledActivityEx. Each query starts
 * from the activities the user has a permission row for, adds the QR-code scope clause from
 * QrCodeExtendedWhere, then optional date, name, priority and ride/category clauses, then ordering
 * and paging. The history list and its count build the same filter clauses, so a page and the
 * total are computed over the same rows. Wherever an activity has a conflicted state or timestamp,
 * COALESCE lets that value override the regular one in filters and sorting. Only the user id and
 * the name pattern are bound as parameters; every other value is formatted into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Briteria.Storage.Entities;
using Briteria.Storage.VirtualEntities;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Enums;
using rides.protocol;
using rides.protocol.Entities;
using SQLite;
using ActivityType = Briteria.UIEntities.Enums.ActivityType;

namespace Briteria.Storage.Repositories
{
    public partial class ActivityDbRepoAsync: DbRepoAsync<DB_ScheduledActivity>
    {
        /// <summary>
        /// Produces an extra WHERE fragment, starting with AND, that scopes queries to the QR code
        /// currently held by QrCodeHelper. A ride code limits rows to that ride, a category code to
        /// the filter's category ids or ride ids, and a spare-part code to the ride linked to that
        /// part in Ride_SparePart. Any other code type adds nothing. The property is read each time
        /// a query is built, so a change to the current QR code affects every later query.
        /// </summary>
        private string QrCodeExtendedWhere
        {
            get
            {
                String ret;
                QrCodeEntity codeEntity = QrCodeHelper.CurrentQrCode;

                if (codeEntity.EntityCodeType == QrCodeEntityType.Ride)
                {
                    ret = $"AND a.RideId = {codeEntity.EntityId.ToString()}";
                }
                else if (codeEntity.EntityCodeType == QrCodeEntityType.Category)
                {
                    ret = $"AND (a.CategoryId IN ({codeEntity.Filter.JoinCategoryIds}) OR " +
                        $"     a.RideId IN ({codeEntity.Filter.JoinRideIds})) ";
                }
                else if (codeEntity.EntityCodeType == QrCodeEntityType.SparePart)
                {
                    // This is a scalar subquery compared with =. If the part maps to several
                    // rides, SQLite uses the first row returned. If it maps to none, the
                    // comparison is NULL and no activity matches.
                    ret = $"AND a.RideId = (SELECT RideId FROM Ride_SparePart WHERE SparePartId = " +
                      $"{codeEntity.EntityId.ToString()})";
                }
                else
                {
                    ret = "";
                }

                // The trailing space lets the caller append the next clause directly, even when
                // the fragment is empty.
                return ret +" ";
            }
        }

        /// <summary>
        /// Returns one page of the user's activities whose effective state is Finished, Approving
        /// or Rejected. Passing DateTime.MinValue or MaxValue for a bound leaves that side open. A
        /// take of 0 disables paging.
        /// </summary>
        public async Task<List<ScheduledActivityEx>> GetHistoryScheduledActivities(
            Int32 userId, DateTime fromDate, DateTime toDate, String activityName, List<ActivityUrgency> priorities,
            List<Int32> rideIds, List<Int32> categoryIds, ActivitySorting sorting, Int32 skip = 0, Int32 take = 0)
        {
            // HasConflicts1 is 1 when some step has more than one distinct nonzero state across
            // its ActivityStepState rows; for example, two rows for the same step with states 1
            // and 2. HasConflicts2 is 1 when any step row has a ConflictedState. The LEFT JOINs
            // keep activities that have no urgency, category or ride.
            String sql =
                @"SELECT a.*,
                         (SELECT CASE WHEN EXISTS (
                         SELECT * FROM ActivityStepState AS ass WHERE ass.ScheduledActivityId = a.ScheduledActivityId
                         AND ass.State <> 0 GROUP BY ass.StepId HAVING COUNT(DISTINCT(ass.State)) > 1 LIMIT 1
                         ) THEN 1 ELSE 0 END) AS HasConflicts1,
                         (SELECT CASE WHEN EXISTS (
                         SELECT * FROM ActivityStepState AS ass WHERE ass.ScheduledActivityId = a.ScheduledActivityId
                         AND ass.ConflictedState IS NOT NULL LIMIT 1
                         ) THEN 1 ELSE 0 END) AS HasConflicts2,
                         u.Description AS UrgencyCodeDescription, u.Color AS UrgencyCodeColor,
                         c.Description AS CategoryDescription, r.Name AS RideName
                  FROM ScheduledActivity AS a
                    JOIN ScheduledActivity_User_Permission AS p ON p.ScheduledActivityId = a.ScheduledActivityId
                    LEFT JOIN UrgencyCode AS u ON u.UrgencyCodeId = a.UrgencyCodeId
                    LEFT JOIN Category AS c ON c.CategoryId = a.CategoryId
                    LEFT JOIN Ride AS r ON r.RideId = a.RideId
                  WHERE p.UserId = ? "+ QrCodeExtendedWhere;

            // Arguments are kept in the same order as the ? placeholders: the user id first, then
            // the name pattern if one is added.
            List<object> args = new List<object> { userId };

            if (fromDate != DateTime.MinValue && fromDate != DateTime.MaxValue)
            {
                // Dates are compared as DateTime.Ticks, so the timestamp columns must hold tick
                // values. The range is half-open: the lower bound is included and the upper bound
                // (below) is excluded. The conflicted timestamp wins when present.
                sql += $"AND COALESCE(a.ConflictedStateLastModify, a.StateLastModify) >= {fromDate.Ticks} ";
            }

            if (toDate != DateTime.MinValue && toDate != DateTime.MaxValue)
            {
                sql += $"AND COALESCE(a.ConflictedStateLastModify, a.StateLastModify) < {toDate.Ticks} ";
            }

            if (!String.IsNullOrEmpty(activityName))
            {
                sql += "AND a.ScheduledActivityName LIKE ? ";
                // The name is matched as a substring, so "pump" becomes %pump%. SQLite's LIKE
                // ignores case only for ASCII letters.
                args.Add($"%{activityName}%");
            }

            // An activity counts as history when its effective state, ConflictedState if set and
            // otherwise State, is one of the three closed states.
            sql += $"AND (COALESCE(a.ConflictedState, a.State) = {(int)ActivityState.Finished} OR COALESCE(a.ConflictedState, a.State) = {(int)ActivityState.Approving} OR COALESCE(a.ConflictedState, a.State) = {(int)ActivityState.Rejected})";

            if (priorities != null && priorities.Count > 0)
            {
                // Each priority is cast to int and compared directly with UrgencyCodeId; for
                // example, priorities 1 and 3 give "IN (1, 3)".
                sql += $"AND a.UrgencyCodeId IN ({String.Join(", ", priorities.Select(p => (int)p))}) ";
            }

            // Ride and category ids are ORed, so a row matches if either its category or its ride
            // is listed. For example, categoryIds [2] and rideIds [7] give "AND (a.CategoryId IN
            // (2) OR a.RideId IN (7)) ".
            if ((rideIds != null && rideIds.Count > 0) || (categoryIds != null && categoryIds.Count > 0))
            {
                StringBuilder andRideCategory = new StringBuilder("AND (");

                if (categoryIds != null)
                {
                    andRideCategory.AppendFormat("a.CategoryId IN ({0})", String.Join(", ", categoryIds));
                    if (rideIds != null)
                    {
                        andRideCategory.Append(" OR ");
                    }
                }

                if (rideIds != null)
                {
                    andRideCategory.AppendFormat("a.RideId IN ({0})", String.Join(", ", rideIds));
                }

                andRideCategory.Append(") ");

                sql += andRideCategory;
            }

            // History sorts by date on the time of the last state change, not on ExecutionDate.
            // The category sort orders by ride first, then by category. A sorting value not listed
            // here adds no ORDER BY, so row order is whatever SQLite returns.
            switch (sorting)
            {
                case ActivitySorting.ExecutionDateUp:
                    sql += "ORDER BY COALESCE(a.ConflictedStateLastModify, a.StateLastModify) ";
                    break;
                case ActivitySorting.ExecutionDateDown:
                    sql += "ORDER BY COALESCE(a.ConflictedStateLastModify, a.StateLastModify) DESC ";
                    break;
                case ActivitySorting.StateUp:
                    sql += "ORDER BY COALESCE(a.ConflictedState, a.State) ";
                    break;
                case ActivitySorting.StateDown:
                    sql += "ORDER BY COALESCE(a.ConflictedState, a.State) DESC ";
                    break;
                case ActivitySorting.PriorityUp:
                    sql += "ORDER BY a.UrgencyCodeId ";
                    break;
                case ActivitySorting.PriorityDown:
                    sql += "ORDER BY a.UrgencyCodeId DESC ";
                    break;
                case ActivitySorting.CategoryUp:
                    sql += "ORDER BY a.RideId, a.CategoryId ";
                    break;
                case ActivitySorting.CategoryDown:
                    sql += "ORDER BY a.RideId DESC, a.CategoryId DESC ";
                    break;
            }

            // "LIMIT skip, take" is SQLite's offset-then-count form; skip 20 with take 10 returns
            // rows 21–30. A skip without a take adds no LIMIT, so nothing is skipped.
            if (skip > 0 && take > 0)
            {
                sql += $"LIMIT {skip}, {take} ";
            }
            else if (take > 0)
            {
                sql += $"LIMIT {take} ";
            }

            List<ScheduledActivityEx> res = new List<ScheduledActivityEx>();

            // Rows are read into VirtualActivity, which picks up the a.* columns and the aliased
            // computed columns by name. The aliases in the SELECT must therefore stay in step with
            // its property names.
            var virtualActivities = await _db.QueryAsync<VirtualActivity>(sql, args.ToArray());
            foreach (var item in virtualActivities)
            {
                ScheduledActivityEx ac = new ScheduledActivityEx
                {
                    ScheduledActivityId = item.ScheduledActivityId,
                    LocalScheduledActivityId = item.LocalScheduledActivityId,
                    ScheduledActivityName = item.ScheduledActivityName,
                    Conflicted = item.Conflicted,
                    HasConflicts1 = item.HasConflicts1,
                    HasConflicts2 = item.HasConflicts2,
                    ExecutionDate = item.ExecutionDate,
                    State = (ActivityState)item.State,
                    StateLastModify = item.StateLastModify
                };

                // Conflicted values are copied only when a conflicted state exists; otherwise they
                // keep the ScheduledActivityEx defaults.
                if (item.ConflictedState != null)
                {
                    ac.ConflictedState = (ActivityState)item.ConflictedState.Value;
                    ac.ConflictedStateLastModify = item.ConflictedStateLastModify;
                }

                ac.ActivityId = item.ActivityId;
                ac.ActivityShortDescr = item.ShortDescr;
                ac.ActivityLongDescr = item.LongDescr;
                ac.ActivityNoteParticularAttention = item.NoteParticularAttention;
                ac.ActivityNoteTools = item.NoteTools;
                ac.ActivityNoteSparePartsNeeded = item.NoteSparePartsNeeded;
                ac.ActivityInsertByOperator = item.InsertByOperator;

                // This linear scan maps the stored type id onto the enum. If the id matches no
                // value, ActivityType keeps its default.
                foreach (var v in Enum.GetValues(typeof(ActivityType)))
                {
                    if ((int)v == item.ActivityTypeId)
                    {
                        ac.ActivityType = (ActivityType)v;
                        break;
                    }
                }

                // An UrgencyCode object is always created, even when the id is 0. Its description
                // and colour are filled only for a positive id.
                ac.UrgencyCode = new UrgencyCode();
                ac.UrgencyCode.UrgencyCodeId = item.UrgencyCodeId;
                if (item.UrgencyCodeId > 0)
                {
                    ac.UrgencyCode.Description = item.UrgencyCodeDescription;
                    ac.UrgencyCode.Color = item.UrgencyCodeColor;
                }

                // Ride and Category stay null when their id is zero or less, so consumers must
                // check for null before reading their names.
                if (item.RideId > 0)
                {
                    ac.Ride = new Ride();
                    ac.Ride.RideId = item.RideId;
                    ac.Ride.Name = item.RideName;
                }

                if (item.CategoryId > 0)
                {
                    ac.Category = new Category();
                    ac.Category.CategoryId = item.CategoryId;
                    ac.Category.Description = item.CategoryDescription;
                }

                res.Add(ac);
            }


            return res;
        }

        /// <summary>
        /// Returns how many rows the history query would match without sorting or paging. It uses
        /// the same permission join and the same filter clauses, so any change to the filters in
        /// GetHistoryScheduledActivities must be mirrored here to keep totals consistent.
        /// </summary>
        public Task<Int32> GetHistoryScheduledActivitiesCount(Int32 userId, DateTime fromDate, DateTime toDate, String activityName, List<ActivityUrgency> priorities,
            List<Int32> rideIds, List<Int32> categoryIds)
        {
            String sql =
                @"SELECT COUNT(*)
                  FROM ScheduledActivity AS a
                    JOIN ScheduledActivity_User_Permission AS p ON p.ScheduledActivityId = a.ScheduledActivityId
                  WHERE p.UserId = ? " + QrCodeExtendedWhere;

            List<object> args = new List<object> { userId };

            if (fromDate != DateTime.MinValue && fromDate != DateTime.MaxValue)
            {
                sql += $"AND COALESCE(a.ConflictedStateLastModify, a.StateLastModify) >= {fromDate.Ticks} ";
            }

            if (toDate != DateTime.MinValue && toDate != DateTime.MaxValue)
            {
                sql += $"AND COALESCE(a.ConflictedStateLastModify, a.StateLastModify) < {toDate.Ticks} ";
            }

            if (!String.IsNullOrEmpty(activityName))
            {
                sql += "AND a.ScheduledActivityName LIKE ? ";
                args.Add($"%{activityName}%");
            }

            sql += $"AND (COALESCE(a.ConflictedState, a.State) = {(int)ActivityState.Finished} OR COALESCE(a.ConflictedState, a.State) = {(int)ActivityState.Approving} OR COALESCE(a.ConflictedState, a.State) = {(int)ActivityState.Rejected})";

            if (priorities != null && priorities.Count > 0)
            {
                sql += $"AND a.UrgencyCodeId IN ({String.Join(", ", priorities.Select(p => (int)p))}) ";
            }

            if ((rideIds != null && rideIds.Count > 0) || (categoryIds != null && categoryIds.Count > 0))
            {
                StringBuilder andRideCategory = new StringBuilder("AND (");

                if (categoryIds != null)
                {
                    andRideCategory.AppendFormat("a.CategoryId IN ({0})", String.Join(", ", categoryIds));
                    if (rideIds != null)
                    {
                        andRideCategory.Append(" OR ");
                    }
                }

                if (rideIds != null)
                {
                    andRideCategory.AppendFormat("a.RideId IN ({0})", String.Join(", ", rideIds));
                }

                andRideCategory.Append(") ");

                sql += andRideCategory;
            }

            // ExecuteScalarAsync returns the first column of the first row, which here is the
            // COUNT(*) value.
            return _db.ExecuteScalarAsync<Int32>(sql, args.ToArray());
        }

        /// <summary>
        /// Lists the user's pending activities. IncludeRunning, IncludePaused and IncludeScheduled
        /// choose which effective states appear. The date bounds restrict ExecutionDate only for
        /// ToPerform activities whenever running or paused ones are also requested. When no Include
        /// flag is set, the result is always empty.
        /// </summary>
        public async Task<List<ScheduledActivityEx>> GetPendingScheduledActivities(ScheduledActivityFilter filter)
        {
            String sql =
                @"SELECT a.*,
                         (SELECT CASE WHEN EXISTS (
                         SELECT * FROM ActivityStepState AS ass WHERE ass.ScheduledActivityId = a.ScheduledActivityId
                         AND ass.State <> 0 GROUP BY ass.StepId HAVING COUNT(DISTINCT(ass.State)) > 1 LIMIT 1
                         ) THEN 1 ELSE 0 END) AS HasConflicts1,
                         (SELECT CASE WHEN EXISTS (
                         SELECT * FROM ActivityStepState AS ass WHERE ass.ScheduledActivityId = a.ScheduledActivityId
                         AND ass.ConflictedState IS NOT NULL LIMIT 1
                         ) THEN 1 ELSE 0 END) AS HasConflicts2,
                         u.Description AS UrgencyCodeDescription, u.Color AS UrgencyCodeColor,
                         c.Description AS CategoryDescription, r.Name AS RideName
                  FROM ScheduledActivity AS a
                    JOIN ScheduledActivity_User_Permission AS p ON p.ScheduledActivityId = a.ScheduledActivityId
                    LEFT JOIN UrgencyCode AS u ON u.UrgencyCodeId = a.UrgencyCodeId
                    LEFT JOIN Category AS c ON c.CategoryId = a.CategoryId
                    LEFT JOIN Ride AS r ON r.RideId = a.RideId
                  WHERE p.UserId = ? "+ QrCodeExtendedWhere;

            List<object> args = new List<object> { filter.UserId };

            if (filter.FromDate != DateTime.MinValue && filter.FromDate != DateTime.MaxValue)
            {
                // When running or paused activities are requested, the lower bound is wrapped so
                // it only limits ToPerform rows. For example, IncludeRunning with IncludeScheduled
                // gives "(ExecutionDate >= from AND state = ToPerform) OR state IN (Running)".
                // Without IncludeScheduled, only the listed states pass and the date has no
                // effect.
                if (filter.IncludeRunning || filter.IncludePaused)
                {
                    List<Int32> stats = new List<Int32>();

                    if (filter.IncludeRunning)
                    {
                        stats.Add((int)ActivityState.Running);
                    }

                    if (filter.IncludePaused)
                    {
                        stats.Add((int)ActivityState.Paused);
                    }

                    if (filter.IncludeScheduled)
                    {
                        sql += $"AND " +
                            $"   ( " +
                            $"       ( " +
                            $"              a.ExecutionDate >= {filter.FromDate.Ticks} AND " +
                            $"           COALESCE(a.ConflictedState, a.State) = {(int)ActivityState.ToPerform} " +
                            $"       ) " +
                            $"        OR " +
                            $"        ( " +
                            $"          COALESCE(a.ConflictedState, a.State) in ({String.Join(",", stats)}) " +
                            $"        ) " +
                            $"   ) " +
                            $"   ";
                    }
                    else
                    {
                        sql += $"AND " +
                            $"        ( " +
                            $"          COALESCE(a.ConflictedState, a.State) in ({String.Join(",", stats)}) " +
                            $"        ) " +
                            $"   ";
                    }

                }
                else
                {
                    // With neither running nor paused requested, the bound applies to every row.
                    // The state itself is restricted further down.
                    sql += $"AND a.ExecutionDate >= {filter.FromDate.Ticks} ";
                }
            }

            // The upper bound repeats the same construction using "<" against ToDate, giving a
            // half-open range on ExecutionDate.
            if (filter.ToDate != DateTime.MinValue && filter.ToDate != DateTime.MaxValue)
            {
                if (filter.IncludeRunning || filter.IncludePaused)
                {
                    List<Int32> stats = new List<Int32>();

                    if (filter.IncludeRunning)
                    {
                        stats.Add((int)ActivityState.Running);
                    }

                    if (filter.IncludePaused)
                    {
                        stats.Add((int)ActivityState.Paused);
                    }

                    if (filter.IncludeScheduled)
                    {
                        sql += $"AND " +
                            $"   ( " +
                            $"       ( " +
                            $"              a.ExecutionDate < {filter.ToDate.Ticks} AND " +
                            $"           COALESCE(a.ConflictedState, a.State) = {(int)ActivityState.ToPerform} " +
                            $"       ) " +
                            $"        OR " +
                            $"        ( " +
                            $"          COALESCE(a.ConflictedState, a.State) in ({String.Join(",", stats)}) " +
                            $"        ) " +
                            $"   ) " +
                            $"   ";
                    }
                    else
                    {
                        sql += $"AND " +
                            $"        ( " +
                            $"          COALESCE(a.ConflictedState, a.State) in ({String.Join(",", stats)}) " +
                            $"        ) " +
                            $"   ";
                    }
                }
                else
                {
                    sql += $"AND a.ExecutionDate < {filter.ToDate.Ticks} ";
                }
            }

            if (!String.IsNullOrEmpty(filter.ActivityName))
            {
                sql += "AND a.ScheduledActivityName LIKE ? ";
                args.Add($"%{filter.ActivityName}%");
            }

            // This clause ORs the requested states together. It is ANDed with the date clauses
            // above, which already let the same running and paused states through.
            if (filter.IncludeScheduled || filter.IncludeRunning || filter.IncludePaused)
            {
                StringBuilder andState = new StringBuilder("AND (");

                if (filter.IncludeRunning)
                {
                    andState.AppendFormat("COALESCE(a.ConflictedState, a.State) = {0} ", (int)ActivityState.Running);

                    if (filter.IncludePaused || filter.IncludeScheduled)
                    {
                        andState.Append("OR ");
                    }
                }

                if (filter.IncludePaused)
                {
                    andState.AppendFormat("COALESCE(a.ConflictedState, a.State) = {0} ", (int)ActivityState.Paused);

                    if (filter.IncludeScheduled)
                    {
                        andState.Append("OR ");
                    }
                }

                if (filter.IncludeScheduled)
                {
                    // When only an upper bound is set, a ToPerform activity is kept only if no
                    // later occurrence of the same ActivityId, on the same ride or category, also
                    // falls before ToDate. For example, with occurrences on days 1, 3 and 5 and
                    // ToDate on day 4: day 1 is hidden by day 3, day 3 is kept because day 5 is
                    // not before day 4, and day 5 fails the ToDate clause.
                    if (filter.FromDate == DateTime.MinValue && filter.ToDate != DateTime.MinValue)
                    {
                        // {0} is filled later by String.Format with ToDate ticks. The subquery
                        // does not check a2's state, so a later occurrence in any state hides the
                        // earlier one.
                        var subQuery = "SELECT * FROM ScheduledActivity AS a2 WHERE a2.ActivityId = a.ActivityId AND a2.ExecutionDate > a.ExecutionDate AND (" +
                                "(a2.RideId IS NOT NULL AND a2.RideId = a.RideId) OR " +
                                "(a2.CategoryId IS NOT NULL AND a2.CategoryId = a.CategoryId)" +
                                ")AND a2.ExecutionDate < {0} " +
                                "LIMIT 1 ";

                        var qText = $"(COALESCE(a.ConflictedState, a.State) = {(int)ActivityState.ToPerform} AND NOT EXISTS (";
                        
                        qText += String.Format(subQuery, filter.ToDate.Ticks);
                        qText +=  ")) ";

                        andState.Append(qText);
                    }
                    else
                    {
                        andState.AppendFormat("COALESCE(a.ConflictedState, a.State) = {0} ", (int)ActivityState.ToPerform);
                    }
                }

                andState.Append(") ");

                sql += andState;
            }
            else
            {
                // An always-false condition, so a filter that requests no state returns no rows.
                sql += "AND 0 = 1 ";
            }

            if (filter.ActivityPriorities != null && filter.ActivityPriorities.Any())
            {
                sql += $"AND a.UrgencyCodeId IN ({String.Join(", ", filter.ActivityPriorities.Select(p => (int)p))}) ";
            }

            // AnyCategoryIds and AnyRideIds decide which selected lists are used. When both are
            // set, they are ORed, as in the history query.
            if (filter.AnyRideIds || filter.AnyCategoryIds)
            {
                StringBuilder andRideCategory = new StringBuilder("AND (");

                if (filter.AnyCategoryIds)
                {
                    andRideCategory.AppendFormat("a.CategoryId IN ({0})", String.Join(", ", filter.SelectedCategoryIds));
                    if (filter.AnyRideIds)
                    {
                        andRideCategory.Append(" OR ");
                    }
                }

                if (filter.AnyRideIds)
                {
                    andRideCategory.AppendFormat("a.RideId IN ({0})", String.Join(", ", filter.SelectedRideIds));
                }

                andRideCategory.Append(") ");

                sql += andRideCategory;
            }

            // Unlike the history query, the date sort here uses the planned ExecutionDate.
            switch (filter.Sorting)
            {
                case ActivitySorting.ExecutionDateUp:
                    sql += "ORDER BY a.ExecutionDate ";
                    break;
                case ActivitySorting.ExecutionDateDown:
                    sql += "ORDER BY a.ExecutionDate DESC ";
                    break;
                case ActivitySorting.StateUp:
                    sql += "ORDER BY COALESCE(a.ConflictedState, a.State) ";
                    break;
                case ActivitySorting.StateDown:
                    sql += "ORDER BY COALESCE(a.ConflictedState, a.State) DESC ";
                    break;
                case ActivitySorting.PriorityUp:
                    sql += "ORDER BY a.UrgencyCodeId ";
                    break;
                case ActivitySorting.PriorityDown:
                    sql += "ORDER BY a.UrgencyCodeId DESC ";
                    break;
                case ActivitySorting.CategoryUp:
                    sql += "ORDER BY a.RideId, a.CategoryId ";
                    break;
                case ActivitySorting.CategoryDown:
                    sql += "ORDER BY a.RideId DESC, a.CategoryId DESC ";
                    break;
            }

            if (filter.Skip > 0 && filter.Take > 0)
            {
                sql += $"LIMIT {filter.Skip}, {filter.Take} ";
            }
            else if(filter.Take > 0)
            {
                sql += $"LIMIT {filter.Take} ";
            }

            List<ScheduledActivityEx> res = new List<ScheduledActivityEx>();

            // Rows are mapped exactly as in GetHistoryScheduledActivities, including the null Ride
            // and Category rules for ids of zero or less.
            var virtualActivities = await _db.QueryAsync<VirtualActivity>(sql, args.ToArray());

            foreach (var item in virtualActivities)
            {
                ScheduledActivityEx ac = new ScheduledActivityEx
                {
                    ScheduledActivityId = item.ScheduledActivityId,
                    LocalScheduledActivityId = item.LocalScheduledActivityId,
                    ScheduledActivityName = item.ScheduledActivityName,
                    Conflicted = item.Conflicted,
                    HasConflicts1 = item.HasConflicts1,
                    HasConflicts2 = item.HasConflicts2,
                    ExecutionDate = item.ExecutionDate,
                    State = (ActivityState)item.State,
                    StateLastModify = item.StateLastModify
                };

                if (item.ConflictedState != null)
                {
                    ac.ConflictedState = (ActivityState)item.ConflictedState.Value;
                    ac.ConflictedStateLastModify = item.ConflictedStateLastModify;
                }

                ac.ActivityId = item.ActivityId;
                ac.ActivityShortDescr = item.ShortDescr;
                ac.ActivityLongDescr = item.LongDescr;
                ac.ActivityNoteParticularAttention = item.NoteParticularAttention;
                ac.ActivityNoteTools = item.NoteTools;
                ac.ActivityNoteSparePartsNeeded = item.NoteSparePartsNeeded;
                ac.ActivityInsertByOperator = item.InsertByOperator;

                foreach (var v in Enum.GetValues(typeof(ActivityType)))
                {
                    if ((int)v == item.ActivityTypeId)
                    {
                        ac.ActivityType = (ActivityType)v;
                        break;
                    }
                }

                ac.UrgencyCode = new UrgencyCode();
                ac.UrgencyCode.UrgencyCodeId = item.UrgencyCodeId;
                if (item.UrgencyCodeId > 0)
                {
                    ac.UrgencyCode.Description = item.UrgencyCodeDescription;
                    ac.UrgencyCode.Color = item.UrgencyCodeColor;
                }

                if (item.RideId > 0)
                {
                    ac.Ride = new Ride();
                    ac.Ride.RideId = item.RideId;
                    ac.Ride.Name = item.RideName;
                }

                if (item.CategoryId > 0)
                {
                    ac.Category = new Category();
                    ac.Category.CategoryId = item.CategoryId;
                    ac.Category.Description = item.CategoryDescription;
                }

                res.Add(ac);
            }

            return res;
        }


        /// <summary>
        /// The connection is passed to the DbRepoAsync base; every query in this class runs through
        /// _db.
        /// </summary>
        public ActivityDbRepoAsync(SQLiteAsyncConnection db) : base(db)
        {
        }
    }
}
