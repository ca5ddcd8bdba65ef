using Briteria.DataLogic;

namespace Briteria.BusinessLogic
{
    /// <summary>The RR objects (online operations of 006) the repositories call; set up by Initialize().</summary>
    public static class RepoRRManager
    {
        /// <summary>
        /// Every property stays null until Initialize() runs; the repositories read them on each
        /// call.
        /// </summary>
        public static RRActivity RRActivity { get; private set; }
        public static RRConnectionManagement RRConnectionManagement { get; private set; }
        public static IUtCdate RRDateTime { get; private set; }
        public static RRDownloadAttachments RRDownloadAttachments { get; private set; }
        public static IMessaging RRMessaging { get; private set; }
        public static INotifications RRNotifications { get; private set; }
        public static IPlc RrPlc { get; private set; }
        public static RRRide RRRide { get; private set; }
        public static RRSpareParts RRSpareParts { get; private set; }
        public static RRUrgencyCode RRUrgencyCode { get; private set; }

        public static void Initialize()
        {
            RRActivity = new RRActivity();
            RRConnectionManagement = new RRConnectionManagement();
            // RRDateTime is exposed through IUtCdate, and RRUTCdate is what fills it.
            RRDateTime = new RRUTCdate();
            RRDownloadAttachments = new RRDownloadAttachments();
            RRMessaging = new RRMessaging();
            RRNotifications = new RRNotifications();
            RrPlc = new RRPlc();
            RRRide = new RRRide();
            RRSpareParts = new RRSpareParts();
            RRUrgencyCode = new RRUrgencyCode();
        }
    }
}
