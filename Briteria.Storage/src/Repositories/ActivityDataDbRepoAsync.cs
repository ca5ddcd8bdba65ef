/*
 * Reads and writes rows of the ActivityData table, which hold field values keyed by scheduled
 * activity, step name, step index and field name, over a shared SQLiteAsyncConnection taken from
 * the base repository. Lookups go through AsQueryable LINQ filters, except for one raw SQL query.
 * Writes build fresh DB_ActivityData objects that copy the stored or GUI-supplied values and then
 * run Insert, Update or Execute, mostly inside RunInTransactionAsync so that one call's changes
 * commit or roll back together. The Dirty flag and LastModify timestamp are set here, from the
 * modified-controls map or from attachment changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteria.Storage.Entities;
using SQLite;

namespace Briteria.Storage.Repositories
{
    public class ActivityDataDbRepoAsync : DbRepoAsync<DB_ActivityData>
    {
        public ActivityDataDbRepoAsync(SQLiteAsyncConnection db) : base(db)
        {
        }

        /// <summary>
        /// Returns every row matching all three keys, so several rows can come back when the same
        /// step and index hold more than one field.
        /// </summary>
        public async Task<List<DB_ActivityData>> GetActivityData(int scheduledactivityId, string stepname, int stepIndex)
        {
            return await AsQueryable().Where(t => t.StepName.Equals(stepname) && t.ScheduledActivityId.Equals(scheduledactivityId) && t.StepIndex.Equals(stepIndex)).ToListAsync();
        }

        public async Task<List<DB_ActivityData>> GetListSteps(int scheduledactivityId)
        {
            return await AsQueryable().Where(t => t.ScheduledActivityId.Equals(scheduledactivityId)).ToListAsync();
        }

        /// <summary>
        /// Matches rows of the activity whose FieldName is "FinalStepState", or whose FieldName is
        /// contained in img_name as the query expresses it.
        /// </summary>
        public async Task<List<DB_ActivityData>> GetFinalImage(int scheduledactivityId, string img_name)
        {
            return await AsQueryable().Where(t => t.ScheduledActivityId.Equals(scheduledactivityId) && (t.FieldName.Equals("FinalStepState") || img_name.Contains(t.FieldName))).ToListAsync();
        }

        /// <summary>
        /// Same filter as the string overload, but a row matches only when its FieldName is an
        /// exact element of images.
        /// </summary>
        public async Task<List<DB_ActivityData>> GetFinalImage(int scheduledactivityId, List<string> images)
        {
            return await AsQueryable().Where(t => t.ScheduledActivityId.Equals(scheduledactivityId) && (t.FieldName.Equals("FinalStepState") || images.Contains(t.FieldName))).ToListAsync();
        }

        public async Task<List<DB_ActivityData>> GetFinalImageSQL(int scheduledactivityId, string img_name)
        {
            // A single bound value inside IN(?) is treated as one literal, so this matches
            // FieldName equal to the whole img_name string, not a comma-separated list of names.
            string sql = "SELECT * from ActivityData where ScheduledActivityId = ? " +
                            "AND (FieldName = 'FinalStepState' OR " +
                            "FieldName IN(?))";
            return await _db.QueryAsync<DB_ActivityData>(sql, scheduledactivityId, img_name);
        }

        public async Task<DB_ActivityData> GetActivityDataById(int activityDataId)
        {
            // The id is compared as int?, matching ActivityDataId; returns null when no row has
            // that id.
            return await AsQueryable().Where(t => t.ActivityDataId.Equals((int?)activityDataId)).FirstOrDefaultAsync();
        }

        public async Task<DB_ActivityData> GetMaxActivityData()
        {
            // Sorting by id descending and taking the first row gives the row with the highest
            // ActivityDataId, or null when the table is empty.
            return await AsQueryable().OrderByDescending(c => c.ActivityDataId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Reports success as a bool instead of throwing; any exception raised by the transaction
        /// makes the call return false.
        /// </summary>
        public async Task<bool> Insert_DB_ActivityData(List<DB_ActivityData> list)
        {
            try
            {
                await _db.RunInTransactionAsync((tran) =>
                {
                    tran.InsertAll(list, true);
                });
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves one GUI-edited field. Without a stored row, or for checkbox lists, it inserts a
        /// new row; otherwise it updates the stored row in place. The dictionary lookup throws if
        /// listModifiedControls has no entry for the ControlId. The returned list always holds the
        /// single GUI-built object, which in the update path is not the object written and lacks
        /// the stored ActivityDataId.
        /// </summary>
        public async Task<List<DB_ActivityData>> InsertList_DB_ActivityData(DB_ActivityData activityDataFromDb, DB_ActivityData activityDataSetByGui, bool isListCheckboxes, Dictionary<int, bool> listModifiedControls)
        {
            // One timestamp taken before the transaction, so LastModify and any new
            // StepTaskExecDate in a single call carry the same value.
            DateTime d = DateTime.UtcNow;
            List<DB_ActivityData> localList = new List<DB_ActivityData>();

            var newActivityData = new DB_ActivityData()
            {
                ControlId = activityDataSetByGui.ControlId,
                StepName = activityDataSetByGui.StepName,
                StepIndex = activityDataSetByGui.StepIndex,
                FieldName = activityDataSetByGui.FieldName,
                ScheduledActivityId = activityDataSetByGui.ScheduledActivityId,
                ValueInt32 = activityDataSetByGui.ValueInt32,
                ValueFloat = activityDataSetByGui.ValueFloat,
                ValueString = activityDataSetByGui.ValueString,
                ValueBool = activityDataSetByGui.ValueBool,
                ValueDateTime = activityDataSetByGui.ValueDateTime,
                ValueReferenceTable = activityDataSetByGui.ValueReferenceTable,
                Dirty = listModifiedControls[activityDataSetByGui.ControlId]
            };

            // A non-empty string value marks the row dirty even when the control is not flagged as
            // modified in listModifiedControls.
            if (!String.IsNullOrEmpty(activityDataSetByGui.ValueString))
            {
                newActivityData.Dirty = true;
            }

            localList.Add(newActivityData);

            await _db.RunInTransactionAsync((tran) =>
            {
                if (activityDataFromDb != null && !isListCheckboxes)
                {
                    // Keeps the stored row's identity, step keys, attachment and execution date,
                    // and takes only the values and ScheduledActivityId from the GUI. Dirty stays
                    // true once set: for example, stored Dirty=true with map entry false still
                    // writes true.
                    var data = new DB_ActivityData()
                    {
                        ActivityDataId = activityDataFromDb.ActivityDataId,
                        StepName = activityDataFromDb.StepName,
                        StepIndex = activityDataFromDb.StepIndex,
                        FieldName = activityDataFromDb.FieldName,
                        ControlId = activityDataFromDb.ControlId,
                        Dirty = listModifiedControls[activityDataFromDb.ControlId] || activityDataFromDb.Dirty,
                        AttachmentId = activityDataFromDb.AttachmentId,
                        StepTaskExecDate = activityDataFromDb.StepTaskExecDate,
                        ValueInt32 = activityDataSetByGui.ValueInt32,
                        ValueFloat = activityDataSetByGui.ValueFloat,
                        ValueString = activityDataSetByGui.ValueString,
                        ValueBool = activityDataSetByGui.ValueBool,
                        ValueDateTime = activityDataSetByGui.ValueDateTime,
                        ValueReferenceTable = activityDataSetByGui.ValueReferenceTable,
                        ScheduledActivityId = activityDataSetByGui.ScheduledActivityId,
                        LastModify = d
                    };

                    // Copies the stored execution date onto the returned object so callers see the
                    // same date that was kept in the database.
                    newActivityData.StepTaskExecDate = activityDataFromDb.StepTaskExecDate;
                    newActivityData.LastModify = d;

                    tran.Update(data);
                }
                else
                {
                    // A fresh row gets the current time as its execution date.
                    newActivityData.StepTaskExecDate = d;
                    newActivityData.LastModify = d;

                    tran.Insert(newActivityData);
                }
            });

            return localList;
        }

        /// <summary>
        /// Points each given row at controlId and scheduledactivityId, keeping all its other
        /// columns. Each row is updated by its own UpdateAsync call rather than in one transaction,
        /// so a failure partway leaves the earlier rows changed. A null or empty list gives an
        /// empty result.
        /// </summary>
        public async Task<List<DB_ActivityData>> UpdateActivityDataControlId(int controlId, int scheduledactivityId, List<DB_ActivityData> list)
        {
            List<DB_ActivityData> listActivityData = new List<DB_ActivityData>();

            if (list != null && list.Any())
            {
                foreach (var i in list)
                {
                    var data = new DB_ActivityData()
                    {
                        ActivityDataId = i.ActivityDataId,
                        StepName = i.StepName,
                        StepTaskExecDate = i.StepTaskExecDate,
                        StepIndex = i.StepIndex,
                        FieldName = i.FieldName,
                        ValueInt32 = i.ValueInt32,
                        ValueFloat = i.ValueFloat,
                        ValueString = i.ValueString,
                        ValueBool = i.ValueBool,
                        ValueDateTime = i.ValueDateTime,
                        ValueReferenceTable = i.ValueReferenceTable,
                        ScheduledActivityId = scheduledactivityId,
                        LastModify = i.LastModify,
                        ControlId = controlId,
                        AttachmentId = i.AttachmentId,
                        Dirty = i.Dirty
                    };

                    var result = await _db.UpdateAsync(data);

                    listActivityData.Add(data);
                }
            }

            return listActivityData;
        }

        public async Task UpdateActivityDataAttachmentId(int activityDataId, int? AttachmentId)
        {
            // The row is read before the transaction; when no row has that id, nothing is written.
            var _activityData = await GetActivityDataById(activityDataId);


            await _db.RunInTransactionAsync((tran) =>
            {
                if (_activityData != null)
                {
                    var data = new DB_ActivityData()
                    {
                        ActivityDataId = _activityData.ActivityDataId,
                        StepName = _activityData.StepName,
                        StepTaskExecDate = _activityData.StepTaskExecDate,
                        StepIndex = _activityData.StepIndex,
                        FieldName = _activityData.FieldName,
                        ValueInt32 = _activityData.ValueInt32,
                        ValueFloat = _activityData.ValueFloat,
                        ValueString = _activityData.ValueString,
                        ValueBool = _activityData.ValueBool,
                        ValueDateTime = _activityData.ValueDateTime,
                        ValueReferenceTable = _activityData.ValueReferenceTable,
                        ScheduledActivityId = _activityData.ScheduledActivityId,
                        LastModify = DateTime.UtcNow,
                        ControlId = _activityData.ControlId,
                        Dirty = AttachmentId.HasValue ? true : false,
                        AttachmentId = AttachmentId
                    };

                    tran.Update(data);
                }
            });

        }

        public Task DeleteActivityData(string stepname, string fieldname, int scheduledactivityId, int stepindex)
        {
            return _db.RunInTransactionAsync((tran) =>
            {
                // SQLite column names are case-insensitive, so the lowercase fieldname,
                // scheduledactivityId and stepindex reach the same columns as the entity
                // properties. Deletes every row matching all four keys.
                tran.Execute("DELETE FROM ActivityData WHERE StepName = ? AND fieldname = ? AND scheduledactivityId = ? AND stepindex = ?", stepname, fieldname, scheduledactivityId, stepindex);
            });
        }

        public Task DeleteActivityDataById(IList<int> list)
        {
            return _db.RunInTransactionAsync((tran) =>
            {
                // A null or empty list is a no-op; otherwise one DELETE runs per id inside a
                // single transaction, so all the ids are removed or none are.
                if (list != null && list.Count > 0)
                {
                    // Iterating over a copy keeps the loop from depending on the caller's
                    // collection while the deletes run.
                    foreach (var element in list.ToList())
                    {
                        tran.Execute("DELETE FROM ActivityData WHERE ActivityDataId = ?", element);
                    }
                }
            });
        }
    }
}
