/*
 * Shows a dialog with the state of database sync and file transfer, refreshed live from
 * AppServices.Sync. OnCreateView inflates the layout, caches the widgets, sets fixed labels,
 * performs one immediate refresh, then subscribes UpdateGuiSyncInfo to six sync events; OnDestroy
 * removes those subscriptions. Each refresh moves to the UI thread and rereads the current and
 * last info for both sections. It derives a waiting, scheduled or running status from start time
 * and connectivity, then shows either progress widgets or the last run's error and warnings. The
 * file also defines the event-argument classes carried by sync and support-file events.
 */
using System;
using System.Linq;
using Environment = System.Environment;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Briteria.UserInterface.Utils;
using static Briteria.UserInterface.AppServices;

namespace Briteria.UserInterface.Sync
{
    public class SyncStatusDialogFragment : DialogFragment
    {
        #region Fields
        /// <summary>
        /// Display states produced by GetSyncStatus: Running when the current info has a start
        /// time, otherwise WaitingConn or Scheduled depending on connectivity.
        /// </summary>
        public enum SyncStatusEnum { WaitingConn, Scheduled, Running }

        //Database
        TextView _dbTitle;
        /// <summary>
        /// The numbered views are fixed label captions filled by LocalizeResources; _dbView3 and
        /// _fileView3 to _fileView6 are shown and hidden together with the values they caption.
        /// </summary>
        TextView _dbView1;
        TextView _dbView2;
        //last operation
        TextView _dbLastOpe;
        /// <summary>
        /// Holds "-" when no previous sync has ended and is blanked once one has.
        /// </summary>
        TextView _dbLastOpeNone;

        //current status
        TextView _dbCurrStatus;

        //operation                
        TextView _dbCurrOpe;
        ProgressBar _dbProgress;
        TextView _dbPerc;
        TextView _dbError;
        TextView _dbWarning;

        //File sync         
        TextView _fileTitle;       
        TextView _fileView1;
        TextView _fileView2;
        TextView _fileWarning;
        //last operation
        TextView _fileLastOpe;
        TextView _fileLastOpeNone;

        //current status
        TextView _fileCurrStatus;

        //current operation
        TextView _fileCurrOpe;

        //dowwload and upload
        TextView _fileDownload;
        TextView _fileUpload;

        //current file transfer        
        ProgressBar _fileProgress;
        /// <summary>
        /// These two show the current single file's percentage in whichever direction is active,
        /// separate from _fileProgress, which tracks completed file counts.
        /// </summary>
        TextView _fileUploadPerc;
        ProgressBar _fileProgressPerc;

        //perc
        TextView _filePerc;

        TextView _fileError;

        TextView _dbView3;
        TextView _fileView3;
        TextView _fileView4;
        TextView _fileView5;
        TextView _fileView6;

        #endregion

        #region Static methods

        /// <summary>
        /// The bundle is stored as Arguments; nothing in this class reads it back.
        /// </summary>
        public static SyncStatusDialogFragment NewInstance(Bundle bundle)
        {
            SyncStatusDialogFragment fragment = new SyncStatusDialogFragment { Arguments = bundle };
            return fragment;
        }

        #endregion

        #region Overridden methods

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Applies the floating theme only when the resource id is nonzero; StyleNoTitle drops
            // the dialog title bar because the layout supplies its own title view.
            if (Resource.Style.FloatingDialog != 0)
            {
                int themeid = Resource.Style.FloatingDialog;
                SetStyle(StyleNoTitle, themeid);
            }
        }

