using System.Collections.Generic;
using System;

namespace rides.protocol
{
    /// <summary>
    /// Comando per commit FilterCode
    /// </summary>
    [Serializable]
    public class CmdCommitEntityFilterCode : CmdBase
    {
        /// <summary>
        /// Indica l'elenco delle FilterCode
        /// </summary>      
        public List<EntityFilterCode> Data { get; set; }
    }
    /// <summary>
    /// The reply adds no members to those inherited from ResBase.
    /// </summary>
    [Serializable]
    public class ResCommitEntityFilterCode : ResBase
    {


    }
}
