/*
 * Request and response pair with no members beyond their base classes.
 */
using System;

namespace rides.protocol
{
    [Serializable]
    public class CmdUpgradeCustomStep : CmdBase
    {
    }

    [Serializable]
    public class ResUpgradeCustomStep : ResBase
    {
    }
}