        public override Android.Views.View OnCreateView(
            LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the dialog framework attaches the returned view
            // itself.
            var view = inflater.Inflate(Resource.Layout.fragment_sync_status, container, false);
            view.FindViewById<TextView>(Resource.Id.txtTitle).Text = AppResources.SyncStatus_title;
            view.FindViewById<LinearLayout>(Resource.Id.lytTest).Visibility = ViewStates.Gone;

            //init widgets of database sync
            _dbTitle = view.FindViewById<TextView>(Resource.Id.txtDbTitle);
            _dbView1 = view.FindViewById<TextView>(Resource.Id.txtDbView1);
            _dbView2 = view.FindViewById<TextView>(Resource.Id.txtDbView2);
            _dbLastOpe = view.FindViewById<TextView>(Resource.Id.txtDbLastOpe);
            _dbLastOpeNone = view.FindViewById<TextView>(Resource.Id.txtDbLastOpeNone);
            _dbCurrStatus = view.FindViewById<TextView>(Resource.Id.txtDbCurrStatus);
            _dbView3 = view.FindViewById<TextView>(Resource.Id.txtDbView3);
            _dbCurrOpe = view.FindViewById<TextView>(Resource.Id.txtDbCurrOpe);
            _dbProgress = view.FindViewById<ProgressBar>(Resource.Id.pgbDbProgress);
            _dbPerc = view.FindViewById<TextView>(Resource.Id.txtDbPerc);
            _dbError = view.FindViewById<TextView>(Resource.Id.txtDbError);
            // Colours are set once here; UpdateGuiSyncInfo only changes the text and visibility of
            // the error and warning views.
            _dbError.SetTextColor(Android.Graphics.Color.Red);
            _dbWarning = view.FindViewById<TextView>(Resource.Id.txtDbWarning);
            _dbWarning.SetTextColor(Android.Graphics.Color.Orange);

            //init widgets of file trasnfer sync
            _fileTitle = view.FindViewById<TextView>(Resource.Id.txtFileTitle);
            _fileView1 = view.FindViewById<TextView>(Resource.Id.txtFileView1);
            _fileView2 = view.FindViewById<TextView>(Resource.Id.txtFileView2);
            _fileLastOpe = view.FindViewById<TextView>(Resource.Id.txtFileLastOpe);
            _fileLastOpeNone = view.FindViewById<TextView>(Resource.Id.txtFileLastOpeNone);
            _fileCurrStatus = view.FindViewById<TextView>(Resource.Id.txtFileCurrStatus);
            _fileView3 = view.FindViewById<TextView>(Resource.Id.txtFileView3);
            _fileCurrOpe = view.FindViewById<TextView>(Resource.Id.txtFileCurrOpe);
            _fileView4 = view.FindViewById<TextView>(Resource.Id.txtFileView4);
            _fileDownload = view.FindViewById<TextView>(Resource.Id.txtDownload);
            _fileView5 = view.FindViewById<TextView>(Resource.Id.txtFileView5);
            _fileUpload = view.FindViewById<TextView>(Resource.Id.txtUpload);
            _fileProgress = view.FindViewById<ProgressBar>(Resource.Id.pgbFileProgress);
            _filePerc = view.FindViewById<TextView>(Resource.Id.txtFilePerc);
            _fileError = view.FindViewById<TextView>(Resource.Id.txtFileError);
            _fileError.SetTextColor(Android.Graphics.Color.Red);
            _fileWarning = view.FindViewById<TextView>(Resource.Id.txtFileWarning);
            _fileWarning.SetTextColor(Android.Graphics.Color.Orange);
            _fileView6 = view.FindViewById<TextView>(Resource.Id.txtFileView6);
            _fileUploadPerc = view.FindViewById<TextView>(Resource.Id.txtUploadPerc);
            _fileProgressPerc = view.FindViewById<ProgressBar>(Resource.Id.pgbUploadProgress);
            // The per-file progress starts hidden and is shown only while a file transfer is
            // running.
            _fileUploadPerc.Visibility = _fileProgressPerc.Visibility = ViewStates.Gone;

            // Widgets must be looked up and labelled before the first refresh, since
            // UpdateGuiSyncInfo writes straight into these fields.
            LocalizeResources();
            // Draws the current state at once instead of waiting for the next sync event.
            UpdateGuiSyncInfo(this, EventArgs.Empty);

            //subscribe to sync events
            AppServices.Sync.DbSyncStarted += UpdateGuiSyncInfo;
            // All six events share one handler, which ignores its sender and arguments and rereads
            // everything from AppServices.Sync, so any event triggers a full redraw.
            AppServices.Sync.DbSyncCompleted += UpdateGuiSyncInfo;
            AppServices.Sync.DbSyncProgress += UpdateGuiSyncInfo;
            AppServices.Sync.FileTransferStarted += UpdateGuiSyncInfo;
            AppServices.Sync.FileTransferCompleted += UpdateGuiSyncInfo;
            AppServices.Sync.FileTransferProgress += UpdateGuiSyncInfo;

            return view;
        }

