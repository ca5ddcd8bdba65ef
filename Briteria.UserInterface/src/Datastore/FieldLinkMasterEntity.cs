/*
 * Link fields between steps, stored as JSON in an activity data row's ValueString. The master
 * entity keeps a list of LinkedStepReference items, each a link Guid plus step name and index;
 * StepDef and StepTitle are runtime-only and dropped on save. LinkedStepReferenceWrapper copies a
 * reference including its title, so the title survives the wrapper's own serialization, and hands
 * back fresh LinkedStepReference objects.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using Briteria.Storage.Entities;


namespace Briteria.UserInterface.Datastore
{
    [System.Serializable]
    public class LinkedStepReference : Java.Lang.Object
    {
        [JsonProperty]
        public System.Guid LinkReference { get; set; }

        [JsonProperty]
        public string StepName { get; set; }

        [JsonProperty]
        public int StepIndex { get; set; }

        [JsonIgnore]
        public rides.step.def.StepDef StepDef { get; set; }

        [JsonIgnore]
        public string StepTitle { get; set; }

        /// <summary>
        /// Shows StepTitle, which is null after deserialization until it is set again.
        /// </summary>
        public override string ToString() => this.StepTitle;

        [JsonIgnore]
        public bool IsEmpty => string.IsNullOrEmpty(this.StepName);
    }

    public class LinkedStepReferenceWrapper : Java.Lang.Object
    {
        public LinkedStepReferenceWrapper()
        {

        }

        public LinkedStepReferenceWrapper(LinkedStepReference lsr)
        {
            this.LinkedStepReference = lsr;
        }

        [JsonProperty]
        public System.Guid LinkReference { get; set; }

        [JsonProperty]
        public string StepName { get; set; }

        [JsonProperty]
        public int StepIndex { get; set; }

        [JsonProperty]
        public string StepTitle { get; set; }

        [JsonIgnore]
        public LinkedStepReference LinkedStepReference
        {
            get
            {
                // A new object is built on every read, so changes to it do not reach the wrapper,
                // and StepDef is never carried over.
                LinkedStepReference lsr = new LinkedStepReference()
                {
                    LinkReference = this.LinkReference,
                    StepIndex = this.StepIndex,
                    StepName = this.StepName,
                    StepTitle = this.StepTitle
                };

                return lsr;
            }

            private set
            {
                // Reached only through the constructor that takes a reference.
                this.LinkReference = value.LinkReference;
                this.StepName = value.StepName;
                this.StepIndex = value.StepIndex;
                this.StepTitle = value.StepTitle;
            }
        }
    }

    public class FieldLinkMasterEntity : Java.Lang.Object
    {
        public List<LinkedStepReference> LinkedSteps { get; private set; }

        /// <summary>
        /// Serializes the list anew on each read.
        /// </summary>
        public string LinkedStepsToString => this.SerializeData();

        public static void FillDataAsEmpty(ref DB_ActivityData activityData)
        {
            activityData.ValueString = null;
        }
        public FieldLinkMasterEntity() => LinkedSteps = new List<LinkedStepReference>();

        /// <summary>
        /// actData must not be null, as its ValueString is read directly; empty text gives an empty
        /// list.
        /// </summary>
        public FieldLinkMasterEntity(DB_ActivityData actData) : this() => DeserializeData(actData.ValueString);

        /// <summary>
        /// Copies the list but not its items, so both entities share the same LinkedStepReference
        /// objects; a null source gives an empty list.
        /// </summary>
        public FieldLinkMasterEntity(FieldLinkMasterEntity entity) : this() => LinkedSteps.AddRange(entity?.LinkedSteps ?? new List<LinkedStepReference>());

        // the custom step keeps a modified link control as its entity: it counts as modified
        public static implicit operator bool(FieldLinkMasterEntity entity) => entity is not null;

        public void SetActivityData(ref DB_ActivityData activityData) => activityData.ValueString = this.LinkedStepsToString;

        private string SerializeData() => JsonConvert.SerializeObject(LinkedSteps);

        private void DeserializeData(string data) => LinkedSteps = !string.IsNullOrEmpty(data) ? JsonConvert.DeserializeObject<List<LinkedStepReference>>(data) : new List<LinkedStepReference>();
    }
}
