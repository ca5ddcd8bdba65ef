/*
 * Fetches, creates and updates scheduled maintenance activities for the current user by choosing
 * between a local database (RepoDBManager) and remote calls (RepoRRManager). Activity lists funnel
 * through one private router: unfinished activities are always read locally, while finished ones
 * are read remotely only when DataBuffer.Storage reports a connection. A second group of helpers
 * takes a list of ActivityPartecipation entries and pulls out the current user's notes, hours,
 * travel times, distance, receipt and vehicle, filling in empty defaults when nothing matches.
 * AppSettings.CurrentUser and DataBuffer.Storage.CurrentScheduledActivity are shared state read
 * throughout, so both must be set before most methods are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteria.DBManager;
using rides.protocol;
using Briteria.UIEntities.Entities;
using Briteria.Common;
using Briteria.Storage;
using Briteria.DBManager.Database;
using Briteria.DataBuffer;
using Briteria.Storage.Entities;

namespace Briteria.BusinessLogic.Repositories
{
    public class ScheduledActivityRepository : IScheduledActivityRepository
    {
        /// <summary>
        /// Passes every filter straight to the router with distinct set to true; the _isFinished
        /// flag alone decides whether the local or the remote source is used.
        /// </summary>
        public async Task<ResGetActivityList> GetActivityList(DateTime _fromDate, DateTime _toDate, bool _isPaused, bool _isRunning, bool _isTopPerform, bool _isFinished, string _operatorName, string _activityName, List<UrgencyCode> _priorityId, List<ActivityType> _type, bool? _instrument, bool? _spareParts, List<int> _RideFilter, List<int> CategoryFilter, int? pageNumber = null)
        {
            return await PrivateGetActivityList(_fromDate, _toDate, _isPaused, _isRunning, _isTopPerform, _isFinished, _operatorName, _activityName, _priorityId, _type, _instrument, _spareParts, _RideFilter, CategoryFilter, true, pageNumber);
        }

        /// <summary>
        /// Forces _isFinished to false and the operator name to empty, so this list is always
        /// served by the local database, whatever the connection state.
        /// </summary>
        public async Task<ResGetActivityList> GetActivityPendingList(DateTime _fromDate, DateTime _toDate, bool _isPaused, bool _isRunning, bool _isTopPerform, string _activityName, List<UrgencyCode> _priorityId, List<ActivityType> _type, bool? _instrument, bool? _spareParts, List<int> _RideFilter, List<int> CategoryFilter, int? pageNumber = null)
        {
            return await PrivateGetActivityList(_fromDate, _toDate, _isPaused, _isRunning, _isTopPerform, false, string.Empty, _activityName, _priorityId, _type, _instrument, _spareParts, _RideFilter, CategoryFilter, true, pageNumber);
        }

        /// <summary>
        /// Forces the paused, running and to-perform flags off and _isFinished on, so the remote
        /// source is used when connected; getOnlyNumberOfElement switches to the count-only remote
        /// call.
        /// </summary>
        public async Task<ResGetActivityList> GetActivityDoneList(DateTime _fromDate, DateTime _toDate, string _activityName, List<UrgencyCode> _priorityId, List<ActivityType> _type, bool? _instrument, bool? _spareParts, List<int> _RideFilter, List<int> _CategoryFilter, int? pageNumber = null, bool getOnlyNumberOfElement = false)
        {
            return await PrivateGetActivityList(_fromDate, _toDate, false, false, false, true, string.Empty, _activityName, _priorityId, _type, _instrument, _spareParts, _RideFilter, _CategoryFilter, false, pageNumber, getOnlyNumberOfElement);
        }

        /// <summary>
        /// Picks the data source in three steps: unfinished means local, finished and offline means
        /// local, finished and online means remote. The local query takes no operator, type,
        /// instrument, spare-parts, distinct or page arguments, so those filters only affect the
        /// remote path.
        /// </summary>
        private async Task<ResGetActivityList> PrivateGetActivityList(DateTime _fromDate, DateTime _toDate, bool _isPaused, bool _isRunning, bool _isTopPerform, bool _isFinished, string _operatorName, string _activityName, List<UrgencyCode> _priorityId, List<ActivityType> _type, bool? _instrument, bool? _spareParts, List<int> _ridesList, List<int> _categoriesList, bool distinct = true, int? pageNumber = default(int?), bool getOnlyNumberOfElement = false)
        {
            // Unfinished activities (paused, running or to perform) are read from the local
            // database for the current user, even when a connection exists.
            if (!_isFinished)
            {
                return new ResGetActivityList()
                {
                    Activities = await RepoDBManager.RepoDBManager.DBActivity.GetActivities(AppSettings.CurrentUser.UserId, _fromDate, _toDate, _isPaused, _isRunning, _isTopPerform, _isFinished, _activityName, _priorityId, _ridesList, _categoriesList)
                };
            }
            else
            {
                // With no connection, finished activities are read from the local database, so the
                // result holds only what was stored locally.
                if (!DataBuffer.Storage.ConnectionPresent)
                {
                    return new ResGetActivityList()
                    {
                        Activities = await RepoDBManager.RepoDBManager.DBActivity.GetActivities(AppSettings.CurrentUser.UserId, _fromDate, _toDate, _isPaused, _isRunning, _isTopPerform, _isFinished, _activityName, _priorityId, _ridesList, _categoriesList)
                    };
                }
                else
                {
                    // Online, the remote call returns a full ResGetActivityList; the count variant
                    // is given the same filters and page but no trailing null argument.
                    if (!getOnlyNumberOfElement)
                    {
                        return await RepoRRManager.RRActivity.GetActivityListTask(_fromDate, _toDate, _isPaused, _isRunning, _isTopPerform, _isFinished, _operatorName, _activityName, _priorityId, _type, _instrument, _spareParts, _ridesList, _categoriesList, distinct, pageNumber, null);
                    }
                    else
                    {
                        return await RepoRRManager.RRActivity.GetActivityListNumberTask(_fromDate, _toDate, _isPaused, _isRunning, _isTopPerform, _isFinished, _operatorName, _activityName, _priorityId, _type, _instrument, _spareParts, _ridesList, _categoriesList, distinct, pageNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one activity by id from the local database; the creation methods below use it to
        /// read back what they just created.
        /// </summary>
        public async Task<ScheduledActivity> GetScheduledActivity(int _ActivityID)
        {
            return await RepoDBManager.RepoDBManager.DBActivity.GetActivity(_ActivityID);
        }

        /// <summary>
        /// Same lookup as GetScheduledActivity but through the remote activity service, passing
        /// null as its second argument.
        /// </summary>
        public async Task<ScheduledActivity> GetScheduledActivityOnline(int _ActivityID)
        {
            return await RepoRRManager.RRActivity.GetActivityTask(_ActivityID, null);
        }

        /// <summary>
        /// Builds the extra details shown for a running activity from local data. Notes and
        /// personal figures come from the given participations, while step states are read for
        /// DataBuffer.Storage.CurrentScheduledActivity, so that stored activity must be the one
        /// these participations belong to. Calls go through the shared
        /// RepoManager.ScheduledActivityRepository instance rather than this object.
        /// </summary>
        public async Task<RunningActivityAdditionalInformation> GetRunningActivityAdditionalInformation(List<ActivityPartecipation>activityPartecipations)
        {
            RunningActivityAdditionalInformation CurrentRunningActivityAdditionalInformation = 
                new RunningActivityAdditionalInformation();
            //Note
            CurrentRunningActivityAdditionalInformation.MyActivityNotes = RepoManager.ScheduledActivityRepository.GetMyActivityNotes(activityPartecipations);
            // GetMyActivityNotes returns null only for a null or empty list; this turns that into
            // a list holding one empty string. A non-empty list with no entry for the current user
            // yields an empty list, which is kept as is.
            if (CurrentRunningActivityAdditionalInformation.MyActivityNotes == null)
            {
                CurrentRunningActivityAdditionalInformation.MyActivityNotes = new List<string>();
                CurrentRunningActivityAdditionalInformation.MyActivityNotes.Add(string.Empty);
            }
            CurrentRunningActivityAdditionalInformation.OtherActivityNotes = 
                RepoManager.ScheduledActivityRepository.GetOtherUserActivityNotes(activityPartecipations);
            //Steps
            CurrentRunningActivityAdditionalInformation.ActivitySteps =
                await RepoManager.ScheduledActivityRepository.GetScheduledActivityStepState(DataBuffer.Storage.CurrentScheduledActivity.ScheduledActivityId);
            // Step states of the other participants are read by excluding the current user's id.
            CurrentRunningActivityAdditionalInformation.OtherActivitySteps = 
                await RepoManager.ScheduledActivityRepository.GetOtherScheduledActivityStepState
                (DataBuffer.Storage.CurrentScheduledActivity.ScheduledActivityId, AppSettings.CurrentUser.UserId);
            // Each of these helpers scans the list for the current user and falls back to midnight
            // today or an empty string when no entry matches.
            CurrentRunningActivityAdditionalInformation.TimeSpent = RepoManager.ScheduledActivityRepository.GetMyScheduledActivityTimeSpent(activityPartecipations);
            CurrentRunningActivityAdditionalInformation.TimeExtra = RepoManager.ScheduledActivityRepository.GetMyScheduledActivityTimeExtra(activityPartecipations);
            CurrentRunningActivityAdditionalInformation.TimeGoing = RepoManager.ScheduledActivityRepository.GetMyScheduledActivityTimeGoing(activityPartecipations);
            CurrentRunningActivityAdditionalInformation.TimeBack = RepoManager.ScheduledActivityRepository.GetMyScheduledActivityTimeBack(activityPartecipations);
            CurrentRunningActivityAdditionalInformation.Distance = RepoManager.ScheduledActivityRepository.GetMyScheduledActivityDistance(activityPartecipations);
            CurrentRunningActivityAdditionalInformation.Expenses = RepoManager.ScheduledActivityRepository.GetMyScheduledActivityReceipt(activityPartecipations);
            CurrentRunningActivityAdditionalInformation.Vehicle = RepoManager.ScheduledActivityRepository.GetMyScheduledActivityVehicle(activityPartecipations);
            CurrentRunningActivityAdditionalInformation.Note = RepoManager.ScheduledActivityRepository.GetMyScheduledActivityNote(activityPartecipations);
            return CurrentRunningActivityAdditionalInformation;
        }
        /// <summary>
        /// Online counterpart of GetRunningActivityAdditionalInformation: notes, times, distance,
        /// receipt, vehicle and note are all taken from
        /// DataBuffer.Storage.CurrentScheduledActivity.ActivityPartecipation, and step states come
        /// from the remote service.
        /// </summary>
        public async Task<RunningActivityAdditionalInformation> GetRunningActivityAdditionalInformationOnline(List<ActivityPartecipation> activityPartecipations)
        {
            RunningActivityAdditionalInformation CurrentRunningActivityAdditionalInformation =
                new RunningActivityAdditionalInformation();
            //Note
            CurrentRunningActivityAdditionalInformation.MyActivityNotes =
                RepoManager.ScheduledActivityRepository.GetMyActivityNotes(DataBuffer.Storage.CurrentScheduledActivity.ActivityPartecipation);
            // Same null-to-single-empty-note substitution as the offline variant.
            if (CurrentRunningActivityAdditionalInformation.MyActivityNotes == null)
            {
                CurrentRunningActivityAdditionalInformation.MyActivityNotes = new List<string>();
                CurrentRunningActivityAdditionalInformation.MyActivityNotes.Add(string.Empty);
            }
            CurrentRunningActivityAdditionalInformation.OtherActivityNotes =
                RepoManager.ScheduledActivityRepository.GetOtherUserActivityNotes(DataBuffer.Storage.CurrentScheduledActivity.ActivityPartecipation);
            //Steps
            CurrentRunningActivityAdditionalInformation.ActivitySteps =
                await RepoManager.ScheduledActivityRepository.GetScheduledActivityStepStateOnline(DataBuffer.Storage.CurrentScheduledActivity.ScheduledActivityId);
            // Unlike the offline variant, OtherActivitySteps is left unset here.
            CurrentRunningActivityAdditionalInformation.TimeSpent =
                RepoManager.ScheduledActivityRepository.GetMyScheduledActivityTimeSpent(DataBuffer.Storage.CurrentScheduledActivity.ActivityPartecipation);
            CurrentRunningActivityAdditionalInformation.TimeExtra =
                RepoManager.ScheduledActivityRepository.GetMyScheduledActivityTimeExtra(DataBuffer.Storage.CurrentScheduledActivity.ActivityPartecipation);
            CurrentRunningActivityAdditionalInformation.TimeGoing =
                RepoManager.ScheduledActivityRepository.GetMyScheduledActivityTimeGoing(DataBuffer.Storage.CurrentScheduledActivity.ActivityPartecipation);
            CurrentRunningActivityAdditionalInformation.TimeBack =
                RepoManager.ScheduledActivityRepository.GetMyScheduledActivityTimeBack(DataBuffer.Storage.CurrentScheduledActivity.ActivityPartecipation);
            CurrentRunningActivityAdditionalInformation.Distance =
                RepoManager.ScheduledActivityRepository.GetMyScheduledActivityDistance(DataBuffer.Storage.CurrentScheduledActivity.ActivityPartecipation);
            CurrentRunningActivityAdditionalInformation.Expenses =
                RepoManager.ScheduledActivityRepository.GetMyScheduledActivityReceipt(DataBuffer.Storage.CurrentScheduledActivity.ActivityPartecipation);
            CurrentRunningActivityAdditionalInformation.Vehicle =
                RepoManager.ScheduledActivityRepository.GetMyScheduledActivityVehicle(DataBuffer.Storage.CurrentScheduledActivity.ActivityPartecipation);
            CurrentRunningActivityAdditionalInformation.Note =
                RepoManager.ScheduledActivityRepository.GetMyScheduledActivityNote(DataBuffer.Storage.CurrentScheduledActivity.ActivityPartecipation);
            return CurrentRunningActivityAdditionalInformation;
        }

        /// <summary>
        /// Sends the status change remotely together with the previous status and the current
        /// user's id, and returns the service's success flag.
        /// </summary>
        public async Task<bool> SetSchedActivityStatus(ActivityState newStatus, ActivityState previousStatus, int scheduledActivityId)
        {
            return await RepoRRManager.RRActivity.SetSchedTaskActivityStatus(newStatus, previousStatus, scheduledActivityId, AppSettings.CurrentUser.UserId);
        }

        /// <summary>
        /// Registers the current user as a participant of the activity on the remote service.
        /// </summary>
        public async Task<bool> SetSchedActivityPartecipation(int scheduledActivityId)
        {
            return await RepoRRManager.RRActivity.SetSchedActivityPartecipation(scheduledActivityId, AppSettings.CurrentUser.UserId);
        }

        /// <summary>
        /// Sends the current user's worked hours, minutes, extra hours, travel hours, receipt,
        /// distance and vehicle for one activity; nullable values are forwarded unchanged.
        /// </summary>
        public async Task<bool> SetSchedActivityPartecipationDetail(int scheduledActivityId, int? _Hours, int? _Minutes, string _Note, int? _HourExtra, int? _TravelGoingHour, int? _TravelReturnHour, string _Receipt, int? _km, string _Vehicle)
        {
            return await RepoRRManager.RRActivity.SetSchedActivityPartecipationDetail(scheduledActivityId, AppSettings.CurrentUser.UserId, _Hours, _Minutes, _Note, _HourExtra, _TravelGoingHour, _TravelReturnHour, _Receipt, _km, _Vehicle);
        }



        /// <summary>
        /// Uploads the state of a single step for the current user together with the GPS
        /// coordinates given as strings.
        /// </summary>
        public async Task<bool> UploadActivityExecute_SingleStepState(int ScheduledActivityId, bool? _StepsChecked, int stepId, string _StepsNotes, string GPSLatitude, string GPSLongitude)
        {
            CheckedStep step = new CheckedStep();
            step.StepId = stepId;
            step.Note = _StepsNotes;
            step.StepChecked = _StepsChecked;
            // The check time is stamped in UTC at the moment of the call, not when the user ticked
            // the step.
            step.CheckedUtcDate = DateTime.Now.ToUniversalTime();

            return await RepoRRManager.RRActivity.SetSchedActivitySingleStep(ScheduledActivityId, AppSettings.CurrentUser.UserId, step, GPSLatitude, GPSLongitude);
        }

        /// <summary>
        /// Pairs each step of DataBuffer.Storage.CurrentScheduledActivity with the value at the
        /// same position in _StepsChecked and _StepsNotes, so both lists must have at least as many
        /// entries as there are steps or indexing throws ArgumentOutOfRangeException.
        /// </summary>
        public async Task<bool> UploadActivityExecute_StepStateAndComment(int ScheduledActivityId, List<bool?> _StepsChecked, List<string> _StepsNotes)
        {
            int i = 0;
            bool g = false;
            List<KeyValuePair<int, string>> stepKVPNote = new List<KeyValuePair<int, string>>();
            List<KeyValuePair<int, bool?>> stepKVPStatus = new List<KeyValuePair<int, bool?>>();
            // Steps whose checked value is null are skipped entirely, note included. For example,
            // checks [true, null, false] on steps 11, 12, 13 send states and notes only for 11 and
            // 13.
            foreach (ActivityStep step in DataBuffer.Storage.CurrentScheduledActivity.ActivitySteps)
            {
                if (_StepsChecked[i].HasValue)
                {
                    var stateKVP = new KeyValuePair<int, bool?>(step.ActivityStepId, _StepsChecked[i].Value);
                    stepKVPStatus.Add(stateKVP);

                    var noteKVP = new KeyValuePair<int, string>(step.ActivityStepId, _StepsNotes[i]);
                    stepKVPNote.Add(noteKVP);
                    g = true;
                }
                i++;
            }
            // g records whether any step had a value; when none did, nothing is sent and the
            // method returns false.
            if (g)
                return await SetSchedActivityPartecipationStep(ScheduledActivityId, stepKVPNote, stepKVPStatus);
            else
                return false;
        }

        /// <summary>
        /// Turns the step-state pairs into CheckedStep objects, attaching to each the note with the
        /// same step id, and sends them in one remote call for the current user.
        /// </summary>
        public async Task<bool> SetSchedActivityPartecipationStep(int _SchedulActivID, List<KeyValuePair<int, string>> stepKVPNote, List<KeyValuePair<int, bool?>> stepKVPStatus)
        {
            List<CheckedStep> CheckedSteps = new List<CheckedStep>();
            foreach (KeyValuePair<int, bool?> item in stepKVPStatus)
            {
                CheckedStep CheckedStep = new CheckedStep();
                string Note = string.Empty;
                // List.Find returns a default pair when no note has this key, so the note becomes
                // null; with duplicate keys the first match wins.
                Note = stepKVPNote.Find(KVP => KVP.Key == item.Key).Value;
                CheckedStep.Note = Note;
                // Convert.ToBoolean receives the boxed nullable value, so a null state is sent as
                // false.
                CheckedStep.StepChecked = Convert.ToBoolean(item.Value);
                CheckedStep.StepId = item.Key;
                CheckedStep.CheckedUtcDate = DateTime.Now.ToUniversalTime();
                CheckedSteps.Add(CheckedStep);
            }
            return await RepoRRManager.RRActivity.SetSchedActivityPartecipationStep(_SchedulActivID, AppSettings.CurrentUser.UserId, CheckedSteps);
        }


        /// <summary>
        /// Reads step states for the activity from the local database.
        /// </summary>
        public async Task<List<StepState>> GetScheduledActivityStepState(int _activityID)
        {
            return await RepoDBManager.RepoDBManager.DBActivity.GetStepState(_activityID);
        }

        /// <summary>
        /// Reads from the local database the step states recorded by users other than UserId.
        /// </summary>
        public async Task<List<StepState>> GetOtherScheduledActivityStepState(int _activityID, int UserId)
        {
            return await RepoDBManager.RepoDBManager.DBActivity.GetOtherStepState(_activityID, UserId);
        }

        /// <summary>
        /// Reads step states for the activity from the remote service, passing null as its second
        /// argument.
        /// </summary>
        public async Task<List<StepState>> GetScheduledActivityStepStateOnline(int _activityID)
        {
            return await RepoRRManager.RRActivity.GetScheduledActivityStepState(_activityID, null);
        }

        /// <summary>
        /// Copies user, date and note from every participation in input order, without filtering by
        /// user; a null or empty list gives an empty list.
        /// </summary>
        public List<UserNote> GetAllUserActivityNotes(List<ActivityPartecipation> _ActivityPartecipation)
        {
            List<UserNote> ListUserNoteAll = new List<UserNote>();

            if (_ActivityPartecipation != null && _ActivityPartecipation.Count > 0)
            {
                foreach (ActivityPartecipation _ap in _ActivityPartecipation)
                {
                    UserNote _un = new UserNote();
                    _un.User = _ap.User;
                    _un.Date = _ap.Date;
                    _un.Note = _ap.Note;
                    ListUserNoteAll.Add(_un);
                }
            }

            return ListUserNoteAll;
        }

        /// <summary>
        /// Returns the current user's notes ordered by participation date. A null or empty input
        /// returns null instead of an empty list, which callers in this class replace with a single
        /// empty note.
        /// </summary>
        public List<string> GetMyActivityNotes(List<ActivityPartecipation> activityPartecipations)
        {
            if (activityPartecipations != null && activityPartecipations.Count > 0)
            {
                return activityPartecipations
                    .Where(partecipation => partecipation.User.UserId == AppSettings.CurrentUser.UserId)
                    .OrderBy(partecipation => partecipation.Date)
                    .Select(partecipation => partecipation.Note)
                    .ToList();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Collects notes of every participant except the current user, oldest first; a null or
        /// empty input gives an empty list.
        /// </summary>
        public List<UserNote> GetOtherUserActivityNotes(List<ActivityPartecipation> activityPartecipations)
        {
            List<UserNote> userNote = new List<UserNote>();

            if (activityPartecipations != null && activityPartecipations.Count > 0)
            {
                foreach (ActivityPartecipation a in activityPartecipations.Where(part => part.User.UserId != AppSettings.CurrentUser.UserId).OrderBy(part => part.Date).ToList())
                {
                    UserNote _un = new UserNote();
                    _un.User = a.User;
                    _un.Date = a.Date;
                    _un.Note = a.Note;
                    userNote.Add(_un);
                }
            }
            return userNote;
        }

        /// <summary>
        /// With no userId, copies every participation in input order. With any userId value, the
        /// filter compares against AppSettings.CurrentUser.UserId, excludes that user and sorts by
        /// date, so the actual userId value does not change the result.
        /// </summary>
        private List<UserNote> GetPatNotes(List<ActivityPartecipation> activityPartecipations, int? userId)
        {
            List<UserNote> userNote = new List<UserNote>();

            if ((activityPartecipations != null) && (activityPartecipations.Count > 0))
            {
                if (!userId.HasValue)
                {
                    foreach (ActivityPartecipation a in activityPartecipations)
                    {
                        UserNote _un = new UserNote();
                        _un.User = a.User;
                        _un.Date = a.Date;
                        _un.Note = a.Note;
                        userNote.Add(_un);
                    }
                }
                else
                {
                    foreach (ActivityPartecipation a in activityPartecipations.Where(part => part.User.UserId != AppSettings.CurrentUser.UserId).OrderBy(part => part.Date).ToList())
                    {
                        UserNote _un = new UserNote();
                        _un.User = a.User;
                        _un.Date = a.Date;
                        _un.Note = a.Note;
                        userNote.Add(_un);
                    }
                }
            }
            return userNote;
        }

        /// <summary>
        /// Returns today's date carrying the current user's worked hours and minutes as its time of
        /// day. For example, Hour 2 and Minute 30 give today at 02:30; no matching entry, a null
        /// hour or minute, or an empty or null list give today at midnight.
        /// </summary>
        public DateTime GetMyScheduledActivityTimeSpent(List<ActivityPartecipation> activityPartecipations)
        {
            int? Hour = null;
            int? Minute = null;

            if (activityPartecipations != null)
            {
                if (activityPartecipations.Count > 0)
                {
                    // The loop does not stop at the first match, so if the current user appears
                    // more than once the last entry wins.
                    foreach (ActivityPartecipation a in activityPartecipations)
                    {
                        if (a.User.UserId == AppSettings.CurrentUser.UserId)
                        {
                            Hour = a.Hour;
                            Minute = a.Minute;
                        }
                    }
                    // The DateTime constructor throws when Hour is outside 0 to 23 or Minute
                    // outside 0 to 59, so larger stored values cannot be shown this way.
                    if (Hour != null && Minute != null)
                    {
                        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, Hour.Value, Minute.Value, 0);
                    }
                    else
                    {
                        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
                    }
                }
                else
                {
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
                }
            }
            else
            {
                return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
            }
        }

        /// <summary>
        /// Same pattern as the time-spent helper, but the hour is HourExtra and the minute is fixed
        /// at 0.
        /// </summary>
        public DateTime GetMyScheduledActivityTimeExtra(List<ActivityPartecipation> activityPartecipations)
        {
            int? Hour = null;
            int? Minute = null;

            if (activityPartecipations != null)
            {
                if (activityPartecipations.Count > 0)
                {
                    foreach (ActivityPartecipation a in activityPartecipations)
                    {
                        if (a.User.UserId == AppSettings.CurrentUser.UserId)
                        {
                            // A null HourExtra leaves Hour null, so the result falls back to
                            // midnight even though the user matched.
                            Hour = a.HourExtra;
                            Minute = 0;
                        }
                    }
                    if (Hour != null && Minute != null)
                    {
                        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, Hour.Value, Minute.Value, 0);
                    }
                    else
                    {
                        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
                    }
                }
                else
                {
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
                }
            }
            else
            {
                return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns today with the current user's TravelGoingHour as the hour and minute 0, or
        /// midnight when there is no value.
        /// </summary>
        public DateTime GetMyScheduledActivityTimeGoing(List<ActivityPartecipation> activityPartecipations)
        {
            int? Hour = null;
            int? Minute = null;

            if (activityPartecipations != null)
            {
                if (activityPartecipations.Count > 0)
                {
                    foreach (ActivityPartecipation a in activityPartecipations)
                    {
                        if (a.User.UserId == AppSettings.CurrentUser.UserId)
                        {
                            Hour = a.TravelGoingHour;
                            Minute = 0;
                        }
                    }
                    if (Hour != null && Minute != null)
                    {
                        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, Hour.Value, Minute.Value, 0);
                    }
                    else
                    {
                        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
                    }
                }
                else
                {
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
                }
            }
            else
            {
                return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns today with the current user's TravelReturnHour as the hour and minute 0, or
        /// midnight when there is no value.
        /// </summary>
        public DateTime GetMyScheduledActivityTimeBack(List<ActivityPartecipation> activityPartecipations)
        {
            int? Hour = null;
            int? Minute = null;

            if (activityPartecipations != null)
            {
                if (activityPartecipations.Count > 0)
                {
                    foreach (ActivityPartecipation a in activityPartecipations)
                    {
                        if (a.User.UserId == AppSettings.CurrentUser.UserId)
                        {
                            Hour = a.TravelReturnHour;
                            Minute = 0;
                        }
                    }
                    if (Hour != null && Minute != null)
                    {
                        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, Hour.Value, Minute.Value, 0);
                    }
                    else
                    {
                        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
                    }
                }
                else
                {
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
                }
            }
            else
            {
                return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns the current user's distance as text, or an empty string when the list is null,
        /// empty or has no entry for that user.
        /// </summary>
        public string GetMyScheduledActivityDistance(List<ActivityPartecipation> activityPartecipations)
        {
            string km = null;

            if (activityPartecipations != null)
            {
                if (activityPartecipations.Count > 0)
                {
                    foreach (ActivityPartecipation a in activityPartecipations)
                    {
                        if (a.User.UserId == AppSettings.CurrentUser.UserId)
                        {
                            // As in the other helpers, a later matching entry overwrites an
                            // earlier one.
                            km = a.Km.ToString();
                        }
                    }
                    if (km != null)
                    {
                        return km;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the current user's receipt text, falling back to an empty string when absent.
        /// </summary>
        public string GetMyScheduledActivityReceipt(List<ActivityPartecipation> activityPartecipations)
        {
            string Receipt = null;

            if (activityPartecipations != null)
            {
                if (activityPartecipations.Count > 0)
                {
                    foreach (ActivityPartecipation a in activityPartecipations)
                    {
                        if (a.User.UserId == AppSettings.CurrentUser.UserId)
                        {
                            Receipt = a.Receipt;
                        }
                    }
                    if (Receipt != null)
                    {
                        return Receipt;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the current user's vehicle text, falling back to an empty string when absent.
        /// </summary>
        public string GetMyScheduledActivityVehicle(List<ActivityPartecipation> activityPartecipations)
        {
            string Vehicle = null;

            if (activityPartecipations != null)
            {
                if (activityPartecipations.Count > 0)
                {
                    foreach (ActivityPartecipation a in activityPartecipations)
                    {
                        if (a.User.UserId == AppSettings.CurrentUser.UserId)
                        {
                            Vehicle = a.Vehicle;
                        }
                    }
                    if (Vehicle != null)
                    {
                        return Vehicle;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the current user's single note from the last matching participation, or an empty
        /// string; unlike GetMyActivityNotes it never returns null.
        /// </summary>
        public string GetMyScheduledActivityNote(List<ActivityPartecipation> activityPartecipations)
        {
            string Note = null;

            if (activityPartecipations != null)
            {
                if (activityPartecipations.Count > 0)
                {
                    foreach (ActivityPartecipation a in activityPartecipations)
                    {
                        if (a.User.UserId == AppSettings.CurrentUser.UserId)
                        {
                            Note = a.Note;
                        }
                    }
                    if (Note != null)
                    {
                        return Note;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Checks the local step states of DataBuffer.Storage.CurrentScheduledActivity and reports
        /// whether none is still StepCheckState.None.
        /// </summary>
        public async Task<bool> CheckAllStepsIsPopulated()
        {
            List<StepState> stepState = await RepoManager.ScheduledActivityRepository.
                GetScheduledActivityStepState(DataBuffer.Storage.CurrentScheduledActivity.ScheduledActivityId);
            // All returns true on an empty list, so an activity without steps counts as fully
            // populated.
            if (stepState.All(step => step.State != StepCheckState.None))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Creates an activity remotely with only the description and either a ride or a category,
        /// registers the current user as participant, then re-reads it from the local database.
        /// </summary>
        public async Task<ScheduledActivity> CreateNewScheduledActivity(string ShortDescription, CategoryRide CategoryRideStructSelected)
        {
            ScheduledActivity _ScheduledActivity = new ScheduledActivity();
            // The estimated minutes are always sent as 0.
            int _minutes = 0;

            _ScheduledActivity.ActivityShortDescr = ShortDescription;
            _ScheduledActivity.ActivityLongDescr = ShortDescription;

            // Only one of Ride or Category is set, depending on the selector's type; any other
            // type leaves both unset.
            if (CategoryRideStructSelected.Type == CategoryRide.CategoryType.Ride)
            {
                _ScheduledActivity.Ride = new Ride();
                _ScheduledActivity.Ride.RideId = CategoryRideStructSelected.CategoryRideID;
            }
            else if (CategoryRideStructSelected.Type == CategoryRide.CategoryType.Category)
            {
                _ScheduledActivity.Category = new Category();
                _ScheduledActivity.Category.CategoryId = CategoryRideStructSelected.CategoryRideID;
            }

            // A null result from the remote creation stops the process, so no participation is
            // registered and null is returned.
            ScheduledActivity _ScheduledActivityId = 
                await RepoRRManager.RRActivity.CreateScheduledActivity(_ScheduledActivity, _minutes);
            if (_ScheduledActivityId == null)
                return null;

            // The id returned by the remote service is used for the participation and for the
            // re-read, not any id built locally.
            await RepoRRManager.RRActivity.SetSchedActivityPartecipation(_ScheduledActivityId.ScheduledActivityId, AppSettings.CurrentUser.UserId);

            // The returned object is the local copy of the activity, so it reflects whatever the
            // local database holds for that id.
            ScheduledActivity SchedActTmp = await GetScheduledActivity(_ScheduledActivityId.ScheduledActivityId);

            return SchedActTmp;
        }

        /// <summary>
        /// Creates an activity with priority, type and need flags, then registers the current user,
        /// sets the activity to Running and stores the user's time, note, travel and expense
        /// details, all in that order. Returns the local copy, or null when remote creation fails.
        /// </summary>
        public async Task<ScheduledActivity> CreateNewScheduledActivity(string ShortDescription, CategoryRide CategoryRideStructSelected, 
            UrgencyCode Priority, ActivityType Type, bool? SpecialToolNeeded = null, bool? SparePartsNeeded = null, string MyNote = null, 
            DateTime? SelectTime = null, int? _HourExtra = 0, int? _TravelGoingHour = 0, int? _TravelReturnHour = 0, string _Receipt = null, int? _km = 0, string _Vehicle = null)
        {
            ScheduledActivity NewActivity = new ScheduledActivity();
            int minutes = 0;

            // Derives a negative ActivityId from the lowest id in the local table. Empty table
            // gives -1; ids {3, 7} give -3-1 = -4; ids {-2, 5} give -2-1 = -3, so the result is
            // always below every stored id and below zero.
            var t = await Database.DB.TableAsync<DB_ScheduledActivity>();
            var IdList = t.OrderBy(p => p.ScheduledActivityId).Select(s => s.ScheduledActivityId).ToList();
            if (IdList.Count == 0)
                NewActivity.ActivityId = -1;
            else if (IdList.Min() > 0)
                NewActivity.ActivityId = - IdList.Min()-1;
            else
                NewActivity.ActivityId = IdList.Min()-1;

            NewActivity.ActivityShortDescr = ShortDescription;
            NewActivity.ActivityLongDescr = ShortDescription;

            if (CategoryRideStructSelected.Type == CategoryRide.CategoryType.Ride)
            {
                NewActivity.Ride = new Ride();
                NewActivity.Ride.RideId = CategoryRideStructSelected.CategoryRideID;
            }
            else if (CategoryRideStructSelected.Type == CategoryRide.CategoryType.Category)
            {
                NewActivity.Category = new Category();
                NewActivity.Category.CategoryId = CategoryRideStructSelected.CategoryRideID;
            }

            NewActivity.UrgencyCode = Priority;
            NewActivity.ActivityType = Type;
            // Need flags are sent as a list holding one empty Tool when true; false or null leaves
            // the list unset.
            if (SpecialToolNeeded == true)
            {
                NewActivity.Instrument = new List<Tool>();
                NewActivity.Instrument.Add(new Tool());
            }
            if (SparePartsNeeded == true)
            {
                NewActivity.SpareParts = new List<Tool>();
                NewActivity.SpareParts.Add(new Tool());
            }
            int userId = AppSettings.CurrentUser.UserId;

            ScheduledActivity _ScheduledActivity =
                await RepoRRManager.RRActivity.CreateScheduledActivity(NewActivity, minutes);
            if (_ScheduledActivity != null)
            {
                // Participation goes through the shared repository, which fills in the current
                // user's id.
                await RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipation(_ScheduledActivity.ScheduledActivityId);
                // The previous status passed is the one the service returned on creation, and the
                // new status is always Running.
                await RepoRRManager.RRActivity.SetSchedTaskActivityStatus(ActivityState.Running, _ScheduledActivity.State, _ScheduledActivity.ScheduledActivityId, userId);
                // Hour and minute come from SelectTime when given; otherwise null is sent for
                // both, while the other details are sent as received, defaulting to 0 or null.
                if (SelectTime != null)
                    await RepoRRManager.RRActivity.SetSchedActivityPartecipationDetail(_ScheduledActivity.ScheduledActivityId, userId, SelectTime.Value.Hour, SelectTime.Value.Minute, MyNote, _HourExtra, _TravelGoingHour, _TravelReturnHour, _Receipt, _km, _Vehicle);
                else
                    await RepoRRManager.RRActivity.SetSchedActivityPartecipationDetail(_ScheduledActivity.ScheduledActivityId, userId, null, null, MyNote, _HourExtra, _TravelGoingHour, _TravelReturnHour, _Receipt, _km, _Vehicle);

                // Re-reads the activity from the local database so the caller gets the stored
                // version.
                ScheduledActivity SchedActTmp = await GetScheduledActivity(_ScheduledActivity.ScheduledActivityId);

                return SchedActTmp;
            }
            return null;
        }

        /// <summary>
        /// Builds an activity object holding only the id, description, ride or category, priority,
        /// type and need flags, and forwards it to the remote modify call. The nullable result is
        /// returned unchanged.
        /// </summary>
        public async Task<bool?> ModifyScheduledActivity(int ScheduledActivityId, CategoryRide CategoryRideStructSelected, string ShortDescription, 
            UrgencyCode Priority, ActivityType Type, bool? SpecialToolNeeded = null, bool? SparePartsNeeded = null)
        {
            ScheduledActivity _ScheduledActivity = new ScheduledActivity();

            _ScheduledActivity.ScheduledActivityId = ScheduledActivityId;
            _ScheduledActivity.ActivityShortDescr = ShortDescription;
            _ScheduledActivity.ActivityLongDescr = ShortDescription;

            _ScheduledActivity.ActivityType = Type;

            if (CategoryRideStructSelected.Type == CategoryRide.CategoryType.Ride)
            {
                _ScheduledActivity.Ride = new Ride();
                _ScheduledActivity.Ride.RideId = CategoryRideStructSelected.CategoryRideID;
            }
            else if (CategoryRideStructSelected.Type == CategoryRide.CategoryType.Category)
            {
                _ScheduledActivity.Category = new Category();
                _ScheduledActivity.Category.CategoryId = CategoryRideStructSelected.CategoryRideID;
            }

            _ScheduledActivity.UrgencyCode = Priority;
            _ScheduledActivity.ActivityType = Type;
            // Only a true flag adds a placeholder Tool; false and null both leave Instrument or
            // SpareParts unset.
            if (SpecialToolNeeded == true)
            {
                _ScheduledActivity.Instrument = new List<Tool>();
                _ScheduledActivity.Instrument.Add(new Tool());
            }
            if (SparePartsNeeded == true)
            {
                _ScheduledActivity.SpareParts = new List<Tool>();
                _ScheduledActivity.SpareParts.Add(new Tool());
            }

            bool? result = await RepoRRManager.RRActivity.ModifyScheduledActivity(_ScheduledActivity);
            return result;
        }

        /// <summary>
        /// Queries the local database for the current user's unfinished activities on one ride,
        /// over the full date range and with no name, priority or category filter, and reports
        /// whether any were found.
        /// </summary>
        public async Task<bool> IsThereAnyPendingActivityForRide(int rideId, bool isPaused, bool isRunning, bool isToPerform)
        {
            List<int> _ridesList = new List<int>();
            _ridesList.Add(rideId);

            // DateTime.MinValue and DateTime.MaxValue make the date filter cover every possible
            // date.
            List<ScheduledActivity> scheduledActivities = await RepoDBManager.RepoDBManager.DBActivity.GetActivities(AppSettings.CurrentUser.UserId,
                DateTime.MinValue, DateTime.MaxValue, isPaused, isRunning, isToPerform, false, string.Empty, null, _ridesList, null);
            if (scheduledActivities.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the activity from the local database and checks whether the current user appears
        /// among its participants.
        /// </summary>
        public async Task<bool> IsSchedActPartecipationSetToUser(int scheduledActivityId)
        {
            ScheduledActivity _scheduledActivity = await RepoDBManager.RepoDBManager.DBActivity.GetActivity(scheduledActivityId);

            // Any returns false for an empty participation list.
            return _scheduledActivity.ActivityPartecipation.Any(t => t.User.UserId == AppSettings.CurrentUser.UserId);
        }
    }
}
