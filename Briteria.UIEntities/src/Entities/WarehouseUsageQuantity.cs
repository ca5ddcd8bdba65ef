/*
 * A warehouse id and description with a double quantity, without a tool id.
 */
namespace Briteria.UIEntities.Entities
{
    public class WarehouseUsageQuantity
    {
        public int WarehouseId { get; set; }
        public string WarehouseDescription { get; set; }
        public double Quantity { get; set; }
    }
}
