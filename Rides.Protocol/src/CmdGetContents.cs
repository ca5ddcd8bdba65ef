using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Three optional filters. Each id is nullable, so any combination can be left unset.
    /// </summary>
    [Serializable]
    public class CmdGetActivityContents : CmdBase
    {
        /// <summary>
        /// Id del ride di cui si vuole scaricare i contents.
        /// </summary>
        public int? RideId { get; set; }

        /// <summary>
        /// Id della category di cui si vuole scaricare i contents.
        /// </summary>
        public int? CategoryId { get; set; }

        /// <summary>
        /// Id della scheduled activity di cui si vuole scaricare i contents.
        /// </summary>
        public int? ScheduledActivityId { get; set; }
    }

    /// <summary>
    /// Reply to CmdGetActivityContents.
    /// </summary>
    [Serializable]
    public class ResGetActivityContents : ResBase
    {

        /// <summary>
        /// Contents matching the given ride, category or scheduled activity.
        /// </summary>
        public List<Content> Contents { get; set; }

    }
}
