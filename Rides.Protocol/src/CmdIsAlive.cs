using System;

namespace rides.protocol
{
    [Serializable]
    public class CmdIsAlive : CmdBase
    {
    }

    /// <summary>
    /// Alive defaults to false, so a reply left at its defaults reads as down.
    /// </summary>
    [Serializable]
    public class ResIsAlive : ResBase
    {
        /// <summary>
        /// True se il server è attivo.
        /// </summary>
        public bool Alive { get; set; }
    }
}
