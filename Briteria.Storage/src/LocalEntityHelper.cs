/*
 * Resolves local identifiers to the ids stored in SQLite and loads the child rows of a scheduled
 * activity or participation. The id lookups match on the Local… column when a local id is present,
 * otherwise on the regular id column. On no match they fall back to the id they were given. Most
 * list queries share one shape: a base SELECT, a WHERE picked by whether a local id exists, an
 * optional DIRTY = 1 filter appended last, and one positional parameter. The async step-state
 * query instead binds two parameters joined by OR. GetNewTimeStampId builds negative ids from the
 * current UTC time.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SQLite;
using Briteria.UIEntities.Entities;
using Briteria.Storage.Entities;
using System.Threading.Tasks;

namespace Briteria.Storage {
    public static class LocalEntityHelper {
        public static int GetNewTimeStampId () {
            DateTime d = DateTime.UtcNow;

            // Digits are month, day, hour, minute and second, two each: 3 March 14:05:09 gives
            // "0303140509" → 303140509, returned as -303140509. The largest value, 1231235959,
            // fits in an int, and the result is always negative. Two calls in the same second
            // return the same id, and the same moment recurs every year.
            return -Convert.ToInt32 (string.Format ("{0:D2}{1:D2}{2:D2}{3:D2}{4:D2}", d.Month, d.Day, d.Hour, d.Minute, d.Second));
        }


        /// <summary>
        /// A positive ScheduledActivityId is returned as is. Otherwise the row with the matching
        /// LocalScheduledActivityId supplies the id, and on no match the entity's own zero or
        /// negative id comes back.
        /// </summary>
        public static int GetScheduledActivityIdFromDb (SQLiteConnection connection, ScheduledActivityEx scheduledActivity) {
            if (scheduledActivity == null) {
                throw new ArgumentNullException(nameof(scheduledActivity));
            }
            if (scheduledActivity.ScheduledActivityId > 0) {
                return scheduledActivity.ScheduledActivityId;
            }

            // If several rows share the local id, LIMIT 1 with FirstOrDefault takes one of them in
            // no defined order.
            string sql = "SELECT ScheduledActivityId FROM ScheduledActivity "
                       + "WHERE LocalScheduledActivityId IS NOT NULL "
                       + "AND LocalScheduledActivityId = ? "
                       + "LIMIT 1";

            // A null local id is bound as 0, so it matches only rows whose
            // LocalScheduledActivityId is 0.
            var entity = connection.Query<DB_ScheduledActivity> (sql, scheduledActivity.LocalScheduledActivityId.GetValueOrDefault ()).FirstOrDefault ();

            if (entity == null) {
                return scheduledActivity.ScheduledActivityId;
            }
            return entity.ScheduledActivityId;
        }

        /// <summary>
        /// Maps a local step id to the stored StepId; when no row has that LocalStepId, the input
        /// comes back unchanged.
        /// </summary>
        public static int GetStepIdFromDb (SQLiteConnection connection, int localStepId) {
            string sql = "SELECT StepId FROM ActivityStep WHERE LocalStepId IS NOT NULL "
                       + "AND LocalStepId = ? "
                       + "LIMIT 1";

            var entity = connection.Query<DB_ActivityStep> (sql, localStepId).FirstOrDefault ();

            if (entity == null) {
                return localStepId;
            }
            return entity.StepId;

        }

        public static int GetStepIdFromDb (SQLiteConnection connection, ActivityStepEx step) {
            if (step == null) {
                throw new ArgumentNullException (nameof (step));
            }

            string sql;
            int stepId;
            int schedActivityId;

            // With both local ids, the step is matched by its local step id within its local
            // activity. Otherwise it is matched by StepId and ScheduledActivityId, where a hit
            // returns the same StepId that a miss falls back to.
            if (step.LocalStepId != null && step.LocalScheduledActivityId != null) {
                sql = "SELECT StepId FROM ActivityStep WHERE LocalStepId IS NOT NULL "
                    + "AND LocalStepId = ? "
                    + "AND LocalScheduledActivityId IS NOT NULL "
                    + "AND LocalScheduledActivityId = ? "
                    + "LIMIT 1";
                stepId = step.LocalStepId.GetValueOrDefault ();
                schedActivityId = step.LocalScheduledActivityId.GetValueOrDefault ();
            } else {
                sql = "SELECT StepId FROM ActivityStep WHERE StepId = ? AND ScheduledActivityId = ? LIMIT 1";
                stepId = step.StepId;
                schedActivityId = step.ScheduledActivityId;
            }

            // The two values bind in order to the two ? placeholders of whichever query was
            // chosen.
            var entity = connection.Query<DB_ActivityStep> (sql, stepId, schedActivityId).FirstOrDefault ();

            if (entity == null) {
                return step.StepId;
            }

            return entity.StepId;
        }

        /// <summary>
        /// The local id is used whenever LocalScheduledActivityId is set, even if
        /// ScheduledActivityId is already positive. A null sched throws NullReferenceException.
        /// </summary>
        public static List<DB_ActivityStep> GetListActivityStep_LocalExtended (SQLiteConnection connection, ScheduledActivityEx sched, bool useDirty = false) {
            return GetListActivityStep_LocalExtended (connection, sched.LocalScheduledActivityId != null, sched.ScheduledActivityId, sched.LocalScheduledActivityId.GetValueOrDefault (), useDirty);
        }

        /// <summary>
        /// Exactly one value is bound: defaultValue against ScheduledActivityId, or localIdValue
        /// against LocalScheduledActivityId when hasLocalId is true.
        /// </summary>
        public static List<DB_ActivityStep> GetListActivityStep_LocalExtended (SQLiteConnection connection, bool hasLocalId, int defaultValue, int localIdValue, bool useDirty = false) {
            var sql = "SELECT * FROM ActivityStep ";
            var where = "WHERE ScheduledActivityId = ? ";
            int val = defaultValue;
            if (hasLocalId) {
                where = "WHERE LocalScheduledActivityId IS NOT NULL AND LocalScheduledActivityId = ? ";
                val = localIdValue;
            }

            // The filter is appended after the chosen WHERE, giving e.g. "WHERE
            // ScheduledActivityId = ?  AND DIRTY = 1", so only rows marked Dirty are returned.
            if (useDirty) {
                where += " AND DIRTY = 1";
            }

            return connection.Query<DB_ActivityStep> (sql + where, val);
        }

        /// <summary>
        /// Same WHERE selection as the step query, applied to the participations of one scheduled
        /// activity.
        /// </summary>
        public static List<DB_ActivityPartecipation> GetListActivityPartecipation_LocalExtended (SQLiteConnection connection, bool hasLocalId, int defaultValue, int localIdValue, bool useDirty = false) {
            var sql = "SELECT * FROM ActivityPartecipation ";
            var where = "WHERE ScheduledActivityId = ? ";
            int val = defaultValue;
            if (hasLocalId) {
                where = "WHERE LocalScheduledActivityId IS NOT NULL AND LocalScheduledActivityId = ? ";
                val = localIdValue;
            }
            if (useDirty) {
                where += " AND DIRTY = 1";
            }

            return connection.Query<DB_ActivityPartecipation> (sql + where, val);

        }

        /// <summary>
        /// Unlike the async step-state query, this one matches a single column. With a local id,
        /// rows stored only under ScheduledActivityId are not returned.
        /// </summary>
        public static List<DB_ActivityStepState> GetListActivityStepState_LocalExtended (SQLiteConnection connection, bool hasLocalId, int defaultValue, int localIdValue, bool useDirty = false) {
            var sql = "SELECT * FROM ActivityStepState ";
            var where = "WHERE ScheduledActivityId = ? ";
            int val = defaultValue;
            if (hasLocalId) {
                where = "WHERE LocalScheduledActivityId IS NOT NULL AND LocalScheduledActivityId = ? ";
                val = localIdValue;
            }
            if (useDirty) {
                where += " AND DIRTY = 1";
            }

            return connection.Query<DB_ActivityStepState> (sql + where, val);

        }

        /// <summary>
        /// Async twin of the connection-based step query; it returns the pending task without
        /// awaiting it.
        /// </summary>
        public static Task<List<DB_ActivityStep>> GetListActivityStep_LocalExtended (SQLiteAsyncConnection connection, bool hasLocalId, int defaultValue, int localIdValue, bool useDirty = false) {
            var sql = "SELECT * FROM ActivityStep ";
            var where = "WHERE ScheduledActivityId = ? ";
            int val = defaultValue;
            if (hasLocalId) {
                where = "WHERE LocalScheduledActivityId IS NOT NULL AND LocalScheduledActivityId = ? ";
                val = localIdValue;
            }

            if (useDirty) {
                where += " AND DIRTY = 1";
            }

            return connection.QueryAsync<DB_ActivityStep> (sql + where, val);
        }

        public static Task<List<DB_ActivityStepState>> GetListActivityStepState_LocalExtended (SQLiteAsyncConnection connection, bool hasLocalId, int defaultValue, int localIdValue, bool useDirty = false) {
            var sql = "SELECT * FROM ActivityStepState ";
            var where = " WHERE ScheduledActivityId = ? ";
            var args = new List<object> { defaultValue };

            if (hasLocalId) {
                where = " WHERE (( ScheduledActivityId = ? ) OR ( (LocalScheduledActivityId IS NOT NULL) AND (LocalScheduledActivityId = ?)) ) ";
                args.Add (localIdValue);
            }

            // Because the OR group is parenthesised, AND DIRTY = 1 applies to both alternatives.
            if (useDirty) {
                where += " AND DIRTY = 1";
            }

            return connection.QueryAsync<DB_ActivityStepState> (sql + where, args.ToArray ());

        }

        /// <summary>
        /// Usage rows are keyed by participation id, not by scheduled activity id.
        /// </summary>
        public static List<DB_ActivityPartecipationUsage> GetListActivityPartecipationUsage_LocalExtended (SQLiteConnection connection, bool hasLocalId, int defaultValue, int? localIdValue, bool useDirty = false) {
            var sql = "SELECT * FROM ActivityPartecipation_Usage ";
            var where = "WHERE ActivityPartecipationId = ? ";
            int val = defaultValue;
            if (hasLocalId) {
                where = "WHERE LocalActivityPartecipationId IS NOT NULL AND LocalActivityPartecipationId = ? ";
                // localIdValue is nullable here: with hasLocalId true and a null value, .Value
                // throws InvalidOperationException.
                val = localIdValue.Value;
            }
            if (useDirty) {
                where += " AND DIRTY = 1";
            }
            return connection.Query<DB_ActivityPartecipationUsage> (sql + where, val);
        }

        /// <summary>
        /// This form takes a non-nullable local id, so the local branch always has a value to bind.
        /// </summary>
        public static Task<List<DB_ActivityPartecipationUsage>> GetListActivityPartecipationUsage_LocalExtended (SQLiteAsyncConnection connection, bool hasLocalId, int defaultValue, int localIdValue, bool useDirty = false) {
            var sql = "SELECT * FROM ActivityPartecipation_Usage ";
            var where = "WHERE ActivityPartecipationId = ? ";
            int val = defaultValue;
            if (hasLocalId) {
                where = "WHERE LocalActivityPartecipationId IS NOT NULL AND LocalActivityPartecipationId = ? ";
                val = localIdValue;
            }

            if (useDirty) {
                where += " AND DIRTY = 1";
            }

            return connection.QueryAsync<DB_ActivityPartecipationUsage> (sql + where, val);
        }


    }
}
