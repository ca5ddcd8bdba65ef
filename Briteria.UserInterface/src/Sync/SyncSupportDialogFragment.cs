/*
 * Shows a non-cancelable dialog that waits out any database sync or file transfer already running,
 * lets the user start a support file transfer, and then reports its phases, upload progress and
 * outcome. A private state value decides which layout group is visible. It starts at
 * Initialization when another sync is running at creation and at WaitUserOperation otherwise,
 * moves to SyncRunning when the user confirms, and moves to SyncCompleted on the
 * transfer-completed event. Handlers attached to AppServices.Sync events feed WaitInitOperation,
 * UpdateGuiSyncInfo and UpdateGuiSyncInfoForCompletion, which all end in one redraw posted to the
 * UI thread. OnDestroy detaches every handler, and PhaseToString and GetReadableFileSize format
 * text for the redraw.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using System;
using System.Linq;
using Environment = System.Environment;

namespace Briteria.UserInterface.Sync
{
    /// <summary>
    /// NewInstance attaches the bundle as Arguments. Every view field below is assigned in
    /// OnCreateView and read later by the event handlers, so the redraw depends on OnCreateView
    /// having run first.
    /// </summary>
    public class SyncSupportDialogFragment : DialogFragment
    {
        /// <summary>
        /// Layout groups that UpdateGuiSyncInfo switches as a set: the init group while another
        /// sync is awaited, the operation group with its button and progress sub-groups, and the
        /// completion group with separate ok and fail variants.
        /// </summary>
        LinearLayout _layoutSyncInit;
        LinearLayout _layoutSyncOperation;
        LinearLayout _layoutSyncOperationButton;
        LinearLayout _layoutSyncOperationProgress;
        LinearLayout _layoutSyncOperationProgressDetail;
        LinearLayout _layoutSyncOperationCompletation;
        LinearLayout _layoutSyncOperationCompletationOk;
        LinearLayout _layoutSyncOperationCompletationFail;

        /// <summary>
        /// Progress bars in the init group, one per part; each is swapped for its completed icon
        /// once that part is no longer running.
        /// </summary>
        ProgressBar _progressBarFile;
        ProgressBar _progressBarDb;

        /// <summary>
        /// Per-file and overall upload bars; both take whole percentages computed in
        /// UpdateGuiSyncInfo, so 0 to 100 is their expected range.
        /// </summary>
        ProgressBar _singleFileProgressBar;
        ProgressBar _totalFileProgressBar;

        ImageView _imageDbCompleted;
        ImageView _imageFileCompleted;
        
        TextView _phaseValue;
        TextView _currentFilenameValue;
        TextView _singleFilePerc;
        TextView _totalFilePerc;
        TextView _totalSizeValue;
        TextView _completationFailValue;

        /// <summary>
        /// Status lines in the init group: the first reports the database sync, the second reports
        /// the file transfer.
        /// </summary>
        TextView _dbWaitProcess;
        TextView _fileWaitProcess;

        /// <summary>
        /// Drives the first half of UpdateGuiSyncInfo. Handlers change it before redrawing, so the
        /// redraw always reflects the newest transition.
        /// </summary>
        enum CurrentState { Initialization = 0, WaitUserOperation, SyncRunning, SyncCompleted};
        CurrentState _state;

        public static SyncSupportDialogFragment NewInstance(Bundle bundle) => new SyncSupportDialogFragment() { Arguments = bundle };

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // SetStyle only takes effect before the dialog is built, which is why it is called
            // here rather than in OnCreateView.
            SetStyle((int)Android.App.DialogFragmentStyle.NoTitle, Resource.Style.BaseStyle);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.syncsupportfile_fragment, container, false);
            // Snapshot taken once at creation; later changes in the sync service are picked up
            // through the events subscribed below.
            bool forcingOperation = AppServices.Sync.IsDbSyncRunning || AppServices.Sync.IsFileTransferRunning;

            _layoutSyncInit = view.FindViewById<LinearLayout>(Resource.Id.sync_support_initialization);
            _layoutSyncOperation = view.FindViewById<LinearLayout>(Resource.Id.sync_support_operation);
            _layoutSyncOperationButton = view.FindViewById<LinearLayout>(Resource.Id.sync_support_operation_button);
            _layoutSyncOperationProgress = view.FindViewById<LinearLayout>(Resource.Id.sync_support_operation_progress);
            _layoutSyncOperationProgressDetail = view.FindViewById<LinearLayout>(Resource.Id.sync_support_operation_progress_detail);
            _layoutSyncOperationCompletation = view.FindViewById<LinearLayout>(Resource.Id.sync_support_operation_completation);
            _layoutSyncOperationCompletationOk = view.FindViewById<LinearLayout>(Resource.Id.sync_support_operation_completation_ok);
            _layoutSyncOperationCompletationFail = view.FindViewById<LinearLayout>(Resource.Id.sync_support_operation_completation_fail);

            // Back presses and outside taps cannot close the dialog, so the buttons that call
            // Dismiss are the only way out.
            Cancelable = false;

            if(forcingOperation)
            {
                _state = CurrentState.Initialization;
                
                if (AppServices.Sync.IsDbSyncRunning || AppServices.Sync.IsFileTransferRunning)
                {
                    // Every start, progress and completion event of both operations re-runs
                    // WaitInitOperation, which decides whether the wait is over.
                    AppServices.Sync.DbSyncStarted += WaitInitOperation;
                    AppServices.Sync.DbSyncProgress += WaitInitOperation;
                    AppServices.Sync.DbSyncCompleted += WaitInitOperation;
                    AppServices.Sync.FileTransferStarted += WaitInitOperation;
                    AppServices.Sync.FileTransferProgress += WaitInitOperation;
                    AppServices.Sync.FileTransferCompleted += WaitInitOperation;
                }
                
                Button buttonInitOperationOk = view.FindViewById<Button>(Resource.Id.sync_support_button_operation_ok);
                buttonInitOperationOk.Text = AppResources.ButtonGeneric_cancel;
                // Cancelling during the wait simply closes the dialog; OnDestroy then removes the
                // handlers attached above.
                buttonInitOperationOk.Click += (s, e) =>
                {
                    Dismiss();
                };
            }
            else
                _state = CurrentState.WaitUserOperation;

            // Same views as the matching fields, held in locals so the click handler below can
            // capture them.
            LinearLayout userRequestButtonLayout = view.FindViewById<LinearLayout>(Resource.Id.sync_support_operation_button);
            LinearLayout progressLayout = view.FindViewById<LinearLayout>(Resource.Id.sync_support_operation_progress);
            userRequestButtonLayout.Visibility = ViewStates.Visible;
            progressLayout.Visibility = ViewStates.Gone;

            Button buttonOk = view.FindViewById<Button>(Resource.Id.sync_support_operation_button_ok);
            buttonOk.Text = AppResources.ButtonGeneric_ok;
            buttonOk.Click += (s, e) =>
            {
                // A sync may have started after the dialog opened. In that case the dialog returns
                // to waiting instead of starting the transfer. Each handler is removed before it
                // is added, because C# events add a duplicate delegate on every +=. No redraw
                // happens here, so the init group appears on the next sync event.
                if (AppServices.Sync.IsDbSyncRunning || AppServices.Sync.IsFileTransferRunning)
                {
                    _state = CurrentState.Initialization;
                    AppServices.Sync.DbSyncStarted -= WaitInitOperation;
                    AppServices.Sync.DbSyncProgress -= WaitInitOperation;
                    AppServices.Sync.DbSyncCompleted -= WaitInitOperation;
                    AppServices.Sync.FileTransferStarted -= WaitInitOperation;
                    AppServices.Sync.FileTransferProgress -= WaitInitOperation;
                    AppServices.Sync.FileTransferCompleted -= WaitInitOperation;
                    AppServices.Sync.DbSyncStarted += WaitInitOperation;
                    AppServices.Sync.DbSyncProgress += WaitInitOperation;
                    AppServices.Sync.DbSyncCompleted += WaitInitOperation;
                    AppServices.Sync.FileTransferStarted += WaitInitOperation;
                    AppServices.Sync.FileTransferProgress += WaitInitOperation;
                    AppServices.Sync.FileTransferCompleted += WaitInitOperation;
                }
                else
                {
                    // The state is set before the redraw so that UpdateGuiSyncInfo shows the
                    // running layout. Handlers are attached before StartFileSupportTransfer so
                    // that no early progress event is lost. The completed event alone goes to
                    // UpdateGuiSyncInfoForCompletion, which switches the state.
                    _state = CurrentState.SyncRunning;

                    userRequestButtonLayout.Visibility = ViewStates.Gone;
                    progressLayout.Visibility = ViewStates.Visible;

                    UpdateGuiSyncInfo(s, e);
                    AppServices.Sync.FileSupportPhaseProgress += UpdateGuiSyncInfo;
                    AppServices.Sync.FileSupportTransferStarted += UpdateGuiSyncInfo;
                    AppServices.Sync.FileSupportTransferProgress += UpdateGuiSyncInfo;
                    AppServices.Sync.FileSupportTransferCompleted += UpdateGuiSyncInfoForCompletion;

                    AppServices.Sync.StartFileSupportTransfer(120);
                }
            };

            Button buttonCancel = view.FindViewById<Button>(Resource.Id.sync_support_operation_button_cancel);
            buttonCancel.Text = AppResources.ButtonGeneric_cancel;
            buttonCancel.Click += (s, e) =>
            {
                Dismiss();
            };

            _progressBarFile = view.FindViewById<ProgressBar>(Resource.Id.sync_support_progress_files);
            _progressBarDb = view.FindViewById<ProgressBar>(Resource.Id.sync_support_progress_db);
            _imageDbCompleted = view.FindViewById<ImageView>(Resource.Id.sync_support_completed_db);
            // Both completed icons are set here once; UpdateGuiSyncInfo only toggles their
            // visibility.
            _imageDbCompleted.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ic_button_ok_act));
            _imageFileCompleted = view.FindViewById<ImageView>(Resource.Id.sync_support_completed_file);
            _imageFileCompleted.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ic_button_ok_act));

            _phaseValue = view.FindViewById<TextView>(Resource.Id.sync_support_phase_value);
            _currentFilenameValue = view.FindViewById<TextView>(Resource.Id.sync_support_phase_current_filename);
            _singleFileProgressBar = view.FindViewById<ProgressBar>(Resource.Id.sync_support_single_filesize_progressbar);
            _singleFilePerc = view.FindViewById<TextView>(Resource.Id.sync_support_single_filesize_perc);
            _totalFileProgressBar = view.FindViewById<ProgressBar>(Resource.Id.sync_support_total_filesize_progressbar);
            _totalFilePerc = view.FindViewById<TextView>(Resource.Id.sync_support_total_filesize_perc);
            _totalSizeValue = view.FindViewById<TextView>(Resource.Id.sync_support_total_filesize_value);
            _completationFailValue = view.FindViewById<TextView>(Resource.Id.sync_support_completation_fail_value);
            _dbWaitProcess = view.FindViewById<TextView>(Resource.Id.sync_support_dialog_text1);
            _fileWaitProcess = view.FindViewById<TextView>(Resource.Id.sync_support_dialog_text2);

            // Button in the completion group; closing here also triggers OnDestroy's cleanup.
            Button buttonCompletationOk = view.FindViewById<Button>(Resource.Id.sync_support_completation_button_ok);
            buttonCompletationOk.Text = AppResources.ButtonGeneric_ok;
            buttonCompletationOk.Click += (s, e) =>
            {
                Dismiss();
            };

            // Static captions are localized first, then one immediate redraw shows the layout for
            // the state chosen above, without waiting for an event.
            LocalizeResources(view);
            UpdateGuiSyncInfo(this, System.EventArgs.Empty);
            return view;
        }

        /// <summary>
        /// Fills only fixed captions and titles from AppResources. Texts that change with progress
        /// are written by UpdateGuiSyncInfo instead.
        /// </summary>
        private void LocalizeResources(View view)
        {
            TextView titleDbInitTextView = view.FindViewById<TextView>(Resource.Id.sync_support_initialization_middle_title);
            titleDbInitTextView.Text = AppResources.SyncSupportFile_initialization;
            TextView messageDbInitTextView = view.FindViewById<TextView>(Resource.Id.sync_support_initialization_middle_message);
            messageDbInitTextView.Text = AppResources.SyncSupportFile_initialization_message;

            TextView titleTextView = view.FindViewById<TextView>(Resource.Id.sync_support_fragment_title);
            titleTextView.Text = AppResources.SyncSupportFile_fragment_title;

            TextView operationMessageTextView = view.FindViewById<TextView>(Resource.Id.sync_support_operation_middle_message);
            operationMessageTextView.Text = AppResources.SyncSupportFile_operation_message;

            TextView phaseTextview = view.FindViewById<TextView>(Resource.Id.sync_support_phase_title);
            phaseTextview.Text = AppResources.SyncSupportFile_current_operation;

            TextView currFileNameCaptionTextView = view.FindViewById<TextView>(Resource.Id.sync_support_phase_current_filename_caption);
            currFileNameCaptionTextView.Text = AppResources.SyncSupportFile_current_filename;

            TextView totalFileSizeTitleCaptionTextView = view.FindViewById<TextView>(Resource.Id.sync_support_total_filesize_title);
            totalFileSizeTitleCaptionTextView.Text = AppResources.SyncSupportFile_total_file_size;

            TextView completationOkTextView = view.FindViewById<TextView>(Resource.Id.sync_support_completation_middle_operation_ok);
            completationOkTextView.Text = AppResources.SyncSupportFile_completation_ok;

            TextView completationFailTextView = view.FindViewById<TextView>(Resource.Id.sync_support_completation_middle_operation_fail);
            completationFailTextView.Text = AppResources.SyncSupportFile_completation_error;
        }

        /// <summary>
        /// Both handler groups are detached whether or not they were ever attached, since the
        /// dialog may close in any state. Without this, the sync service would keep this fragment
        /// reachable and go on calling its redraw after the views are gone. Each group sits in its
        /// own try so that a failure in the first still lets the second and base.OnDestroy run.
        /// </summary>
        public override void OnDestroy()
        {
            try
            {
                AppServices.Sync.DbSyncStarted -= WaitInitOperation;
                AppServices.Sync.DbSyncProgress -= WaitInitOperation;
                AppServices.Sync.DbSyncCompleted -= WaitInitOperation;
                AppServices.Sync.FileTransferStarted -= WaitInitOperation;
                AppServices.Sync.FileTransferProgress -= WaitInitOperation;
                AppServices.Sync.FileTransferCompleted -= WaitInitOperation;
            }
            catch (Exception)
            { }

            try
            {
                AppServices.Sync.FileSupportPhaseProgress -= UpdateGuiSyncInfo;
                AppServices.Sync.FileSupportTransferStarted -= UpdateGuiSyncInfo;
                AppServices.Sync.FileSupportTransferProgress -= UpdateGuiSyncInfo;
                AppServices.Sync.FileSupportTransferCompleted -= UpdateGuiSyncInfoForCompletion;
            }
            catch (Exception)
            { }
            
            base.OnDestroy();
        }

        /// <summary>
        /// Redraws first so the init group shows current progress. It keeps waiting while the
        /// database sync runs. While only the file transfer runs, it also waits unless the event is
        /// a SyncCompletedEventArgs with IsFileSyncElseDb true. Example: DbSyncCompleted arrives
        /// while files still transfer, so IsFileSyncElseDb is false and the method returns.
        /// Otherwise it moves to WaitUserOperation and redraws again.
        /// </summary>
        private void WaitInitOperation(object s, System.EventArgs e)
        {
            UpdateGuiSyncInfo(s, e);
            
            if (AppServices.Sync.IsDbSyncRunning)
                return;
            else if(AppServices.Sync.IsFileTransferRunning)
            {
                if (!(e is SyncCompletedEventArgs ev) || (ev.IsFileSyncElseDb == false))
                    return;
            }

            Activity.RunOnUiThread(() =>
            {
                System.Threading.Thread.Sleep(1000);
            });

            // Reached when no database sync runs and either no file transfer runs or this event
            // reports the file transfer's own completion.
            _state = CurrentState.WaitUserOperation;
            UpdateGuiSyncInfo(s, e);
        }

        /// <summary>
        /// Sets the state before redrawing so that the completion group is shown; the phase section
        /// then picks ok or fail.
        /// </summary>
        private void UpdateGuiSyncInfoForCompletion(object s, System.EventArgs e)
        {
            _state = CurrentState.SyncCompleted;
            UpdateGuiSyncInfo(s, e);
        }

        /// <summary>
        /// Called both from the UI and from sync event handlers, so all view work is posted through
        /// Activity.RunOnUiThread. A failure such as Activity being null after the fragment
        /// detaches is logged and not rethrown.
        /// </summary>
        private void UpdateGuiSyncInfo(object sender, System.EventArgs e)
        {
            try
            {
                Activity.RunOnUiThread(() => 
                {
                    // First the state picks the visible layout groups; then the phase section
                    // below runs for every state and fills texts and result views.
                    switch (_state)
                    {
                        case CurrentState.Initialization:
                            _layoutSyncInit.Visibility = ViewStates.Visible;
                            _layoutSyncOperation.Visibility = ViewStates.Gone;
                            _layoutSyncOperationProgress.Visibility = ViewStates.Gone;
                            _layoutSyncOperationCompletation.Visibility = ViewStates.Gone;

                            // While the database sync runs, both parts are shown as in progress,
                            // because the file transfer has not yet been reached.
                            if (AppServices.Sync.IsDbSyncRunning)
                            {
                                _progressBarDb.Visibility = ViewStates.Visible;
                                _imageDbCompleted.Visibility = ViewStates.Gone;

                                _progressBarFile.Visibility = ViewStates.Visible;
                                _imageFileCompleted.Visibility = ViewStates.Gone;

                                _dbWaitProcess.Text = AppResources.SyncSupportFile_db_progress;
                                _fileWaitProcess.Text = AppResources.SyncSupportFile_file_progress;
                            }
                            else
                            {
                                _dbWaitProcess.Text = AppResources.SyncSupportFile_db_complete;
                                _progressBarDb.Visibility = ViewStates.Gone;
                                _imageDbCompleted.Visibility = ViewStates.Visible;
                                // The file part counts as pending when no file transfer task
                                // exists yet or one is still running; it is marked complete only
                                // when a task exists and has stopped.
                                if (!AppServices.Sync.ExistFileTransferTask || AppServices.Sync.IsFileTransferRunning)
                                {
                                    _progressBarFile.Visibility = ViewStates.Visible;
                                    _imageFileCompleted.Visibility = ViewStates.Gone;
                                    _fileWaitProcess.Text = AppResources.SyncSupportFile_file_progress;
                                }
                                else
                                {
                                    _progressBarFile.Visibility = ViewStates.Gone;
                                    _imageFileCompleted.Visibility = ViewStates.Visible;
                                    _fileWaitProcess.Text = AppResources.SyncSupportFile_file_complete;
                                }
                            }
                            break;

                        case CurrentState.WaitUserOperation:
                            _layoutSyncInit.Visibility = ViewStates.Gone;
                            _layoutSyncOperation.Visibility = ViewStates.Visible;
                            _layoutSyncOperationButton.Visibility = ViewStates.Visible;
                            _layoutSyncOperationProgress.Visibility = ViewStates.Gone;
                            _layoutSyncOperationCompletation.Visibility = ViewStates.Gone;
                            break;

                        case CurrentState.SyncRunning:
                            _layoutSyncInit.Visibility = ViewStates.Gone;
                            _layoutSyncOperationButton.Visibility = ViewStates.Gone;
                            _layoutSyncOperation.Visibility = ViewStates.Visible;
                            _layoutSyncOperationProgress.Visibility = ViewStates.Visible;
                            _layoutSyncOperationProgressDetail.Visibility = ViewStates.Gone;
                            _layoutSyncOperationCompletation.Visibility = ViewStates.Gone;
                            break;

                        // The init and button groups are not touched here; the SyncRunning state
                        // has already hidden them.
                        case CurrentState.SyncCompleted:
                            _layoutSyncOperation.Visibility = ViewStates.Gone;
                            _layoutSyncOperationProgress.Visibility = ViewStates.Gone;
                            _layoutSyncOperationCompletation.Visibility = ViewStates.Visible;
                            break;
                    }

                    // Both values come from the sync service. When phaseInfo is null, no text or
                    // result view below changes.
                    FileTransferInfo info = AppServices.Sync.CurrFileSupportTransferInfo;
                    FileSupportSyncInfo phaseInfo = AppServices.Sync.CurrFileSupportPhaseInfo;
                    if (phaseInfo != null)
                    {
                        // An error takes precedence over warnings. Warnings are shown in the fail
                        // layout, one per line, and the ok layout appears only when there is
                        // neither. An ApiError also appends the API's own code after the formatted
                        // message.
                        if (phaseInfo.CurrPhase == DbSyncSupportPhase.Complete)
                        {
                            _phaseValue.Text = PhaseToString(phaseInfo?.CurrPhase);

                            if (info.Error)
                            {
                                _layoutSyncOperationCompletationOk.Visibility = ViewStates.Gone;
                                _layoutSyncOperationCompletationFail.Visibility = ViewStates.Visible;
                                _completationFailValue.Text = string.Format(AppResources.SyncStatus_last_error, info.ErrorCode);
                                if (info.ErrorCode == TaskErrorCode.ApiError)
                                    _completationFailValue.Text += ": " + info.ApiErrorCode.ToString();
                            }
                            else
                            {
                                if (info.Warnings.Any())
                                {
                                    _layoutSyncOperationCompletationOk.Visibility = ViewStates.Gone;
                                    _layoutSyncOperationCompletationFail.Visibility = ViewStates.Visible;
                                    _completationFailValue.Text = string.Join(Environment.NewLine, info.Warnings);
                                }
                                else
                                {
                                    _layoutSyncOperationCompletationOk.Visibility = ViewStates.Visible;
                                    _layoutSyncOperationCompletationFail.Visibility = ViewStates.Gone;
                                }
                            }
                        }
                        else if (phaseInfo.CurrPhase == DbSyncSupportPhase.SendFiles)
                        {
                            _layoutSyncOperationProgressDetail.Visibility = ViewStates.Visible;

                            SyncStatusEnum status = GetSyncStatus(info);

                            if(status == SyncStatusEnum.Running)
                            {
                                _phaseValue.Text = PhaseToString(phaseInfo?.CurrPhase);
                                _currentFilenameValue.Text = info.CurrFileName;
                                _singleFilePerc.Text = $"{info.FileUploadPerc} %";
                                _singleFileProgressBar.Progress = info.FileUploadPerc;
                                // Fraction of files finished, truncated toward zero. Example: 3 of
                                // 8 files gives 3 / 8 * 100 = 37.5, so the view shows 37 %.
                                int cumulativeTotPerc = (int)((Double)info.FilesUploaded / (Double)info.FilesToUpload * 100.0);
                                _totalFilePerc.Text = $"{cumulativeTotPerc} %";
                                _totalFileProgressBar.Progress = cumulativeTotPerc;
                                // Byte counts are scaled for display. Example: 1536 transferred of
                                // 3145728 reads "1.5 KB / 3 MB".
                                String bytesTransferred = GetReadableFileSize(info.TotalTrasferredFileSize);
                                String bytesTotal = GetReadableFileSize(info.TotalFileSize);
                                _totalSizeValue.Text = bytesTransferred + " / " + bytesTotal;
                            }
                            else
                            {
                                _phaseValue.Text = PhaseToString(phaseInfo?.CurrPhase);

                                if (info.Error)
                                {
                                    _layoutSyncOperationCompletationOk.Visibility = ViewStates.Gone;
                                    _layoutSyncOperationCompletationFail.Visibility = ViewStates.Visible;
                                    _completationFailValue.Text = string.Format(AppResources.SyncStatus_last_error, info.ErrorCode);
                                    if (info.ErrorCode == TaskErrorCode.ApiError)
                                        _completationFailValue.Text += ": " + info.ApiErrorCode.ToString();
                                }
                                else
                                {
                                    if (info.Warnings.Any())
                                    {
                                        _layoutSyncOperationCompletationOk.Visibility = ViewStates.Gone;
                                        _layoutSyncOperationCompletationFail.Visibility = ViewStates.Visible;
                                        _completationFailValue.Text = string.Join(Environment.NewLine, info.Warnings);
                                    }
                                    else
                                    {
                                        _layoutSyncOperationCompletationOk.Visibility = ViewStates.Visible;
                                        _layoutSyncOperationCompletationFail.Visibility = ViewStates.Gone;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Any other phase shows only its name, and the per-file detail is
                            // hidden.
                            _phaseValue.Text = PhaseToString(phaseInfo?.CurrPhase);
                            _layoutSyncOperationProgressDetail.Visibility = ViewStates.Gone;
                        }
                    }
                });
            }
            catch(Exception exc)
            {
                Briteria.Logger.Logger.Default.Log(exc);
            }
        }

        /// <summary>
        /// Rough progress of a transfer as GetSyncStatus sees it; that method returns only
        /// WaitingConn, Scheduled or Running.
        /// </summary>
        public enum SyncStatusEnum { WaitingConn = 0, Scheduled, Running, Complete };

        private SyncStatusEnum GetSyncStatus(SyncInfo info)
        { 
            // A StartTime of DateTime.MinValue means no start has been recorded. Such a transfer
            // is then split by whether a connection is present.
            if (info.StartTime == DateTime.MinValue)
            {
                if (!Briteria.DataBuffer.Storage.ConnectionPresent)
                    return SyncStatusEnum.WaitingConn;

                return SyncStatusEnum.Scheduled;
            }
            else
                return SyncStatusEnum.Running;
        }

        /// <summary>
        /// A null phase yields an empty string. Each listed phase maps to its localized text, and
        /// any other enum value falls back to the enum's own name.
        /// </summary>
        private string PhaseToString(DbSyncSupportPhase? phase)
        {
            if (!phase.HasValue)
                return string.Empty;

            if (phase.HasValue)
            {
                switch (phase.Value)
                {
                    case DbSyncSupportPhase.None:
                        return AppResources.SyncSupportFile_phase_none;
                    case DbSyncSupportPhase.PrepareDb:
                        return AppResources.SyncSupportFile_phase_preparedb;
                    case DbSyncSupportPhase.ZipDb:
                        return AppResources.SyncSupportFile_phase_zipdb;
                    case DbSyncSupportPhase.PrepareLogs:
                        return AppResources.SyncSupportFile_phase_preparelogs;
                    case DbSyncSupportPhase.ZipLog:
                        return AppResources.SyncSupportFile_phase_ziplog;
                    case DbSyncSupportPhase.PrepareComplete:
                        return AppResources.SyncSupportFile_phase_preparecompleted;
                    case DbSyncSupportPhase.SendFiles:
                        return AppResources.SyncSupportFile_phase_sendfiles;
                    case DbSyncSupportPhase.SendComplete:
                        return AppResources.SyncSupportFile_phase_sendcomplete;
                    case DbSyncSupportPhase.CleaningFolder:
                        return AppResources.SyncSupportFile_phase_cleaning;
                    case DbSyncSupportPhase.Complete:
                        return AppResources.SyncSupportFile_phase_complete;
                }
            }

            return phase.ToString();
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the last unit, PB, is reached, so very
        /// large sizes stay in PB. Example: 1572864 becomes 1536 and then 1.5, giving "1.5 MB". The
        /// "0.##" format drops trailing zeros, so 1024 gives "1 KB". With useDecimals false, F0
        /// rounds instead, so 1.5 MB shows as "2 MB". Negative or small values stay in B, and the
        /// decimal separator follows the current culture.
        /// </summary>
        public static String GetReadableFileSize(double len, bool useDecimals = true)
        {
            String[] sizes = { "B", "KB", "MB", "GB", "TB", "PB" };
            int order = 0;
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }

            if (useDecimals)
                return String.Format("{0:0.##} {1}", len, sizes[order]);
            else
                return String.Format("{0:F0} {1}", len, sizes[order]);
        }
    }       
}
