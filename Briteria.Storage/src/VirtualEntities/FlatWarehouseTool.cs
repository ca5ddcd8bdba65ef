/*
 * Plain data holder pairing a warehouse id and description with a tool id and fractional quantity.
 */
using System;

namespace Briteria.Storage.VirtualEntities
{
    public class FlatWarehouseTool
    {
        public int WarehouseId { get; set; }
        public String Description { get; set; }
        public int ToolId { get; set; }
        public double Quantity { get; set; }
    }
}
