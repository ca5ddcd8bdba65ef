using System;

namespace rides.protocol
{
    /// <summary>
    /// Takes no parameters. For a UTC value, use CmdGetServerUtcNow.
    /// </summary>
    [Serializable]
    public class CmdServerDateTime : CmdBase
    {
    }

    [Serializable]
    public class ResServerDateTime : ResBase
    {
        /// <summary>
        /// Data corrente nel server.
        /// </summary>
        public DateTime Time { get; set; }
    }

}
