using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Briteria.Common;
using Briteria.Utils;
using Briteria.WebServiceBKGround;
using rides.protocol;

namespace Briteria.DataLogic
{
    /// <summary>
    /// Activity calls. Each one reads the session token at call time. A missing reply, or a reply
    /// of another type such as ResException, gives null or false.
    /// </summary>
    public class RRActivity
    {
        public async Task<List<Content>> GetCategoryRideContents(int? categoryId, int? rideId)
        {
            CmdGetActivityContents cmd = new CmdGetActivityContents { TokenGuid = AppSettings.SessionToken, CategoryId = categoryId, RideId = rideId };
            ResBase res = await RRWebService.RRBaseTask(cmd);
            // Null when the server is unreachable or replies with an error.
            return (res as ResGetActivityContents)?.Contents;
        }

        /// <summary>
        /// Returns one page of activities. Passing a client makes the call go through it instead of
        /// RRWebService.
        /// </summary>
        public Task<ResGetActivityList> GetActivityListTask(DateTime fromDate, DateTime toDate, bool isPaused, bool isRunning, bool isToPerform, bool isFinished, string operatorName, string activityName, List<UrgencyCode> urgencyCodes, List<ActivityType> types, bool? instruments, bool? spareParts, List<int> rides, List<int> categories, bool distinct, int? pageNumber, DeviceServiceClient deviceService = null)
        {
            return GetActivityList(fromDate, toDate, isPaused, isRunning, isToPerform, isFinished, operatorName, activityName, urgencyCodes, types, instruments, spareParts, rides, categories, distinct, pageNumber, false, deviceService);
        }

        /// <summary>
        /// Same filters, but the server is asked only for the count (ReturnOnlyNumberOfElement).
        /// This variant always goes through RRWebService.
        /// </summary>
        public Task<ResGetActivityList> GetActivityListNumberTask(DateTime fromDate, DateTime toDate, bool isPaused, bool isRunning, bool isToPerform, bool isFinished, string operatorName, string activityName, List<UrgencyCode> urgencyCodes, List<ActivityType> types, bool? instruments, bool? spareParts, List<int> rides, List<int> categories, bool distinct, int? pageNumber)
        {
            return GetActivityList(fromDate, toDate, isPaused, isRunning, isToPerform, isFinished, operatorName, activityName, urgencyCodes, types, instruments, spareParts, rides, categories, distinct, pageNumber, true, null);
        }

        private async Task<ResGetActivityList> GetActivityList(DateTime fromDate, DateTime toDate, bool isPaused, bool isRunning, bool isToPerform, bool isFinished, string operatorName, string activityName, List<UrgencyCode> urgencyCodes, List<ActivityType> types, bool? instruments, bool? spareParts, List<int> rides, List<int> categories, bool distinct, int? pageNumber, bool onlyNumber, DeviceServiceClient deviceService)
        {
            // The page size is fixed by RRConstants.MaxActivitiesPerPage, so callers choose only
            // the page number.
            CmdGetActivityList cmd = new CmdGetActivityList
            {
                TokenGuid = AppSettings.SessionToken,
                FromDate = fromDate,
                ToDate = toDate,
                IsPaused = isPaused,
                IsRunning = isRunning,
                IsToPerform = isToPerform,
                IsFinished = isFinished,
                OperatorName = operatorName,
                ActivityName = activityName,
                UrgencyCodes = urgencyCodes,
                ActivityTypes = types,
                NeedInstruments = instruments,
                NeedSpareParts = spareParts,
                Rides = rides,
                Categories = categories,
                Distinct = distinct,
                MaxElementPerPage = RRConstants.MaxActivitiesPerPage,
                PageNumber = pageNumber,
                ReturnOnlyNumberOfElement = onlyNumber
            };
            ResBase res = await Send(cmd, deviceService);
            // Null when there is no reply or the reply is of another type, such as ResException.
            return res as ResGetActivityList;
        }

        /// <summary>Through the given client when the caller has one, else through RRWebService.</summary>
        private static async Task<ResBase> Send(CmdBase cmd, DeviceServiceClient deviceService)
        {
            // The caller's client runs the command synchronously and is not recorded in
            // RRWebService. CancelServerRequest cannot stop it, and its failures are not logged
            // there.
            return deviceService != null ? deviceService.Execute(cmd) : await RRWebService.RRBaseTask(cmd);
        }

        public async Task<ScheduledActivity> GetActivityTask(int scheduledActivityId, DeviceServiceClient deviceService = null)
        {
            CmdGetActivity cmd = new CmdGetActivity { TokenGuid = AppSettings.SessionToken, ScheduledActivityId = scheduledActivityId };
            ResBase res = await Send(cmd, deviceService);
            return (res as ResGetActivity)?.ScheduledActivity;
        }

        public async Task<List<StepState>> GetScheduledActivityStepState(int scheduledActivityId, DeviceServiceClient deviceService = null)
        {
            CmdGetStepsState cmd = new CmdGetStepsState { TokenGuid = AppSettings.SessionToken, ScheduledActivityId = scheduledActivityId };
            ResBase res = await Send(cmd, deviceService);
            return (res as ResGetStepsState)?.StepStates;
        }

