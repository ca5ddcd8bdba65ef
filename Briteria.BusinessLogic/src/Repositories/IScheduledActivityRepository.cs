/*
 * Declares the scheduled-activity contract from listing through execution: filtered, paged lists
 * of all, pending and done activities; loading one activity and its running details; changing
 * status; recording a user's participation, hours, travel and step states; reading step states and
 * notes; and creating or modifying activities. The Task-returning members are asynchronous, while
 * the note helpers and the GetMy getters are synchronous and take a list of ActivityPartecipation
 * as their only argument.
 */
using Briteria.UIEntities.Entities;
using rides.protocol;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public interface IScheduledActivityRepository
    {
        /// <summary>
        /// The nullable instrument and spare-parts flags allow a third, unset state, and pageNumber
        /// defaults to null; of the three list methods, only this one takes an operator name and a
        /// finished flag.
        /// </summary>
        Task<ResGetActivityList> GetActivityList(DateTime _fromDate, DateTime _toDate, bool _isPaused, bool _isRunning,
            bool _isTopPerform, bool _isFinished, string _operatorName, string _activityName,
            List<UrgencyCode> _priorityId, List<ActivityType> _type, bool? _instrument, bool? _spareParts,
            List<int> _RideFilter, List<int> _CategoryFilter, int? pageNumber = null);

        /// <summary>
        /// Keeps only the paused, running and to-perform flags, with no finished flag and no
        /// operator name.
        /// </summary>
        Task<ResGetActivityList> GetActivityPendingList(DateTime _fromDate, DateTime _toDate, bool _isPaused, bool _isRunning, bool _isTopPerform,
            string _activityName, List<UrgencyCode> _priorityId, List<ActivityType> _type, bool? _instrument, bool? _spareParts,
            List<int> _RideFilter, List<int> CategoryFilter, int? pageNumber = null);

        /// <summary>
        /// Takes no state flags at all; getOnlyNumberOfElement defaults to false and comes after
        /// the optional pageNumber.
        /// </summary>
        Task<ResGetActivityList> GetActivityDoneList(DateTime _fromDate, DateTime _toDate, string _activityName,
            List<UrgencyCode> _priorityId,
            List<ActivityType> _type, bool? _instrument, bool? _spareParts, List<int> _RideFilter, List<int> _CategoryFilter,
            int? pageNumber = null, bool getOnlyNumberOfElement = false);

        Task<ScheduledActivity> GetScheduledActivity(int _ActivityID);

        Task<ScheduledActivity> GetScheduledActivityOnline(int _ActivityID);

        Task<RunningActivityAdditionalInformation> GetRunningActivityAdditionalInformation(
            List<ActivityPartecipation> activityPartecipations);

        Task<RunningActivityAdditionalInformation> GetRunningActivityAdditionalInformationOnline(
            List<ActivityPartecipation> activityPartecipations);

        /// <summary>
        /// Takes both the new and the previous ActivityState along with the scheduled activity id.
        /// </summary>
        Task<bool> SetSchedActivityStatus(ActivityState newStatus, ActivityState previousStatus,
            int scheduledActivityId);


        Task<bool> SetSchedActivityPartecipation(int _SchedulActivID);

        /// <summary>
        /// Hours and minutes are nullable and the note is required, while the extra-hour, travel,
        /// receipt, km and vehicle arguments all default to null.
        /// </summary>
        Task<bool> SetSchedActivityPartecipationDetail(int scheduledActivityId, int? _Hours, int? _Minutes,
            string _Note, int? _HourExtra = null, int? _TravelGoingHour = null, int? _TravelReturnHour = null,
            string _Receipt = null, int? _km = null, string _Vehicle = null);

        /// <summary>
        /// Records one step by stepId, with a nullable checked flag, a note, and GPS latitude and
        /// longitude passed as strings.
        /// </summary>
        Task<bool> UploadActivityExecute_SingleStepState(int ScheduledActivityId, bool? _StepsChecked, int stepId,
            string _StepsNotes, string GPSLatitude, string GPSLongitude);
        /// <summary>
        /// Bulk form that takes two lists, checked flags and notes, with no step ids alongside
        /// them.
        /// </summary>
        Task<bool> UploadActivityExecute_StepStateAndComment(int ScheduledActivityId, List<bool?> _StepsChecked, List<string> _StepsNotes);

        /// <summary>
        /// Here each note and each status is paired with an int key, in two separate lists.
        /// </summary>
        Task<bool> SetSchedActivityPartecipationStep(int _SchedulActivID, List<KeyValuePair<int, string>> stepKVPNote,
            List<KeyValuePair<int, bool?>> stepKVPStatus);

        Task<List<StepState>> GetScheduledActivityStepState(int _activityID);

        /// <summary>
        /// Takes a UserId in addition to the activity id, unlike the other two step-state getters.
        /// </summary>
        Task<List<StepState>> GetOtherScheduledActivityStepState(int _activityID, int UserId);

        Task<List<StepState>> GetScheduledActivityStepStateOnline(int _activityID);

        List<UserNote> GetAllUserActivityNotes(List<ActivityPartecipation> _ActivityPartecipation);


        List<UserNote> GetOtherUserActivityNotes(List<ActivityPartecipation> activityPartecipations);

        List<string> GetMyActivityNotes(List<ActivityPartecipation> activityPartecipations);

        DateTime GetMyScheduledActivityTimeSpent(List<ActivityPartecipation> activityPartecipations);

        DateTime GetMyScheduledActivityTimeExtra(List<ActivityPartecipation> activityPartecipations);

        DateTime GetMyScheduledActivityTimeGoing(List<ActivityPartecipation> activityPartecipations);

        DateTime GetMyScheduledActivityTimeBack(List<ActivityPartecipation> activityPartecipations);

        string GetMyScheduledActivityDistance(List<ActivityPartecipation> activityPartecipations);

        string GetMyScheduledActivityReceipt(List<ActivityPartecipation> activityPartecipations);

        string GetMyScheduledActivityVehicle(List<ActivityPartecipation> activityPartecipations);

        string GetMyScheduledActivityNote(List<ActivityPartecipation> activityPartecipations);

        /// <summary>
        /// Takes no arguments, so the steps it checks are not passed in by the caller.
        /// </summary>
        Task<bool> CheckAllStepsIsPopulated();

        /// <summary>
        /// Short overload taking only a description and a category ride; the longer overload below
        /// adds priority, type and optional details.
        /// </summary>
        Task<ScheduledActivity> CreateNewScheduledActivity(string ShortDescription, CategoryRide CategoryRideStructSelected);

        /// <summary>
        /// Extra hours, travel hours and km default to 0 here rather than null, while the two
        /// flags, note, time, receipt and vehicle default to null.
        /// </summary>
        Task<ScheduledActivity> CreateNewScheduledActivity(string ShortDescription, CategoryRide CategoryRideStructSelected, UrgencyCode Priority, ActivityType Type,
            bool? SpecialToolNeeded = null, bool? SparePartsNeeded = null, string MyNote = null, DateTime? SelectTime = null,
            int? _HourExtra = 0, int? _TravelGoingHour = 0, int? _TravelReturnHour = 0, string _Receipt = null, int? _km = 0,
            string _Vehicle = null);

        /// <summary>
        /// Returns a nullable bool, unlike the Task&lt;bool&gt; setters in this contract, so a
        /// third outcome is possible.
        /// </summary>
        Task<bool?> ModifyScheduledActivity(int ScheduledActivityId, CategoryRide CategoryRideStructSelected, string ShortDescription,
            UrgencyCode Priority, ActivityType Type, bool? SpecialToolNeeded = null, bool? SparePartsNeeded = null);

        /// <summary>
        /// Takes the same paused, running and to-perform flags as the pending list, limited to one
        /// ride.
        /// </summary>
        Task<bool> IsThereAnyPendingActivityForRide(int rideId, bool isPaused, bool isRunning, bool isToPerform);

        Task<bool> IsSchedActPartecipationSetToUser(int scheduledActivityId);
    }
}
