using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteria.Storage {
    public static class Extensions {
        public static string FromDictionaryToJson(this Dictionary<string, int> dictionary) {
            var entries = dictionary.Select(kvp =>
                string.Format("\"{0}\":\"{1}\"", kvp.Key, kvp.Value.ToString()));
            return "{" + string.Join(",", entries) + "}";
        }
        public static Dictionary<string, int> FromJsonToDictionary(this string json) {

            return json.Replace("{", string.Empty).Replace("}", string.Empty).Replace("\"", string.Empty).Split(new[] { ',' }).
                ToDictionary(item => item.Split(new[] { ':' })[0], item => Convert.ToInt32(item.Split(new[] { ':' })[1]));
        }
    }
}
