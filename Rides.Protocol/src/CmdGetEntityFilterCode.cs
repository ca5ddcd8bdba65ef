using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Comando per avere lista FilterCode
    /// </summary>
    [Serializable]
    public class CmdGetEntityFilterCode : CmdBase
    {
        /// <summary>
        /// Indica l'ultima data di aggiornamento
        /// </summary>
        public DateTime LastModify { get; set; }
        
        /// <summary>
        /// Indica il tipo di entità
        /// </summary>
        public int EntityType { get; set; }

        /// <summary>
        /// Indica l'ultimo EntityId della richiesta precedente 
        /// non usato solo x statistica per capire se la ricerca sta
        /// avendo senso.
        /// </summary>
        public int LastEntityId { get; set; }
    }
    /// <summary>
    /// Reply to CmdGetEntityFilterCode. It uses the same EntityFilterCode type that
    /// CmdCommitEntityFilterCode carries. The command's EntityType is a plain int, unlike the
    /// OperaEntityType enum in CmdActionScript.
    /// </summary>
    [Serializable]
    public class ResGetEntityFilterCode : ResBase
    {
        /// <summary>
        /// Indica l'elenco delle FilterCode
        /// </summary> 
        public List <EntityFilterCode> Data { get; set; }
    }
}
