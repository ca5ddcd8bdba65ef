/*
 * Declares the value types a field can hold and whether a step is single or a list. It also
 * declares StepDef, the named, ordered container of field definitions that ActivityDef holds in
 * its step list.
 */
using System;
using System.Collections.Generic;

namespace rides.step.def
{
    [Serializable]
    public enum TypeDef
    {
        Int32,
        Double,
        String,
        Image,
        Boolean,
        DateTime,
        File,
        ImageList,
        FileList,
        AssetReference,
        TableReference,
        HyperLinkMaster,
        HyperLinkSlave,
        NotConformityLink,
        // field kinds the custom step screen (010 CustomStep) handles
        Pdf,
        QuestionableFlag,
        ActionButton,
        ListOfActions,
        SingleSource,
        MandatorySingleSource,
        DbReferenceList,
        Parent
    }
    
    [Serializable]
    public enum StepType
    {
        Single,
        List
    }
    
    [Serializable]
    public class StepDef
    {
        #region Construct
        /// <summary>
        /// Fields starts empty rather than null. Validate still rejects both an empty list and a
        /// null assigned later, with invalidFieldsList.
        /// </summary>
        public StepDef()
        {
            Fields = new List<FieldDef>();
        }
        #endregion //End Construct - StepDef

        #region Properties
        public StepType StepType { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// ActivityDef.OrderedStepDefList sorts steps by this value, and Validate does not require
        /// it to be unique.
        /// </summary>
        public int Order { get; set; }
        public int Level { get; set; }
        public List<FieldDef> Fields { get; set; }

        #endregion //End Properties - StepDef
    }
}
