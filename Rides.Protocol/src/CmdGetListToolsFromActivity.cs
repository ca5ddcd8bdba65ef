/*
 * Obsolete request taking a nullable activity id, answered by a list of integer ids in a property
 * named ToolId.
 */
using System;
using System.Collections.Generic;

namespace rides.protocol
{
    [Serializable]
    [Obsolete]
    public class CmdGetListToolsByActivityId : CmdBase
    {
        /// <summary>
        /// Id della Activity
        /// </summary>
        public int? ActivityId { get; set; }
    }

    [Serializable]
    [Obsolete]
    public class ResGetListToolsByActivityId : ResBase
    {
        /// <summary>
        /// Lista ToolsId
        /// </summary>
        public List<int> ToolId { get; set; }

    }
}
