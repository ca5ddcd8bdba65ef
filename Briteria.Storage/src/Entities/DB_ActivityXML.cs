/*
 * Maps an ActivityXML row holding an XML text under a non-generated id.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ActivityXML")]
    public class DB_ActivityXML
    {
        [PrimaryKey]
        public int ActivityXMLId { get; set; }

        public string XMLfile { get; set; }

        /// <summary>
        /// The attribute only raises compiler warnings where the property is used.
        /// </summary>
        [Obsolete("Campo non usato e non aggiornato. Per accedere alla lista delle istanze di ogni StepList consultare la tabella StepList")]
        public string NewStepAdded { get; set; }
    }
}
