using System;

namespace rides.protocol
{
    /// <summary>Classe base usata per i comandi verso il server.</summary>
    [Serializable]
    public class CmdBase
    {
        /// <summary>
        /// Every command inherits and serializes both session fields.
        /// </summary>
        public SessionToken Token { get; set; }

        /// <summary>Token della sessione.</summary>
        public Guid TokenGuid { get; set; }
    }
}
