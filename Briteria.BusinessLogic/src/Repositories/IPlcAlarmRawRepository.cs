/*
 * Declares async reads of raw PLC alarms: those currently triggered for a PLC and their count, a
 * ride's alarms in a date range, and a PLC's actual alarm status.
 */
using rides.protocol;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{

    public interface IPlcAlarmRawRepository
    {
        Task<List<PlcAlarmRaw>> GetCurrentPlcAlarmTriggered(int _PlcID);
        Task<int> GetCurrentPlcAlarmCount(int _PlcID);

        Task<List<PlcAlarmRaw>> GetRideAlarms(int RideId, DateTime fromDate, DateTime ToDate);
        Task<List<PlcAlarmRaw>> GetActualRideAlarmsStatus(int plcId);

    }
}
