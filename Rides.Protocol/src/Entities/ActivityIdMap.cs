/*
 * IdMap pairs one client id with one server id. ActivityIdMap groups single pairs for the
 * top-level ids and lists of pairs for the step and usage ids.
 */
using System;
using System.Collections.Generic;

namespace rides.protocol.Entities
{
    [Serializable]
    public class ActivityIdMap
    {
        public IdMap ScheduledActivityIds { get; set; }
        public IdMap ActivityIds { get; set; }
        public IdMap ActivityPartecipationIds { get; set; }
        public IdMap TicketIds { get; set; }
        public List<IdMap> ActivityStepIds { get; set; }
        public List<IdMap> TicketStepIds { get; set; }
        public List<IdMap> ActivityPartecipationUsageIds { get; set; }
    }

    [Serializable]
    public class IdMap
    {
        /// <summary>
        /// Because only this constructor is declared, IdMap has no parameterless one, so every
        /// instance is built with both ids.
        /// </summary>
        public IdMap(int clientId, int serverId)
        {
            ClientId = clientId;
            ServerId = serverId;
        }

        public int ClientId { get; set; }
        public int ServerId { get; set; }
    }
}
