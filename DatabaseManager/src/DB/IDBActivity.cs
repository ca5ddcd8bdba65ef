using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Briteria.Storage.Entities;
using rides.protocol;

namespace DatabaseManager.DB
{
    /// <summary>
    /// RepoDBManager exposes the single instance as DBActivity, typed as this interface. Members
    /// added to the class must also be declared here to be callable.
    /// </summary>
    public interface IDBActivity : IDBGenerics
    {
        Task<List<ScheduledActivity>> GetActivities(int UserId, DateTime _fromDate, DateTime _toDate,
            bool _isPaused, bool _isRunning, bool _isTopPerform, bool _isFinished, string _activityName,
            List<UrgencyCode> _priorityId, List<int> _ridesList, List<int> _categoriesList);
        Task<ScheduledActivity> GetActivity(int schedAsctId);
        Task<List<DB_ScheduledActivity_User_Permission>> GetActivityListAuthorized(int userId);
        Task<List<StepState>> GetStepState(int ScheduledActivityId);
        Task<List<StepState>> GetOtherStepState(int ScheduledActivityId, int UserId);
    }
}
