// Stand-in for the park server (DeviceService.asmx): what a technician's "execute" of a scheduled activity asks online
// (ActivityDetails' EXECUTE through RRActivity): take part in the activity and set its state.
using rides.protocol;
using rides.protocol.Entities;
using System.Linq;
using Codes = rides.protocol.ProtocolException.ErrorCodes;

namespace Briteria.DeviceService
{
    public partial class Park
    {
        void RegisterActivity()
        {
            On<CmdSetSchedActPartecipation>((c, s) =>
            {
                var sa = ActivityOf(c.ScheduledActivityId, s);
                var now = Tick();
                MergePartecipation(null, sa, c.UserId, new ActivityIdMap(), now);
                sa.Version++;
                sa.LastModify = now;
                return new ResSetSchedActPartecipation { Success = true };
            });
            On<CmdSetSchedActState>((c, s) =>
            {
                var sa = ActivityOf(c.ScheduledActivityId, s);
                var r = new ResSetSchedActState { RequestedState = c.NewActivityState, RequestedStateUtcDate = c.ChangeStateUtcDate, PrevState = sa.State, PrevStateUtcDate = sa.StateLastModify };
                if (c.ChangeStateUtcDate >= sa.StateLastModify)
                {
                    sa.State = c.NewActivityState;
                    sa.StateLastModify = c.ChangeStateUtcDate;
                    sa.Version++;
                    sa.LastModify = Tick();
                    r.Success = true;
                }
                r.FinalState = sa.State;
                r.FinalStateUtcDate = sa.StateLastModify;
                return r;
            });
        }

        /// <summary>A scheduled activity the session's user sees and may still work on.</summary>
        ScheduledActivity ActivityOf(int scheduledActivityId, Session s)
        {
            var sa = Data.Activities.FirstOrDefault(a => a.ScheduledActivityId == scheduledActivityId && Sees(s.User.UserId, a))
                ?? throw new ProtocolException(Codes.missingSchedAct);
            if (IsHistory(sa.State))
                throw new ProtocolException(Codes.unallowedState);
            return sa;
        }
    }
}
