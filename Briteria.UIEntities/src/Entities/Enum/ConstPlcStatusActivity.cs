/*
 * Activity kinds for a PLC state, valued explicitly 0 to 2.
 */
using System;
namespace Briteria.UIEntities.Entities.Enum
{
    [Serializable]
    public enum ConstPlcStatusActivity
    {
        Null = 0,
        AlarmActivity = 1,
        ScheduledActivity = 2,
    }
}
