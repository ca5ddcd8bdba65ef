/*
 * Holds one LinkedStepReference kept as JSON in the ValueString column of an activity data row,
 * read by the row constructor and written back by SetActivityData.
 */
using Newtonsoft.Json;

using Briteria.Storage.Entities;

namespace Briteria.UserInterface.Datastore
{
    public class FieldLinkSlaveEntity : Java.Lang.Object
    {
        public static void FillDataAsEmpty(ref DB_ActivityData activityData)
        {
            activityData.ValueString = null;
        }

        public LinkedStepReference LinkedStepReference { get; set; }

        public FieldLinkSlaveEntity()
        {
        }

        public FieldLinkSlaveEntity(DB_ActivityData actData)
        {
            // A null row leaves the reference null; empty text gives a blank reference whose
            // IsEmpty is true.
            if (actData == null) return;
            DeserializeData(actData.ValueString);
        }

        /// <summary>
        /// Shares the source's reference object rather than copying it; a null source gives null.
        /// </summary>
        public FieldLinkSlaveEntity(FieldLinkSlaveEntity entity) => LinkedStepReference = entity?.LinkedStepReference;

        // the custom step keeps a modified link control as its entity: it counts as modified
        public static implicit operator bool(FieldLinkSlaveEntity entity) => entity is not null;

        public void SetActivityData(ref DB_ActivityData activityData)
        {
            activityData.ValueString = this.SerializeData();
        }

        private string SerializeData() => JsonConvert.SerializeObject(this.LinkedStepReference);

        private void DeserializeData(string data) => this.LinkedStepReference = !string.IsNullOrEmpty(data) ? JsonConvert.DeserializeObject<LinkedStepReference>(data) : new LinkedStepReference();
    }
}
