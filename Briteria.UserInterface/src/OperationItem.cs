/*
 * Plain data holder pairing an operation type with a description and integer resource identifier;
 * it has no behavior.
 */
namespace Briteria.UserInterface
{
    public class OperationItem
    {
        public OperationEnum OperationType { get; set; }
        public string Description { get; set; }
        public int ResourceId { get; set; }
    }
}