        /// <summary>
        /// Unsubscribing matters because AppServices.Sync holds delegates to this instance; left
        /// subscribed, it would keep the fragment reachable and keep calling the handler after
        /// destruction.
        /// </summary>
        public override void OnDestroy()
        {
            //unsubscribe sync events
            AppServices.Sync.DbSyncStarted -= UpdateGuiSyncInfo;
            AppServices.Sync.DbSyncCompleted -= UpdateGuiSyncInfo;
            AppServices.Sync.DbSyncProgress -= UpdateGuiSyncInfo;
            AppServices.Sync.FileTransferStarted -= UpdateGuiSyncInfo;
            AppServices.Sync.FileTransferCompleted -= UpdateGuiSyncInfo;
            AppServices.Sync.FileTransferProgress -= UpdateGuiSyncInfo;

            base.OnDestroy();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Can be raised from any thread; Activity.RunOnUiThread queues the work so widgets are
        /// touched only on the UI thread, and exceptions from the try block are logged, not
        /// rethrown.
        /// </summary>
        void UpdateGuiSyncInfo(object sender, EventArgs e)
        {
            try
            {
                Activity.RunOnUiThread(() =>
                {
                    #region Database section
                    //
                    // DATABASE SYNC SECTION
                    //
                    DbSyncInfo dbSyncInfoCurr = AppServices.Sync.CurrDbSyncInfo;
                    DbSyncInfo dbSyncInfoLast = AppServices.Sync.LastDbSyncInfo;
                    //last sync info
                    if (dbSyncInfoLast.EndTime != DateTime.MinValue)
                    {
                        _dbLastOpeNone.Text = string.Empty;
                        _dbLastOpe.Text = GuiHelper.FormatDate(dbSyncInfoLast.EndTime);
                        _dbLastOpe.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _dbLastOpeNone.Text = "-";
                        _dbLastOpe.Visibility = ViewStates.Gone;
                    }
                    // For example, a StartTime of MinValue with no connection present yields
                    // WaitingConn.
                    SyncStatusEnum status = GetSyncStatus(dbSyncInfoCurr);
                    //current sync info
                    if (status == SyncStatusEnum.Running)
                    {
                        _dbCurrStatus.Text = StatusToString(status);
                        _dbCurrOpe.Text = PhaseToString(dbSyncInfoCurr.CurrPhase);
                        // Builds the counter text from processed items, appending "/total" only
                        // when the total is positive: 5 of 20 gives "(5/20)", and an unknown total
                        // of 0 gives "(5)".
                        int processedItems = dbSyncInfoCurr.CurrPhaseNumProcessedItems;
                        string sPerc = processedItems.ToString();
                        if (dbSyncInfoCurr.CurrPhaseTotItems > 0)
                            sPerc += "/" + dbSyncInfoCurr.CurrPhaseTotItems.ToString();
                        _dbCurrOpe.Text += " (" + sPerc + ")";
                        // The bar reflects the phase's position in the sequence, not the item
                        // progress inside the phase.
                        int perc = PhaseToPerc(dbSyncInfoCurr.CurrPhase);
                        _dbProgress.Progress = perc;
                        _dbPerc.Text = perc.ToString() + "%";
                        _dbView3.Visibility = _dbCurrOpe.Visibility
                            = _dbProgress.Visibility = _dbPerc.Visibility = ViewStates.Visible;
                        // While a sync runs, the previous run's error and warnings are hidden so
                        // they cannot be mistaken for current ones.
                        _dbError.Visibility = ViewStates.Gone;
                        _dbWarning.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        _dbCurrStatus.Text = StatusToString(status);
                        _dbCurrOpe.Visibility = _dbView3.Visibility
                            = _dbProgress.Visibility = _dbPerc.Visibility = ViewStates.Gone;

                        // When the last run had no error, _dbError keeps its earlier visibility;
                        // only the running branch hides it.
                        if (dbSyncInfoLast.Error)
                        {
                            // Fills the localized template with the task error code; for ApiError,
                            // the protocol error code is appended after a colon.
                            _dbError.Text = string.Format(AppResources.SyncStatus_last_error, dbSyncInfoLast.ErrorCode);
                            if (dbSyncInfoLast.ErrorCode == TaskErrorCode.ApiError)
                                _dbError.Text += ": " + dbSyncInfoLast.ApiErrorCode.ToString();
                            _dbError.Visibility = ViewStates.Visible;
                        }

                        // Warnings are shown one per line in a single view.
                        if (dbSyncInfoLast.Warnings.Any())
                        {
                            _dbWarning.Text = string.Join(Environment.NewLine, dbSyncInfoLast.Warnings);
                            _dbWarning.Visibility = ViewStates.Visible;
                        }
                    }
                    #endregion Database section

                    #region File support section
                    //
                    // FILE TRANSFER SECTION
                    //
                    FileTransferInfo fileTransferInfoCurr = AppServices.Sync.CurrFileTransferInfo;
                    FileTransferInfo fileTransferInfoLast = AppServices.Sync.LastFileTransferInfo;
                    //last sync info
                    if (fileTransferInfoLast.EndTime != DateTime.MinValue)
                    {
                        _fileLastOpeNone.Text = string.Empty;
                        _fileLastOpe.Text = GuiHelper.FormatDate(fileTransferInfoLast.EndTime);
                        _fileLastOpe.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _fileLastOpeNone.Text = "-";
                        _fileLastOpe.Visibility = ViewStates.Gone;
                    }
                    // The file section reuses the same status rules and the same local variable,
                    // on the file transfer's current info.
                    status = GetSyncStatus(fileTransferInfoCurr);
                    //curr status
                    if (status == SyncStatusEnum.Running)
                    {
                        _fileCurrStatus.Text = StatusToString(status);
                        // The template is chosen by transfer direction and filled with the current
                        // file name.
                        _fileCurrOpe.Text = string.Format(fileTransferInfoCurr.IsUploading ?
                            AppResources.Msg_Generic_PARAM_uploading_file : AppResources.Msg_Generic_PARAM_downloading_file,
                            fileTransferInfoCurr.CurrFileName);
                        // Counters read as done over total, e.g. "3/10".
                        _fileDownload.Text = string.Format("{0}/{1}", fileTransferInfoCurr.FilesDownloaded, fileTransferInfoCurr.FilesToDownload);
                        _fileUpload.Text = string.Format("{0}/{1}", fileTransferInfoCurr.FilesUploaded, fileTransferInfoCurr.FilesToUpload);
                        // Overall percentage comes from file counts; percFileTrasfer is the
                        // current file's own percentage for the active direction.
                        int perc = FileTransfToPerc(fileTransferInfoCurr);
                        _fileProgress.Progress = perc;
                        _filePerc.Text = perc.ToString() + "%";
                        int percFileTrasfer = fileTransferInfoCurr.IsUploading ?
                            fileTransferInfoCurr.FileUploadPerc : fileTransferInfoCurr.FileDownloadPerc;
                        _fileUploadPerc.Text = string.Format("{0} %", percFileTrasfer);
                        _fileProgressPerc.Progress = percFileTrasfer;
                        _fileView3.Visibility = _fileCurrOpe.Visibility
                            = _fileView4.Visibility = _fileDownload.Visibility = _fileView5.Visibility
                            = _fileUpload.Visibility = _fileProgress.Visibility = _filePerc.Visibility
                            = ViewStates.Visible;
                        _fileView6.Visibility = _fileUploadPerc.Visibility = _fileProgressPerc.Visibility
                            = ViewStates.Visible;
                        _fileError.Visibility = ViewStates.Gone;
                        _fileWarning.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        _fileCurrStatus.Text = StatusToString(status);
                        _fileView3.Visibility = _fileCurrOpe.Visibility
                            = _fileView4.Visibility = _fileDownload.Visibility = _fileView5.Visibility
                            = _fileUpload.Visibility = _fileProgress.Visibility = _filePerc.Visibility
                            = ViewStates.Gone;
                        _fileView6.Visibility = _fileUploadPerc.Visibility = _fileProgressPerc.Visibility
                            = ViewStates.Gone;
                        if (fileTransferInfoLast.Error)
                        {
                            _fileError.Text = string.Format(AppResources.SyncStatus_last_error, fileTransferInfoLast.ErrorCode);
                            if (fileTransferInfoLast.ErrorCode == TaskErrorCode.ApiError)
                                _fileError.Text += ": " + fileTransferInfoLast.ApiErrorCode.ToString();
                            _fileError.Visibility = ViewStates.Visible;
                        }

                        if (fileTransferInfoLast.Warnings.Any())
                        {
                            _fileWarning.Text = string.Join(Environment.NewLine, fileTransferInfoLast.Warnings);
                            _fileWarning.Visibility = ViewStates.Visible;
                        }
                    }
                    #endregion File support section
                });
            }
            catch (Exception exc)
            {
                Logger.Logger.Default.Log(exc);
            }
        }
        /// <summary>
        /// Takes the SyncInfo type so both sections share it; a set StartTime means running,
        /// otherwise DataBuffer.Storage.ConnectionPresent separates waiting from scheduled.
        /// </summary>
        SyncStatusEnum GetSyncStatus(SyncInfo info)
        {
            if (info.StartTime == DateTime.MinValue)
            {
                //sync not running
                if (!DataBuffer.Storage.ConnectionPresent)
                    return SyncStatusEnum.WaitingConn;
                else
                    return SyncStatusEnum.Scheduled;
            }
            return SyncStatusEnum.Running;
        }
        /// <summary>
        /// Maps a phase to (underlying value + 1) * 100 / number of enum values with integer
        /// division, so it follows enum position only if the values run consecutively from 0; with
        /// 10 values, value 4 gives 5 * 100 / 10 = 50, and None gives 0.
        /// </summary>
        int PhaseToPerc(DbSyncPhase phase)
        {
            if (phase == DbSyncPhase.None)
                return 0;
            int dbSyncPhasesCount = Enum.GetValues(typeof(DbSyncPhase)).Length;
            if ((int)phase + 1 == dbSyncPhasesCount)
                return 100;
            return ((int)phase + 1) * 100 / dbSyncPhasesCount;
        }
        /// <summary>
        /// Percentage of files done across both directions, 0 when there are none: 3 downloaded
        /// plus 1 uploaded out of 6 plus 2 gives 400 / 8 = 50.
        /// </summary>
        int FileTransfToPerc(FileTransferInfo fileTransferInfo)
        {
            var totalFile = fileTransferInfo.FilesToDownload + fileTransferInfo.FilesToUpload;
            if (totalFile > 0)
            {
                return (fileTransferInfo.FilesDownloaded + fileTransferInfo.FilesUploaded) * 100 / totalFile;
            }
            return 0;
        }
        /// <summary>
        /// Any value outside the three known states shows "-".
        /// </summary>
        string StatusToString(SyncStatusEnum status)
        {
            switch (status)
            {
                case SyncStatusEnum.WaitingConn:
                    return AppResources.SyncronizationPopup_status_waiting_for_connection;
                case SyncStatusEnum.Scheduled:
                    return AppResources.SyncronizationPopup_status_scheduled;
                case SyncStatusEnum.Running:
                    return AppResources.SyncronizationPopup_status_in_progress;
                default:
                    return "-";
            }
        }
        /// <summary>
        /// Phases without a localized string fall back to the enum member's name.
        /// </summary>
        string PhaseToString(DbSyncPhase phase)
        {
            switch (phase)
            {
                case DbSyncPhase.None:
                    return AppResources.SyncStatus_phase_update_none;
                case DbSyncPhase.UpdateUsers:
                    return AppResources.SyncStatus_phase_update_users;
                case DbSyncPhase.UpdateUrgencyCodes:
                    return AppResources.SyncStatus_phase_update_urgency_code;
                case DbSyncPhase.UpdateAttachments:
                    return AppResources.SyncStatus_phase_update_attachments;
                case DbSyncPhase.UpdateCategories:
                    return AppResources.SyncStatus_phase_update_categories;
                case DbSyncPhase.UpdateTools:
                    return AppResources.SyncStatus_phase_update_tools;
                case DbSyncPhase.UpdateSpareParts:
                    return AppResources.SyncStatus_phase_update_spare_parts;
                case DbSyncPhase.UpdateRides:
                    return AppResources.SyncStatus_phase_update_rides;
                case DbSyncPhase.UpdateWarehouses:
                    return AppResources.SyncStatus_phase_update_warehouses;
                case DbSyncPhase.UpdatePendingActivities:
                    return AppResources.SyncStatus_phase_update_pendig_activities;
                case DbSyncPhase.UpdateCompletedActivities:
                    return AppResources.SyncStatus_phase_update_completed_activities;
                case DbSyncPhase.UpdateToDoActivities:
                    return AppResources.SyncStatus_phase_update_todo_activities;
                case DbSyncPhase.CommitScheduledActivity:
                    return AppResources.SyncStatus_phase_update_commit;
                case DbSyncPhase.CommitTicket:
                    return AppResources.SyncStatus_phase_update_commit_ticket;
                case DbSyncPhase.CommitFinalize:
                    return AppResources.SyncStatus_phase_update_finalizing;
                case DbSyncPhase.CleanupAttachments:
                    return AppResources.FirstInitialization_phase_update_cleanup_attachments;
                case DbSyncPhase.RemovePhisicalFiles:
                    return AppResources.FirstInitialization_phase_update_remove_phisical_files;
                case DbSyncPhase.UpdatePendingActivitiesVisibility:
                    return AppResources.Phase_update_pending_activity_visibility;
                case DbSyncPhase.UpdateCompletedActivitiesVisibility:
                    return AppResources.Phase_update_completed_activity_visibility;
                case DbSyncPhase.UpdateAttachmentsVisibility:
                    return AppResources.Phase_update_attachment_visibility;
                case DbSyncPhase.UpdateRemovedSpareParts:
                    return AppResources.SyncStatus_phase_remove_spare_parts;
                default:
                    return phase.ToString();
            }
        }
        /// <summary>
        /// Sets only the fixed captions; the value views beside them are filled by
        /// UpdateGuiSyncInfo.
        /// </summary>
        void LocalizeResources()
        {
            _dbTitle.Text = AppResources.SyncronizationPopup_title;
            _dbView1.Text = AppResources.SyncronizationPopup_last_operation_complete;
            _dbView2.Text = AppResources.SyncronizationPopup_current_status;

            _dbView3.Text = AppResources.SyncronizationPopup_current_operation;

            _fileTitle.Text = AppResources.SyncronizationPopup_file_transfer;
            _fileView1.Text = AppResources.SyncronizationPopup_last_operation_complete;
            _fileView2.Text = AppResources.SyncronizationPopup_current_status;

            _fileView3.Text = AppResources.SyncronizationPopup_current_operation;

            _fileView4.Text = AppResources.SyncronizationPopup_downloaded_files;

            _fileView5.Text = AppResources.SyncronizationPopup_uploaded_files;

            _fileView6.Text = AppResources.SyncronizationPopup_current_file_trasferred;
        }
        #endregion

    }

