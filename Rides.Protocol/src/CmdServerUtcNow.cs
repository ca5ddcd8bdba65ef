using System;

namespace rides.protocol
{
    /// <summary>
    /// Comando per avere l'utc now del server side
    /// da utilizzare per memorizzare il last update time.
    /// </summary>
    [Serializable]
    public class CmdGetServerUtcNow : CmdBase
    {
    }

    /// <summary>
    /// Comes from the server clock, so stored last-update times do not depend on the device clock.
    /// </summary>
    [Serializable]
    public class ResGetServerUtcNow : ResBase
    {
        /// <summary>
        /// Utc now del server side.
        /// </summary>
        public DateTime UtcNow { get; set; }
    }
}
