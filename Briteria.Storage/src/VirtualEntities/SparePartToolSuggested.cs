/*
 * Plain data holder pairing an SP_TabRef and a tool id with a quantity.
 */
namespace Briteria.Storage.VirtualEntities
{
    public class SparePartToolSuggested
    {
        public string SP_TabRef { get; set; }
        public int ToolId { get; set; }
        public double QtyToUse { get; set; }
    }
}
