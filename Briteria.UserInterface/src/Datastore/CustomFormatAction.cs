/*
 * JSON model of an action with lower-case keys; both flags default to false when missing, and
 * ToString shows Description, falling back to Action only when Description is null.
 */
using Newtonsoft.Json;

namespace Briteria.UserInterface.Datastore
{
    [System.Serializable]
    public class CustomFormatAction
    {
        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("updateFieldsAfterAction")]
        public bool UpdateFieldsAfterAction { get; set; } = false;

        [JsonProperty("runAsync")]
        public bool RunAsync { get; set; } = false;

        public override string ToString()
        {
            return this.Description ?? this.Action;
        }
    }
}
