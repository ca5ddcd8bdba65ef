/*
 * Obsolete request whose six nullable ids can each be left unset, answered by the list of
 * attachments matching the filter.
 */
using System;
using System.Collections.Generic;

namespace rides.protocol
{
    [Serializable]
    [Obsolete]
    public class CmdGetAttachments : CmdBase
    {
        /// <summary>
        /// Nullable, so an unset id can be told apart from an id of zero.
        /// </summary>
        public int? ContentId { get; set; }
        public int? ActivityId { get; set; }
        public int? ScheduledActivityId { get; set; }
        public int? RideId { get; set; }
        public int? CategoryId { get; set; }
        public int? ToolId{ get; set; }

    }

    [Serializable]
    [Obsolete]
    public class ResGetAttachments : ResBase
    {
        /// <summary>
        /// I messaggi che soddisfano il filtro.
        /// </summary>
        public List<Attachment> Attachments { get; set; }

    }
}
