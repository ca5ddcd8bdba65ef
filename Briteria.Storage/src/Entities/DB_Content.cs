/*
 * Maps a Content lookup row: a fixed content id and its description.
 */
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Content")]
    public class DB_Content
    {
        [PrimaryKey]
        public int ContentId { get; set; }

        public string Description { get; set; }
    }
}
