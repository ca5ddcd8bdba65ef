/*
 * Stores one action button's state as JSON in the ValueString column of an activity data row: the
 * row constructor deserializes it, SetActivityData writes it back, and FillDataAsEmpty clears it.
 * ActionButtonEntity carries name, result, start and completion times and running and error flags;
 * its computed IsCompleted and IsEmpty are excluded from the JSON.
 */
using Newtonsoft.Json;

using Briteria.Storage.Entities;

namespace Briteria.UserInterface.Datastore
{
    public class FieldActionButtonEntity : Java.Lang.Object
    {
        public static void FillDataAsEmpty(ref DB_ActivityData activityData)
        {
            activityData.ValueString = null;
        }

        public ActionButtonEntity ActionButtonEntity { get; set; }

        public FieldActionButtonEntity()
        {
        }

        /// <summary>
        /// A null row leaves ActionButtonEntity null; an empty or null ValueString yields a new
        /// blank entity instead.
        /// </summary>
        public FieldActionButtonEntity(DB_ActivityData actData)
        {
            if (actData == null) return;
            DeserializeData(actData.ValueString);
        }

        public void SetActivityData(ref DB_ActivityData activityData)
        {
            activityData.ValueString = this.SerializeData();
        }

        /// <summary>
        /// Newtonsoft writes a null entity as the text "null".
        /// </summary>
        private string SerializeData() => JsonConvert.SerializeObject(this.ActionButtonEntity);

        private void DeserializeData(string data) => this.ActionButtonEntity = !string.IsNullOrEmpty(data) ? JsonConvert.DeserializeObject<ActionButtonEntity>(data) : new ActionButtonEntity();
    }

    [System.Serializable]
    public class ActionButtonEntity
    {
        public string ActionName { get; set; }

        public string Result { get; set; }

        public System.DateTime? LastActionStartTime { get; set; }

        public System.DateTime? LastActionCompletedTime { get; set; }

        /// <summary>
        /// Indica se l'unitActivity è in corso di esecuzione, ovvero nella fase
        /// intermedia tra APPLY E SYNCH
        /// </summary>
        public bool Running { get; set; }

        public bool IsError { get; set; }

        [JsonIgnore]
        public bool IsCompleted
        {
            get
            {
                // Completed only when both times exist and completion is strictly later; equal
                // times, e.g. both set at the same tick, count as not completed.
                if (!this.LastActionStartTime.HasValue) return false;

                if (!this.LastActionCompletedTime.HasValue) return false;

                return this.LastActionCompletedTime > this.LastActionStartTime;
            }
        }

        public override string ToString() => this.ActionName;

        [JsonIgnore]
        public bool IsEmpty => string.IsNullOrEmpty(this.ActionName);
    }
}
