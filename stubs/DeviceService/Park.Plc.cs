// Stand-in for the park server (DeviceService.asmx): what the PLC pages ask past the main menu: a PLC with its alarms
// and parameters, the ride's alarm readings in a period, the newest parameter readings, and the switches of a ride's
// test phase and of a PLC's polling. The rides' PLCs, test-phase flags and alarm readings are the state of Park.Menu.cs.
using rides.protocol;
using System.Collections.Generic;
using System.Linq;
using Codes = rides.protocol.ProtocolException.ErrorCodes;

namespace Briteria.DeviceService
{
    /// <summary>A parameter the PLC reads (PlcId = its PLC).</summary>
    public class PlcParameter : PlcParameterStatus
    {
        public int PlcId { get; set; }
    }

    public partial class ParkData
    {
        public List<PlcParameter> PlcParameters { get; set; } = new List<PlcParameter>();
        public List<PlcParameterStatusRaw> PlcParameterReadings { get; set; } = new List<PlcParameterStatusRaw>();
    }

    public partial class Park
    {
        void RegisterPlc()
        {
            On<CmdGetPlcInfo>((c, s) =>
            {
                if (!(PlcOf(c.PlcId) is Plc p))
                    return Error(Codes.invalidInput);
                var plc = Copy(p);
                plc.PlcParameterStatus = Data.PlcParameters.Where(x => x.PlcId == c.PlcId).Select(x => Copy<PlcParameterStatus>(x)).ToList();
                return new ResGetPlcInfo { Plc = plc };
            });
            On<CmdGetRideAlarms>((c, s) =>
            {
                if (!Data.Rides.Any(r => r.RideId == c.RideId))
                    return Error(Codes.missingRide);
                var plc = Data.RidePlcs.Where(p => p.RideId == c.RideId).Select(p => p.Plc).FirstOrDefault();
                return new ResGetRideAlarms
                {
                    Alarms = Data.PlcAlarmReadings.Where(r => plc != null && plc.PlcAlarm.Any(a => a.PlcAlarmId == r.PlcAlarmId)
                        && r.ReadingDate >= c.From.ToUniversalTime() && r.ReadingDate <= c.To.ToUniversalTime()).OrderByDescending(r => r.ReadingDate).Select(Copy).ToList()
                };
            });
            On<CmdGetLastPlcParameters>((c, s) =>
            {
                if (!Data.PlcParameters.Any(x => x.PlcParameterStatusId == c.PlcParameterStatusId))
                    return Error(Codes.missingParameters);
                var readings = Data.PlcParameterReadings.Where(r => r.PlcParameterId == c.PlcParameterStatusId).OrderByDescending(r => r.ReadingDate);
                return new ResGetLastPlcParameters { Parameters = (c.LastRecords < 0 ? readings : readings.Take(c.LastRecords)).Select(Copy).ToList() };
            });
            On<CmdSetRideTestStatus>((c, s) =>
            {
                if (!Data.Rides.Any(r => r.RideId == c.RideId))
                    return Error(Codes.missingRide);
                Data.RidesInTestPhase.Remove(c.RideId);
                if (c.IsInTestPhase)
                    Data.RidesInTestPhase.Add(c.RideId);
                return new ResSetRideTestStatus { Success = true };
            });
            On<CmdSetPlcEnableState>((c, s) =>
            {
                if (!(PlcOf(c.PlcId) is Plc p))
                    return Error(Codes.invalidInput);
                p.Enabled = c.Enabled;
                return new ResSetPlcEnableState { Success = true };
            });
        }
    }
}
