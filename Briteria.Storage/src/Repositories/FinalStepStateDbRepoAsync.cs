/*
 * Keeps a local SQLite table of final step states in step with a supplied list, and reads it back
 * asynchronously. The upsert entry point first checks the input, then the table's row count. An
 * empty table takes a bulk insert-or-replace path; a non-empty one is matched row by row on
 * CustomFinalStepStateId inside one transaction. Reads map stored rows back into
 * CustomFinalStepState objects and can drop those marked not completed. A row-count check uses the
 * same threshold as the synchronous repository: more than four rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteria.Logger;
using Briteria.Storage.Entities;
using rides.protocol;
using SQLite;

namespace Briteria.Storage.Repositories
{
    public class FinalStepStateDbRepoAsync : DbRepoAsync<DB_CustomFinalStepState>
    {
        public FinalStepStateDbRepoAsync(SQLiteAsyncConnection db) : base(db)
        {
        }

        public Task InsertOrUpdateCustomFinalStepState(List<CustomFinalStepState> customFinalStepStates)
        {
            // Null or empty input writes nothing and returns an already completed task, so callers
            // can await the result the same way in every case.
            if (customFinalStepStates is null || customFinalStepStates.Count == 0)
            {
                return Task.CompletedTask;
            }

            // Blocks on the row count before choosing a path; with zero rows there is nothing to
            // match against, so the per-row lookup is skipped.
            if(_db.Table<DB_CustomFinalStepState>().CountAsync().Result == 0)
            {
                return InsertCustomFinalStepState(customFinalStepStates);
            }

            //Prepare the list of final step state to update
            List<DB_CustomFinalStepState> finalStepStatesToUpdate = new List<DB_CustomFinalStepState>();
            // Copies the input into storage entities before the transaction starts, so the
            // transaction body works only on this separate list.
            foreach (CustomFinalStepState finalStepState in customFinalStepStates)
            {
                DB_CustomFinalStepState dbCustomFinalStepState = new DB_CustomFinalStepState()
                {
                    CustomFinalStepStateId = finalStepState.CustomFinalStepStateId,
                    Index = finalStepState.Index,
                    RemarkIsMandatory = finalStepState.RemarkIsMandatory,
                    Description = finalStepState.Description,
                    Color = finalStepState.Color,
                    State = finalStepState.State
                };
                finalStepStatesToUpdate.Add(dbCustomFinalStepState);
            }

            //Update the local db with current state
            var task = _db.RunInTransactionAsync((c) =>
            {
                foreach (DB_CustomFinalStepState finalStepState in finalStepStatesToUpdate)
                {
                    // Each item costs one query by CustomFinalStepStateId; for example, three
                    // input states mean three lookups, each followed by one update or insert.
                    DB_CustomFinalStepState oldCustomFinalStepState = c.Table<DB_CustomFinalStepState>().FirstOrDefault(w => w.CustomFinalStepStateId == finalStepState.CustomFinalStepStateId);

                    //Final step state already exists, update action
                    if (oldCustomFinalStepState is not null)
                    {
                        oldCustomFinalStepState.Description = finalStepState.Description;
                        oldCustomFinalStepState.Index = finalStepState.Index;
                        oldCustomFinalStepState.Color = finalStepState.Color;
                        oldCustomFinalStepState.State = finalStepState.State;
                        oldCustomFinalStepState.RemarkIsMandatory = finalStepState.RemarkIsMandatory;
                        // Updates the loaded row so its existing key is reused, after all five
                        // data fields have been overwritten from the input.
                        c.Update(oldCustomFinalStepState);
                    }
                    else
                    {
                        DB_CustomFinalStepState newCustomFinalStepState = new DB_CustomFinalStepState
                        {

                            CustomFinalStepStateId = finalStepState.CustomFinalStepStateId,
                            Description = finalStepState.Description,
                            Index = finalStepState.Index,
                            RemarkIsMandatory = finalStepState.RemarkIsMandatory,
                            Color = finalStepState.Color,
                            State = finalStepState.State,
                        };
                        c.Insert(newCustomFinalStepState);
                    }
                }
            });

            return task;
        }

        Task InsertCustomFinalStepState(List<CustomFinalStepState> customFinalStepStates)
        {
            if (customFinalStepStates is null || customFinalStepStates.Count == 0)
            {
                return Task.CompletedTask;
            }
            var task = _db.RunInTransactionAsync((c) =>
            {
                foreach (CustomFinalStepState finalStepState in customFinalStepStates)
                {
                    DB_CustomFinalStepState dbCustomFinalStepState = new DB_CustomFinalStepState()
                    {
                        CustomFinalStepStateId = finalStepState.CustomFinalStepStateId,
                        Description = finalStepState.Description,
                        Index = finalStepState.Index,
                        RemarkIsMandatory = finalStepState.RemarkIsMandatory,
                        Color = finalStepState.Color,
                        State = finalStepState.State
                    };

                    // InsertOrReplace replaces any row with the same primary key instead of
                    // failing on a duplicate, so within one batch a later item with the same key
                    // wins.
                    c.InsertOrReplace(dbCustomFinalStepState);
                }
            });

            return task;
        }

        public async Task<CustomFinalStepState> GetFinalStepStateById(int id)
        {
            CustomFinalStepState result = null;

            // Looks up by primary key; when nothing matches, the method returns null instead of an
            // empty state.
            var dbCustomFinalStepState = await _db.FindAsync<DB_CustomFinalStepState>(id);

            if (dbCustomFinalStepState != null)
            {
                result = new CustomFinalStepState();

                result.CustomFinalStepStateId = dbCustomFinalStepState.CustomFinalStepStateId;
                result.Index = dbCustomFinalStepState.Index;
                result.RemarkIsMandatory = dbCustomFinalStepState.RemarkIsMandatory;
                result.State = dbCustomFinalStepState.State;
                result.Description = dbCustomFinalStepState.Description;
                result.Color = dbCustomFinalStepState.Color;
            }

            return result;
        }

        public async Task<List<CustomFinalStepState>> GetFinalStepStateList(bool escludeNotCompleted = true)
        {
            var dbCustomFinalStepStates = await _db.Table<DB_CustomFinalStepState>().ToListAsync();

            if (escludeNotCompleted)
            {
                // Drops rows whose stored integer State equals ActionStatus.NOT_COMPLETED; pass
                // false to get every row.
                dbCustomFinalStepStates.RemoveAll(r => r.State == (int)ActionStatus.NOT_COMPLETED);
            }

            var result = dbCustomFinalStepStates.Select(dbCustom => new CustomFinalStepState
            {
                CustomFinalStepStateId = dbCustom.CustomFinalStepStateId,
                Index = dbCustom.Index,
                RemarkIsMandatory = dbCustom.RemarkIsMandatory,
                State = dbCustom.State,
                Description = dbCustom.Description,
                Color = dbCustom.Color
            }).ToList();

            return result;
        }

        public async Task<bool> UseExtendedImage()
        {
            // Waits on the count synchronously, so 5 rows gives true and 4 or fewer gives false.
            return _db.Table<DB_CustomFinalStepState>().CountAsync().Result > 4;
        }
    }
}
