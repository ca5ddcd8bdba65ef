/*
 * Serializable request and response pair: the request carries one Ticket, and the response returns
 * an ActivityIdMap and an OutOfDate flag.
 */
using System;
using rides.protocol.Entities;

namespace rides.protocol.Commands
{
    [Serializable]
    public class CmdCommitTicket : CmdBase
    {
        public Ticket Ticket { get; set; }
    }

    [Serializable]
    public class ResCommitTicket : ResBase
    {
        public ActivityIdMap IdMap { get; set; }
        public bool OutOfDate { get; set; }
    }
}
