/*
 * Builds a "Name=value" string from an object's properties through TypeDescriptor, recursing into
 * nested objects and lists. A level counter caps the depth, which also stops self-referencing
 * graphs. Any failure during the scan replaces the whole output with a fixed marker.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Briteria.Logger
{
    public class ReflectionHelper
    {
        public static string PrintProperties(object obj, int level = 1, bool noNull = true)
        {
            var result = "";

            if (obj == null)
                return result;
            try
            {
                // Decrementing first means the default level 1 becomes 0 here. Nested objects then
                // recurse at 0 and reach -1 inside, so their own children are neither expanded nor
                // listed: two property levels in all.
                level--;
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(obj))
                {
                    var name = property.Name;
                    var value = property.GetValue(obj);
                    var subResult = "";
                    var isKeyValue = false;
                    // With noNull, properties that are null or whose ToString is blank are left
                    // out entirely.
                    if (noNull && (value == null || string.IsNullOrWhiteSpace(value.ToString()))) continue;
                    if (value is IList)
                    {
                        if ((value as IList).Count == 0)
                            subResult = "{EMPTY}";
                        else
                        {
                            subResult = "{" + (value as IList).Count + "}{START-";
                            // Loops over indices 0 to min(3, Count-1), so a 10-item list prints
                            // "{10}{START-", items 0–3, "-END}". At level below 0 the items are
                            // skipped but the count markers remain.
                            for (var i = 0; i <= ((value as IList).Count > 3 ? 3 : (value as IList).Count - 1); i++)
                            {
                                if (level < 0) continue;
                                subResult += (value as IList)[i]?.ToString();
                                var part = PrintProperties((value as IList)[i], level, noNull);
                                if (!string.IsNullOrWhiteSpace(part))
                                    subResult = subResult + "=" + part;
                                subResult += ",";
                            }
                            subResult += "-END}";
                        }
                    }
                    else if (!(value is string) && !(value is DateTime) && value != null && level >= 0)
                    {
                        // Strings and DateTime are printed as plain values rather than having
                        // their own properties expanded.
                        subResult = PrintProperties(value, level, noNull);
                    }
                    var valueString = "" + (value?.ToString());
                    if (!string.IsNullOrWhiteSpace(subResult))
                        if (isKeyValue)
                            valueString = "[" + subResult + "]";
                        else
                            valueString = (value?.ToString()) + "[" + subResult + "]";

                    if (!string.IsNullOrWhiteSpace(result))
                        result += ", ";
                    result += $"{name}={valueString}";
                }
            }
            catch (Exception)
            {
                // Partial output collected before the exception is discarded.
                result = "[Unable to scan properties]";
            }
            return result;
        }
    }
}
