namespace Briteria.Storage.VirtualEntities
{
    /// <summary>
    /// Struttura per la gestione dei ricambi direttamente prelevati (est da veritava SparePart_Tool e ActivityPart_Usage)
    /// </summary>
    public class FlatSparePartToolUsages
    {
        public string SP_TabRef { get; set; }
        public int ToolId { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Nullable: rows present before WarehouseId was added hold NULL there.
        /// </summary>
        public int? WarehouseId { get; set; }
        public double UsedQty { get; set; }
    }
}
