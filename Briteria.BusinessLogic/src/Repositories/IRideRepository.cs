/*
 * Declares the ride contract: async listing of rides with or without PLC data, toggling test and
 * enable status, UI status codes, PLC parameter and alarm views, ride details, and spare parts
 * with their attachments and tools. ExisitsPlc is the only synchronous member.
 */
using Briteria.UIEntities.Entities;
using rides.protocol;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public interface IRideRepository
    {
        Task<IEnumerable<Ride>> GetRideList();

        Task<IEnumerable<Ride>> GetRideListWithPLC();
        Task<bool> SetTestStatus(int RideId, bool SetTest);

        /// <summary>
        /// Keyed by a PLC id rather than a ride id, unlike SetTestStatus above.
        /// </summary>
        Task<bool> SetRideEnableStatus(int plcId, bool EnableStatus);

        bool ExisitsPlc(Ride R);

        Task<int> GetRideStatusForUI(Ride R, bool ForceRefresh);

        Task<int> GetRideActivityStatusForUI(Ride R);

        Task<List<PlcParameterStatusRawForUI>> GetRidePlcParameterStatusListForUI(int PlcId);

        Task<List<PlcAlarmRawForUI>> GetRidePlcAlarmsForUI(int plcId, DateTime fromDate, DateTime toDate);

        Task<List<PlcAlarmRawForUI>> GetRidePlcAlarmsForUI(int selectedPlcID);

        Task<Ride> GetRideDetails(int rideId);

        Task<List<Tool>> GetSparePartsFromRide(int rideId);

        Task<List<Attachment>> GetSparePartsAttachmentsFromRide(int rideId);

        Task<List<Tool>> GetSparePartsToolFromAttachmentId(int rideId, int _attachmentId);
    }
}
