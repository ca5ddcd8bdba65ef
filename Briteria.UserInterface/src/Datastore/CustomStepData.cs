/*
 * Central set of string keys used to pass custom step data between screens; they are static
 * readonly, not const, so they cannot appear in switch case labels or attribute arguments.
 */
namespace Briteria.UserInterface.Datastore
{
    public class CustomStepData
    {
        /// <summary>
        /// This key and the next are the only entries of DefaultSteps.
        /// </summary>
        public static readonly string KeyStepTitle = "StepTitle";
        public static readonly string KeyFinalStepState = "FinalStepState";
        // intent extras and tags of the custom step screen
        public static readonly string KeyCustomStepDetailsPath = "CustomStepDetailsPath";
        public static readonly string KeyPreviousPage = "PreviousPage";
        public static readonly string KeyReturnedPage = "ReturnedPage";
        public static readonly string KeyCustomStep = "CustomStep";
        public static readonly string KeyActivityStepName = "ActivityStepName";
        public static readonly string KeyActivityCustomStepIndex = "ActivityCustomStepIndex";
        public static readonly string KeyActivityStepTitle = "ActivityStepTitle";
        public static readonly string KeyActivityPictureRequired = "ActivityPictureRequired";
        public static readonly string KeySchedActivityId = "SchedActivityId";
        public static readonly string KeyLocalScheduledActivityId = "LocalScheduledActivityId";
        public static readonly string KeyUser = "User";
        public static readonly string KeyNewStep = "NewStep";
        public static readonly string KeyForceReadOnly = "ForceReadOnly";
        public static readonly string KeyIsLinkedStep = "IsLinkedStep";
        public static readonly string KeyStepPosition = "StepPosition";
        /// <summary>
        /// Only this value is lower case; the value string, not the field name, is what is written
        /// and looked up, so changing it separates writers from readers that still use the old
        /// text.
        /// </summary>
        public static readonly string KeyImg = "img";
        public static readonly string KeyTranslation = "Translation";
        public static readonly string KeyLeftToRight = "LeftToRight";
        public static readonly string KeyHasChildReferenceWithModification = "HasChildReferenceWithModification";
        public static readonly string KeyStepRenamed = "StepRenamed";
        public static readonly string KeyCustomStep_ParentControlId = "CustomStep_ParentControlId";
        public static readonly string KeyCustomStep_ChildReference = "CustomStep_ChildReference";
        public static readonly string KeyStepListId = "StepListId";
        public static readonly string KeyListActivityDataId = "ListActivityDataId";
        public static readonly string KeyFieldLinkManager = "FieldLinkManager";

        /// <summary>
        /// Static field initializers run in text order, so the two fields it reads must stay
        /// declared above this array or it would hold nulls.
        /// </summary>
        public static readonly string[] DefaultSteps = new[] { KeyStepTitle, KeyFinalStepState };
    }
}
