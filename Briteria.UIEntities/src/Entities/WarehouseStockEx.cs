/*
 * Stock quantity of one tool in one warehouse, as a double.
 */
namespace Briteria.UIEntities.Entities
{
    public class WarehouseStockEx
    {
        public int WarehouseId { get; set; }
        public string WarehouseDescription { get; set; }
        public int ToolId { get; set; }
        public double Quantity { get; set; }
    }
}
