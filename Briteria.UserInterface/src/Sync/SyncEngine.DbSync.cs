/*
 * Runs the database synchronization as one background task per start. When no session token is
 * held it logs in first, then runs the visibility, update, attachment-visibility, commit and
 * attachment-cleanup steps in that order. A continuation then turns the outcome into an error
 * code, releases the sync locks, stores a snapshot of CurrDbSyncInfo and raises DbSyncCompleted.
 * The steps share _clientDbSync, _engineTokenSource and CurrDbSyncInfo, and report progress
 * through SyncUpdateAndNotifyCurrentPhase and SyncUpdateAndNotifyCurrentPhaseMoreItems. Server
 * requests go through ExecuteAndRetryIfExpiredSession and are sent in batches, with the sent ids
 * removed from a working list after each response. The visibility and cleanup steps run only while
 * their App.Global flags are set and clear them only at their own end, so a run that throws before
 * that point leaves the flags set for the next sync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using Briteria.Common;
using Briteria.DataLogic;
using Briteria.Logger;
using Briteria.Storage;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UserInterface.Utils;
using Briteria.WebServiceBKGround;
using rides.protocol;
using rides.protocol.Commands;

namespace Briteria.UserInterface.Sync
{
    partial class SyncEngine
    {
        #region Private Attributes & Clients
        /// <summary>
        /// Initial and maximum count of one. StartDbSync takes it before the running check and
        /// releases it either on the ignored path or as the first statement of the background body,
        /// so a second caller blocks until the previous run's body has begun.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreDbSync = new SemaphoreSlim(1, 1);
        /// <summary>
        /// This client belongs to the DB sync alone. Its URL is set from AppSettings at the start
        /// of each run, and it is also the client handed to the login calls.
        /// </summary>
        private readonly DeviceServiceClient _clientDbSync = new DeviceServiceClient();

        /// <summary>
        /// Set once DbSyncStarted has been raised for the current run. The continuation stores the
        /// info and raises DbSyncCompleted only when it is true, so runs that end before this point
        /// (no user, engine cancelled, failed login) produce no completed event and no stored info.
        /// </summary>
        private bool _startedDbSync;
        /// <summary>
        /// Work task of the latest run. Together with _continuationDbSync it decides
        /// IsDbSyncRunning, and the cancel methods wait on it.
        /// </summary>
        private Task _taskDbSync;
        /// <summary>
        /// Continuation of the latest run. StartAwaitableDbSync awaits it, so the caller resumes
        /// only after the outcome has been recorded and the completed event raised.
        /// </summary>
        private Task _continuationDbSync;

        #endregion

        #region Public Events
        /// <summary>
        /// Raised on the background thread at most once per run, after a successful login and
        /// before the first step.
        /// </summary>
        public event EventHandler DbSyncStarted;
        /// <summary>
        /// Raised on every phase change and every batch of processed items. Handlers run on the
        /// sync thread, not the UI thread.
        /// </summary>
        public event EventHandler<DbSyncProgressEventArgs> DbSyncProgress;
        /// <summary>
        /// Raised by the continuation after the outcome is stored. It is not raised when the run
        /// never started or was cancelled through the engine token.
        /// </summary>
        public event EventHandler<SyncCompletedEventArgs> DbSyncCompleted;

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts a run and waits for its continuation. If a run is already in progress,
        /// StartDbSync returns without replacing _continuationDbSync, so this awaits the existing
        /// run instead. An exception thrown by the continuation itself, such as a failed lock
        /// release, surfaces here.
        /// </summary>
        public async Task StartAwaitableDbSync(DbSyncOptions options, int timeout = 0)
        {
            StartDbSync(options, timeout);
            await _continuationDbSync;
        }

        /// <summary>
        /// The timeout is in minutes and never goes below DefaultTimeoutMinutes: 0 or 10 give 30
        /// minutes, and 45 gives 45. The method returns as soon as the task and its continuation
        /// are scheduled.
        /// </summary>
        public void StartDbSync(DbSyncOptions options, int timeout = 0)
        {
            // This is a blocking wait, because StartDbSync is synchronous.
            _semaphoreDbSync.Wait();
            // The running check covers both the work task and the continuation, so a new run
            // cannot start while the previous outcome is still being recorded.
            if (IsDbSyncRunning)
            {
                Console.WriteLine($"DbSync task already running - start ignored");
                _semaphoreDbSync.Release();
                return;
            }
            Console.WriteLine($"DbSync task starts running");

            // Cleared before the task starts, so the continuation of this run only sees a true
            // value set by this run's body.
            _startedDbSync = false;
            // Reset here, on the caller's thread, so the info reads as a fresh run as soon as this
            // call returns.
            CurrDbSyncInfo.Reset();

            var operationTokenSource = new CancellationTokenSource();
            // The timer starts now, so the wait for a thread-pool thread counts against the
            // timeout as well.
            operationTokenSource.CancelAfter(TimeSpan.FromMinutes(Math.Max(DefaultTimeoutMinutes, timeout)));

            // The token passed to Task.Run only stops the body from starting if the timeout has
            // already fired. The body never reads this token, so the timeout is enforced by
            // WaitAsync below.
            _taskDbSync = Task.Run(async () =>
            {
                // Released before the first await so the next StartDbSync caller can proceed. From
                // here on, IsDbSyncRunning is what prevents overlapping runs.
                _semaphoreDbSync.Release();
                // A cancelled engine token (after CancellAll, until ResetCancel or Setup replaces
                // it) ends the run at once with no events.
                if (_engineTokenSource.IsCancellationRequested)
                {
                    return;
                }
                var user = AppSettings.CurrentUser;
                // With no signed-in user the run ends without logging in or raising events.
                if (user == UserSettings.Emtpy)
                {
                    return;
                }

                _clientDbSync.SetUrl(AppSettings.CurrentWebServiceUrl);
                // A login happens here only when no session token is held. An expired token is
                // handled per request by ExecuteAndRetryIfExpiredSession.
                if (AppSettings.SessionToken == Guid.Empty)
                {
                    Logger.Logger.Default.Log($"{nameof(SyncEngine)}|{nameof(StartDbSync)}|New login attempt");
                    var result = await ApiManager.LoginAsync(false, _clientDbSync, true, false);
                    // A failed login throws here. The continuation maps the exception to
                    // OtherActiveSession or ApiError, but since _startedDbSync is still false it
                    // raises no completed event.
                    if (result != LoginResult.Success)
                    {
                        if (result == LoginResult.ErrorOtherActiveSession)
                        {
                            throw new OtherActiveSessionException();
                        }
                        throw new ProtocolException(ApiManager.ConvertLoginResult(result));
                    }
                }
                // Reports the server as reachable. The continuation reports it unreachable when
                // the run fails with a WebException.
                ConnectivityHelper.BroadcastServerConnectivityChange(true);

                // Stamps the start time and raises DbSyncStarted. The handler is copied to a local
                // first, so an unsubscribe between the null check and the call cannot cause a null
                // dereference.
                if (!_startedDbSync)
                {
                    _startedDbSync = true;
                    CurrDbSyncInfo.StartTime = DateTime.Now;
                    var startedHandler = DbSyncStarted;
                    startedHandler?.Invoke(this, new EventArgs());
                }
                // The five steps run strictly in sequence with the same user and options. An
                // exception in any step skips the remaining ones and reaches the continuation as a
                // fault.
                await ExecuteDbSyncActivityVisibilityUpdate(user, options);
                await ExecuteDbSyncUpdate(user, options);
                await ExecuteDbSyncAttachmentVisibilityUpdate(user, options);
                await ExecuteDbSyncCommit(user, options);
                await ExecuteCleanUnusedAttachment(user, options);

            }, operationTokenSource.Token);

            // WaitAsync lets the continuation run as soon as the timeout token fires, even if the
            // work task is still executing. In that case t is canceled while the work may go on in
            // the background.
            _continuationDbSync = _taskDbSync.WaitAsync(operationTokenSource.Token).ContinueWith(t =>
            {
                var args = new SyncCompletedEventArgs();
                args.IsFileSyncElseDb = false;
                // A faulted task is unwrapped to its innermost single cause before being mapped.
                // For example, an AggregateException wrapping a WebException yields
                // ConnectionUnavailable plus a broadcast that the server is unreachable; an
                // exception type not listed here yields Undefined.
                if (t.IsFaulted)
                {
                    Exception e = t.Exception;
                    Logger.Logger.Default.Log("DbSync Error: " + e, LogType.Error);
                    while (e is AggregateException && e.InnerException != null)
                    {
                        e = e.InnerException;
                    }
                    args.Error = true;
                    if (e is OtherActiveSessionException)
                    {
                        args.ErrorCode = TaskErrorCode.OtherActiveSession;
                    }
                    else if (e is ProtocolException)
                    {
                        args.ErrorCode = TaskErrorCode.ApiError;
                        // The protocol error code is copied so handlers can tell which API error
                        // occurred.
                        args.ApiErrorCode = ((ProtocolException)e).errorCode;
                    }
                    else if (e is TimeoutException)
                    {
                        args.ErrorCode = TaskErrorCode.OperationTimeout;
                    }
                    else if (e is WebException)
                    {
                        args.ErrorCode = TaskErrorCode.ConnectionUnavailable;
                        ConnectivityHelper.BroadcastServerConnectivityChange(false);
                    }
                    else
                    {
                        args.ErrorCode = TaskErrorCode.Undefined;
                    }
                }
                else if (t.IsCanceled)
                {
                    // Canceled covers both the engine token and the timeout. When the engine token
                    // is cancelled, the continuation returns at once and skips the lock release,
                    // the stored info, the reset of CurrDbSyncInfo and the completed event.
                    // Otherwise the cancellation is reported as a timeout.
                    if (_engineTokenSource.Token.IsCancellationRequested)
                    {
                        return;
                    }
                    args.Error = true;
                    args.ErrorCode = TaskErrorCode.OperationTimeout;
                    args.ApiErrorCode = ProtocolException.ErrorCodes.undefined;
                }

                // This block runs for success, fault and timeout alike. If opening the connection
                // or releasing the Sync locks throws, the wrapping exception faults the
                // continuation: the stored info and the completed event are skipped, and a caller
                // awaiting the run receives the exception.
                try
                {
                    using (var conn = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId))
                    {
                        new UtilDbRepo(conn).ReleaseLocks(LockRequest.Sync);
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Release lock error during terminate sync operations", e);
                }

                // Warnings collected during the steps are carried into the event arguments, and
                // the outcome is written back into CurrDbSyncInfo before the snapshot is taken.
                args.Warnings.AddRange(CurrDbSyncInfo.Warnings);
                CurrDbSyncInfo.Error = args.Error;
                CurrDbSyncInfo.ErrorCode = args.ErrorCode;
                CurrDbSyncInfo.ApiErrorCode = args.ApiErrorCode;
                // Only runs that raised DbSyncStarted are stored. The snapshot is taken through
                // Clone before CurrDbSyncInfo is reset below.
                if (_startedDbSync)
                {
                    var dbSyncInfo = (DbSyncInfo)CurrDbSyncInfo.Clone();
                    dbSyncInfo.EndTime = DateTime.Now;
                    // SuccessEndTime is set here only on success. The visibility and cleanup steps
                    // compare it with DateTime.MinValue to tell whether any sync has succeeded
                    // yet.
                    if (!dbSyncInfo.Error)
                    {
                        dbSyncInfo.SuccessEndTime = dbSyncInfo.EndTime;
                    }

                    // The snapshot is written as XML under LastDbSyncInfoKey, which Setup reads
                    // back. Storage errors are swallowed, so they cannot stop LastDbSyncInfo from
                    // being updated or the event from firing.
                    SQLite.SQLiteConnection conn = null;
                    try
                    {
                        conn = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId);
                        new UtilDbRepo(conn).SetProp(LastDbSyncInfoKey, SerDes.ObjectToXmlString(dbSyncInfo));
                    }
                    catch
                    {
                        // ignore errors
                    }
                    finally
                    {
                        conn?.Close();
                    }

                    // Assigned even when storing failed, so the in-memory last info can be newer
                    // than the stored copy.
                    LastDbSyncInfo = dbSyncInfo;
                }

                // Reset after the snapshot, so CurrDbSyncInfo describes no run until the next
                // start.
                CurrDbSyncInfo.Reset();
                var completedHandler = DbSyncCompleted;
                // Runs that never started skip the handler, but they still release locks and reset
                // the info above.
                if (completedHandler != null && _startedDbSync)
                {
                    completedHandler(this, args);
                }

            });
        }
        #endregion

        #region Private Methods

        #region Visibility
        /// <summary>
        /// Asks the server which locally authorized activities and which spare-part tool links are
        /// still valid, and deletes the rest locally. Pending activities are checked on every call
        /// that gets past the guards. History activities are skipped for IgnoreHistory and
        /// IgnoreHistoryAndUncompleted, and spare parts are checked last. Activity ids go out in
        /// batches of maxEntityForRequest, 50 by default, so 120 pending ids give requests of 50,
        /// 50 and 20.
        /// </summary>
        private async Task ExecuteDbSyncActivityVisibilityUpdate(UserSettings user, DbSyncOptions options, int maxEntityForRequest = 50)
        {
            // App.Global.CheckVisibilityUpdate gates the whole step, and only the last statement
            // of this method clears it.
            if (!App.Global.CheckVisibilityUpdate)
            {
                return;
            }
            // The step is skipped until a sync has succeeded at least once. If LastDbSyncInfo is
            // null, the lifted comparison is false and the step runs.
            if (AppServices.Sync.LastDbSyncInfo?.SuccessEndTime <= DateTime.MinValue)
            {
                // not yet synched
                return;
            }
            // One connection is shared by the activity repository and the spare-part repository
            // below.
            var asyncConn = App.Storage.NewAsyncDbConnection(user.UserId);
            var actRepo = new ActivityDbRepoAsync(asyncConn);

            // Pending Activities
            SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.UpdatePendingActivitiesVisibility, 0);

            _engineTokenSource.Token.ThrowIfCancellationRequested();

            var authsActPendingIds = await actRepo.GetPendingActivityVisibility(user.UserId);
            if (authsActPendingIds.Any())
            {
                // Each response removes the sent prefix from this working copy, so the loop ends
                // once every id has been sent. Take keeps list order, which makes RemoveRange(0,
                // count) remove exactly the ids of the batch just sent.
                var requestedIds = new List<int>(authsActPendingIds);
                do
                {
                    _engineTokenSource.Token.ThrowIfCancellationRequested();
                    var cmdUnhautorizedPending = new CmdGetUnhautorizedPendingActivities
                    {
                        TokenGuid = AppSettings.SessionToken,
                        AutorizedActivityIds = requestedIds.Take(maxEntityForRequest).ToList()
                    };
                    // A ResException response is turned back into its exception and rethrown,
                    // which aborts the whole DB sync.
                    var res = await ExecuteAndRetryIfExpiredSession(_clientDbSync, cmdUnhautorizedPending);
                    if (res is ResException)
                    {
                        Logger.Logger.Default.Log($"ResException: Error requesting unhautorized pending ScheduledActivities", LogType.Error);
                        throw ((ResException)res).Exception;
                    }

                    // The server answers with the ids from the sent batch that are no longer
                    // authorized. Only those authorizations are deleted, and only for this user.
                    var actRes = (ResGetUnhautorizedActivities)res;
                    if (actRes.UnhautorizedActivityIds.Any())
                    {
                        await actRepo.DeleteActivityAuthorizationsForUser(actRes.UnhautorizedActivityIds, user.UserId);
                    }
                    requestedIds.RemoveRange(0, cmdUnhautorizedPending.AutorizedActivityIds.Count);
                } while (requestedIds.Count != 0);
            }

            // History Activities
            if (!(options == DbSyncOptions.IgnoreHistory || options == DbSyncOptions.IgnoreHistoryAndUncompleted))
            {
                // History visibility is checked only when the options include history. The
                // batching is the same as in the pending loop above.
                SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.UpdateCompletedActivitiesVisibility, 0);

                _engineTokenSource.Token.ThrowIfCancellationRequested();

                var authsActCompletedIds = await actRepo.GetHistActivityVisibility(user.UserId);
                if (authsActCompletedIds.Any())
                {
                    var requestedIds = new List<int>(authsActCompletedIds);
                    do
                    {
                        _engineTokenSource.Token.ThrowIfCancellationRequested();
                        var cmdUnhautorizedHist = new CmdGetUnhautorizedHistActivities
                        {
                            TokenGuid = AppSettings.SessionToken,
                            AutorizedActivityIds = requestedIds.Take(maxEntityForRequest).ToList()
                        };
                        var res = await ExecuteAndRetryIfExpiredSession(_clientDbSync, cmdUnhautorizedHist);
                        if (res is ResException)
                        {
                            Logger.Logger.Default.Log($"ResException: Error requesting unhautorized historical ScheduledActivities", LogType.Error);
                            throw ((ResException)res).Exception;
                        }

                        var actRes = (ResGetUnhautorizedActivities)res;
                        if (actRes.UnhautorizedActivityIds.Any())
                        {
                            await actRepo.DeleteActivityAuthorizationsForUser(actRes.UnhautorizedActivityIds, user.UserId);
                        }
                        requestedIds.RemoveRange(0, cmdUnhautorizedHist.AutorizedActivityIds.Count);
                    } while (requestedIds.Count != 0);
                }
            }

            // SpareParts
            SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.UpdateRemovedSpareParts, 0);

            _engineTokenSource.Token.ThrowIfCancellationRequested();

            var spRepo = new SparePartDbRepoAsync(asyncConn);
            // Spare parts are loaded together with their tool links. GetNextSparePartData sends
            // them in slices of at most 200 tool entries.
            var sparePartTableList = await spRepo.GetSparePartWithTool();
            if (sparePartTableList.Any())
            {
                int sparePartIndex = 0;
                int toolIndex = 0;
                bool completed = false;
                // GetNextSparePartData sets completed when the slice it built reached the end of
                // the list. The indices it updates by reference carry the position from one
                // iteration to the next.
                do
                {
                    _engineTokenSource.Token.ThrowIfCancellationRequested();
                    var cmdUnhautorizedPending = new CmdGetSparePartsRemoved
                    {
                        TokenGuid = AppSettings.SessionToken,
                        ExistingSpareParts = GetNextSparePartData(sparePartTableList, ref sparePartIndex, ref toolIndex, ref completed, 200)
                    };
                    var res = await ExecuteAndRetryIfExpiredSession(_clientDbSync, cmdUnhautorizedPending);
                    if (res is ResException)
                    {
                        Logger.Logger.Default.Log($"ResException: Error requesting removed Spareparts", LogType.Error);
                        throw ((ResException)res).Exception;
                    }

                    var actRes = (ResGetSparePartsRemoved)res;
                    if (actRes.RemovableSpareParts.Any())
                    {
                        // Deletes the spare-part tool links the server reported as removable.
                        await spRepo.DeleteSparePartTools(actRes.RemovableSpareParts);
                    }
                } while (!completed);
            }

            // Cleared only here, after all three checks finished without an exception.
            App.Global.CheckVisibilityUpdate = false;

        }

        /// <summary>
        /// Builds the next slice of at most maxElement tool entries, grouping each part's tools
        /// under it. spId and toolId are written with the indices of the last tool added, and the
        /// next call resumes from them. completed is false when the slice was cut at maxElement.
        /// Example with maxElement 200, part A with 150 tools and part B with 100: the first call
        /// returns A with all 150 tools and B with tools 0 to 49, and leaves spId 1, toolId 49 and
        /// completed false. The next call starts at B, tool index 49.
        /// </summary>
        private List<SparePartLite> GetNextSparePartData(List<SparePart> sparePartList, ref int spId, ref int toolId, ref bool completed, int maxElement)
        {
            var spareParts = new List<SparePartLite>();
            int sentElements = 0;
            int tmpSpId = spId;
            int tmpToolId = toolId;
            bool newMore = false;

            // The saved toolId applies only to the first spare part visited. tmpToolId is reset to
            // 0 before the loop moves on to the next part.
            for (int s = tmpSpId; s < sparePartList.Count; s++)
            {
                spId = s;
                var sp = sparePartList[s];
                // A spare part is added even when it contributes no tools, so parts without tools
                // are sent with an empty Tools list.
                var newSpareLite = new SparePartLite { SparePartId = sp.SparePartId, Tools = new List<SparePartTool>() };
                spareParts.Add(newSpareLite);
                for (int t = tmpToolId; t < sp.Tools.Count; t++)
                {
                    toolId = t;
                    newSpareLite.Tools.Add(sp.Tools[t]);
                    sentElements++;
                    // The inner break only leaves the tool loop. The identical check below then
                    // leaves the part loop.
                    if (sentElements == maxElement)
                    {
                        newMore = true;
                        break;
                    }
                }
                if (sentElements == maxElement)
                {
                    newMore = true;
                    break;
                }
                else
                {
                    tmpToolId = 0;
                }
            }

            // completed only records whether the limit was hit in this call. A call with no spare
            // parts left returns an empty list with completed true.
            if (newMore)
            {
                completed = false;
            }
            else
            {
                completed = true;
            }
            return spareParts;
        }

        /// <summary>
        /// Asks the server which attachment ids this user can access and lets the repository
        /// compare them with the local attachments. The ids it returns are then fetched from the
        /// server in batches of DefaultMaxItemsPerRequest (10) and inserted or updated locally,
        /// with the service repository and park id passed along. For example, 25 ids give requests
        /// of 10, 10 and 5.
        /// </summary>
        private async Task ExecuteDbSyncAttachmentVisibilityUpdate(UserSettings user, DbSyncOptions options)
        {
            // The gating works as in the activity visibility step, but with its own App.Global
            // flag.
            if (!App.Global.CheckAttachmentVisibilityUpdate)
            {
                return;
            }
            if (AppServices.Sync.LastDbSyncInfo?.SuccessEndTime <= DateTime.MinValue)
            {
                // not yet synched
                return;
            }

            // The user database is opened both asynchronously and synchronously, and repositories
            // on both connections are handed together to InsertOrUpdateAttachmentsFromServer.
            var serviceConn = App.Storage.NewServiceAsyncDbConnection();
            var serviceDbRepo = new ServiceDbRepoAsync(serviceConn);
            var userAsyncConn = App.Storage.NewAsyncDbConnection(user.UserId);
            var userConn = App.Storage.NewDbConnection(user.UserId);
            var park = App.Storage.GetParkInUse();
            var attDbRepoAsync = new AttachmentDbRepoAsync(userAsyncConn);
            var attDbRepo = new AttachmentDbRepo(userConn);

            SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.UpdateAttachmentsVisibility, 0);
            var cmd = new CmdGetAccessibleAttachments
            {
                TokenGuid = AppSettings.SessionToken,
                UserId = user.UserId
            };
            var res = await ExecuteAndRetryIfExpiredSession(_clientDbSync, cmd);
            if (res is ResException)
            {
                Logger.Logger.Default.Log($"ResException: Error retrieving attachment for user {user.UserId}", LogType.Error);
                throw ((ResException)res).Exception;
            }

            // Cancellation is checked after the first request returns and before any local change.
            _engineTokenSource.Token.ThrowIfCancellationRequested();

            var attRes = (ResGetAccessibleAttachments)res;

            var listFilesToRemove = await attDbRepoAsync.CompareRemoteAccessibleAttachmentWithLocal(attRes.VisibleAttachmentIds);

            if (listFilesToRemove.Any())
            {
                // The phase is announced again, now with the number of ids to fetch, so progress
                // can be measured against it.
                SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.UpdateAttachmentsVisibility, listFilesToRemove.Count);

                var requestedIds = new List<int>(listFilesToRemove);
                do
                {
                    _engineTokenSource.Token.ThrowIfCancellationRequested();
                    var cmdGetAtts = new CmdGetAttachmentsByIds
                    {
                        TokenGuid = AppSettings.SessionToken,
                        AttachmentIds = requestedIds.Take(DefaultMaxItemsPerRequest).ToList()
                    };
                    res = await ExecuteAndRetryIfExpiredSession(_clientDbSync, cmdGetAtts);
                    if (res is ResException)
                    {
                        Logger.Logger.Default.Log($"ResException: Error GetAttachmentsByIds", LogType.Error);
                        throw ((ResException)res).Exception;
                    }

                    var resAtts = (ResGetAttachmentsByIds)res;

                    // An empty response to a non-empty request is treated as invalid data and
                    // aborts the sync.
                    if (resAtts.Attachments.Count == 0)
                    {
                        var errMsg = "No attachments data received for ids " + String.Join(",", cmdGetAtts.AttachmentIds);
                        Logger.Logger.Default.Log(errMsg, LogType.Error);
                        throw new InvalidDataException(errMsg);
                    }

                    // Any count mismatch also aborts the sync, before any item of the batch is
                    // written. The message lists the requested and the received ids for
                    // comparison.
                    if (resAtts.Attachments.Count != cmdGetAtts.AttachmentIds.Count)
                    {
                        var errMsg = "The following server attachments have been requested: " +
                                     String.Join(",", cmdGetAtts.AttachmentIds) +
                                     ". The server responded by sending less than the required attachments: " +
                                     String.Join(",", resAtts.Attachments.Select(s => s.AttachmentId));
                        Logger.Logger.Default.Log(errMsg, LogType.Error);
                        throw new InvalidDataException(errMsg);
                    }

                    // Progress advances by the number of attachments received, before they are
                    // written.
                    SyncUpdateAndNotifyCurrentPhaseMoreItems(resAtts.Attachments.Count);

                    await attDbRepoAsync.InsertOrUpdateAttachmentsFromServer(resAtts.Attachments, serviceDbRepo, park.Id, attDbRepo);
                    // Removes the batch just written. The loop ends when the working list is
                    // empty.
                    requestedIds.RemoveRange(0, cmdGetAtts.AttachmentIds.Count);
                } while (requestedIds.Count != 0);
            }

            // Cleared only when every batch was written without an exception.
            App.Global.CheckAttachmentVisibilityUpdate = false;
        }
        #endregion

        /// <summary>
        /// Removes the attachment files and rows that no user with a database on this device can
        /// access. It runs only for DbSyncOptions.All, while CheckCleaningAttachment is set, and
        /// after a first successful sync. User ids come from the sub-directories of the park's
        /// database path that contain a file starting with the park's database file name. The
        /// server is asked for each user's accessible attachments, and the local ids from
        /// GetAttachmentIdsNotToUpload that appear in none of those sets are removed.
        /// </summary>
        private async Task ExecuteCleanUnusedAttachment(UserSettings user, DbSyncOptions options)
        {
            if (!App.Global.CheckCleaningAttachment)
            {
                return;
            }
            if (options != DbSyncOptions.All)
            {
                return;
            }
            if (AppServices.Sync.LastDbSyncInfo?.SuccessEndTime <= DateTime.MinValue)
            {
                // not yet synched
                return;
            }
            SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.CleanupAttachments, 0);
            var park = App.Storage.GetParkInUse();
            var userIdToDeleteDirectories = new List<int>();
            foreach (var item in Directory.GetDirectories(park.DbBasePath))
            {
                var dirInfo = new DirectoryInfo(item);
                var name = dirInfo.Name;
                if (dirInfo.GetFiles($"{park.DbFileName}*").Any())
                {
                    // The directory name with every "u" removed must parse as an integer: "u12"
                    // gives 12. Convert.ToInt32 throws on anything else, which aborts the sync.
                    userIdToDeleteDirectories.Add(Convert.ToInt32(name.Replace("u", "")));
                }
            }

            var onUseAattachments = new Dictionary<int,List<int>>();
            foreach (var userId in userIdToDeleteDirectories){
                var cmd = new CmdGetAccessibleAttachments
                {
                    TokenGuid = AppSettings.SessionToken,
                    UserId = userId
                };
                // One request is sent per device user. Any ResException aborts the step before
                // anything is deleted.
                var res = await ExecuteAndRetryIfExpiredSession(_clientDbSync, cmd);
                if (res is ResException)
                {
                    Logger.Logger.Default.Log($"ResException: Error retrieving attachment for user {userId}", LogType.Error);
                    throw ((ResException)res).Exception;
                }
                var attRes = (ResGetAccessibleAttachments)res;
                onUseAattachments.Add(userId,attRes.VisibleAttachmentIds);
                _engineTokenSource.Token.ThrowIfCancellationRequested();
            }

            // Union is deferred and drops duplicates. The combined set is only evaluated when
            // Except runs below.
            IEnumerable<int> allDeviceUsersAttachmentIds = new List<int>();
            foreach (var record in onUseAattachments)
            {
                allDeviceUsersAttachmentIds = allDeviceUsersAttachmentIds.Union(record.Value);
            }

            var userAsyncConn = App.Storage.NewAsyncDbConnection(user.UserId);
            var attRepo = new AttachmentDbRepoAsync(userAsyncConn);
            var localDbAttachmentIds = (await attRepo.GetAttachmentIdsNotToUpload()).Select(s => s.AttachmentId).ToList();
            // Except also drops duplicates from the local list, so each attachment id is processed
            // once. If the server lists none of them, every local id returned by the repository is
            // removed.
            var localDbAttachmentIdsToRemove = localDbAttachmentIds.Except(allDeviceUsersAttachmentIds).ToList();

            SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.RemovePhisicalFiles, localDbAttachmentIdsToRemove.Count);
            var counter = 0;
            foreach (var attId in localDbAttachmentIdsToRemove)
            {
                counter++;
                // Progress advances in steps of DefaultMaxItemsPerRequest. With 25 ids it is
                // reported after the 10th and the 20th id, 20 in total, and the last 5 are not
                // reported.
                if (counter % DefaultMaxItemsPerRequest == 0)
                {
                    SyncUpdateAndNotifyCurrentPhaseMoreItems(DefaultMaxItemsPerRequest);
                }
                var att = await attRepo.FindByAttachmentId(attId);
                // Files are deleted only for attachments that are still found and marked as
                // locally available. Each of the three deletions is tried on its own, so a failure
                // is logged without stopping the others or the row deletion below.
                if (att != null && att.FileLocalAvailable)
                {
                    try
                    {
                        //ELIMINA FILE ORIGINALE
                        SdCardHelper.RemoveLocallEncryptedFilePath(att, false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Logger.Default.Log($"ResException: AttachmentId {attId}. Error deleting encypted for file: {att.FullFilePath}. User: {user.UserId}. Exception: {ex.Message}", LogType.Error);
                    }
                    try
                    {
                        if (!string.IsNullOrEmpty(att.ThumbFilePath))
                        {
                            if (File.Exists(att.ThumbFilePath))
                            {
                                File.Delete(att.ThumbFilePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Logger.Default.Log($"ResException: AttachmentId {attId}. Error deleting thumbnail for file: {att.ThumbFilePath}. User: {user.UserId}. Exception: {ex.Message}", LogType.Error);
                    }
                    try
                    {
                        if (!string.IsNullOrEmpty(att.TempFilePath))
                        {
                            if (File.Exists(att.TempFilePath))
                            {
                                File.Delete(att.TempFilePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Logger.Default.Log($"ResException: AttachmentId {attId}. Error deleting temporary for file: {att.TempFilePath}. User: {user.UserId}. Exception: {ex.Message}", LogType.Error);
                    }
                }
            }

            SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.UpdateAttachments, 0);
            // Rows are deleted from the user database and from the park's service database only
            // after the file pass, and only when there is something to remove.
            if (localDbAttachmentIdsToRemove.Any())
            {
                await attRepo.DeleteAttachmentsFromServer(localDbAttachmentIdsToRemove);
                var serviceConn = App.Storage.NewServiceAsyncDbConnection();
                await new ServiceDbRepoAsync(serviceConn).DeleteAttachmentsIds(park.Id, localDbAttachmentIdsToRemove);
            }
            // Cleared even when nothing was removed. An exception earlier in the method leaves it
            // set.
            App.Global.CheckCleaningAttachment = false;
        }
        
        #region SyncUpdateAndNotifyCurrentPhase
        /// <summary>
        /// Starts a new phase: stores the phase and its total in CurrDbSyncInfo, raises
        /// DbSyncProgress with those values, and logs them. Callers pass 0 when the count is not
        /// known in advance.
        /// </summary>
        void SyncUpdateAndNotifyCurrentPhase(DbSyncPhase phase, int totElements = 0)
        {
            CurrDbSyncInfo.CurrPhase = phase;
            CurrDbSyncInfo.CurrPhaseTotItems = totElements;
            var progressHandler = DbSyncProgress;
            progressHandler?.Invoke(this, new DbSyncProgressEventArgs {CurrPhase = phase, CurrPhaseTotItems = totElements});
            Logger.Logger.Default.Log($"SyncPhase {phase} | TotElements {totElements}", LogType.Info);
        }

        /// <summary>
        /// Adds to the processed count of the current phase through AddItemsDone and raises
        /// DbSyncProgress with the phase and the updated count. CurrPhaseTotItems is not set on
        /// these events, so the total has to be taken from the last phase event or from
        /// CurrDbSyncInfo.
        /// </summary>
        void SyncUpdateAndNotifyCurrentPhaseMoreItems(int moreItems)
        {
            CurrDbSyncInfo.AddItemsDone(moreItems);
            var progressHandler = DbSyncProgress;
            progressHandler?.Invoke(this, new DbSyncProgressEventArgs
            {
                CurrPhase = CurrDbSyncInfo.CurrPhase,
                CurrPhaseNumProcessedItems = CurrDbSyncInfo.CurrPhaseNumProcessedItems
            });
        }
        #endregion
        #endregion
    }
}
