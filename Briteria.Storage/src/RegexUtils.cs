using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Briteria.Storage
{
    public static class RegexUtils
    {
        /// <summary>
        /// Helper class for querying/updating database records by parameter name. 
        /// Parameters are prefixed by @ sign (@myParameter1)
        /// helper class identifies parameters inside a sql query using regular expression and puts inside a List of items
        /// then name of parameters in the database query shall be replaced by "?"
        /// database tamplates strings are managed as format string the use of ReplaceDataInPattern function
        /// should limit the possibility of sql injection
        /// </summary>
        /// <returns>The parameter key list.</returns>
        /// <param name="s">S.</param>
        public static List<string> GetParameterKeyList (string s)
        {
            List<string> Result = new List<string>();
            

            var regEx = "[@][a-zA-Z][a-zA-Z0-9]*";

            foreach (Match m in Regex.Matches(s, regEx))
            {
                var key = m.ToString();
                if(!Result.Contains(key))
                    Result.Add(key);
            }
           
            return Result;
        }

        /// <summary>
        /// Helper class for querying/updating database records by parameter name. 
        /// Parameters are prefixed by @ sign (@myParameter1)
        /// helper class identifies parameters inside a sql query using regular expression and puts inside a List of items
        /// then name of parameters in the database query shall be replaced by "?"
        /// database templates strings are managed as format string the use of ReplaceDataInPattern function
        /// should limit the possibility of sql injection
        /// </summary>
        /// <returns>The parameter key list.</returns>
        /// <param name="s">S.</param>
        public static Dictionary<int, string> GetParameterKeyDictionary (string s)
        {
            Dictionary<int, string> Result = new Dictionary<int, string>();


            var regEx = "[@][a-zA-Z][a-zA-Z0-9]*";
            int i = 0;

            foreach (Match m in Regex.Matches(s, regEx))
            {
                var key = m.ToString();
                    Result.Add(i++, key);
            }

            return Result;
        }

        /// <summary>
        /// Replaces the data list in pattern string.
        /// </summary>
        /// <returns>The data in pattern.</returns>
        /// <param name="data">dynamic param.</param>
        /// <param name="s">S.</param>
        public static string ReplaceDataInPattern(object[] data, string s)
        {

            var res = Regex.Replace(s, "{[0-9]*}", match => {
                var idx = Convert.ToInt32(match.ToString().Replace("{", "").Replace("}", ""));
                if (idx >= data.Length)
                    return string.Empty ;

                if (data[idx] == null)
                    return string.Empty;
                
                return data[idx].ToString();
            });

            return res;
        }
    }
}
