using System.Collections.Generic;

namespace Briteria.Storage
{
    // Builds "Field = ?" (or "Field IS NULL") conditions and collects the non-null values as the query's parameters.
    public class SqlParamBuilder
    {
        private readonly List<object> _params = new List<object>();

        public object[] NotNullParams
        {
            get { return _params.ToArray(); }
        }

        public string SqlQueryEqualField(object value, string fieldName)
        {
            // A null value adds no parameter, which keeps NotNullParams aligned one-to-one with
            // the "?" placeholders in call order.
            if (value == null)
            {
                return fieldName + " IS NULL";
            }
            _params.Add(value);
            return fieldName + " = ?";
        }
    }
}
