/*
 * Pairs a raw parameter status with its display settings.
 */
using rides.protocol;
using System;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class PlcParameterStatusRawForUI
    {
        /// <summary>
        /// Stores both arguments as passed, null included. The parameterless constructor instead
        /// creates an empty instance of each, so neither property starts null.
        /// </summary>
        public PlcParameterStatusRawForUI(PlcParameterStatusRaw raw, PlcParameterStatusForUI ui)
        {
            this.PlcParameterStatusRaw = raw;
            this.PlcParameterStatusForUI = ui;
        }
        public PlcParameterStatusRawForUI()
        {
            this.PlcParameterStatusRaw = new PlcParameterStatusRaw();
            this.PlcParameterStatusForUI = new PlcParameterStatusForUI();
        }

        public PlcParameterStatusRaw PlcParameterStatusRaw { get; set; }

        public PlcParameterStatusForUI PlcParameterStatusForUI { get; set; }
    }
}
