/*
 * Urgency levels numbered from 1, so Low is 1 and High 3.
 */
using System;
namespace Briteria.UIEntities.Entities.Enum
{
    [Serializable]
    public enum ConstActivityUrgency
    {
        Low=1,
        Medium,
        High,
    }
}
