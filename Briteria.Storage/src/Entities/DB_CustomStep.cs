/*
 * Maps a CustomStep row whose only value is the CustomStepsEnabled flag.
 */
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("CustomStep")]
    public class DB_CustomStep
    {
        [PrimaryKey]
        public int Id { get; set; }

        public bool CustomStepsEnabled { get; set; }
    }
}
