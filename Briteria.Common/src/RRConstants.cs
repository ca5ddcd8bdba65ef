/*
 * Application-wide compile-time constants: attachment sizes, network timings, gesture thresholds,
 * page-transition directions, media action codes, paging limits and the string keys used for
 * intents and page names.
 */
namespace Briteria.Common
{
    public static class RRConstants
    {
        //comunicazione
        public const int NotificationPort = 8085;

        //attachments
        public const int MaxSizeAttachmentChunkDownload = 1024 * 100;
        /// <summary>
        /// 1024 * 100 = 102400, the same chunk size as the download limit.
        /// </summary>
        public const int MaxSizeAttachmentChunkUpload = 1024 * 100;
        /// <summary>
        /// Kept as a literal rather than a computed product.
        /// </summary>
        public const int MaxSizeAttachmentEncryption = 20623360;
        public const int DefaultThumbnailWidth = 100;
        /// <summary>
        /// Paired with the width above to give a 100 x 100 default thumbnail.
        /// </summary>
        public const int DefaultThumbnaiHeight = 100;
        /// <summary>
        /// Declared long; 200 * 1024 * 1024 = 209715200, which still fits int arithmetic before
        /// widening.
        /// </summary>
        public const long DefaultMaxFileCacheSize = 200 * 1024 * 1024;

        //comunicazione TCP
        public const int DefaultServerTimeout = 120;
        /// <summary>
        /// The value of 30000 here and the two below carry their unit only in the name suffix.
        /// </summary>
        public const int DefaultApiTimeoutMill = 30000;
        public const int DefaultBetweenRetryMill = 1000;
        public const int DefaultMaxRetryMill = 7000;

        //gesture
        public const float DistanceThreshold = 100f;
        /// <summary>
        /// Shares the value 100 with the distance threshold above, so both gesture tests use the
        /// same magnitude.
        /// </summary>
        public const float VelocityThreshold = 100f;

        /// <summary>
        /// Explicit values let a direction be stored or passed as an int and cast back; Default is
        /// 0, so an unset int maps to it.
        /// </summary>
        public enum Transition
        {
            Default = 0,
            TopToBottom = 1,
            LeftToRight = 2,
            BottomToTop = 3,
            RightToLeft = 4
        }

        //attivita
        public const int ActionTakePicture    = 1;
        public const int ActionSelectPicture  = 2;
        public const int ActionTakeVideo      = 3;
        public const int ActionSelectVideo    = 4;
        public const int ActionTakeAudio      = 5;
        public const int ActionSelectAudio    = 6;
        public const int ActionSelectFile     = 7;

        //message
        //ogni pagina di messaggi, conterra' al max 10 messaggi
        public const int MaxMessagesPerPage = 10;
        //ogni pagina di discussioni, conterra' al max 10 discussioni
        public const int MaxDiscussionsPerPage = 10;


        //internal
        public const int MaxActivitiesPerPage = 25;

       
        /// <summary>
        /// These names are compared as plain strings, so a rename must match on both sending and
        /// receiving sides.
        /// </summary>
        public const string ActivityChangedIntentName = "ActivityChanged";
        public const string TransitionIntentName = "Transition";
        public const string TransitionForNextPageIntentName = "TransitionForNextPage";
        public const string PreviousPageIntentName = "PreviousPage";
        public const string DisableOnFlingIntentName = "DisableOnFling";

        /// <summary>
        /// Page names identify screens as string keys; each value equals the constant's name
        /// without the PageName suffix.
        /// </summary>
        public const string MainMenuPageName = "MainMenu";
        public const string ActivitiesPendingPageName = "ActivitiesPending";
        public const string ActivityDetailsPageName = "ActivityDetails";
        public const string ActivityExecutePageName = "ActivityExecute";
        public const string MenuActivityPageName = "MenuActivity";
        public const string ActivityNewPageName = "ActivityNew";
        public const string HistoryActivitiesPageName = "HistoryActivities";
        public const string HistoryActivityDetailsPageName = "HistoryActivityDetails";
        public const string MessageNewPageName = "MessageNew";
        public const string MessageViewPageName = "MessageView";
        public const string MessagesInOutPageName = "MessagesInOut";
        public const string SelectSubjectPageName = "SelectSubject";
        public const string PlcAlarmPageName = "PlcAlarm";
        public const string MenuStatusPageName = "MenuStatus";

        /// <summary>
        /// A second package name, App.Global.PackageName, is the one the SD card helper matches
        /// against.
        /// </summary>
        public const string PackageName = "briteria.opera.industry";

        /// <summary>
        /// A const bool is compiled into each place that reads it, so changing it needs a rebuild
        /// of those callers.
        /// </summary>
        public const bool ConfirmOperation = true;
    }
}