    #region Sync events
    /// <summary>
    /// Carries the current database sync phase and its processed and total item counts.
    /// </summary>
    public class DbSyncProgressEventArgs : EventArgs
    {
        public DbSyncPhase CurrPhase { get; set; }
        public int CurrPhaseNumProcessedItems { get; set; }
        public int CurrPhaseTotItems { get; set; }
    }

    public class FileTransferStartedEventArgs : EventArgs
    {
        public int FilesToDownload { get; set; }
        public int FilesToUpload { get; set; }
    }

    /// <summary>
    /// Holds per-direction file counts and per-file percentages; IsUploading tells which
    /// direction's percentage applies to CurrFilename, and the size fields track bytes.
    /// </summary>
    public class FileTransferProgressEventArgs : EventArgs
    {
        public int FilesToDownload { get; set; }
        public int FilesDownloaded { get; set; }
        public int FileDownloadPerc { get; set; }
        public int FilesToUpload { get; set; }
        public int FilesUploaded { get; set; }
        public int FileUploadPerc { get; set; }
        public bool IsUploading { get; set; }
        public string CurrFilename { get; set; }
        public long CurrFileSize { get; set; }
        public long TotalFileSize { get; set; }
        public long TotalTrasferredFileSize { get; set; }
    }

    /// <summary>
    /// Result of a completed sync; ApiErrorCode is meaningful alongside an ErrorCode such as
    /// ApiError, as the dialog shows it only in that case.
    /// </summary>
    public class SyncCompletedEventArgs : EventArgs
    {
        public bool Error { get; set; }
        public TaskErrorCode ErrorCode { get; set; }
        public rides.protocol.ProtocolException.ErrorCodes ApiErrorCode { get; set; }
        public bool IsFileSyncElseDb;
        /// <summary>
        /// Created in the constructor and exposed only through a getter, so Warnings is never null,
        /// but the list itself can be added to by anyone holding the args.
        /// </summary>
        private System.Collections.Generic.List<string> _warnings;