        /// <summary>
        /// False both when the server is unreachable and when it refuses the change.
        /// </summary>
        public async Task<bool> SetSchedTaskActivityStatus(ActivityState newState, ActivityState previousState, int scheduledActivityId, int userId)
        {
            // Stamped with the device's own UTC clock at send time.
            CmdSetSchedActState cmd = new CmdSetSchedActState
            {
                TokenGuid = AppSettings.SessionToken,
                ScheduledActivityId = scheduledActivityId,
                NewActivityState = newState,
                ChangeStateUtcDate = DateTime.UtcNow,
                UserId = userId
            };
            ResSetSchedActState res = await RRWebService.RRBaseTask(cmd) as ResSetSchedActState;
            return res != null && res.Success;
        }

        /// <summary>
        /// False on no reply, or when the reply's Success is false.
        /// </summary>
        public async Task<bool> SetSchedActivityPartecipation(int scheduledActivityId, int userId)
        {
            CmdSetSchedActPartecipation cmd = new CmdSetSchedActPartecipation { TokenGuid = AppSettings.SessionToken, ScheduledActivityId = scheduledActivityId, UserId = userId };
            ResSetSchedActPartecipation res = await RRWebService.RRBaseTask(cmd) as ResSetSchedActPartecipation;
            return res != null && res.Success;
        }

        /// <summary>
        /// All detail fields are optional and sent as given. The UTC stamp comes from the device
        /// clock.
        /// </summary>
        public async Task<bool> SetSchedActivityPartecipationDetail(int scheduledActivityId, int userId, int? hours, int? minutes, string note, int? hourExtra, int? travelGoingHour, int? travelReturnHour, string receipt, int? km, string vehicle)
        {
            CmdSetSchedActPartecipationDetail cmd = new CmdSetSchedActPartecipationDetail
            {
                TokenGuid = AppSettings.SessionToken,
                ScheduledActivityId = scheduledActivityId,
                UserId = userId,
                Hours = hours,
                Minute = minutes,
                Note = note,
                HourExtra = hourExtra,
                TravelGoingHour = travelGoingHour,
                TravelReturnHour = travelReturnHour,
                Receipt = receipt,
                Km = km,
                Vehicle = vehicle,
                UtcDate = DateTime.UtcNow
            };
            ResSetSchedActPartecipationDetail res = await RRWebService.RRBaseTask(cmd) as ResSetSchedActPartecipationDetail;
            return res != null && res.Success;
        }

        /// <summary>
        /// Sends several checked steps in one command.
        /// </summary>
        public async Task<bool> SetSchedActivityPartecipationStep(int scheduledActivityId, int userId, List<CheckedStep> checkedSteps)
        {
            CmdSetSchedActPartecipationStep cmd = new CmdSetSchedActPartecipationStep { TokenGuid = AppSettings.SessionToken, ScheduledActivityId = scheduledActivityId, UserId = userId, CheckedSteps = checkedSteps };
            ResSetSchedActPartecipationStep res = await RRWebService.RRBaseTask(cmd) as ResSetSchedActPartecipationStep;
            return res != null && res.Success;
        }

        /// <summary>
        /// GPS coordinates travel as strings and are not parsed here.
        /// </summary>
        public async Task<bool> SetSchedActivitySingleStep(int scheduledActivityId, int userId, CheckedStep step, string gpsLatitude, string gpsLongitude)
        {
            CmdSetSchedActSingleStep cmd = new CmdSetSchedActSingleStep
            {
                TokenGuid = AppSettings.SessionToken,
                ScheduledActivityId = scheduledActivityId,
                UserId = userId,
                CheckedStep = step,
                GPSLatitude = gpsLatitude,
                GPSLongitude = gpsLongitude
            };
            ResSetSchedActSingleStep res = await RRWebService.RRBaseTask(cmd) as ResSetSchedActSingleStep;
            return res != null && res.Success;
        }

        /// <param name="minutes">Difference in minutes between the server clock and the device clock.</param>
        public async Task<ScheduledActivity> CreateScheduledActivity(ScheduledActivity activity, int minutes)
        {
            // Shifts the device clock onto the server's. With minutes = 3 and device time 10:00
            // UTC, the creation date sent is 10:03. A negative value moves it back.
            CmdCreateActivity cmd = new CmdCreateActivity { TokenGuid = AppSettings.SessionToken, Activity = activity, CreationUtcDate = DateTime.UtcNow.AddMinutes(minutes) };
            // Returns the activity as the server created it, or null.
            return (await RRWebService.RRBaseTask(cmd) as ResCreateActivity)?.ScheduledActivity;
        }

        /// <summary>No 012 command changes an activity's heading: the outcome is unknown (null).</summary>
        public Task<bool?> ModifyScheduledActivity(ScheduledActivity activity)
        {
            // Completes at once without contacting the server.
            return Task.FromResult<bool?>(null);
        }
    }
}
