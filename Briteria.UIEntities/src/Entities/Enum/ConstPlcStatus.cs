/*
 * PLC states: NoInfo is -1, so Off is 0 and Warning 5.
 */
using System;
namespace Briteria.UIEntities.Entities.Enum
{
    [Serializable]
    public enum ConstPlcStatus
    {
        NoInfo=-1,
        Off,
        Connecting,
        ConnectedTestMode,
        Run,
        Alarm,
        Warning
    }
}