        public SyncCompletedEventArgs()
        {
            _warnings = new System.Collections.Generic.List<string>();
        }

        public System.Collections.Generic.List<string> Warnings
        {
            get { return _warnings; }
        }
    }
    #endregion

    #region Service events
    /// <summary>
    /// Carries progress for a support phase: the phase and its processed and total item counts.
    /// </summary>
    public class FileSupportPhaseProgressEventArgs : EventArgs
    {
        public DbSyncSupportPhase CurrPhase { get; set; }
        public int CurrPhaseNumProcessedItems { get; set; }
        public int CurrPhaseTotItems { get; set; }
    }

    /// <summary>
    /// Announces a support upload: how many files, and flags for the kind of file being sent.
    /// </summary>
    public class FileSupportTransferStartedEventArgs : EventArgs
    {
        public int FilesToUpload { get; set; }
        public bool IsDbFile { get; set; }
        public bool IsLogFile { get; set; }
        public bool IsZipFile { get; set; }
    }

    public class FileSupportTransferProgressEventArgs : EventArgs
    {
        public int FilesToUpload { get; set; }
        public int FilesUploaded { get; set; }
        public int FileUploadPerc { get; set; }
        public string CurrFilename { get; set; }
    }

    /// <summary>
    /// Mirrors SyncCompletedEventArgs without its IsFileSyncElseDb flag; Warnings is likewise
    /// created in the constructor and never null.
    /// </summary>
    public class FileSupportSyncCompletedEventArgs : EventArgs
    {
        public bool Error { get; set; }
        public TaskErrorCode ErrorCode { get; set; }
        public rides.protocol.ProtocolException.ErrorCodes ApiErrorCode { get; set; }
        private System.Collections.Generic.List<string> _warnings;

        public FileSupportSyncCompletedEventArgs()
        {
            _warnings = new System.Collections.Generic.List<string>();
        }

        public System.Collections.Generic.List<string> Warnings
        {
            get { return _warnings; }
        }
    }
    #endregion
}
