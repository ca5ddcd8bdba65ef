/*
 * Bundles a raw alarm record with its PlcAlarm definition and a ScheduledActivity for display.
 */
using rides.protocol;
using System;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class PlcAlarmRawForUI
    {
        public PlcAlarmRaw PlcAlarmRaw { get; set; }
        public PlcAlarm PlcAlarm { get; set; }
        public ScheduledActivity ScheduledActivity { get; set; }

        public PlcAlarmRawForUI()
        {
            this.PlcAlarmRaw = new PlcAlarmRaw();
            this.PlcAlarm = new PlcAlarm();
            this.ScheduledActivity = new ScheduledActivity();
        }

        /// <summary>
        /// Stores raw and alarm as passed, null included, while ScheduledActivity is always a fresh
        /// empty instance; the parameterless constructor creates all three.
        /// </summary>
        public PlcAlarmRawForUI(PlcAlarmRaw raw, PlcAlarm alarm)
        {
            this.PlcAlarmRaw = raw;
            this.PlcAlarm = alarm;
            this.ScheduledActivity = new ScheduledActivity();
        }
    }
}
