using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce un albero delle categories.
    /// </summary>
    [Serializable]
    public class CmdGetCategoryTree : CmdBase
    {
    }

    /// <summary>
    /// Reply to CmdGetCategoryTree. The tree is nested, with each CategoryNode holding its
    /// children, so reading every category takes a recursive walk rather than a flat pass.
    /// </summary>
    [Serializable]
    public class ResGetCategoryTree : ResBase
    {
        /// <summary>
        /// Albero delle categories sottoforma
        /// di nodi ognuno contenente i figli.
        /// </summary>
        public List<CategoryNode> Tree { get; set; }
    }

    /// <summary>
    /// Restituisce un albero delle categories specifique per un utente connesso.
    /// </summary>
    [Serializable]
    public class CmdGetCategoryTreeFilter : CmdBase
    {
        /// <summary>
        /// Nome dell'utente sotto forma di stringa
        /// </summary>
        public string user;
    }
}
