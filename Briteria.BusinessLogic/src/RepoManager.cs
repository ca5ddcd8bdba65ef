using Briteria.Business.Repositories;
using Briteria.BusinessLogic.Repositories;

namespace Briteria.BusinessLogic
{
    /// <summary>Registry of the repositories the pages call; set up by Initialize().</summary>
    public static class RepoManager
    {
        /// <summary>
        /// Every property stays null until Initialize() runs, so it must run before any page or
        /// repository reads it; RideRepository reaches other repositories through these properties.
        /// </summary>
        public static IActivityAttachmentRepository ActivityAttachmentRepository { get; private set; }
        public static ICategoryRepository CategoryRepository { get; private set; }
        public static IFileAttachmentRepository FileAttachmentRepository { get; private set; }
        public static IMessageRepository MessageRepository { get; private set; }
        public static INotificationsRepository NotificationsRepository { get; private set; }
        public static IPlcAlarmRawRepository PlcAlarmRawRepository { get; private set; }
        public static IPlcParameterStatusRawRepository PlcParameterStatusRawRepository { get; private set; }
        public static IPlcRepository PlcRepository { get; private set; }
        public static IRideRepository RideRepository { get; private set; }
        public static IRSSFeedRepository RSSFeedRepository { get; private set; }
        public static IScheduledActivityRepository ScheduledActivityRepository { get; private set; }
        public static IServiceInfoFromServerRepository ServiceInfoFromServerRepository { get; private set; }
        public static IToolRepository ToolRepository { get; private set; }
        public static IUserRepository UserRepository { get; private set; }

        /// <summary>
        /// Each call replaces every repository with a new instance, so references taken before a
        /// second call keep pointing at the old ones.
        /// </summary>
        public static void Initialize()
        {
            // The shown repositories read RepoRRManager only when their methods run, so
            // RepoRRManager.Initialize() only has to run before the first call, not before this
            // one.
            ActivityAttachmentRepository = new Repositories.ActivityAttachmentRepository();
            CategoryRepository = new Repositories.CategoryRepository();
            FileAttachmentRepository = new Repositories.FileAttachmentRepository();
            MessageRepository = new Repositories.MessageRepository();
            NotificationsRepository = new Repositories.NotificationsRepository();
            PlcAlarmRawRepository = new Repositories.PlcAlarmRawRepository();
            PlcParameterStatusRawRepository = new Repositories.PlcParameterStatusRawRepository();
            PlcRepository = new Repositories.PlcRepository();
            RideRepository = new Repositories.RideRepository();
            RSSFeedRepository = new Repositories.RSSFeedRepository();
            ScheduledActivityRepository = new Repositories.ScheduledActivityRepository();
            ServiceInfoFromServerRepository = new Repositories.ServiceInfoFromServerRepository();
            ToolRepository = new Repositories.ToolRepository();
            UserRepository = new Repositories.UserRepository();
        }
    }
}
