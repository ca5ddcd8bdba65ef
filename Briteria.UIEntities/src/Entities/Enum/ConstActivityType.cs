/*
 * Activity kinds numbered from 1: Maintenance is 1, TestNotDistructive 5.
 */
using System;
namespace Briteria.UIEntities.Entities.Enum
{
    [Serializable]
    public enum ConstActivityType
    {
        Maintenance=1,
        Alarm,
        Inspection,
        Straordinary,
        TestNotDistructive,

    }
}
