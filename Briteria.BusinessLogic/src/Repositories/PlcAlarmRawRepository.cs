/*
 * Reads PLC alarm data through RepoRRManager.RRRide: the currently triggered alarms for a PLC,
 * their count, and a ride's alarms within a date range. Most methods return the RRRide result as
 * it is. The one exception is the count, where a null value becomes zero.
 */
namespace Briteria.BusinessLogic.Repositories
{
    using rides.protocol;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class PlcAlarmRawRepository : IPlcAlarmRawRepository
    {
        /// <summary>
        /// Gets the alarms triggered related to the PLC in use.
        /// </summary>
        /// <param name="_PlcID">The current PLC ID in use</param>
        public async Task<List<PlcAlarmRaw>> GetCurrentPlcAlarmTriggered(int _PlcID)
        {
            // This makes the same call as GetActualRideAlarmsStatus, so the two methods return the
            // same data for the same PLC id.
            return await RepoRRManager.RRRide.GetCurrentPlcAlarmStatus(_PlcID);
        }

        public async Task<int> GetCurrentPlcAlarmCount(int _PlcID)
        {
            var plcAlarmsCount = await RepoRRManager.RRRide.GetCurrentPlcAlarmCount(_PlcID);

            // A null count is reported as 0, while a count of 5 stays 5. As a result, callers
            // cannot tell a missing count apart from no alarms.
            return plcAlarmsCount ?? 0;
        }

        public async Task<List<PlcAlarmRaw>> GetRideAlarms(int RideId, DateTime fromDate, DateTime ToDate)
        {
            // The ride id and both dates are passed through without any checks.
            var allAlarmsFromRide = await RepoRRManager.RRRide.GetRideAlarms(RideId, fromDate, ToDate);

            return allAlarmsFromRide;
        }

        public async Task<List<PlcAlarmRaw>> GetActualRideAlarmsStatus(int plcId)
        {
            var alarmList = await RepoRRManager.RRRide.GetCurrentPlcAlarmStatus(plcId);

            return alarmList;
        }
    }
}
