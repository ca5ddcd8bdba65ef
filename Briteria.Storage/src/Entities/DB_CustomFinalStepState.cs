/*
 * Maps a CustomFinalStepState row: a final step state option with description, order index,
 * numeric state, display colour and whether a remark is mandatory.
 */
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("CustomFinalStepState")]
    public class DB_CustomFinalStepState
    {
        [PrimaryKey]
        public int CustomFinalStepStateId { get; set; }
        public string Description { get; set; }
        public int Index { get; set; }
        public int State { get; set; }
        public bool RemarkIsMandatory { get; set; }
        public string Color { get; set; }
    }
}
