/*
 * Request with no fields beyond the inherited session token, answered by a list of
 * ActivityQueryLinkedTo entries.
 */
using System;
using System.Collections.Generic;

namespace rides.protocol
{
    [Serializable]
    public class CmdGetActivityQueryLinkTo : CmdBase
    {
    }

    [Serializable]
    public class ResGetActivityQueryLinkTo : ResBase
    {
        public List<ActivityQueryLinkedTo> ActivityQueryLinkedToList { get; set; }
    }
}
