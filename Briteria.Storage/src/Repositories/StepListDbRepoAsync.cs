/*
 * Reads and writes DB_StepList rows, which are step entries tied to a scheduled activity. Rows can
 * be queried by activity (optionally narrowed to given step names) or by StepListId. They can also
 * be inserted, flagged as dirty or deleted. Insert and update report failure as false instead of
 * throwing, while the queries and the delete pass exceptions on.
 */
using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteria.Storage.Entities;
using Briteria.Storage.Helpers;

namespace Briteria.Storage.Repositories
{
    public class StepListDbRepoAsync : DbRepoAsync<DB_StepList>
    {

        public StepListDbRepoAsync(SQLiteAsyncConnection db) : base(db)
        {
        }

        public async Task<List<DB_StepList>> GetCustomStepList(int scheduledactivityId)
        {
            var data = await AsQueryable().Where(t => t.ScheduledActivityId == scheduledactivityId).ToListAsync();
            return data;
        }

        public async Task<List<DB_StepList>> GetCustomStepList(int scheduledactivityId, String[] stepNames)
        {
            // The predicate is seeded with PredicateBuilder.False and each step name is ORed on,
            // so for ["a","b"] a row matches when StepName is "a" or "b". Each lambda captures its
            // own foreach variable.
            var expr = PredicateBuilder.False<DB_StepList>();
            foreach (var stepName in stepNames)
            {
                expr = expr.Or(f => f.StepName.Equals(stepName));
            }

            // The activity filter and the name predicate are applied as two Where calls, so both
            // must hold.
            var data = await AsQueryable().Where(t => t.ScheduledActivityId == scheduledactivityId).Where(expr).ToListAsync();
            return data;
        }

        public async Task<DB_StepList> GetCustomStepListById(int stepListId)
        {
            // Returns null when no row has this StepListId.
            var data = await AsQueryable().Where(t => t.StepListId == stepListId).FirstOrDefaultAsync();
            return data;
        }

        public async Task<Boolean> InsertCustomStepList(int scheduledactivityId, String stepname, int stepindex, bool critical, bool picRequired, String stepTitle, bool dirty = false, Guid? guid = null)
        {
            try
            {
                var data = new DB_StepList();
                data.ScheduledActivityId = scheduledactivityId;
                data.StepName = stepname;
                data.StepIndex = stepindex;
                data.Critical = critical;
                data.PicRequired = picRequired;
                data.StepTitle = stepTitle;
                data.Dirty = dirty;
                // A null guid is stored as Guid.Empty, so the column always gets a value.
                data.Guid = guid ?? Guid.Empty;
                await Insert(data);
                return true;
            }
            catch (Exception ex)
            {                
                return false;
            }
        }

        public async Task<Boolean> UpdateCustomStepList(int stepListId)
        {
            try
            {
                // The row is read outside the transaction. Only the update runs inside it.
                var data = await GetCustomStepListById(stepListId);
                if (data != null)
                {
                    await _db.RunInTransactionAsync(c =>
                    {
                        // Besides the ID, the only change made is setting Dirty to true on the
                        // loaded row.
                        data.Dirty = true;
                        c.Update(data);
                    });
                    return true;
                }

                // Returns false when no row has this ID, and also on any exception.
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public Task DeleteStepListById(int stepListId)
        {
            return _db.RunInTransactionAsync(c =>
            {
                // Deletes by ID with raw SQL. If no row matches, nothing changes.
                c.Execute("DELETE FROM StepList WHERE StepListId = ?", stepListId);
            });
        }
    }
}
