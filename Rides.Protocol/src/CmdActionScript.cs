using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Command for an entity's action step. EntityType is a non-nullable enum, so it is always
    /// sent, and holds its default value when EntityId is null.
    /// </summary>
    [Serializable]
    public class CmdActionScript : CmdBase
    {
        /// <summary>
        /// Se valorizzato indica l'id dell'entità che ha agito
        /// </summary>
        public int? EntityId { get; set; }

        /// <summary>
        /// Se valorizzato indica il tipo di relativo all'entity
        /// </summary>
        public OperaEntityType EntityType { get; set; }

        /// <summary>
        /// Indica lo step di azione
        /// </summary>
        public ActivityDataScript ActionStep { get; set; }

        /// <summary>
        /// Indica elenco chiave/valore
        /// </summary>
        public List<ActivityDataScript> Data { get; set; }
       
    }
    /// <summary>
    /// Reply to CmdActionScript. Data uses the same ActivityDataScript type that the command sends.
    /// </summary>
    [Serializable]
    public class ResActionScript : ResBase
    {
        /// <summary>
        /// Indica se è necessario aggiornare il form
        /// </summary>
        public bool UpdateFieldsAfterAction{ get; set; }

        /// <summary>
        /// Indica elenco chiave/valore
        /// </summary>
        public List<ActivityDataScript> Data { get; set; }

        
    }
}
