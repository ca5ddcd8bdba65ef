/*
 * Builds a support package for the current user and uploads it. The package holds the user's
 * database file and the seven newest log files. Each group is zipped into a temporary Support
 * folder when the file system has more than 1.2 times its size free and compression succeeds;
 * otherwise the files are sent as they are. The run follows the same pattern as the other
 * operations: one at a time under a semaphore, and a login when no session token is held.
 * PrepareFileSupportTransfer then fills _filesToUpload and _totalSize, ExecuteFileSupportTransfer
 * uploads each entry through a start, chunk and complete exchange, and CleanTempSupportFolder
 * removes the temporary folders. A continuation maps the outcome, stores a snapshot under
 * LastFileSupportTransferInfoKey and raises FileSupportTransferCompleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Briteria.Common;
using Briteria.DataLogic;
using Briteria.Logger;
using Briteria.Storage;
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
        /// Held from the running check until the background body starts, as in the DB sync.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreFileSupportTransfer = new SemaphoreSlim(1, 1);
        private readonly DeviceServiceClient _clientFileSupportTransfer = new DeviceServiceClient();

        /// <summary>
        /// Becomes true after a successful login and gates storing the outcome and raising the
        /// completed event.
        /// </summary>
        private bool _startedFileSupportTransfer;
        private Task _taskFileSupportTransfer;
        private Task _continuationFileSupportTransfer;
        /// <summary>
        /// The upload list is replaced at the start of each preparation, and the upload, cleanup
        /// and progress methods read it.
        /// </summary>
        private List<FileObj> _filesToUpload;
        /// <summary>
        /// Sum of the entry sizes after any compression, used as the byte total for progress.
        /// </summary>
        private long _totalSize;
        /// <summary>
        /// Bytes sent across all files of the current run. Only chunks the server accepted are
        /// added.
        /// </summary>
        private long _globalDataTrasferred;

        #endregion

        #region Public Events

        public event EventHandler FileSupportTransferStarted;
        /// <summary>
        /// Raised on each preparation, upload and cleanup phase change.
        /// </summary>
        public event EventHandler<FileSupportPhaseProgressEventArgs> FileSupportPhaseProgress;
        /// <summary>
        /// Raised with the per-file percentage and the run totals while files are being sent.
        /// </summary>
        public event EventHandler<FileTransferProgressEventArgs> FileSupportTransferProgress;
        public event EventHandler<SyncCompletedEventArgs> FileSupportTransferCompleted;

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts a run and awaits its continuation without capturing the synchronization context.
        /// If a run is already in progress, the existing continuation is awaited instead.
        /// </summary>
        public async Task StartAwaitableFileSupportTransfer(int timeout = 0)
        {
            StartFileSupportTransfer(timeout);
            await _continuationFileSupportTransfer.ConfigureAwait(continueOnCapturedContext: false);
        }
     
        /// <summary>
        /// Follows the same start protocol as StartDbSync: the timeout is in minutes and never
        /// below DefaultTimeoutMinutes, the running check happens under the semaphore, and the
        /// method returns once the task and continuation are scheduled.
        /// </summary>
        public void StartFileSupportTransfer(int timeout = 0)
        {
            _semaphoreFileSupportTransfer.Wait();
            if (IsFileSupportTransferRunning)
            {
                Console.WriteLine($"FileSupportTransfer task already running - start ignored");
                _semaphoreFileSupportTransfer.Release();
                return;
            }
            Console.WriteLine($"FileSupportTransfer task starts running");
            
            _startedFileSupportTransfer = false;
            // The continuation of this operation does not reset the info afterwards, so the
            // finished run's values stay readable until the next start.
            CurrFileSupportTransferInfo.Reset();

            var operationTokenSource = new CancellationTokenSource();
            operationTokenSource.CancelAfter(TimeSpan.FromMinutes(Math.Max(DefaultTimeoutMinutes, timeout)));

            _taskFileSupportTransfer = Task.Run(async () =>
            {
                _semaphoreFileSupportTransfer.Release();
                if (_engineTokenSource.IsCancellationRequested)
                {
                    return;
                }
                var user = AppSettings.CurrentUser;
                if (user == UserSettings.Emtpy)
                {
                    return;
                }

                _clientFileSupportTransfer.SetUrl(AppSettings.CurrentWebServiceUrl);
                if (AppSettings.SessionToken == Guid.Empty)
                {
                    Logger.Logger.Default.Log($"{nameof(SyncEngine)}|{nameof(StartFileSupportTransfer)}|New login attempt");
                    var result = await ApiManager.LoginAsync(false, _clientFileSupportTransfer, true, false);
                    if (result != LoginResult.Success)
                    {
                        if (result == LoginResult.ErrorOtherActiveSession)
                        {
                            throw new OtherActiveSessionException();
                        }
                        throw new ProtocolException(ApiManager.ConvertLoginResult(result));
                    }
                }
                ConnectivityHelper.BroadcastServerConnectivityChange(true);

                if (!_startedFileSupportTransfer)
                {
                    _startedFileSupportTransfer = true;
                    CurrFileSupportTransferInfo.StartTime = DateTime.Now;
                    var startedHandler = FileSupportTransferStarted;
                    startedHandler?.Invoke(this, new EventArgs());
                }

                // Preparation, upload, cleanup and the final Complete phase run in order. An
                // exception in preparation or upload skips the cleanup, so any temporary zip stays
                // in the Support folder until a later run cleans it.
                PrepareFileSupportTransfer(user);
                await ExecuteFileSupportTransfer(user);
                CleanTempSupportFolder(user);
                UpdateAndNotifyFileSupportPhase(DbSyncSupportPhase.Complete);
            }, operationTokenSource.Token);

            // The outcome is mapped as in the DB sync continuation, except that no sync locks are
            // released and IsFileSyncElseDb is not set.
            _continuationFileSupportTransfer = _taskFileSupportTransfer.WaitAsync(operationTokenSource.Token).ContinueWith(t =>
            {
                var args = new SyncCompletedEventArgs();
                if (t.IsFaulted)
                {
                    Exception e = t.Exception;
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
                    // On engine cancellation the continuation returns without storing anything or
                    // raising the event.
                    if (_engineTokenSource.Token.IsCancellationRequested)
                    {
                        return;
                    }
                    args.Error = true;
                    args.ErrorCode = TaskErrorCode.OperationTimeout;
                    args.ApiErrorCode = ProtocolException.ErrorCodes.undefined;
                }

                // Warnings added by ExecuteFileSupportTransfer list which files were uploaded and
                // which were not.
                args.Warnings.AddRange(CurrFileSupportTransferInfo.Warnings);
                CurrFileSupportTransferInfo.Error = args.Error;
                CurrFileSupportTransferInfo.ErrorCode = args.ErrorCode;
                CurrFileSupportTransferInfo.ApiErrorCode = args.ApiErrorCode;
                // Only started runs are stored, as XML under LastFileSupportTransferInfoKey.
                // Storage errors are ignored, and LastFileSupportTransferInfo is updated either
                // way.
                if (_startedFileSupportTransfer)
                {
                    var fileTransferInfo = (FileTransferInfo)CurrFileSupportTransferInfo.Clone();
                    fileTransferInfo.EndTime = DateTime.Now;
                    if (!fileTransferInfo.Error)
                    {
                        fileTransferInfo.SuccessEndTime = fileTransferInfo.EndTime;
                    }

                    SQLite.SQLiteConnection conn = null;
                    try
                    {
                        conn = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId);
                        new UtilDbRepo(conn).SetProp(LastFileSupportTransferInfoKey, SerDes.ObjectToXmlString(fileTransferInfo));
                    }
                    catch
                    {
                        // ignore errors
                    }
                    finally
                    {
                        conn?.Close();
                    }

                    LastFileSupportTransferInfo = fileTransferInfo;
                }

                var completedHandler = FileSupportTransferCompleted;
                if (completedHandler != null && _startedFileSupportTransfer)
                {
                    completedHandler(this, args);
                }

            });
        }
        #endregion

        #region Private Methods - Execute

        /// <summary>
        /// Fills _filesToUpload for one run. The database path comes from App.Storage.DbFolder, and
        /// a null path aborts with InvalidDataException. Archive names are the park name, the UTC
        /// time as YYYYMMDD_HHMMSS, u plus the user id, and a DB or LOGS suffix; every log entry
        /// carries the LOGS name as its ContainerFilename. When compression is skipped or fails, an
        /// entry keeps the original path and name and is sent uncompressed.
        /// </summary>
        private void PrepareFileSupportTransfer(UserSettings user)
        {
            UpdateAndNotifyFileSupportPhase(DbSyncSupportPhase.PrepareDb);
            _filesToUpload = new List<FileObj>();
            _totalSize = 0;
            _globalDataTrasferred = 0;
            // One UTC timestamp is used for both archive names, so the database and log archives
            // of a run carry the same time.
            var now = DateTime.UtcNow;
            var park = App.Storage.GetParkInUse();
            var dbSourcePath = App.Storage.DbFolder(user.UserId, park);
            if (dbSourcePath == null)
            {
                throw new InvalidDataException("Db file not found");
            }
            var fileDbName = $"{park.ParkName}_{now.Year:D4}{now.Month:D2}{now.Day:D2}_{now.Hour:D2}{now.Minute:D2}{now.Second:D2}_u{user.UserId}_DB.zip";
            var fileInfo = new System.IO.FileInfo(dbSourcePath);
            var fileDbObj = new FileObj
            {
                Size = fileInfo.Length,
                FilePath = dbSourcePath,
                FileName = Path.GetFileName(dbSourcePath),
                LocalToken = Guid.NewGuid(),
                ContainerFilename = fileDbName
            };

            // Measured on the file system of the Android root directory through FreeMemory. For
            // example, a 100 MB database is zipped only when more than 120 MB are free.
            var freeMemory = FreeMemory();
            Logger.Logger.Default.Log("Prepare Support File. Free memory " + SyncSupportDialogFragment.GetReadableFileSize(freeMemory, true) + " ");
            if (freeMemory > (fileDbObj.Size * 1.2))
            {
                UpdateAndNotifyFileSupportPhase(DbSyncSupportPhase.ZipDb);
                var dbDestPath = Path.Combine(App.Global.TempDataPath, "Support", "DB");
                if (!System.IO.Directory.Exists(dbDestPath))
                {
                    System.IO.Directory.CreateDirectory(dbDestPath);
                }
                var zipFilePath = Path.Combine(dbDestPath, fileDbName);
                var l = new List<string>();
                l.Add(dbSourcePath);
                // On success the entry switches to the archive: its size, path and name now refer
                // to the zip. If compression fails, or reports success but no archive exists, any
                // leftover zip is deleted and the raw database file is sent instead.
                if (ZipSupport.Compress(l, zipFilePath))
                {
                    var fileZipInfo = new System.IO.FileInfo(zipFilePath);
                    if (fileZipInfo.Exists)
                    {
                        fileDbObj.Size = fileZipInfo.Length;
                        fileDbObj.IsCompressed = true;
                        fileDbObj.FilePath = zipFilePath;
                        fileDbObj.FileName = fileDbName;
                    }
                    else
                    {
                        try
                        {
                            if (File.Exists(zipFilePath))
                            {
                                File.Delete(zipFilePath);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Logger.Default.Log("Delete temporary compressed file error", e);
                        }
                    }
                }
                else
                {
                    try
                    {
                        if (File.Exists(zipFilePath))
                        {
                            File.Delete(zipFilePath);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Logger.Default.Log("Delete temporary compressed file error", e);
                    }
                }
            }

            _filesToUpload.Add(fileDbObj);

            // On engine cancellation the method returns here with only the database entry, before
            // the logs and the total size are computed.
            if (_engineTokenSource.IsCancellationRequested) { return; }
            UpdateAndNotifyFileSupportPhase(DbSyncSupportPhase.PrepareLogs);

            var totalSizeLog = 0L;
            
            var logFiles = new List<System.IO.FileInfo>();
            var logDir = new System.IO.DirectoryInfo(App.Global.LogsDataPath);
            if (logDir.Exists)
            {
                // Takes top-directory files matching the log name pattern, newest first by
                // creation time, at most 7. Their sizes add up to totalSizeLog for the space
                // check.
                foreach (var file in logDir.GetFiles("0peraApp-*", SearchOption.TopDirectoryOnly).Where(o => o.Exists)
                                                .OrderByDescending(o => o.CreationTimeUtc).Take(7).ToList())
                {
                    totalSizeLog += file.Length;
                    logFiles.Add(file);
                }
            }

            if (_engineTokenSource.IsCancellationRequested) { return; }

            if (logFiles.Any())
            {
                freeMemory = FreeMemory();
                // Free space is read again because the database archive may have used some of it.
                var zipLogs = freeMemory > (totalSizeLog * 1.2);
                var zipFileName = $"{park.ParkName}_{now.Year:D4}{now.Month:D2}{now.Day:D2}_{now.Hour:D2}{now.Minute:D2}{now.Second:D2}_u{user.UserId}_LOGS.zip";

                if (zipLogs)
                {
                    UpdateAndNotifyFileSupportPhase(DbSyncSupportPhase.ZipLog);

                    var logZipDest = Path.Combine(App.Global.TempDataPath, "Support", "Logs");
                    if (!System.IO.Directory.Exists(logZipDest))
                    {
                        System.IO.Directory.CreateDirectory(logZipDest);
                    }
                    var zipFilePath = Path.Combine(logZipDest, zipFileName);

                    // A successful compression adds a single entry for the archive. A failure, or
                    // a missing archive, deletes any leftover zip and adds one uncompressed entry
                    // per log file, all with the LOGS container name.
                    if (ZipSupport.Compress(logFiles.Select(s => s.FullName).ToList(), zipFilePath))
                    {
                        var fileInfo2 = new System.IO.FileInfo(zipFilePath);
                        if (fileInfo2.Exists)
                        {
                            var fileObj = new FileObj
                            {
                                Size = fileInfo2.Length,
                                FilePath = fileInfo2.FullName,
                                FileName = fileInfo2.Name,
                                IsCompressed = zipLogs,
                                ContainerFilename = zipFileName,
                                LocalToken = Guid.NewGuid()
                            };
                            totalSizeLog = fileInfo2.Length;
                            _filesToUpload.Add(fileObj);
                        }
                        else
                        {
                            try
                            {
                                if (File.Exists(zipFilePath))
                                {
                                    File.Delete(zipFilePath);
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Logger.Default.Log("Delete temporary compressed log file error", e);
                            }

                            foreach (var file in logFiles)
                            {
                                var fileObj = new FileObj
                                {
                                    Size = file.Length,
                                    FilePath = file.FullName,
                                    FileName = file.Name,
                                    IsCompressed = false,
                                    ContainerFilename = zipFileName,
                                    LocalToken = Guid.NewGuid()
                                };
                                _filesToUpload.Add(fileObj);
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            if (File.Exists(zipFilePath))
                            {
                                File.Delete(zipFilePath);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Logger.Default.Log("Delete temporary compressed log file error", e);
                        }
                        foreach (var file in logFiles)
                        {
                            var fileObj = new FileObj
                            {
                                Size = file.Length,
                                FilePath = file.FullName,
                                FileName = file.Name,
                                IsCompressed = false,
                                ContainerFilename = zipFileName,
                                LocalToken = Guid.NewGuid()
                            };
                            _filesToUpload.Add(fileObj);
                        }
                    }
                }
                else
                {
                    // When there is not enough space, each log file is sent as is. IsCompressed
                    // takes zipLogs, which is false on this path.
                    foreach (var file in logFiles)
                    {
                        var fileObj = new FileObj
                        {
                            Size = file.Length,
                            FilePath = file.FullName,
                            FileName = file.Name,
                            IsCompressed = zipLogs,
                            ContainerFilename = zipFileName,
                            LocalToken = Guid.NewGuid()
                        };
                        _filesToUpload.Add(fileObj);
                    }
                }
            }

            // Total bytes for progress: a 40 MB zipped database plus a 2 MB log archive gives 42
            // MB.
            _totalSize = _filesToUpload.Sum(s => s.Size);
            UpdateAndNotifyFileSupportPhase(DbSyncSupportPhase.PrepareComplete);
            Logger.Logger.Default.Log($"Prepare Support File. Total file to send {_filesToUpload.Count}. Total size {_totalSize} ");
        }

        /// <summary>
        /// Uploads the prepared entries in order. A failure on one file is logged and recorded, and
        /// the loop moves on to the next file. FilesUploaded is counted for every attempt, failed
        /// or not. If any file failed, warnings list the names of the uploaded and of the failed
        /// files, and the continuation passes them to the completed event.
        /// </summary>
        private async Task ExecuteFileSupportTransfer(UserSettings user)
        {
            // An empty list fails the run with a plain Exception, which the continuation reports
            // as Undefined.
            if (!_filesToUpload.Any())
            {
                throw new Exception("no file to synchronize");
            }
            var failedUploadFiles = new List<FileObj>();
            try
            {
                UpdateAndNotifyFileSupportPhase(DbSyncSupportPhase.SendFiles);
                foreach (var file in _filesToUpload)
                {
                    try
                    {
                        // Files are sent in chunks of 102400 bytes. A false result or an exception
                        // marks the file as failed.
                        var res = await UploadSupportFileContent(file, 102400);
                        if (!res)
                        {
                            failedUploadFiles.Add(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        failedUploadFiles.Add(file);
                        Logger.Logger.Default.Log($"FileTransfer: Error uploading FileName: {file.FileName}, FilePath: {file.FilePath}, Ex: {ex}", LogType.Error);
                    }
                    
                    CurrFileSupportTransferInfo.FilesUploaded++;
                }
            }
            finally
            {
                // This runs even if an exception escapes the loop. Files are matched by FileName,
                // so two entries with the same name would be counted as failed together.
                if (failedUploadFiles.Any())
                {
                    var notCompletedFilenames=failedUploadFiles.Select(f => f.FileName);
                    var completedNames = _filesToUpload.Where(f => !notCompletedFilenames.Contains(f.FileName)).Select(f => f.FileName);
                    if (completedNames.Any())
                    {
                        CurrFileSupportTransferInfo.Warnings.Add(string.Format(AppResources.SyncSupportFile_file_uploading_ok, String.Join(",",     completedNames)));
                    }
                   
                    CurrFileSupportTransferInfo.Warnings.Add(string.Format(AppResources.SyncSupportFile_file_uploading_error, String.Join(",",     notCompletedFilenames)));
                }
            }
            UpdateAndNotifyFileSupportPhase(DbSyncSupportPhase.SendComplete);
        }

        /// <summary>
        /// Uploads one support file and returns true when the server confirms completion. A start
        /// request reports how many bytes the server already holds for the entry's LocalToken. If
        /// that equals the file size, only the complete request is sent; otherwise the file is read
        /// from that offset and sent in chunks, then completed with its MD5 hash and container
        /// name. WebException and cancellation are rethrown unchanged, an AggregateException is
        /// logged and gives false, and any other failure is rethrown as a plain Exception.
        /// </summary>
        private async Task<bool> UploadSupportFileContent(FileObj fileObj, int maxSizeAttachmentChunkUpload)
        {
            var buffer = new byte[maxSizeAttachmentChunkUpload];
            FileStream fs = null;
            // The hash covers the whole file. It is computed before the upload starts and sent
            // with the complete request.
            var fileHash = CheckSum(fileObj);
            var filename = fileObj.FileName;
            
            try
            {
                _engineTokenSource.Token.ThrowIfCancellationRequested();
                CurrFileSupportTransferInfo.FileUploadPerc = 0;
                CurrFileSupportTransferInfo.CurrFileSize = fileObj.Size;
                UpdateAndNotifyFileSupportProgress(filename);
                var cmdStart = new CmdStartSupportUpload
                {
                    LocalToken = fileObj.LocalToken.GetValueOrDefault(),
                    TokenGuid = AppSettings.SessionToken,
                    FileName = filename
                };
                var uploadedSize = 0L;
                var res = await ExecuteAndRetryIfExpiredSession(_clientFileSupportTransfer, cmdStart);
                if (res is ResStartSupportUpload)
                {
                    var resAttStart = (ResStartSupportUpload)res;
                    // UploadedSize is nullable. A null value does not equal the size, so the
                    // upload resumes from 0.
                    if (resAttStart.UploadedSize == fileObj.Size)
                    {
                        CurrFileSupportTransferInfo.FileUploadPerc = 100;
                        UpdateAndNotifyFileSupportProgress(filename);
                        var cmdComplete = new CmdCompleteSupportUpload
                        {
                            TokenGuid = AppSettings.SessionToken,
                            FileToken = fileObj.LocalToken.GetValueOrDefault(),
                            FileHash = fileHash,
                            ContainerFilename = fileObj.ContainerFilename
                        };
                        res = await ExecuteAndRetryIfExpiredSession(_clientFileSupportTransfer, cmdComplete);
                        if (res is ResCompleteSupportUpload)
                        {
                            return true;
                        }
                        if (res is ResException)
                        {
                            var excRes = (ResException)res;
                            Logger.Logger.Default.Log($"Error uploading file : {fileObj.FileName}");
                            Logger.Logger.Default.Log($"Code: {excRes._dwec}, Message: {(excRes.Exception != null ? excRes.Exception.ToString() : "NULL")}");
                            throw new Exception($"Upload Content error");
                        }

                        // A response that is neither a confirmation nor a ResException also counts
                        // as an error.
                        throw new Exception($"Upload generic error");
                    }
                    uploadedSize = resAttStart.UploadedSize.GetValueOrDefault();
                }
                else
                {
                    // Any other start response aborts the upload, with the inner exception
                    // attached when the response is a ResException.
                    throw new Exception($"CmdStartSupportUpload error", (res as ResException)?.Exception);
                }

                fs = System.IO.File.OpenRead(fileObj.FilePath);
                var fileLen = fs.Length;
                var lenToSend = fileLen - uploadedSize;
                // Starting percentage of the file. With 102400 bytes already held out of 250000,
                // (102400 * 100) / 250000 gives 40.
                CurrFileSupportTransferInfo.FileUploadPerc = (int) ((uploadedSize * 100) / fileLen);
                UpdateAndNotifyFileSupportProgress(filename);
                fs.Seek(uploadedSize, SeekOrigin.Begin);
                var numChunks = 0;
                // The remaining length is rounded up to whole chunks: 147600 remaining bytes with
                // 102400-byte chunks give 2 chunks, the last one 45200 bytes long.
                if ((lenToSend % maxSizeAttachmentChunkUpload) == 0)
                {
                    numChunks = (int) (lenToSend / maxSizeAttachmentChunkUpload);
                }
                else
                {
                    numChunks = (int) (lenToSend / maxSizeAttachmentChunkUpload) + 1;
                }
                
                var transferred = uploadedSize;
                for (var i = 0; i < numChunks; i++)
                {
                    _engineTokenSource.Token.ThrowIfCancellationRequested();
                    var success = false;
                    // Every chunk except the last reuses the shared buffer at full size. The last
                    // chunk gets a buffer of exactly the remaining length.
                    if (i != numChunks - 1)
                    {
                        fs.Read(buffer, 0, maxSizeAttachmentChunkUpload);
                        try
                        {
                            success = await UploadSupportFileChunk(fileObj.LocalToken.GetValueOrDefault(), buffer);
                        }
                        catch (Exception ex)
                        {
                            Logger.Logger.Default.Log($"Error uploading file {fileObj.FileName} chunk {i}", ex);
                        }
                        // Only accepted chunks count toward transferred and the run total. A
                        // failed chunk throws just below.
                        var t = success ? maxSizeAttachmentChunkUpload : 0;
                        transferred += t;
                        _globalDataTrasferred += t;
                    }
                    else
                    {
                        var buf = new byte[lenToSend - (long)i * maxSizeAttachmentChunkUpload];
                        fs.Read(buf, 0, buf.Length);
                        try
                        {
                            success = await UploadSupportFileChunk(fileObj.LocalToken.GetValueOrDefault(), buf);
                        }
                        catch (Exception ex)
                        {
                            Logger.Logger.Default.Log($"Error uploading file {fileObj.FileName} chunk {i}", ex);
                        }
                        var t = success ? buf.Length : 0;
                        transferred += t;
                        _globalDataTrasferred += t;
                        buf = null;
                    }
                    // A failed chunk aborts this file. A later attempt resumes from whatever the
                    // server reports as uploaded.
                    if (!success)
                    {
                        throw new Exception($"chunk i:{i}/totalChunks:{numChunks} transfer error, filename {fileObj.FileName}, filePath:{fileObj.FilePath}");
                    }

                    CurrFileSupportTransferInfo.FileUploadPerc = (int)((transferred * 100) / fileLen);
                    UpdateAndNotifyFileSupportProgress(filename);
                }
                CurrFileSupportTransferInfo.FileUploadPerc = 100;
                UpdateAndNotifyFileSupportProgress(filename);
                fs.Close();
                _engineTokenSource.Token.ThrowIfCancellationRequested();
                // Compress is the inverse of IsCompressed, so it is true for entries sent unzipped
                // and false for archives.
                var cmdCompleteSecond = new CmdCompleteSupportUpload
                {
                    TokenGuid = AppSettings.SessionToken,
                    FileToken = fileObj.LocalToken.GetValueOrDefault(),
                    FileHash = fileHash,
                    ContainerFilename = fileObj.ContainerFilename,
                    Compress = !fileObj.IsCompressed
                };
                res = await ExecuteAndRetryIfExpiredSession(_clientFileSupportTransfer, cmdCompleteSecond);
                if (res is ResCompleteSupportUpload)
                {
                    return true;
                }
                else if (res is ResException)
                {
                    var excRes = (ResException)res;
                    Logger.Logger.Default.Log($"Error uploading file : {fileObj.FileName}");
                    Logger.Logger.Default.Log($"Code: {excRes._dwec}, Message: {(excRes.Exception != null ? excRes.Exception.ToString() : "NULL")}");
                    throw new Exception($"UploadAttachmentContent error");
                }
                filename = null;
            }
            catch (WebException ex)
            {
                Logger.Logger.Default.Log($"Connection unavailable ({ex.GetType()}). Error uploading file : {fileObj.FileName}");
                throw;
            }
            catch (AggregateException ex)
            {
                // An AggregateException is not rethrown. The file counts as failed through the
                // false return value.
                Logger.Logger.Default.Log($"Error uploading file: {fileObj.FileName}");
                var bex = ex.GetBaseException();
                Logger.Logger.Default.Log($"Exception: {bex}");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log($"Error uploading file: {fileObj.FileName}", ex);
                throw new Exception($"UploadAttachmentContent error");
            }
            finally
            {
                // The stream is disposed on every exit, including the early returns. On the normal
                // path it was already closed above.
                if (fs != null)
                {
                    fs.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Sends one chunk for the file identified by token. It returns true on acknowledgement,
        /// throws the exception carried by a ResException, and returns false for any other
        /// response.
        /// </summary>
        private async Task<bool> UploadSupportFileChunk(Guid token, byte[] data)
        {
            var cmd = new CmdUploadSupportChunk
            {
                Data = data,
                TokenGuid = AppSettings.SessionToken,
                FileToken = token
            };
            var res = await ExecuteAndRetryIfExpiredSession(_clientFileTransfer, cmd);
            if (res is ResUploadSupportChunk)
            {
                return true;
            }
            if (res is ResException)
            {
                throw ((ResException)res).Exception;
            }
            return false;
        }

        /// <summary>
        /// Deletes each sub-folder of the temporary Support folder, which includes the DB and Logs
        /// folders created during preparation. When a folder cannot be removed recursively, its
        /// files are deleted one by one and failures are only logged. Nothing is deleted when no
        /// files were prepared or the folder does not exist.
        /// </summary>
        private void CleanTempSupportFolder(UserSettings user)
        {
            UpdateAndNotifyFileSupportPhase(DbSyncSupportPhase.CleaningFolder);

            if (!_filesToUpload.Any())
            {
                return;
            }
            var folderInfo = new DirectoryInfo(Path.Combine(App.Global.TempDataPath, "Support"));
            if (!folderInfo.Exists)
            {
                return;
            }
            foreach (var dir in folderInfo.GetDirectories())
            {
                try
                {
                    if (dir.Exists)
                    {
                        dir.Delete(true);
                    }
                    // Once the folder is gone, continue skips the per-file fallback below.
                    continue;
                }
                catch (Exception ex)
                {
                    Logger.Logger.Default.Log($"Cannot remove directory {dir.FullName}. Try now to remove single files", ex);
                }
                foreach (var file in dir.GetFiles())
                {
                    try
                    {
                        if (file.Exists)
                        {
                            file.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Logger.Default.Log($"Cannot remove file {file.FullName}.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Records the phase in CurrFileSupportPhaseInfo, raises FileSupportPhaseProgress and logs
        /// it. The callers in this class pass no total, so the total stays 0.
        /// </summary>
        private void UpdateAndNotifyFileSupportPhase(DbSyncSupportPhase phase, int totElements = 0)
        {
            CurrFileSupportPhaseInfo.CurrPhase = phase;
            CurrFileSupportPhaseInfo.CurrPhaseTotItems = totElements;
            FileSupportPhaseProgress?.Invoke(this, 
                new FileSupportPhaseProgressEventArgs
                {
                    CurrPhase = phase,
                    CurrPhaseTotItems = totElements
            });
            Logger.Logger.Default.Log($"SyncPhase {phase} | TotElements {totElements}", LogType.Info);
        }

        /// <summary>
        /// Copies the run totals into CurrFileSupportTransferInfo and raises
        /// FileSupportTransferProgress with them. It reads _filesToUpload, so
        /// PrepareFileSupportTransfer must have run before it.
        /// </summary>
        private void UpdateAndNotifyFileSupportProgress(string currFileName)
        {
            CurrFileSupportTransferInfo.CurrFileName = currFileName;
            CurrFileSupportTransferInfo.FilesToUpload = _filesToUpload.Count;
            CurrFileSupportTransferInfo.TotalFileSize = _totalSize;
            CurrFileSupportTransferInfo.TotalTrasferredFileSize = _globalDataTrasferred;

            FileSupportTransferProgress?.Invoke(this,
                new FileTransferProgressEventArgs
                {
                    FilesToUpload = CurrFileSupportTransferInfo.FilesToUpload,
                    FilesUploaded = CurrFileSupportTransferInfo.FilesUploaded,
                    CurrFilename = CurrFileSupportTransferInfo.CurrFileName,
                    FileUploadPerc = CurrFileSupportTransferInfo.FileUploadPerc,
                    CurrFileSize = CurrFileSupportTransferInfo.CurrFileSize,
                    TotalFileSize = CurrFileSupportTransferInfo.TotalFileSize,
                    TotalTrasferredFileSize = CurrFileSupportTransferInfo.TotalTrasferredFileSize
                });
        }

        /// <summary>
        /// Size in bytes of the file system that holds the Android root directory, read through
        /// StatFs.
        /// </summary>
        private static long TotalMemory()
        {
            var stat = new Android.OS.StatFs(Android.OS.Environment.RootDirectory.AbsolutePath);
            return stat.TotalBytes;
        }

        /// <summary>
        /// Free bytes on that same file system. When StatFs reports 0 free bytes, the block count
        /// times the block size is returned instead. The result is compared with file sizes before
        /// zipping.
        /// </summary>
        private static long FreeMemory()
        {
            var stat = new Android.OS.StatFs(Android.OS.Environment.RootDirectory.AbsolutePath);
            return stat.FreeBytes > 0 ? stat.FreeBytes : stat.BlockCount * stat.BlockSize;
        }

        /// <summary>
        /// Used bytes, computed as total minus free.
        /// </summary>
        private static long BusyMemory()
        {
            return TotalMemory() - FreeMemory();
        }

        /// <summary>
        /// MD5 of the file as an uppercase hex string without separators; for example, the hash
        /// bytes AB 01 would read "AB01". The file is opened for reading and the stream is disposed
        /// on return.
        /// </summary>
        public static string CheckSum(FileObj file)
        {
            using (var stream = new FileStream(file.FilePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                using (var md5 = MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
                }
            }
        }
        #endregion
    }
}
