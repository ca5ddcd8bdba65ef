using System;
namespace Briteria.UIEntities.Enums
{
    // Was ConstActivityType: the values are the server's ActivityTypeId.
    [Serializable]
    public enum ActivityType
    {
        Undefined = 0,
        Maintenance = 1,
        /// <summary>
        /// The values after Maintenance follow on implicitly, so Alarm is 2 and Generic is 8.
        /// </summary>
        Alarm,
        Inspection,
        Straordinary,
        TestNotDistructive,
        CheckAndMaintenance,
        Assistance,
        Generic,
    }
}
