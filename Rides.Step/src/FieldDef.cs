/*
 * Defines a field inside a step: its value type, display format, limits, optional choice pool and
 * image size, plus the format and situation enums. ActivityDef.Validate checks Format against Type
 * and checks the image size. The two computed properties tell how a pool-backed string field is
 * picked.
 */
using System;
using System.Collections.Generic;

namespace rides.step.def
{
    [Serializable]
    public enum FormatDef
    {
        Default,
        Custom,
        DateAndTime,
        DateOnly,
        TimeOnly,
        BoolBox,
        BoolString,
    }

    public enum ShowStepSituation
    {
        Definition,
        Execution,
    }
    
    [Serializable]
    public class FieldDef
    {
        #region Properties
        public string Name { get; set; }
        public string Description { get; set; }
        public string StepName { get; set; }
        public int Order { get; set; }
        public TypeDef Type { get; set; }
        public FormatDef Format { get; set; }
        public string CustomFormat { get; set; }
        public int Decimals { get; set; }
        public bool Required { get; set; }
        public int? MaxLength { get; set; }
        public double? Min { get; set; }
        public double? Max { get; set; }
        public List<String> PoolList { get; set; }
        public bool MultiSelect { get; set; }
        public bool ShownImage { get; set; }
        public int? ImageWidth { get; set; }
        public int? ImageHeight { get; set; }
        public bool AtDesignTime { get; set; }
        public bool AtExecTime { get; set; }
        /// <summary>
        /// True only when MultiSelect is set and PoolList has at least one entry. With a null or
        /// empty pool, neither this nor IsStringSingleRadioValue holds, whatever MultiSelect says.
        /// </summary>
        public bool IsStringListMultiValue
        {
            get { return MultiSelect && PoolList != null && PoolList.Count > 0; }
        }
        public bool IsStringSingleRadioValue
        {
            get { return !MultiSelect && PoolList !=null && PoolList.Count > 0; }
        }
        #endregion //End Properties - FieldDef
    }
}
