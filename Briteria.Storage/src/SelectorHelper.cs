using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Briteria.UIEntities.Entities;

namespace Briteria.Storage
{
    public static class SelectorHelper
    {
        // The value of each @parameter (in RegexUtils.GetParameterKeyDictionary order): @UserId is the user,
        // any other @Name is the activity's property Name.
        public static object[] GetSqlParameterValueList(Dictionary<int, string> parameters, ScheduledActivityEx activity, int userId)
        {
            // Values are emitted in ascending key order, so each array position follows the key
            // order of the parameters.
            return parameters.OrderBy(p => p.Key).Select(p =>
            {
                string name = p.Value.TrimStart('@');
                if (string.Equals(name, "UserId", StringComparison.OrdinalIgnoreCase))
                {
                    return userId;
                }
                // Property lookup ignores case. An unknown name or a null activity gives a null
                // value rather than an error.
                PropertyInfo prop = activity == null ? null : typeof(ScheduledActivityEx).GetProperty(name,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                return prop == null ? null : prop.GetValue(activity);
            }).ToArray();
        }
    }
}
