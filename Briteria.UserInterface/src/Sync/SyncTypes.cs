using System;

namespace Briteria.UserInterface.Sync
{
    // Phases of a database sync, in the order SyncEngine runs them (the dialogs show progress by this order).
    public enum DbSyncPhase
    {
        /// <summary>
        /// None is 0 and therefore the value of an unset phase. Keep it first, because the dialogs
        /// show progress in member order.
        /// </summary>
        None,
        UpdatePendingActivitiesVisibility,
        UpdateCompletedActivitiesVisibility,
        UpdateRemovedSpareParts,
        UpdateUsers,
        UpdateUrgencyCodes,
        UpdateAttachments,
        UpdateCategories,
        UpdateTools,
        UpdateSpareParts,
        UpdateRides,
        UpdateWarehouses,
        UpdateActivityLinkedTo,
        UpdateQrCodeFilter,
        UpdatePendingActivities,
        UpdateToDoActivities,
        UpdateCompletedActivities,
        UpdateAttachmentsVisibility,
        CommitScheduledActivity,
        CommitTicket,
        CommitFinalize,
        CleanupAttachments,
        RemovePhisicalFiles
    }

    /// <summary>
    /// All is 0, so an unset option means All.
    /// </summary>
    public enum DbSyncOptions
    {
        All,
        IgnoreHistory,
        IgnoreUncompleted,
        IgnoreHistoryAndUncompleted,
        IgnoreCleanAttachment
    }

    /// <summary>
    /// None is 0 and is the value of an unset support phase.
    /// </summary>
    public enum DbSyncSupportPhase
    {
        None,
        PrepareDb,
        ZipDb,
        PrepareLogs,
        ZipLog,
        PrepareComplete,
        SendFiles,
        SendComplete,
        CleaningFolder,
        Complete
    }

    /// <summary>
    /// None (0) means no error. Undefined is a separate member and is not the default.
    /// </summary>
    public enum TaskErrorCode
    {
        None,
        ConnectionUnavailable,
        OperationTimeout,
        OtherActiveSession,
        OtherOperationRunning,
        ApiError,
        Undefined
    }

    // A file to send or receive (attachment or support file).
    public class FileObj
    {
        /// <summary>
        /// False on a new instance; the int ids start at 0 and LocalToken and StepId start as null.
        /// </summary>
        public bool TransferDone { get; set; }
        public int AttachmentId { get; set; }
        public int LocalAttachmentId { get; set; }
        public Guid? LocalToken { get; set; }
        public int ContentId { get; set; }
        public long Size { get; set; }
        public int FileDataId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string ThumbFilePath { get; set; }
        public string TempFilePath { get; set; }
        public int ScheduledActivityId { get; set; }
        public int ActivityId { get; set; }
        public int RideId { get; set; }
        public int CategoryId { get; set; }
        public int? StepId { get; set; }
        public string StepName { get; set; }
        public int StepIndex { get; set; }
        public string FieldName { get; set; }
        public string ContainerFilename { get; set; }
        public bool IsCompressed { get; set; }
    }
}
