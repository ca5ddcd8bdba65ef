/*
 * Serializable view of a parameter status: unit, a ScaleFactor kept as a string, name and
 * description. It also holds nullable min and max thresholds, a non-nullable current threshold,
 * its interval and an IncrementalThreshold flag.
 */
using System;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class PlcParameterStatusForUI
    {
        public int PlcParameterStatusId { get; set; }
        public string MeasureUnit { get; set; }
        public string ScaleFactor { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public float? ThresholdMin { get; set; }
        public float? ThresholdMax { get; set; }
        public float CurrentThreshold { get; set; }
        public float ThresholdInterval { get; set; }
        public bool IncrementalThreshold { get; set; }
    }
}
