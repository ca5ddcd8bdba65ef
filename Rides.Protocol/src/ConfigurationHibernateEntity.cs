/*
 * Defines serializable types for a PLC's configuration and for raw alarm and parameter readings.
 * Plc holds its alarms, parameter statuses and slaves as lists, which are null until assigned
 * because its constructor sets nothing. The raw reading types refer to alarms, parameters and
 * scheduled activities only through ids.
 */
using System;
using System.Collections.Generic;

namespace rides.protocol
{
    [Serializable]
    public class Plc
    {
        public Plc()
        {
        }

        public int PlcId { get; set; }                                                  // Attribute
        /// <summary>
        /// IPAddress and Port are both strings, so no address or port format is checked here.
        /// Enabled is a nullable bool with three states, while Connected is a plain bool.
        /// </summary>
        public string IPAddress { get; set; }                                           // Attribute
        public string Port { get; set; }                                                // Attribute
        public string Description { get; set; }                                         // Attribute
        public bool? Enabled { get; set; }                                              // Attribute
        public DateTime? TimeStamp { get; set; }                                        // Attribute

        public bool Connected { get; set; }                                             // Attribute
        public virtual List<PlcAlarm> PlcAlarm { get; set; }                            // (Plc indexer: PlcId)
        public virtual List<PlcParameterStatus> PlcParameterStatus { get; set; }        // (Plc indexer: PlcId)
        public virtual List<PlcSlave> PlcSlave { get; set; }                            // (Plc indexer: PlcId)
    }

    [Serializable]
    public class PlcAlarmRaw
    {
        public PlcAlarmRaw()
        {
        }

        /// <summary>
        /// The raw id is a string, unlike PlcAlarmId, which is the int link to a PlcAlarm.
        /// </summary>
        public string PlcAlarmRawId { get; set; }               // Attribute
        public DateTime ReadingDate { get; set; }               // Attribute
        public int PlcAlarmId { get; set; }                     // Attribute
        public int? ScheduledActivityId { get; set; }           // Attribute
        public bool State { get; set; }                         // Attribute
    }

    [Serializable]
    public class PlcParameterStatusRaw
    {
        public PlcParameterStatusRaw()
        {
        }

        public string PlcParameterStatusRawId { get; set; }     // Attribute
        public DateTime ReadingDate { get; set; }               // Attribute
        /// <summary>
        /// Value, TimeValue and StringValue are separate nullable slots, so a single reading may
        /// fill any of them.
        /// </summary>
        public double? Value { get; set; }                      // Attribute
        public int PlcParameterId { get; set; }                 // Attribute

        public DateTime? TimeValue { get; set; }                // Attribute
        public string StringValue { get; set; }                 // Attribute
        public int? ScheduledActivityId { get; set; }           // Attribute
    }

}
