/*
 * Gives the UI ride data from the remote ride service (RepoRRManager.RRRide and RRSpareParts)
 * combined with local repositories under RepoManager. Ride-level queries turn PLC connection,
 * enable, test and alarm readings into RS and AS status codes. The PLC helpers return null when a
 * ride has no PLC, and the status logic treats that null as an unknown value. Raw PLC parameter
 * readings and alarms are joined with the definitions held on the Plc record fetched by id, and
 * tool lists are narrowed to spare parts and their attachments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteria.BusinessLogic.Repositories;
using rides.protocol;
using Briteria.UIEntities.Entities;

namespace Briteria.BusinessLogic.Repositories
{
    public class RideRepository : IRideRepository
    {
        public async Task<IEnumerable<Ride>> GetRideList()
        {            
            // The service result is returned wrapped by AsQueryable; nothing is filtered here.
            var TempList =await RepoRRManager.RRRide.GetRideList();
           return TempList.AsQueryable();
        }

        public async Task<IEnumerable<Ride>> GetRideListWithPLC()
        {            
            // Starts empty, so a null service result yields an empty sequence rather than null;
            // only rides with a Plc are kept, which lets callers read r.Plc without a check.
            var TempList =new List<Ride>();

            var L =await RepoRRManager.RRRide.GetRideList();
            if (L != null)
            {
                TempList.AddRange(
                 L.FindAll(r => r.Plc != null));
            }

            return TempList.AsQueryable();
        }

        /// <summary>
        /// Test status is looked up by ride id, so unlike the PLC helpers below it is queried even
        /// for rides without a PLC.
        /// </summary>
        async Task<bool?> IsInTestPhase(Ride  R)
        {
            return await RepoRRManager.RRRide.IsRideInTestStatus(R.RideId);
        }
        
        public async Task<bool> SetTestStatus(int RideId, bool SetTest)
        {
            return await RepoRRManager.RRRide.SetRideTestStatus(RideId, SetTest);
        }


        /// <summary>
        /// Returns null, not false, when the ride has no PLC, so the caller can tell "no PLC" from
        /// "disabled"; IsRidePlcConnected and AreThereAnyAlarmsForRide follow the same pattern.
        /// </summary>
        async Task<bool?> IsRideEnable(Ride R)
        {
            if (R.Plc != null)
                return await RepoRRManager.RRRide.IsPlcRideEnable(R.Plc.PlcId);
            return null;
        }

        public async Task<bool> SetRideEnableStatus(int plcId, bool EnableStatus)
        {            
            return await RepoRRManager.RRRide.SetPlcRideEnableState(plcId, EnableStatus);
        }

        /// <summary>
        /// True exactly when the ride has a Plc attached; nothing is queried from the service.
        /// </summary>
        public bool ExisitsPlc(Ride  R)
        {
            if (R.Plc != null)
            {
                int PlCid = R.Plc.PlcId;
            
                return true;
            }
            return false;
        }

        async Task<bool?> IsRidePlcConnected(Ride R)
        {
            if (R.Plc != null)
                return await RepoRRManager.RRRide.IsRidePlcConnected(R.Plc.PlcId);
            return null;
        }

      
        /// <summary>
        /// Returns the service's current alarm count for the PLC, or null without a PLC; a count of
        /// 0 means no current alarms.
        /// </summary>
        async Task<int?> AreThereAnyAlarmsForRide(Ride R)
        {
            if (R.Plc != null)
                return await RepoRRManager.RRRide.GetCurrentPlcAlarmCount(R.Plc.PlcId);
            return null;
        }
        

        /// <summary>
        /// Gets the ride PLC status.
        /// </summary>
        /// <returns>The ride status.</returns>
        /// <param name="R">R.</param>
        public async Task<int> GetRideStatusForUI(Ride R, bool ForceRefresh)
        {            
            bool? Connected;
            bool? Enable;
            // ForceRefresh queries the service for connection and enable state. Otherwise the
            // values cached on R.Plc are used, and a ride without a PLC leaves both unknown. Test
            // status and alarm count are fetched from the service on every call either way.
            if (ForceRefresh)
            {

                Connected = await IsRidePlcConnected(R);
                Enable = await IsRideEnable(R);
            }
            else if (R.Plc != null)
            {
                Connected = R.Plc.Connected;
                Enable = R.Plc.Enabled;
            }
            else {
                Connected = null;
                Enable = null;
            }
            //Test Ongoing
            bool? Test = await IsInTestPhase(R);
                        
            //Number of alarms.
            int? alarmNumber = await AreThereAnyAlarmsForRide(R);

            // The full decision runs only when test, connection and enable are all known. Disabled
            // gives Suspended, enabled but disconnected gives CommErr, and in test gives Test;
            // otherwise the alarm count decides. Example: enabled, connected, not in test and 3
            // alarms gives StatusAlarm; 0 alarms gives StatusNormal; an unknown count gives
            // StatusUnknown.
            if ((Test.HasValue) &&  (Connected.HasValue) && (Enable.HasValue))
            {
                if (Enable.Value)
                {
                    if (Connected.Value)
                    {
                        // Once the PLC is enabled and connected, the test flag takes precedence
                        // over any alarms.
                        if (Test.Value)
                        {
                            return (int)Briteria.UIEntities.Entities.RS.StatusTest;                    
                        }
                        else
                        {
                            if (alarmNumber.HasValue)
                            {
                                if (alarmNumber.Value > 0)
                                {
                                    return (int)Briteria.UIEntities.Entities.RS.StatusAlarm;                    
                                }
                                return (int)Briteria.UIEntities.Entities.RS.StatusNormal;  
                            }
                            return (int)Briteria.UIEntities.Entities.RS.StatusUnknown;  
                        }
                        
                    }
                    else
                        return (int)Briteria.UIEntities.Entities.RS.StatusCommErr;  
                }
                else
                    return (int)Briteria.UIEntities.Entities.RS.StatusSuspended;  
            }
            else
                if (Test.HasValue)
            {
                // Reached when connection or enable is unknown, for example for a ride without a
                // PLC. Only the test flag decides here, and "not in test" reports StatusNormal
                // without looking at alarms.
                if (Test.Value)
                {
                    return (int)Briteria.UIEntities.Entities.RS.StatusTest;
                }
                else
                    return (int)Briteria.UIEntities.Entities.RS.StatusNormal;  
            }
            else
                return (int)Briteria.UIEntities.Entities.RS.StatusUnknown;  
        }

        public async Task<int> GetRideActivityStatusForUI(Ride R)
        {            
            // Alarms take precedence: any positive count returns StatusAlarm without checking
            // scheduled activities, while a null count (no PLC) falls through.
            int? alarmNumber = await AreThereAnyAlarmsForRide(R);
            if ((alarmNumber.HasValue) &&(alarmNumber.Value  > 0) )
            {                
                return (int)Briteria.UIEntities.Entities.AS.StatusAlarm;                    
            }                    
            // A pending scheduled activity for the ride reports StatusActiveRepair; without one
            // the ride is StatusNormal.
            bool ActiveActivity = await RepoManager.ScheduledActivityRepository.IsThereAnyPendingActivityForRide(R.RideId, false, true, false);
            if (ActiveActivity == true)
            {
                return (int)Briteria.UIEntities.Entities.AS.StatusActiveRepair;                    
            } 
            return (int)Briteria.UIEntities.Entities.AS.StatusNormal;                    
        }
             
        /// <summary>
        /// Explicit interface implementation that forwards to the public method, so both call paths
        /// give the same answer.
        /// </summary>
        bool IRideRepository.ExisitsPlc(Ride R)
        {
            return   ExisitsPlc(R);
        }

        /// <summary>
        /// Loads the PLC record and hands its parameter definitions to the raw-reading repository
        /// to get the current values. Returns null when the PLC or its definition list is missing.
        /// </summary>
        async Task<List<PlcParameterStatusRaw>> GetRidePlcParameterStatusList(int PlcId)
        {
            Plc PlcInfo = new Plc();

            PlcInfo = await RepoManager.PlcRepository.GetPLcInfo(PlcId);
            if ((PlcInfo != null) && (PlcInfo.PlcParameterStatus != null))
            {
                var L = PlcInfo.PlcParameterStatus;
                if (L != null)
                {
                    return await RepoManager.PlcParameterStatusRawRepository.GetActualRidePlcParameterStatusList(L);
                    
                }
                   else return null;
            }
            else
                return null;
        }

        public async Task<List<PlcParameterStatusRawForUI>> GetRidePlcParameterStatusListForUI(int PlcId)
        {
            // Null from the helper is passed on as null rather than as an empty list, so callers
            // must check for it.
            var tempList = await GetRidePlcParameterStatusList(PlcId);
            if (tempList == null)
                return null;

            var outList = new List<PlcParameterStatusRawForUI>();

            List<PlcParameterStatus> definedParam = new List<PlcParameterStatus>();
            // The PLC record is fetched again here to get the parameter definitions used for the
            // join below.
            definedParam.AddRange((await RepoManager.PlcRepository.GetPLcInfo(PlcId)).PlcParameterStatus);

            tempList.ForEach((PlcParameterStatusRaw P) =>
            {
                var NewItem = new PlcParameterStatusRawForUI();
                NewItem.PlcParameterStatusForUI = new PlcParameterStatusForUI();
                // Each raw reading is matched to its definition where PlcParameterStatusId equals
                // the reading's PlcParameterId.
                var param = definedParam.Find((par) => par.PlcParameterStatusId == P.PlcParameterId);
                if (param.CurrentThreshold.HasValue)
                    NewItem.PlcParameterStatusForUI.CurrentThreshold = (float)param.CurrentThreshold.Value;
                NewItem.PlcParameterStatusRaw.ScheduledActivityId = P.ScheduledActivityId;
                NewItem.PlcParameterStatusForUI.Description = param.ParameterDescription;
                if (param.IncrementalThreshold.HasValue)
                    NewItem.PlcParameterStatusForUI.IncrementalThreshold = param.IncrementalThreshold.Value;
                NewItem.PlcParameterStatusForUI.MeasureUnit = param.MeasureUnit;
                NewItem.PlcParameterStatusForUI.ScaleFactor = param.ScaleFactor;
                if (param.ThresholdInterval.HasValue)
                    NewItem.PlcParameterStatusForUI.ThresholdInterval = (float)param.ThresholdInterval.Value;
                if (param.ThresholdMax.HasValue)
                    NewItem.PlcParameterStatusForUI.ThresholdMax = (float)param.ThresholdMax.Value;
                if (param.ThresholdMin.HasValue)
                    NewItem.PlcParameterStatusForUI.ThresholdMin = (float)param.ThresholdMin.Value;
                NewItem.PlcParameterStatusRaw.Value = P.Value;
                NewItem.PlcParameterStatusRaw.StringValue = P.StringValue;
                NewItem.PlcParameterStatusRaw.TimeValue = P.TimeValue;
                outList.Add(NewItem);                
            });
            return outList;
        }

        public async Task<List<PlcAlarmRawForUI>> GetRidePlcAlarmsForUI(int PlcId, DateTime fromDate, DateTime toDate)
        {
            Plc ThisPlc = await RepoManager.PlcRepository.GetPLcInfo(PlcId);
            List<PlcAlarmRaw> tempList = new List<PlcAlarmRaw>();

            List<PlcAlarmRawForUI> outPlcAlarmRawForUI = new List<PlcAlarmRawForUI>();

            //Obtenemos el Ride del PLC
            Ride ride = (await GetRideListWithPLC()).ToList().Find(r => r.Plc.PlcId == PlcId);
            // Returns alarm history within the given date range in every state; the overload below
            // returns only active alarms.
            tempList = await RepoManager.PlcAlarmRawRepository.GetRideAlarms(ride.RideId, fromDate, toDate);
            for (int i = 0; i < tempList.Count; i++)
            {
                PlcAlarmRawForUI tempPlcAlarmRawForUIInLoop = new PlcAlarmRawForUI();
                // ScheduledActivity gets an empty instance; no activity data is loaded here.
                tempPlcAlarmRawForUIInLoop.ScheduledActivity = new ScheduledActivity();
                PlcAlarmRaw P = tempList[i];
                // The alarm definition comes from the PLC record by PlcAlarmId; Find yields the
                // default value when the PLC defines no such alarm.
                PlcAlarm tempAlarm = ThisPlc.PlcAlarm.Find(alarm => alarm.PlcAlarmId == P.PlcAlarmId);

                // Fields are copied one by one into the UI object's own PlcAlarmRaw rather than
                // assigning P itself.
                tempPlcAlarmRawForUIInLoop.PlcAlarmRaw.PlcAlarmId = P.PlcAlarmId;
                tempPlcAlarmRawForUIInLoop.PlcAlarmRaw.PlcAlarmRawId = P.PlcAlarmRawId;
                tempPlcAlarmRawForUIInLoop.PlcAlarmRaw.ReadingDate = P.ReadingDate;
                tempPlcAlarmRawForUIInLoop.PlcAlarmRaw.ScheduledActivityId = P.ScheduledActivityId;
                tempPlcAlarmRawForUIInLoop.PlcAlarmRaw.State = P.State;
                tempPlcAlarmRawForUIInLoop.PlcAlarm = tempAlarm;

                outPlcAlarmRawForUI.Add(tempPlcAlarmRawForUIInLoop);
            }
            return outPlcAlarmRawForUI;            
        }

        public async Task<List<PlcAlarmRawForUI>> GetRidePlcAlarmsForUI(int selectedPlcID)
        {
            Plc ThisPlc = await RepoManager.PlcRepository.GetPLcInfo(selectedPlcID);

            List<PlcAlarmRaw> tempList = new List<PlcAlarmRaw>();

            List<PlcAlarmRawForUI> outPlcAlarmRawForUI = new List<PlcAlarmRawForUI>();

            // Current alarm status is queried by PLC id directly, with no ride lookup.
            tempList = await RepoManager.PlcAlarmRawRepository.GetActualRideAlarmsStatus(selectedPlcID);
            for (int i = 0; i < tempList.Count; i++)
            {
                PlcAlarmRawForUI tempPlcAlarmRawForUIInLoop = new PlcAlarmRawForUI();
                tempPlcAlarmRawForUIInLoop.ScheduledActivity = new ScheduledActivity();
                PlcAlarmRaw P = tempList[i];
                PlcAlarm tempAlarm = ThisPlc.PlcAlarm.Find(alarm => alarm.PlcAlarmId == P.PlcAlarmId);

                tempPlcAlarmRawForUIInLoop.PlcAlarmRaw.PlcAlarmId = P.PlcAlarmId;
                tempPlcAlarmRawForUIInLoop.PlcAlarmRaw.PlcAlarmRawId = P.PlcAlarmRawId;
                tempPlcAlarmRawForUIInLoop.PlcAlarmRaw.ReadingDate = P.ReadingDate;
                tempPlcAlarmRawForUIInLoop.PlcAlarmRaw.ScheduledActivityId = P.ScheduledActivityId;
                tempPlcAlarmRawForUIInLoop.PlcAlarmRaw.State = P.State;
                tempPlcAlarmRawForUIInLoop.PlcAlarm = tempAlarm;
                // Only entries whose State is true are returned; entries with State false are
                // dropped.
                if (tempPlcAlarmRawForUIInLoop.PlcAlarmRaw.State)
                    outPlcAlarmRawForUI.Add(tempPlcAlarmRawForUIInLoop);
            }
            return outPlcAlarmRawForUI;
        }

        public async Task<Ride> GetRideDetails(int rideId)
        {
            // Fetches the whole ride list and searches it in memory; Find returns the default
            // value when no ride has the id.
            var tempList = await GetRideList();
            return tempList.ToList().Find(r => r.RideId == rideId);
        }

        public async Task<List<Tool>> GetRideTools(int rideId){
            // Returns every tool the service lists for the ride; GetSparePartsFromRide narrows
            // this to spare parts.
            return await RepoRRManager.RRSpareParts.GetRideSpareParts(rideId);
        }

        public async Task<List<Tool>> GetSparePartsFromRide(int rideId)
        {
            var tempList = await GetRideTools(rideId);
            var retList = new List<Tool>();
            for (int i = 0; i < tempList.Count; i++)
            {
                if (tempList[i].IsSparePart)
                    retList.Add(tempList[i]);
            }
            return retList;
        }

        public async Task<List<Attachment>> GetSparePartsAttachmentsFromRide(int rideId)
        {
            var tools = await GetSparePartsFromRide(rideId);
            var toolAttachment = new List<Attachment>();
            for(int i=0; i < tools.Count; i++)
            {
                // Attachments are fetched one tool at a time, in tool order. A null result is
                // skipped, and an attachment shared by several tools appears once per tool.
                var attachments = await RepoManager.ToolRepository.GetToolAttachments(tools[i].ToolId);
                if (attachments != null)
                    toolAttachment.AddRange(attachments);
            }                        
            return toolAttachment;
        }

        public async Task<List<Tool>> GetSparePartsToolFromAttachmentId(int rideId, int _attachmentId)
        {
            var tools = await GetSparePartsFromRide(rideId);
            var RetTools = new List<Tool>();
            for (int i = 0; i < tools.Count; i++)
            {
                var attachments = await RepoManager.ToolRepository.GetToolAttachments(tools[i].ToolId);
                // A tool is added at most once, when any of its attachments has the given id;
                // several tools can match the same attachment.
                if ((attachments!= null) && (attachments.Exists((att) => att.AttachmentId == _attachmentId)))
                    RetTools.Add(tools[i]);
            }
            return RetTools;
        }
    }
}
