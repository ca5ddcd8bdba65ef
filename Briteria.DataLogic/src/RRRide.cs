using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Briteria.Common;
using Briteria.Utils;
using rides.protocol;

namespace Briteria.DataLogic
{
    /// <summary>
    /// Ride and PLC calls. Nullable results keep "no usable reply" (null) apart from a real false
    /// or zero.
    /// </summary>
    public class RRRide
    {
        public async Task<List<Ride>> GetRideList()
        {
            return (await RRWebService.RRBaseTask(new CmdGetRides { TokenGuid = AppSettings.SessionToken }) as ResGetRides)?.Rides;
        }

        public async Task<bool?> IsRideInTestStatus(int rideId)
        {
            return (await RRWebService.RRBaseTask(new CmdGetRideTestStatus { TokenGuid = AppSettings.SessionToken, RideId = rideId }) as ResGetRideTestStatus)?.IsInTestPhase;
        }

        /// <summary>
        /// False both on no reply and when the server refuses the change.
        /// </summary>
        public async Task<bool> SetRideTestStatus(int rideId, bool isInTestPhase)
        {
            ResSetRideTestStatus res = await RRWebService.RRBaseTask(new CmdSetRideTestStatus { TokenGuid = AppSettings.SessionToken, RideId = rideId, IsInTestPhase = isInTestPhase }) as ResSetRideTestStatus;
            return res != null && res.Success;
        }

        public async Task<bool?> IsPlcRideEnable(int plcId)
        {
            return (await RRWebService.RRBaseTask(new CmdGetPlcEnableState { TokenGuid = AppSettings.SessionToken, PlcId = plcId }) as ResGetPlcEnableState)?.Enabeld;
        }

        public async Task<bool> SetPlcRideEnableState(int plcId, bool enabled)
        {
            ResSetPlcEnableState res = await RRWebService.RRBaseTask(new CmdSetPlcEnableState { TokenGuid = AppSettings.SessionToken, PlcId = plcId, Enabled = enabled }) as ResSetPlcEnableState;
            return res != null && res.Success;
        }

        public async Task<bool?> IsRidePlcConnected(int plcId)
        {
            return (await RRWebService.RRBaseTask(new CmdGetPlcConnectionState { TokenGuid = AppSettings.SessionToken, PlcId = plcId }) as ResGetPlcConnectionState)?.Connected;
        }

        /// <summary>
        /// Null means no answer, not zero alarms.
        /// </summary>
        public async Task<int?> GetCurrentPlcAlarmCount(int plcId)
        {
            return (await RRWebService.RRBaseTask(new CmdCheckAlarmsCount { TokenGuid = AppSettings.SessionToken, PlcId = plcId }) as ResCheckAlarmsCount)?.AlarmsNumber;
        }

        /// <summary>
        /// Alarm state of one PLC now, while GetRideAlarms reads a ride over a date range.
        /// </summary>
        public async Task<List<PlcAlarmRaw>> GetCurrentPlcAlarmStatus(int plcId)
        {
            return (await RRWebService.RRBaseTask(new CmdGetCurrentPlcAlarmState { TokenGuid = AppSettings.SessionToken, PlcId = plcId }) as ResGetCurrentPlcAlarmState)?.Alarms;
        }

        public async Task<List<PlcAlarmRaw>> GetRideAlarms(int rideId, DateTime fromDate, DateTime toDate)
        {
            return (await RRWebService.RRBaseTask(new CmdGetRideAlarms { TokenGuid = AppSettings.SessionToken, RideId = rideId, From = fromDate, To = toDate }) as ResGetRideAlarms)?.Alarms;
        }

        /// <summary>
        /// lastRecords is passed to the server as given.
        /// </summary>
        public async Task<List<PlcParameterStatusRaw>> GetLastPlcParameter(int plcParameterStatusId, int lastRecords)
        {
            return (await RRWebService.RRBaseTask(new CmdGetLastPlcParameters { TokenGuid = AppSettings.SessionToken, PlcParameterStatusId = plcParameterStatusId, LastRecords = lastRecords }) as ResGetLastPlcParameters)?.Parameters;
        }
    }
}
