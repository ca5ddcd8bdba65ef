// Stand-in for the park server (DeviceService.asmx): what the main menu's counters and its PLC poller ask:
// unread discussions/messages of the signed-in user, the rides with their PLC, and the PLC flags and alarm readings.
using rides.protocol;
using System.Collections.Generic;
using System.Linq;
using Codes = rides.protocol.ProtocolException.ErrorCodes;

namespace Briteria.DeviceService
{
    /// <summary>A ride's PLC (Plc.Enabled = polling on, Plc.Connected = the PLC answers, Plc.PlcAlarm = its alarms).</summary>
    public class RidePlc
    {
        public int RideId { get; set; }
        public Plc Plc { get; set; }
    }

    public class MessageRead
    {
        public int MessageId { get; set; }
        public int UserId { get; set; }
    }

    public partial class ParkData
    {
        /// <summary>Discussions with their messages (Sender, Receivers); a discussion's Groups receive its messages too.</summary>
        public List<Discussion> Discussions { get; set; } = new List<Discussion>();
        public List<MessageRead> MessagesRead { get; set; } = new List<MessageRead>();
        public List<RidePlc> RidePlcs { get; set; } = new List<RidePlc>();
        public List<int> RidesInTestPhase { get; set; } = new List<int>();
        public List<PlcAlarmRaw> PlcAlarmReadings { get; set; } = new List<PlcAlarmRaw>();
    }

    public partial class Park
    {
        void RegisterMenu()
        {
            On<CmdGetDiscussionsCounter>(DiscussionsCounter);
            On<CmdGetRides>((c, s) => new ResGetRides
            {
                Rides = Data.Rides.Select(r => { var x = Copy(r); x.Plc = Data.RidePlcs.Where(p => p.RideId == r.RideId).Select(p => Copy(p.Plc)).FirstOrDefault(); return x; }).ToList()
            });
            On<CmdGetRideTestStatus>((c, s) => Data.Rides.Any(r => r.RideId == c.RideId)
                ? new ResGetRideTestStatus { IsInTestPhase = Data.RidesInTestPhase.Contains(c.RideId) } : Error(Codes.missingRide));
            On<CmdGetPlcEnableState>((c, s) => PlcOf(c.PlcId) is Plc p ? new ResGetPlcEnableState { Enabeld = p.Enabled == true } : Error(Codes.invalidInput));
            On<CmdGetPlcConnectionState>((c, s) => PlcOf(c.PlcId) is Plc p ? new ResGetPlcConnectionState { Connected = p.Connected } : Error(Codes.invalidInput));
            On<CmdGetCurrentPlcAlarmState>((c, s) => PlcOf(c.PlcId) is Plc p ? new ResGetCurrentPlcAlarmState { Alarms = LatestReadings(p).Select(Copy).ToList() } : Error(Codes.invalidInput));
            On<CmdCheckAlarmsCount>((c, s) => PlcOf(c.PlcId) is Plc p
                ? new ResCheckAlarmsCount { AlarmsNumber = LatestReadings(p).Count(r => r.State && p.PlcAlarm.Any(a => a.PlcAlarmId == r.PlcAlarmId && a.Enabled)) }
                : Error(Codes.invalidInput));
        }

        /// <summary>Messages of the type addressed to the user (receiver or member of a discussion's group, not the sender),
        /// unread only if asked; DiscussionCounter = discussions holding at least one of them.</summary>
        ResBase DiscussionsCounter(CmdGetDiscussionsCounter c, Session s)
        {
            int user = s.User.UserId;
            var found = Data.Discussions.Where(d => d.DiscussionType == c.DiscussionType)
                .Select(d => d.Messages.Count(m => m.Sender?.UserId != user
                    && (m.Receivers.Any(u => u.UserId == user) || (d.Groups ?? new List<Group>()).Any(g => Data.Groups.Any(x => x.GroupId == g.GroupId && (x.User ?? new List<User>()).Any(u => u.UserId == user))))
                    && !(c.Unread && Data.MessagesRead.Any(r => r.MessageId == m.MessageId && r.UserId == user))))
                .Where(n => n > 0).ToList();
            return new ResGetDiscussionsCounter { MessageCounter = found.Sum(), DiscussionCounter = found.Count };
        }

        Plc PlcOf(int plcId)
        {
            return Data.RidePlcs.Select(p => p.Plc).FirstOrDefault(p => p.PlcId == plcId);
        }

        /// <summary>The latest reading of each alarm of the PLC.</summary>
        IEnumerable<PlcAlarmRaw> LatestReadings(Plc plc)
        {
            return Data.PlcAlarmReadings.Where(r => plc.PlcAlarm.Any(a => a.PlcAlarmId == r.PlcAlarmId))
                .GroupBy(r => r.PlcAlarmId).Select(g => g.OrderByDescending(r => r.ReadingDate).First());
        }
    }
}
