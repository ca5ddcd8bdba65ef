using SQLite;

namespace Briteria.Storage.Repositories
{
    // This class is needed because for automatic binding to table the name of the property must match the name of the column.
    public class AttachmentIdSupport
    {
        /// <summary>
        /// Renaming this property breaks its binding to the AttachmentId column.
        /// </summary>
        public int AttachmentId { get; set; }
    }
}
