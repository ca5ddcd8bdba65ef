/*
 * Maps a reference to a row of another table onto three columns of an activity data row: table
 * name, numeric id and display text. The row constructor copies them in, SetActivityData copies
 * them out, and IsEmpty tells whether a table and id are both set.
 */
using Newtonsoft.Json;

using Briteria.Storage.Entities;

namespace Briteria.UserInterface.Datastore
{
    public class FieldDbEntity : Java.Lang.Object
    {
        public static void FillDataAsEmpty(ref DB_ActivityData activityData)
        {
            activityData.ValueReferenceTable = null;
            activityData.ValueInt32 = null;
            activityData.ValueString = null;
        }

        public FieldDbEntity()
        {
        }

        public FieldDbEntity(DB_ActivityData actData)
        {
            if (actData == null) return;
            Table = actData.ValueReferenceTable;
            TableId = actData.ValueInt32;
            VisibleText = actData.ValueString;
        }

        public void SetActivityData(ref DB_ActivityData activityData)
        {
            // Without an id all three columns are cleared, even if Table or VisibleText hold
            // values.
            if (TableId == null)
            {
                FillDataAsEmpty(ref activityData);
                return;
            }

            activityData.ValueReferenceTable = Table;
            activityData.ValueInt32 = TableId;
            activityData.ValueString = VisibleText;
        }

        public bool IsEmpty
        {
            get
            {
                if (!string.IsNullOrEmpty(Table))
                    return !TableId.HasValue;

                return true;
            }
        }

        public string Table { get; set; }

        public int? TableId { get; set; }

        public string VisibleText { get; set; }
    }
}
