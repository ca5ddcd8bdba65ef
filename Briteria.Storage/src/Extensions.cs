/*
 * Converts between string-to-int dictionaries and a flat JSON-like text, and copies activity data
 * into new SQLite row objects. The dictionary writer and reader work as a pair. Values are written
 * quoted and read back by stripping braces and quotes, then splitting on commas and colons. Keys
 * must therefore not contain commas, colons, quotes or braces.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteria.Storage {
    public static class Extensions {
        /// <summary>
        /// Each value is written as a quoted string: entries a→1 and b→22 give {"a":"1","b":"22"},
        /// and an empty dictionary gives {}.
        /// </summary>
        public static string FromDictionaryToJson(this Dictionary<string, int> dictionary) {
            var entries = dictionary.Select(kvp =>
                string.Format("\"{0}\":\"{1}\"", kvp.Key, kvp.Value.ToString()));
            return "{" + string.Join(",", entries) + "}";
        }
        public static Dictionary<string, int> FromJsonToDictionary(this string json) {

            // Trace: {"a":"1","b":"22"} strips to a:1,b:22, splits into a:1 and b:22, and each
            // piece gives the text before the colon as key and the number after it as value. Empty
            // pieces are dropped, so {} yields an empty dictionary. A repeated key or a
            // non-numeric value throws.
            return json.Replace("{", string.Empty).Replace("}", string.Empty).Replace("\"", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).
                ToDictionary(item => item.Split(new[] { ':' })[0], item => Convert.ToInt32(item.Split(new[] { ':' })[1]));
        }

        // A new DB row with the values of the given one (same ActivityDataId).
        public static Entities.DB_ActivityData PopulateFromDBEntity(this Entities.DB_ActivityData ad) {
            // Field-by-field copy into a new object; changing the copy leaves the source object
            // untouched, though both carry the same ActivityDataId.
            return new Entities.DB_ActivityData {
                ActivityDataId = ad.ActivityDataId, StepName = ad.StepName, StepTaskExecDate = ad.StepTaskExecDate, StepIndex = ad.StepIndex,
                ValueInt32 = ad.ValueInt32, ValueFloat = ad.ValueFloat, ValueString = ad.ValueString, ValueBool = ad.ValueBool,
                ValueDateTime = ad.ValueDateTime, FieldName = ad.FieldName, ScheduledActivityId = ad.ScheduledActivityId,
                ControlId = ad.ControlId, IsMultiValue = ad.IsMultiValue, ValueReferenceTable = ad.ValueReferenceTable,
                Dirty = ad.Dirty, Version = ad.Version, LastModify = ad.LastModify, AttachmentId = ad.AttachmentId
            };
        }
        // The DB row of a server's ActivityData (as InsertOrUpdateActivityDataFromServer maps it).
        public static Entities.DB_ActivityData PopulateFromDBEntity(this rides.protocol.ActivityData ad) {
            // ActivityDataId, ScheduledActivityId, ControlId and Dirty stay at their defaults,
            // StepTaskExecUtcDate feeds StepTaskExecDate, and ValueFloat is cast to float?.
            return new Entities.DB_ActivityData {
                StepName = ad.StepName, StepTaskExecDate = ad.StepTaskExecUtcDate, StepIndex = ad.StepIndex,
                ValueInt32 = ad.ValueInt32, ValueFloat = (float?)ad.ValueFloat, ValueString = ad.ValueString, ValueBool = ad.ValueBool,
                ValueDateTime = ad.ValueDateTime, FieldName = ad.FieldName, IsMultiValue = ad.IsMultiValue,
                ValueReferenceTable = ad.ValueReferenceTable, Version = ad.Version, LastModify = ad.LastModify, AttachmentId = ad.AttachmentId
            };
        }
    }
}
