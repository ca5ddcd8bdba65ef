/*
 * Serializable parameter type: an id, a bit count and a data type string.
 */
using System;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class ParameterType
    {
        public int ParameterTypeId { get; set; }
        public int NumberOfBit { get; set; }
        public string DataType { get; set; }
    }
}
