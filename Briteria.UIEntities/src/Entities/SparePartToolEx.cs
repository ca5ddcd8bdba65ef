using System;
using System.Collections.Generic;
using System.Linq;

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
        /// <summary>
        /// A missing usage record counts as zero used.
        /// </summary>
        public double UsedQuantity => WarehouseUsageQuantity?.Quantity ?? 0;
        /// <summary>
        /// Formatting uses the current culture, so the decimal separator may be a comma.
        /// </summary>
        public string UsedQuantityStr => UsedQuantity.ToString("0.00");
        /// <summary>
        /// An empty list gives "0.00"; a null WarehouseStock throws.
        /// </summary>
        public string StockStr => WarehouseStock.Sum(w => w.Quantity).ToString("0.00");
        /// <summary>
        /// Empty or non-numeric text gives 0; for example "12" gives 12 and "12a" gives 0.
        /// </summary>
        public int SPNumInTab_Value => int.TryParse(SP_NumInTab, out var value) ? value : 0;
    }
}
