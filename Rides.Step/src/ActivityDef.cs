/*
 * Holds an activity model (code, revision, name, critical flag and step definitions) and checks it
 * with Validate. Validate returns the first problem it finds as a ModelException instead of
 * throwing it, and returns null when the model passes. The checks run in a fixed order: model
 * code, revision, a non-empty step list, duplicate step names, duplicate field names within a
 * step, then per-step and per-field rules. A caller therefore sees only one error at a time.
 * IsValidFileName backs the code check by rejecting any character the platform forbids in file or
 * path names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace rides.step.def
{
    [Serializable]
    public class ActivityDef
    {
        #region Costructors
        /// <summary>
        /// Rev starts at -1, so an instance whose revision is never set fails the revision check in
        /// Validate.
        /// </summary>
        public ActivityDef()
        {
            StepList = new List<StepDef>();
            Rev = -1;
        }
        #endregion // End Costructors - ActivityDef

        #region Methods
        public ModelException Validate()
        {
            //model code chedck
            if (string.IsNullOrWhiteSpace(Code) || !IsValidFileName(Code))
                return new ModelException(ModelException.ErrorCodes.invalidModelCode) { data=Code };
            //model rev check
            if (Rev < 0)
                return new ModelException(ModelException.ErrorCodes.invalidModelRev) { data=Rev };
            //step list check
            if (StepList == null || StepList.Count == 0)
                return new ModelException(ModelException.ErrorCodes.invalidStepList);
            //duplicated step name check
            var dupStepList = StepList.GroupBy(s => s.Name).FirstOrDefault(g => g.Count() > 1);
            // GroupBy uses default string equality, so names that differ only in case are not
            // duplicates. Two null step names group together and report dupStepName before the
            // per-step name check reaches them.
            if (dupStepList != null)
                return new ModelException(ModelException.ErrorCodes.dupStepName) { data = dupStepList.Key };
            //duplicated field name check
            var dupFieldList = StepList.Where(s => s.Fields != null).Select(s => s.Fields.GroupBy(fieldDef => fieldDef.Name).FirstOrDefault(g => g.Count() > 1)).FirstOrDefault(g => g != null);
            // Only the first step whose list repeats a name is reported. Steps with a null Fields
            // list are skipped here and rejected later with invalidFieldsList. The same field name
            // in two different steps is allowed.
            if (dupFieldList != null)
                return new ModelException(ModelException.ErrorCodes.dupFieldName) { data = dupFieldList.Key };
            //each step check
            foreach (StepDef stepDef in this.StepList)
            {
                //step name check
                if (string.IsNullOrWhiteSpace(stepDef.Name) || !Regex.IsMatch(stepDef.Name, @"^[a-zA-Z_][a-zA-Z0-9_]*$"))
                    return new ModelException(ModelException.ErrorCodes.invalidStepName){data=stepDef.Name};
                //fieds list check
                if (stepDef.Fields == null || stepDef.Fields.Count == 0)
                    return new ModelException(ModelException.ErrorCodes.invalidFieldsList);
                // each fieldDef check
                foreach (FieldDef fieldDef in stepDef.Fields)
                {
                    //field name check
                    if (string.IsNullOrWhiteSpace(fieldDef.Name) || !Regex.IsMatch(fieldDef.Name, @"^[a-zA-Z_][a-zA-Z0-9_]*$"))
                        return new ModelException(ModelException.ErrorCodes.invalidFieldName) { data = fieldDef.Name };
                    // Date and time formats are allowed only on DateTime fields; for example, a
                    // String field with Format DateOnly returns invalidFieldDateTimeFormat
                    // carrying the field name.
                    if (fieldDef.Format == FormatDef.DateAndTime || fieldDef.Format == FormatDef.DateOnly || fieldDef.Format == FormatDef.TimeOnly)
                    {
                        if (fieldDef.Type != TypeDef.DateTime)
                            return new ModelException(ModelException.ErrorCodes.invalidFieldDateTimeFormat) { data = fieldDef.Name };
                    }
                    if (fieldDef.Format == FormatDef.BoolBox || fieldDef.Format == FormatDef.BoolString)
                    {
                        if (fieldDef.Type != TypeDef.Boolean)
                            return new ModelException(ModelException.ErrorCodes.invalidFieldBooleanFormat) { data = fieldDef.Name };
                    }

                    if (fieldDef.ImageWidth != null || fieldDef.ImageHeight != null)
                    {
                        // Sizes are checked only on Image and ImageList fields, and a width or
                        // height set on any other type passes unchecked. Zero is accepted and only
                        // negative values fail. The data string joins both values, giving "-5/"
                        // for width -5 with a null height.
                        if (fieldDef.Type == TypeDef.Image || fieldDef.Type == TypeDef.ImageList)
                        {
                            if ((fieldDef.ImageWidth != null && fieldDef.ImageWidth < 0) || (fieldDef.ImageHeight != null && fieldDef.ImageHeight < 0))
                                return new ModelException(ModelException.ErrorCodes.invalidFieldImageSize) { data = fieldDef.ImageWidth.ToString() + "/" + fieldDef.ImageHeight.ToString() };
                        }
                    }
                }
            }
            // no execption
            return null;
        }
        /// <summary>
        /// Builds a regex character class from the platform's invalid file-name and path
        /// characters, escaped with Regex.Escape, and returns true when rawName contains none of
        /// them.
        /// </summary>
        private static bool IsValidFileName(string rawName)
        {
            //file name chars check
            string invalidFileNameChar = new String(Path.GetInvalidFileNameChars()) + new String(Path.GetInvalidPathChars());
            Regex containsABadCharacter = new Regex(string.Format("[{0}]", Regex.Escape(invalidFileNameChar)));
            return (!containsABadCharacter.IsMatch(rawName));
        }
        #endregion // End Methods - ActivityDef

        #region Properties
        public string Code { get; set; }
        public int Rev { get; set; }
        public string Name { get; set; }
        public bool CriticalMode { get; set; }
        public List<StepDef> StepList { get; set; }
        /// <summary>
        /// Produces a new sorted list on every read. OrderBy is stable, so steps with equal Order
        /// keep their StepList order; a null StepList throws here.
        /// </summary>
        public List<StepDef> OrderedStepDefList => StepList.OrderBy(s => s.Order).ToList();
        #endregion // End Properties - ActivityDef
    }
}
