/*
 * Records how much of one tool a participation used, as a double so fractional amounts fit. It has
 * an optional warehouse and both server and local ids.
 */
namespace Briteria.UIEntities.Entities
{
    public class ActivityPartecipationUsagesEx
    {
        public int ActivityPartecipationUsageId { get; set; }
        public int? LocalActivityPartecipationUsageId { get; set; }
        public int? Id { get; set; }
        public int ActivityPartecipationId { get; set; }
        public int ToolId { get; set; }
        public int? WarehouseId { get; set; }
        public double UsedQty { get; set; }

        public int? LocalActivityPartecipationId { get; set; }
    }
}
