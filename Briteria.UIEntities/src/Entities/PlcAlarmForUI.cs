/*
 * Serializable alarm entry for display: ids, alarm word and bit as strings, short and long
 * descriptions, and an Enabled flag. It also references its PlcForUI and its ScheduledActivity.
 */
using rides.protocol;
using System;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class PlcAlarmForUI
    {
        public int PlcAlarmId { get; set; }
        public int AlarmId { get; set; }
        public string AlarmWord { get; set; }
        public string AlarmBit { get; set; }
        public string AlarmShortDescr { get; set; }
        public string AlarmLongDesc { get; set; }
        public bool Enabled { get; set; }
        public PlcForUI Plc_PlcId { get; set; }
        public ScheduledActivity Activity_ActivityId { get; set; }
    }
}
