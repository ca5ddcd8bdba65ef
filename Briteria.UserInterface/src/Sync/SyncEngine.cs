/*
 * Holds the state the engine's three background operations share: the engine-wide cancellation
 * source, the current and last info objects, the running checks, and the constants for timeout,
 * batch size and storage keys. Setup creates a new cancellation source and loads the last DB sync
 * and file transfer info that the continuations stored. CancellAll and CancellAllAsync cancel
 * every operation and wait for it, and StartAll runs a DB sync followed by a file transfer.
 * ExecuteAndRetryIfExpiredSession is the common path for server commands: it retries connection
 * errors for a few seconds and logs in again once when the session has expired.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Briteria.Common;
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
    public partial class SyncEngine
    {
        #region Private Attributes & Clients

        /// <summary>
        /// Lower bound in minutes for every operation timeout. Callers can only lengthen it.
        /// </summary>
        private const int DefaultTimeoutMinutes = 30;
        /// <summary>
        /// Batch size for attachment requests, and the progress step used during attachment
        /// cleanup.
        /// </summary>
        private const int DefaultMaxItemsPerRequest = 10;
        /// <summary>
        /// Keys under which the continuations store the last info as XML in the user database.
        /// </summary>
        private const string LastDbSyncInfoKey = "LastDbSyncInfo";
        private const string LastFileTransferInfoKey = "LastFileTransferInfo";
        private const string LastFileSupportTransferInfoKey = "LastFileSupportTransferInfo";

        /// <summary>
        /// Client used only by single action commands.
        /// </summary>
        private readonly DeviceServiceClient _clientCommand = new DeviceServiceClient();

        /// <summary>
        /// Result of the last action command. It is null when the command was refused or failed.
        /// </summary>
        private ResBase _resultBase;
        /// <summary>
        /// Cancellation source shared by all operations. It stays null until Setup or ResetCancel
        /// creates it. Once it is cancelled, every new run ends at its first check until the source
        /// is replaced.
        /// </summary>
        private CancellationTokenSource _engineTokenSource;

        #endregion

        public SyncEngine()
        {
            // CurrDbSyncInfo and LastDbSyncInfo start as the same object. Until Setup loads stored
            // info or a run completes, changes to the current info also show in the last info.
            CurrDbSyncInfo = LastDbSyncInfo = new DbSyncInfo();
            CurrFileTransferInfo = new FileTransferInfo();
            LastFileTransferInfo = new FileTransferInfo();
            CurrFileSupportPhaseInfo = new FileSupportSyncInfo();
            CurrFileSupportTransferInfo = new FileTransferInfo();
            LastFileSupportTransferInfo = new FileTransferInfo();
        }

        /// <summary>
        /// Raised on the background thread around each action command. CommandCompleted is raised
        /// with null event arguments.
        /// </summary>
        public event EventHandler CommandStarted;
        public event EventHandler CommandCompleted;
        public ProtocolException.ErrorCodes CommandApiErrorCode { get; private set; }
        public TaskErrorCode CommandErrorCode { get; private set; }

        public DbSyncInfo CurrDbSyncInfo { get; private set; }
        public DbSyncInfo LastDbSyncInfo { get; private set; }

        /// <summary>
        /// True while either the work task or the continuation of the latest run has not completed.
        /// A run therefore counts as running until its outcome has been recorded.
        /// </summary>
        public bool IsDbSyncRunning =>
            (_taskDbSync != null && (!_taskDbSync.IsCompleted ||
                                     _taskDbSync.Status == TaskStatus.Running ||
                                     _taskDbSync.Status == TaskStatus.WaitingToRun ||
                                     _taskDbSync.Status == TaskStatus.WaitingForActivation)) ||
            (_continuationDbSync != null && (!_continuationDbSync.IsCompleted ||
                                             _continuationDbSync.Status == TaskStatus.Running ||
                                             _continuationDbSync.Status == TaskStatus.WaitingToRun ||
                                             _continuationDbSync.Status == TaskStatus.WaitingForActivation));

        public FileTransferInfo CurrFileTransferInfo { get; private set; }
        public FileTransferInfo LastFileTransferInfo { get; private set; }

        public bool IsFileTransferRunning =>
            (_taskFileTransfer != null && (!_taskFileTransfer.IsCompleted ||
                                           _taskFileTransfer.Status == TaskStatus.Running ||
                                           _taskFileTransfer.Status == TaskStatus.WaitingToRun ||
                                           _taskFileTransfer.Status == TaskStatus.WaitingForActivation)) ||
            (_continuationFileTransfer != null && (!_continuationFileTransfer.IsCompleted ||
                                                   _continuationFileTransfer.Status == TaskStatus.Running ||
                                                   _continuationFileTransfer.Status == TaskStatus.WaitingToRun ||
                                                   _continuationFileTransfer.Status == TaskStatus.WaitingForActivation));

        /// <summary>
        /// True once a file transfer has been started at least once, whatever its current state.
        /// </summary>
        public bool ExistFileTransferTask => _taskFileTransfer != null || _continuationFileTransfer != null;

        public FileSupportSyncInfo CurrFileSupportPhaseInfo { get; private set; }
        public FileTransferInfo CurrFileSupportTransferInfo { get; private set; }
        public FileTransferInfo LastFileSupportTransferInfo { get; private set; }

        public bool IsFileSupportTransferRunning =>
            (_taskFileSupportTransfer != null && (!_taskFileSupportTransfer.IsCompleted ||
                                                  _taskFileSupportTransfer.Status == TaskStatus.Running ||
                                                  _taskFileSupportTransfer.Status == TaskStatus.WaitingToRun ||
                                                  _taskFileSupportTransfer.Status == TaskStatus.WaitingForActivation)) ||
            (_continuationFileSupportTransfer != null && (!_continuationFileSupportTransfer.IsCompleted ||
                                                          _continuationFileSupportTransfer.Status == TaskStatus.Running ||
                                                          _continuationFileSupportTransfer.Status == TaskStatus.WaitingToRun ||
                                                          _continuationFileSupportTransfer.Status == TaskStatus.WaitingForActivation));

        /// <summary>
        /// Replaces the cancellation source, which clears any earlier cancel, then reads the stored
        /// LastDbSyncInfo and LastFileTransferInfo of the current user. A value that is missing or
        /// cannot be parsed leaves the current object in place, and read errors are only logged.
        /// </summary>
        public void Setup()
        {
            _engineTokenSource?.Dispose();
            _engineTokenSource = new CancellationTokenSource();

            SQLite.SQLiteConnection conn = null;
            try
            {
                conn = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId);
                var dbSyncInfoXml = new UtilDbRepo(conn).GetProp(LastDbSyncInfoKey, string.Empty);
                if (SerDes.TryXmlStringToObject(dbSyncInfoXml, out DbSyncInfo dbSyncInfo))
                {
                    LastDbSyncInfo = dbSyncInfo;
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log("Error retrieving last DbSyncInfo", LogType.Error, ex);
            }
            finally
            {
                conn?.Close();
            }

            // The same variable is reused for a second connection; the first one was closed in the
            // finally block above.
            try
            {
                conn = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId);
                var fileTransferInfoXml = new UtilDbRepo(conn).GetProp(LastFileTransferInfoKey, string.Empty);
                if (SerDes.TryXmlStringToObject(fileTransferInfoXml, out FileTransferInfo fileTransferInfo))
                {
                    LastFileTransferInfo = fileTransferInfo;
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log("Error retrieving last FileTransferInfo", LogType.Error, ex);
            }
            finally
            {
                conn?.Close();
            }
        }

        /// <summary>
        /// Replaces the cancellation source so new runs can start again. Code that reads
        /// _engineTokenSource afterwards sees the new, uncancelled source.
        /// </summary>
        public void ResetCancel()
        {
            _engineTokenSource?.Dispose();
            _engineTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Cancels the engine token and blocks until every started task and continuation has
        /// finished, ignoring their failures. Continuations of runs cancelled this way return
        /// without storing info or raising events.
        /// </summary>
        public void CancellAll()
        {
            _engineTokenSource.Cancel();
            try
            {
                Task.WaitAll(new[] { _taskDbSync, _continuationDbSync, _taskFileTransfer, _continuationFileTransfer,
                                     _taskFileSupportTransfer, _continuationFileSupportTransfer }
                                 .Where(t => t != null).ToArray());
            }
            catch (AggregateException)
            {
            }
        }

        /// <summary>
        /// Awaits the same tasks instead of blocking, and ignores any exception.
        /// </summary>
        public async Task CancellAllAsync()
        {
            _engineTokenSource.Cancel();
            try
            {
                await Task.WhenAll(new[] { _taskDbSync, _continuationDbSync, _taskFileTransfer, _continuationFileTransfer,
                                           _taskFileSupportTransfer, _continuationFileSupportTransfer }
                                       .Where(t => t != null).ToArray());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Awaits the DB sync, including its continuation, then starts the file transfer without
        /// waiting for it. Only an exception from the DB sync continuation stops the file transfer
        /// from starting; other DB sync failures arrive through DbSyncCompleted.
        /// </summary>
        public async Task StartAll()
        {
            await StartAwaitableDbSync(DbSyncOptions.All);
            StartFileTransfer();
        }

        /// <summary>
        /// Clears CommandErrorCode, runs the command and returns _resultBase. CommandApiErrorCode
        /// is not cleared, so it keeps the value of an earlier call unless a protocol error sets it
        /// again.
        /// </summary>
        public async Task<ResBase> ExecuteActionCommandAsync(CmdActionScript command, int timeout = 0)
        {
            CommandErrorCode = TaskErrorCode.None;
            await ExecuteAsync(command, timeout);
            return _resultBase;
        }

        /// <summary>
        /// Refuses to run while a DB sync is running and sets OtherOperationRunning in that case.
        /// Exceptions from the request become CommandErrorCode values and do not reach the caller.
        /// The timeout token is only passed to Task.Run, which uses it to cancel a body that has
        /// not started yet.
        /// </summary>
        private async Task ExecuteAsync(CmdActionScript cmd, int timeout = 0)
        {
            _resultBase = null;
            if (IsDbSyncRunning)
            {
                CommandErrorCode = TaskErrorCode.OtherOperationRunning;
                return;
            }
            var timeoutTokenSource = new CancellationTokenSource();
            timeoutTokenSource.CancelAfter(TimeSpan.FromMinutes(Math.Max(DefaultTimeoutMinutes, timeout)));
            await Task.Run(async () =>
            {
                if (_engineTokenSource.IsCancellationRequested)
                {
                    return;
                }
                _clientCommand.SetUrl(AppSettings.CurrentWebServiceUrl);
                try
                {
                    CommandStarted?.Invoke(this, EventArgs.Empty);
                    // The current session token is written into the command before it is sent.
                    cmd.TokenGuid = AppSettings.SessionToken;
                    var res = await ExecuteAndRetryIfExpiredSession(_clientCommand, cmd);
                    _resultBase = res;
                }
                catch (WebException)
                {
                    CommandErrorCode = TaskErrorCode.ConnectionUnavailable;
                    ConnectivityHelper.BroadcastServerConnectivityChange(false);
                }
                catch (OtherActiveSessionException)
                {
                    CommandErrorCode = TaskErrorCode.OtherActiveSession;
                }
                catch (ProtocolException excProtocol)
                {
                    CommandErrorCode = TaskErrorCode.ApiError;
                    CommandApiErrorCode = excProtocol.errorCode;
                }
                catch (TimeoutException)
                {
                    CommandErrorCode = TaskErrorCode.OperationTimeout;
                }
                catch (Exception)
                {
                    CommandErrorCode = TaskErrorCode.Undefined;
                }
                CommandCompleted?.Invoke(this, null);
            }, timeoutTokenSource.Token);
        }

        /// <summary>
        /// Sends cmd through client. A WebException is retried after a blocking one-second pause as
        /// long as no more than 7 seconds have passed since the first attempt; after that it is
        /// rethrown. A ResException with expiredSession triggers a new login, and the command is
        /// sent once more with the new token; that second send is not retried. A failed login
        /// throws OtherActiveSessionException when another session is active, and otherwise returns
        /// a ResException wrapping the converted login error.
        /// </summary>
        private async Task<ResBase> ExecuteAndRetryIfExpiredSession(DeviceServiceClient client, CmdBase cmd)
        {
            ResBase result = null;
            var startTime = DateTime.Now;
            bool retry;
            do
            {
                try
                {
                    result = await client.ExecuteAsync(cmd, 0);
                    retry = false;
                }
                catch (WebException ex)
                {
                    // Attempts that fail at once are therefore retried about once a second until
                    // the 7-second window has passed.
                    if (DateTime.Now - startTime <= TimeSpan.FromSeconds(7))
                    {
                        Thread.Sleep(1000);
                        retry = true;
                    }
                    else
                    {
                        Logger.Logger.Default.Log("Too many attempt for cmd " + cmd?.GetType().Name, LogType.Error, ex);
                        throw;
                    }
                }
            } while (retry);

            if (result is ResException && ((ResException)result)._dwec == ProtocolException.ErrorCodes.expiredSession)
            {
                Logger.Logger.Default.Log($"{nameof(SyncEngine)}|{nameof(ExecuteAndRetryIfExpiredSession)}|New login attempt");
                var loginResult = await ApiManager.LoginAsync(false, client, true, false);
                if (loginResult != LoginResult.Success)
                {
                    if (loginResult == LoginResult.ErrorOtherActiveSession)
                    {
                        throw new OtherActiveSessionException();
                    }
                    return new ResException(new ProtocolException(ApiManager.ConvertLoginResult(loginResult)));
                }
                // The command object is updated in place, so a caller that reuses it later carries
                // the new token.
                cmd.TokenGuid = AppSettings.SessionToken;
                result = await client.ExecuteAsync(cmd, 0);
            }
            return result;
        }
    }
}
