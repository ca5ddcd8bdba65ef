using System;
using System.Collections.Generic;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class SparePartToolEx
    {
        public SparePartToolEx()
        {
            WarehouseStock = new List<WarehouseStockEx>();
        }

        public int ToolId { get; set; }
        public string SP_ProductCode { get; set; }
        public string SP_NumInTab { get; set; }
        public string ToolDescription { get; set; }
        public string Um { get; set; }
        public List<WarehouseStockEx> WarehouseStock { get; set; }
        public WarehouseUsageQuantity WarehouseUsageQuantity { get; set; }
    }
}
