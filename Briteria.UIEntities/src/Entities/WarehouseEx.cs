/*
 * Warehouse with id, description and a nullable last modify time.
 */
using System;

namespace Briteria.UIEntities.Entities
{
    public class WarehouseEx
    {
        public int WarehouseId { get; set; }
        public string Description { get; set; }
        public DateTime? LastModify { get; set; }

    }
}
