using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ActivityQueryLinkedTo")]
    public class DB_ActivityQueryLinkedTo
    {
        /// <summary>
        /// The key is assigned by the caller, not generated by SQLite.
        /// </summary>
        [PrimaryKey]
        public int ActivityQueryLinkedToId { get; set; }
        public string QueryReference { get; set; }
        public string Query { get; set; }
        public string Columns { get; set; }
        public string OutputFormat { get; set; }
    }
}
