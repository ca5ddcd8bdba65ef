namespace Briteria.UserInterface.Datastore
{
    public class CustomStepData
    {
        public static readonly string KeyStepTitle = "StepTitle";
        public static readonly string KeyFinalStepState = "FinalStepState";

        public static readonly string[] DefaultSteps = new[] { KeyStepTitle, KeyFinalStepState };
    }
}
