/*
 * Empty serializable base class from which the Res response types in these commands derive.
 */
using System;

namespace rides.protocol
{
    [Serializable]
    public class ResBase
    {
        public ResBase()
        {
        }
    }
}
