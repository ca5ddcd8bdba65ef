/*
 * Reads final step state rows synchronously through the SQLite connection held by the base
 * repository. It copies a stored row into a new CustomFinalStepState field by field, and reports
 * whether the table holds more than four rows.
 */
using System;
using System.Linq;
using Briteria.Storage.Entities;
using rides.protocol;
using SQLite;

namespace Briteria.Storage.Repositories
{
    public class FinalStepStateDbRepo: DbRepo<DB_CustomFinalStepState>
    {
        public FinalStepStateDbRepo(SQLiteConnection db) : base(db){
        }

        public bool UseExtendedImage()
        {
            // Counts every row in the table, so 5 rows gives true and 4 or fewer gives false.
            return _db.Table<DB_CustomFinalStepState>().Count() > 4;
        }

        public CustomFinalStepState GetFinalStepStateById(int id)
        {
            CustomFinalStepState result = null;

            var dbCustomFinalStepState = _db.Find<DB_CustomFinalStepState>(id);

            // When Find returns null because no row has that key, the caller gets null rather than
            // an empty state.
            if (dbCustomFinalStepState != null)
            {
                result = new CustomFinalStepState();

                result.CustomFinalStepStateId = dbCustomFinalStepState.CustomFinalStepStateId;
                result.Index = dbCustomFinalStepState.Index;
                result.State = dbCustomFinalStepState.State;
                result.Description = dbCustomFinalStepState.Description;
                result.Color = dbCustomFinalStepState.Color;
                result.RemarkIsMandatory = dbCustomFinalStepState.RemarkIsMandatory;
            }

            return result;
        }
    }
}
