/*
 * Obsolete serializable request and response pair that carry a ScheduledActivity; the request also
 * carries a UTC creation date.
 */
using System;

namespace rides.protocol
{
    /// <summary>   
    /// NON usare
    /// </summary>
    [Serializable]
    [Obsolete]
    public class CmdCreateActivity : CmdBase
    {
        /// <summary>
        /// Activity to create; it stays null unless the caller sets it.
        /// </summary>
        public ScheduledActivity Activity { get; set; }
        /// <summary>
        /// Data di creazione
        /// </summary>
        public DateTime CreationUtcDate { get; set; }
    }

    [Serializable]
    public class ResCreateActivity : ResBase
    {
        public ScheduledActivity ScheduledActivity { get; set; }
    }
}
