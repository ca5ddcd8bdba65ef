/*
 * Synchronizes attachment files between the device and the server for the current user. Local
 * attachments waiting to upload are sent in chunks and then stored encrypted. Attachments whose
 * file is missing locally are taken from the park's service database when a stored file exists
 * there, and are otherwise downloaded in chunks, encrypted and recorded. StartFileTransfer runs
 * this in one background task guarded like the other operations, then CleanTempFolder tidies
 * thumbnails and old temporary files. A continuation maps the outcome, stores a snapshot under
 * LastFileTransferInfoKey and raises FileTransferCompleted. ExecuteFileTransfer repeats passes
 * until one finds nothing left, keeping sets of failed and missing ids so a file that failed is
 * not retried in the same run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.Widget;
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
        /// Held from the running check until the background body starts, as in the DB sync.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreFileTransfer = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Client used by the download, upload and existence checks in this class.
        /// </summary>
        private readonly DeviceServiceClient _clientFileTransfer = new DeviceServiceClient();

        /// <summary>
        /// Set by ExecuteFileTransfer on its first pass, after the server has been asked which
        /// files exist. It gates storing the outcome and raising the completed event.
        /// </summary>
        private bool _startedFileTransfer;
        private Task _taskFileTransfer;
        private Task _continuationFileTransfer;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised once per run on the first pass through the transfer loop, even if that pass then
        /// finds nothing to transfer.
        /// </summary>
        public event EventHandler FileTransferStarted;
        public event EventHandler<FileTransferProgressEventArgs> FileTransferProgress;
        public event EventHandler<SyncCompletedEventArgs> FileTransferCompleted;

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts a run and awaits its continuation without capturing the synchronization context.
        /// If a transfer is already running, the existing continuation is awaited instead.
        /// </summary>
        public async Task StartAwaitableFileTransfer(int timeout = 0)
        {
            StartFileTransfer(timeout);
            await _continuationFileTransfer.ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Follows the same start protocol as StartDbSync: the timeout is in minutes and never
        /// below DefaultTimeoutMinutes, the running check happens under the semaphore, and the
        /// method returns once the task and continuation are scheduled.
        /// </summary>
        public void StartFileTransfer(int timeout = 0)
        {
            _semaphoreFileTransfer.Wait();
            if (IsFileTransferRunning)
            {
                Console.WriteLine($"FileTransfer task already running - start ignored");
                _semaphoreFileTransfer.Release();
                return;
            }
            Console.WriteLine($"FileTransfer task starts running");

            _startedFileTransfer = false;
            CurrFileTransferInfo.Reset();

            var operationTokenSource = new CancellationTokenSource();
            operationTokenSource.CancelAfter(TimeSpan.FromMinutes(Math.Max(DefaultTimeoutMinutes, timeout)));

            _taskFileTransfer = Task.Run(async () =>
            {
                _semaphoreFileTransfer.Release();
                if (_engineTokenSource.IsCancellationRequested)
                {
                    return;
                }
                var user = AppSettings.CurrentUser;
                if (user == UserSettings.Emtpy)
                {
                    return;
                }

                _clientFileTransfer.SetUrl(AppSettings.CurrentWebServiceUrl);
                if (AppSettings.SessionToken == Guid.Empty)
                {
                    Logger.Logger.Default.Log($"{nameof(SyncEngine)}|{nameof(StartFileTransfer)}|New login attempt");
                    var result = await ApiManager.LoginAsync(false, _clientFileTransfer, true, false);
                    if (result != LoginResult.Success)
                    {
                        if (result == LoginResult.ErrorOtherActiveSession)
                        {
                            throw new OtherActiveSessionException();
                        }
                        throw new ProtocolException(ApiManager.ConvertLoginResult(result));
                    }
                }
                // Connectivity is reported before the transfer starts. Unlike the other
                // operations, the started flag and event are set later, inside
                // ExecuteFileTransfer.
                ConnectivityHelper.BroadcastServerConnectivityChange(true);
                // CleanTempFolder runs only when ExecuteFileTransfer returns without throwing,
                // which includes its early returns on engine cancellation.
                await ExecuteFileTransfer(user);
                await CleanTempFolder(user);
            }, operationTokenSource.Token);

            // The outcome is mapped as in the DB sync continuation, with IsFileSyncElseDb set to
            // true and no locks released.
            _continuationFileTransfer = _taskFileTransfer.WaitAsync(operationTokenSource.Token).ContinueWith(t =>
            {
                var args = new SyncCompletedEventArgs();
                args.IsFileSyncElseDb = true;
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
                    if (_engineTokenSource.Token.IsCancellationRequested)
                    {
                        return;
                    }
                    args.Error = true;
                    args.ErrorCode = TaskErrorCode.OperationTimeout;
                    args.ApiErrorCode = ProtocolException.ErrorCodes.undefined;
                }

                args.Warnings.AddRange(CurrFileTransferInfo.Warnings);
                CurrFileTransferInfo.Error = args.Error;
                CurrFileTransferInfo.ErrorCode = args.ErrorCode;
                CurrFileTransferInfo.ApiErrorCode = args.ApiErrorCode;
                // Only started runs are stored, as XML under LastFileTransferInfoKey, which Setup
                // reads back. Storage errors are ignored.
                if (_startedFileTransfer)
                {
                    var fileTransferInfo = (FileTransferInfo) CurrFileTransferInfo.Clone();
                    fileTransferInfo.EndTime = DateTime.Now;
                    if (!fileTransferInfo.Error)
                    {
                        fileTransferInfo.SuccessEndTime = fileTransferInfo.EndTime;
                    }

                    SQLite.SQLiteConnection conn = null;
                    try
                    {
                        conn = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId);
                        new UtilDbRepo(conn).SetProp(LastFileTransferInfoKey, SerDes.ObjectToXmlString(fileTransferInfo));
                    }
                    catch
                    {
                        // ignore errors
                    }
                    finally
                    {
                        conn?.Close();
                    }

                    LastFileTransferInfo = fileTransferInfo;
                }

                // Reset after the snapshot, so progress readers see an empty info until the next
                // start.
                CurrFileTransferInfo.Reset();
                var completedHandler = FileTransferCompleted;
                if (completedHandler != null && _startedFileTransfer)
                {
                    completedHandler(this, args);
                }

            });
        }
        #endregion

        #region Private Methods - Execute
        
        /// <summary>
        /// Each pass reloads the attachments to download and to upload from the user database and
        /// builds queues from them. Uploads are handled first, then report generation is requested
        /// for the collected scheduled activities, then downloads. A pass that finds neither a
        /// server-available download nor an upload ends the method. Failed uploads, failed
        /// downloads and files the server did not list are kept in sets across passes and left out
        /// of later queues. The finally block adds one warning for failed uploads and one for
        /// failed downloads, and CleanTempFolder then skips its cleanup.
        /// </summary>
        private async Task ExecuteFileTransfer(UserSettings user)
        {
            var attConn = App.Storage.NewAsyncDbConnection(user.UserId);
            var serviceConn = App.Storage.NewServiceAsyncDbConnection();
            var park = App.Storage.GetParkInUse();
            var attRepo = new AttachmentDbRepoAsync(attConn);
            var serviceRepo = new ServiceDbRepoAsync(serviceConn);
            // Keyed by FileDataId and filled when the server does not list a queued attachment as
            // existing.
            var missingOnServerFileDataId = new HashSet<int>();
            var failedDownloadsFileDataId = new HashSet<int>();
            // Keyed by the local attachment row id, because an upload may have no server id yet.
            var failedUploadsLocalAttId = new HashSet<int>();
            // Holds scheduled activity ids from uploads with content id 4. It grows over all
            // passes, and the whole list is sent for report generation after each pass's uploads.
            var scheduledActivityIds = new List<int>();
            try
            {
                while (true)
                {
                    if (_engineTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    var attachmentsToDownload = await attRepo.GetAttachmentsToDownload(true);
                    var attachmentsToUpload = await attRepo.GetAttachmentsToUpload();
                    var filesToDownload = new Queue<FileObj>();
                    var filesToUpload = new Queue<FileObj>();

                    foreach (var attachment in attachmentsToDownload)
                    {
                        // Only attachments whose file path is empty or does not exist on disk are
                        // queued. Existence is checked on disk at every pass.
                        if (string.IsNullOrEmpty(attachment.FullFilePath) || !System.IO.File.Exists(attachment.FullFilePath))
                        {
                            var file = new FileObj
                            {
                                TransferDone = false,
                                AttachmentId = attachment.AttachmentId,
                                LocalAttachmentId = attachment.Id,
                                ContentId = attachment.ContentId,
                                Size = attachment.FileSize,
                                FileDataId = attachment.FileDataId,
                                FileName = attachment.FileName,
                                FilePath = attachment.FullFilePath,
                                ThumbFilePath = attachment.ThumbFilePath,
                                TempFilePath = attachment.TempFilePath,
                            };
                            // Deduplicates by FileDataId, so several attachment rows that share
                            // one file produce a single download. It also skips ids that failed or
                            // were reported missing earlier in this run.
                            if (!filesToDownload.Any(f => f.FileDataId == file.FileDataId) &&
                                !failedDownloadsFileDataId.Contains(file.FileDataId) &&
                                !missingOnServerFileDataId.Contains(file.FileDataId))
                            {
                                filesToDownload.Enqueue(file);
                            }
                        }
                    }

                    foreach (var attachment in attachmentsToUpload)
                    {
                        // An upload needs an existing local file and no earlier failure in this
                        // run.
                        if (!failedUploadsLocalAttId.Contains(attachment.Id) &&
                            !string.IsNullOrEmpty(attachment.FullFilePath) &&
                            System.IO.File.Exists(attachment.FullFilePath))
                        {
                            var file = new FileObj
                            {
                                ContentId = attachment.ContentId,
                                FileName = attachment.FileName,
                                TransferDone = false,
                                LocalAttachmentId = attachment.Id,
                                LocalToken = attachment.LocalToken,
                                AttachmentId = attachment.AttachmentId,
                                Size = attachment.FileSize,
                                FilePath = attachment.FullFilePath,
                                ThumbFilePath = attachment.ThumbFilePath,


                                ScheduledActivityId = attachment.ScheduledActivityId.GetValueOrDefault(),
                                ActivityId = attachment.ActivityId.GetValueOrDefault(),
                                StepName = attachment.StepName,
                                StepIndex = attachment.StepIndex.GetValueOrDefault(),
                                FieldName = attachment.FieldName,
                                RideId = attachment.RideId.GetValueOrDefault(),
                                CategoryId = attachment.CategoryId.GetValueOrDefault(),
                                StepId = attachment.StepId,
                            };
                            filesToUpload.Enqueue(file);
                            // Uploads with content id 4 that belong to a scheduled activity are
                            // remembered for report generation.
                            if (file.ScheduledActivityId > 0 && file.ContentId == 4)
                            {
                                scheduledActivityIds.Add(file.ScheduledActivityId);
                            }
                        }
                    }

                    if (_engineTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    var downloadedFileIds = new List<int>();
                    try
                    {
                        // Before any download, the park's service database is asked whether a
                        // stored file already exists for this FileDataId. If its file is on disk,
                        // the user's rows are marked downloaded with that path and no download is
                        // made.
                        foreach (var file in filesToDownload)
                        {
                            var parkAtt = await serviceRepo.FindAttachmentByFileDataId(park.Id, file.FileDataId);
                            if (parkAtt != null && 
                                !string.IsNullOrEmpty(parkAtt.FullFilePath) && 
                                System.IO.File.Exists(parkAtt.FullFilePath))
                            {
                                await attRepo.MarkAttachmentDownloaded(parkAtt.FileDataId, parkAtt.FullFilePath, parkAtt.ThumbFilePath);
                                downloadedFileIds.Add(parkAtt.FileDataId);
                            }
                        }
                    }
                    catch (AggregateException ex)
                    {
                        // A failure in this lookup is logged and rethrown, which aborts the whole
                        // transfer; the failure sets do not cover it.
                        Logger.Logger.Default.Log($"Error checking if files exist on device", LogType.Error);
                        var bex = ex.GetBaseException();
                        Logger.Logger.Default.Log($"Exception: {bex}", LogType.Error);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Logger.Default.Log($"Error checking if files exist on device", LogType.Error);
                        Logger.Logger.Default.Log($"Exception: {ex}", LogType.Error);
                        throw;
                    }

                    if (_engineTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    // Only attachments not satisfied from the service database are checked with
                    // the server, which answers with the attachment ids it holds. The call is made
                    // on every pass, even with an empty list.
                    var downloadableAttIds = await CheckWhichFilesExist(filesToDownload.Where(o => !downloadedFileIds.Contains(o.FileDataId)).Select(o => o.AttachmentId).ToList());

                    if (_engineTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    // The started event fires on the first pass only, so runs that end before this
                    // point stay silent.
                    if (!_startedFileTransfer)
                    {
                        _startedFileTransfer = true;
                        CurrFileTransferInfo.StartTime = DateTime.Now;
                        var startedHandler = FileTransferStarted;
                        startedHandler?.Invoke(this, new EventArgs());
                    }

                    // Ends the transfer when the server holds none of the queued downloads and
                    // nothing is left to upload.
                    if (!downloadableAttIds.Any() &&
                        !filesToUpload.Any())
                    {
                        return;
                    }
                    // The totals grow with each pass, so progress covers the whole run rather than
                    // one pass.
                    CurrFileTransferInfo.FilesToDownload += downloadableAttIds.Count;
                    CurrFileTransferInfo.FilesToUpload += filesToUpload.Count;

                    SyncUpdateAndNotifyFileProgress(true, string.Empty);
                    // Read once per pass and used when moving thumbnails of uploaded files.
                    var parkThumbnailsPath = AppSettings.CurrentPark.ThumbnailsPath;
                    while (filesToUpload.Count > 0)
                    {
                        _engineTokenSource.Token.ThrowIfCancellationRequested();
                        var file = filesToUpload.Dequeue();
                        try
                        {
                            SyncUpdateAndNotifyFileProgress(true, file.FileName);
                            // Item1 is the server attachment id and Item2 the FileDataId. An Item1
                            // of 0 means the upload did not complete.
                            var t = await UploadAttachmentContent(file, 102400);
                            if (t.Item1 > 0)
                            {
                                file.AttachmentId = t.Item1;
                                file.FileDataId = t.Item2;

                                var uploadPath = file.FilePath;
                                // The uploaded plain file is encrypted into
                                // AttachmentsPath/<FileDataId>/<random>.opr, the same layout the
                                // download path uses.
                                var directoryFilePath = Path.Combine(AppSettings.CurrentPark.AttachmentsPath, file.FileDataId.ToString());
                                if (!System.IO.Directory.Exists(directoryFilePath))
                                {
                                    System.IO.Directory.CreateDirectory(directoryFilePath);
                                }
                                var destFile = Path.Combine(directoryFilePath, Guid.NewGuid().ToString("N") + ".opr");
                                if (await CryptoHelper.EncryptBigFileAsync(uploadPath, destFile))
                                {
                                    try
                                    {
                                        // The row is marked uploaded in the user database, and the
                                        // encrypted file is recorded in the park's service
                                        // database. If either step throws, the encrypted copy is
                                        // deleted and the error goes to the outer handler, which
                                        // records the upload as failed.
                                        await attRepo.MarkAttachmentUploaded(file.LocalAttachmentId, file.AttachmentId, file.FileDataId, destFile, file.ScheduledActivityId,
                                                                             file.StepName, file.StepIndex, file.FieldName);
                                        await serviceRepo.MarkAttachmentDownloaded(park.Id, file.AttachmentId, file.FileDataId, destFile, file.ThumbFilePath);

                                        // Elimina il file non criptato. (non gestisco l'errore della delete)
                                        try
                                        {
                                            await attRepo.DeleteTransferedFileFromTemp(uploadPath);  
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Logger.Default.Log("Fail to delete transferred file: " + ex, LogType.Error);
                                        }

                                        // Muove la thumbnail del file trasferito dalla cartella temporanea alla cartella Thumbnails
                                        try
                                        {
                                            // A thumbnail is moved into the park's thumbnails
                                            // folder only when ContentHelper gives content id 4
                                            // for it and its name without extension ends in "_th".
                                            // When the move returns a path, the attachment is read
                                            // back and its thumbnail path is copied to the service
                                            // database.
                                            if (!string.IsNullOrEmpty(file.ThumbFilePath))
                                            {
                                                var isImage = ContentHelper.GetContentIdFromFilename(file.ThumbFilePath) == 4;
                                                if (File.Exists(file.ThumbFilePath) && isImage)
                                                {
                                                    var tmpName = Path.GetFileNameWithoutExtension(file.ThumbFilePath);
                                                    if(!string.IsNullOrEmpty(tmpName) && tmpName.EndsWith("_th"))
                                                    {
                                                        // effettua la move della thumbnail da temp a attach
                                                        var newThumbPath = await attRepo.MoveThumbnailFile(file.AttachmentId, parkThumbnailsPath, file.ThumbFilePath);
                                                        if (!string.IsNullOrEmpty(newThumbPath))
                                                        {
                                                            var attUploaded = await attRepo.FindByAttachmentId(file.AttachmentId);
                                                            await serviceRepo.UpdateThumbnailForAttachmentId(park.Id, attUploaded.AttachmentId, attUploaded.ThumbFilePath);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Logger.Default.Log("Fail to move thumbnail after transfer file: " + ex, LogType.Error);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Logger.Default.Log($"MarkAttachmentUploaded: {ex}", LogType.Error);
                                        if (System.IO.File.Exists(destFile))
                                        {
                                            System.IO.File.Delete(destFile);
                                        }
                                        throw;
                                    }
                                }
                                else
                                {
                                    throw new Exception($"EncryptBigFileAsync error");
                                }
                            }
                            else
                            {
                                throw new Exception($"UploadAttachmentContent error");
                            }
                        }
                        catch (Exception ex)
                        {
                            //se carica su uno preview scarta id
                            if (file.ScheduledActivityId > 0)
                            {
                                // A failed upload withdraws its scheduled activity from report
                                // generation. Distinct runs first, so the single Remove takes out
                                // the only occurrence.
                                if (scheduledActivityIds.Count > 0)
                                {
                                    //distinct
                                    scheduledActivityIds = scheduledActivityIds.Distinct().ToList();
                                    scheduledActivityIds.Remove(file.ScheduledActivityId);
                                }
                            }
                            // The failure is recorded by local row id, so later passes skip this
                            // attachment.
                            failedUploadsLocalAttId.Add(file.LocalAttachmentId);
                            Logger.Logger.Default.Log($"FileTransfer: Error uploading LocalAttachmentId: {file.LocalAttachmentId}, AttachmentId: {file.AttachmentId}, FileName: {file.FileName}, FilePath: {file.FilePath}, ScheduledActivityId: {file.ScheduledActivityId}, LocalToken: {file.LocalToken}, Ex: {ex}", LogType.Error);
                        }
                        // Counted for every dequeued upload, whether it succeeded or not.
                        CurrFileTransferInfo.FilesUploaded++;
                    }
                    //try generazione report preview
                    try
                    {
                        // The report request goes through the same retry helper. Any failure,
                        // including an unexpected response type, is only logged and does not
                        // affect the transfer.
                        if (scheduledActivityIds.Count > 0)
                        {
                            //distinct 
                            scheduledActivityIds = scheduledActivityIds.Distinct().ToList();
                            var cmd = new CmdGenerateReports();
                            cmd.TokenGuid = AppSettings.SessionToken;
                            cmd.ScheduledActivityIdsToGenerateReports = scheduledActivityIds;
                            var genReportReq = await ExecuteAndRetryIfExpiredSession(_clientDbSync, cmd);
                            // The result is read only to check the response type. The cast throws
                            // InvalidCastException for any other response, which lands in the
                            // catch below.
                            _ = ((ResGenerateReports)genReportReq).IsDone;
                        }
                    }
                    catch (Exception ex)
                    {
                        var inIds = string.Join(",", scheduledActivityIds.ToArray());
                        Logger.Logger.Default.Log($"FileTransfer: Error generating report for scheduledActivityId: " + inIds, LogType.Error, ex);
                    }
                    SyncUpdateAndNotifyFileProgress(false, string.Empty);

                    // Root folder for downloaded encrypted files, logged along with the Android
                    // SDK level.
                    var attachmentRootPath = AppSettings.CurrentPark.AttachmentsPath;
                    Logger.Logger.Default.Log("Attachment path for file: " + attachmentRootPath);
                    Logger.Logger.Default.Log($"Android version {Build.VERSION.SdkInt}");
                    while (filesToDownload.Count > 0)
                    {
                        _engineTokenSource.Token.ThrowIfCancellationRequested();
                        var file = filesToDownload.Dequeue();
                        try
                        {
                            // This file was already satisfied from the service database earlier in
                            // this pass.
                            if (downloadedFileIds.Contains(file.FileDataId))
                            {
                                continue;
                            }
                            // Attachments the server did not list are marked missing in the
                            // database and are skipped in later passes of this run.
                            if (!downloadableAttIds.Contains(file.AttachmentId) && !failedDownloadsFileDataId.Contains(file.FileDataId))
                            {
                                await attRepo.MarkAttachmentFileMissing(file.FileDataId);
                                missingOnServerFileDataId.Add(file.FileDataId);
                                continue;
                            }

                            SyncUpdateAndNotifyFileProgress(false, file.FileName);
                            //Thumb
                            if (file.ContentId == 4)
                            {
                                // For content id 4, a 300 by 300 thumbnail is fetched when none
                                // exists. It goes first into a temporary png, then is copied to
                                // ThumbnailsPath/<FileDataId>/<random>_thumb.png. A failed
                                // thumbnail does not stop the file download.
                                if(string.IsNullOrEmpty(file.ThumbFilePath) || !System.IO.File.Exists(file.ThumbFilePath))
                                {
                                    var tempFilePath = Path.Combine(App.Global.TempDataPath, Guid.NewGuid().ToString("N") + ".png"); 
                                    var directoryThumbFilePath = Path.Combine(AppSettings.CurrentPark.ThumbnailsPath, file.FileDataId.ToString());
                                    if (!System.IO.Directory.Exists(directoryThumbFilePath))
                                    {
                                        System.IO.Directory.CreateDirectory(directoryThumbFilePath);
                                    }
                                    var uploadPath = Path.Combine(directoryThumbFilePath, Guid.NewGuid().ToString("N") + "_thumb.png");
                                    
                                    if (await DownloadImageThumbnail(file.AttachmentId, tempFilePath))
                                    {
                                        // File.Copy without overwrite would throw if the target
                                        // existed, but the name is a fresh GUID.
                                        System.IO.File.Copy(tempFilePath, uploadPath);
                                        file.ThumbFilePath = uploadPath;
                                        // Il file temporaneo deve essere cancellato
                                        try
                                        {
                                            System.IO.File.Delete(tempFilePath);
                                        }
                                        catch { }
                                    }
                                }
                            }

                            // The content is downloaded only when the file is still missing. An
                            // existing TempFilePath is reused so DownloadAttachmentContent can
                            // resume the partial file; otherwise a new temporary name with the
                            // original extension is used.
                            if (string.IsNullOrEmpty(file.FilePath) || !File.Exists(file.FilePath))
                            {
                                var uploadPath = !string.IsNullOrEmpty(file.TempFilePath) && File.Exists(file.TempFilePath) ? file.TempFilePath: Path.Combine(App.Global.TempDataPath, Guid.NewGuid().ToString("N") + Path.GetExtension(file.FileName));
                                var directoryFilePath = Path.Combine(attachmentRootPath, file.FileDataId.ToString());
                                if (!System.IO.Directory.Exists(directoryFilePath))
                                {
                                    System.IO.Directory.CreateDirectory(directoryFilePath);
                                }
                                var destFile = Path.Combine(directoryFilePath, Guid.NewGuid().ToString("N") + ".opr");

                                await attRepo.MarkAttachmentDownloadStarted(file.FileDataId, uploadPath);
                                if (await DownloadAttachmentContent(file.AttachmentId, file.Size, uploadPath,
                                                                    102400, AppSettings.SessionToken))
                                {
                                    // The plain download is encrypted into
                                    // AttachmentsPath/<FileDataId>/<random>.opr. The user's rows
                                    // are updated, the plain temporary file is deleted on a
                                    // best-effort basis, and the service database is updated last.
                                    if (await CryptoHelper.EncryptBigFileAsync(uploadPath, destFile))
                                    {
                                        await attRepo.MarkAttachmentDownloaded(file.FileDataId, destFile, file.ThumbFilePath);
                                        // Il file temporaneo deve essere cancellato
                                        try
                                        {
                                            System.IO.File.Delete(uploadPath);
                                        }
                                        catch { }

                                        await serviceRepo.MarkAttachmentDownloaded(park.Id, file.AttachmentId, file.FileDataId, destFile, file.ThumbFilePath);
                                    }
                                    else
                                    {
                                        throw new Exception($"EncryptBigFileAsync error");
                                    }
                                }
                                else
                                {
                                    throw new Exception($"DownloadAttachmentContent error");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The failure is keyed by FileDataId and excluded from later passes.
                            // The partial temporary file is not deleted here.
                            failedDownloadsFileDataId.Add(file.FileDataId);
                            Logger.Logger.Default.Log($"FileTransfer: Error downloading AttachmentId: {file.AttachmentId}, FileDataId: {file.FileDataId}, FileName: {file.FileName}, FilePath: {file.FilePath}", LogType.Error, ex);
                        }
                        // Counted for every dequeued download, including skips and failures.
                        CurrFileTransferInfo.FilesDownloaded++;
                    }
                }
            }
            finally
            {
                // Runs on every exit, including cancellation and exceptions. Each kind of failure
                // adds the same postponement warning once.
                if (failedUploadsLocalAttId.Any())
                {
                    CurrFileTransferInfo.Warnings.Add(AppResources.SyncFile_MessageUpdatingPostponed);
                    Logger.Logger.Default.Log($"Upload error for LocalAttIds: " + string.Join(",", failedUploadsLocalAttId), LogType.Error);
                }
                if (failedDownloadsFileDataId.Any())
                {
                    CurrFileTransferInfo.Warnings.Add(AppResources.SyncFile_MessageUpdatingPostponed);
                    Logger.Logger.Default.Log($"Download error for LocalAttIds: " + string.Join(",", failedDownloadsFileDataId), LogType.Error);
                }
            }
        }

        /// <summary>
        /// Tidies up after a transfer and is skipped whenever the run produced warnings. Thumbnails
        /// returned by GetAttachmentsWithIncorrectThumbnail for the thumbnails path and content id
        /// 4 are moved when their name without extension ends in "_th". Then top-level files in
        /// TempDataPath for which ContentHelper gives content id 4, and which were last written
        /// more than a month ago, are deleted; each failed deletion is only logged.
        /// </summary>
        private async Task CleanTempFolder(UserSettings user)
        {
            var attConn = App.Storage.NewAsyncDbConnection(user.UserId);
            var attRepo = new AttachmentDbRepoAsync(attConn);

            if (CurrFileTransferInfo.Warnings.Any())
            {
                Logger.Logger.Default.Log("Skip clean temporary files. Sync are completed with error");
                return;
            }
            // Ripristina file che erano andati in errore per pezzi di codici errati 
            var thumbToMove = await attRepo.GetAttachmentsWithIncorrectThumbnail(AppSettings.CurrentPark.ThumbnailsPath, 4);
            var thumbnailsPath = AppSettings.CurrentPark.ThumbnailsPath;
            foreach (var att in thumbToMove)
            {
                var tmpFile = Path.GetFileNameWithoutExtension(att.ThumbFilePath);
                if (!string.IsNullOrEmpty(tmpFile))
                {
                    if (tmpFile.EndsWith("_th"))
                    {
                        // effettua la move della thumbnail da temp a attach
                        await attRepo.MoveThumbnailFile(att.AttachmentId, thumbnailsPath, att.ThumbFilePath);
                    }
                }
            }

            var tempPath = App.Global.TempDataPath;
            if (!Directory.Exists(tempPath))
            {
                Logger.Logger.Default.Log($"Temporary path doesn't exist.");
                return;
            }
            var files = Directory.GetFiles(tempPath);
            // The cut-off is one month before now in UTC. Files written after it are kept.
            var timePoint = DateTime.UtcNow.AddMonths(-1);
            foreach (var file in files)
            {
                try
                {
                    if (ContentHelper.GetContentIdFromFilename(file) != 4)
                    {
                        continue;
                    }
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTimeUtc > timePoint)
                    {
                        continue;
                    }
                    fileInfo.Delete();
                    Logger.Logger.Default.Log($"Removed temporary file " + file + ".");
                }
                catch (Exception ex)
                {
                    Logger.Logger.Default.Log($"Fail clean temporary file {file}. Exception {ex}", LogType.Error);
                }
            }
        }

        /// <summary>
        /// Stores the direction and the current file name in CurrFileTransferInfo, then raises
        /// FileTransferProgress with all counters and both percentages.
        /// </summary>
        private void SyncUpdateAndNotifyFileProgress(bool isUploading, string currFileName)
        {
            CurrFileTransferInfo.IsUploading = isUploading;
            CurrFileTransferInfo.CurrFileName = currFileName;
            var progressHandler = FileTransferProgress;
            progressHandler?.Invoke(this, new FileTransferProgressEventArgs {
                FilesToDownload = CurrFileTransferInfo.FilesToDownload,
                FilesDownloaded = CurrFileTransferInfo.FilesDownloaded,
                FilesToUpload = CurrFileTransferInfo.FilesToUpload,
                FilesUploaded = CurrFileTransferInfo.FilesUploaded,
                IsUploading = CurrFileTransferInfo.IsUploading,
                CurrFilename = CurrFileTransferInfo.CurrFileName,
                FileDownloadPerc = CurrFileTransferInfo.FileDownloadPerc,
                FileUploadPerc = CurrFileTransferInfo.FileUploadPerc
            });
        }

        /// <summary>
        /// Sends the attachment ids in one CmdStartAttDownload and returns the response's
        /// FileExistList, which the caller treats as the downloadable ids. A ResException is turned
        /// into its exception. Every failure is logged together with the command and rethrown,
        /// which aborts the transfer. Any other response type gives an empty list.
        /// </summary>
        private async Task<List<int>> CheckWhichFilesExist(List<int> attachmentIds)
        {
            CmdStartAttDownload cmd = null;
            var attIdsString = string.Join(",", attachmentIds);
            try
            {
                cmd = new CmdStartAttDownload
                {
                    AttachmentIds = attachmentIds,
                    TokenGuid = AppSettings.SessionToken
                };
                var res = await ExecuteAndRetryIfExpiredSession(_clientFileTransfer, cmd);
                if (res is ResStartAttDownload)
                {
                    return ((ResStartAttDownload)res).FileExistList;
                }
                else if (res is ResException)
                {
                    var excRes = (ResException)res;
                    Logger.Logger.Default.Log($"Error checking if file exists on server for attachment: " + attIdsString, LogType.Error);
                    Logger.Logger.Default.Log($"Code: {excRes._dwec}", LogType.Error, excRes.Exception,
                                              new Logger.LogData("cmd", cmd));
                    throw excRes.Exception;
                }
            }
            catch (AggregateException ex)
            {
                Logger.Logger.Default.Log($"Error checking if file exists on server for attachment: " + attIdsString, LogType.Error, ex,
                                          new Logger.LogData("cmd", cmd));
                var bex = ex.GetBaseException();
                Logger.Logger.Default.Log($"Exception: {bex}", LogType.Error);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log($"Error checking if file exists on server for attachment: " + attIdsString, LogType.Error, ex, new Logger.LogData("cmd", cmd));
                throw;
            }
            return new List<int>();
        }

        /// <summary>
        /// Downloads one attachment of size bytes into tempFilePath in chunks of
        /// maxSizeAttachmentChunkDownload, resuming a partial file. It returns true when every
        /// chunk was written. A refused chunk, an AggregateException or any other error gives
        /// false, except WebException and cancellation, which are rethrown; the partial file stays
        /// on disk.
        /// </summary>
        private async Task<bool> DownloadAttachmentContent(int attachmentId, long size, string tempFilePath, int maxSizeAttachmentChunkDownload, Guid tokenId)
        {
            var dirName = Path.GetDirectoryName(tempFilePath);
            var tEx = Path.GetExtension(tempFilePath);
            var fileBkp = Path.Combine(dirName, $"{Guid.NewGuid().ToString("N")}{tEx}");
            var fileCopyName = Path.Combine(dirName, $"{Guid.NewGuid().ToString("N")}{tEx}");
            var currFileInfo = new FileInfo(tempFilePath);
            var currChunkNumber = 0;
            BinaryWriter writer = null;
            var numChunks = 0;
            try
            {
                // The percentage uses double division: 51200 bytes already present out of 204800
                // gives 25.
                var transferred = currFileInfo.Exists ? currFileInfo.Length : 0;
                CurrFileTransferInfo.FileDownloadPerc = (int)((double)(transferred * 100) / size);
                SyncUpdateAndNotifyFileProgress(false, CurrFileTransferInfo.CurrFileName);
                // On resume, the chunk counter starts at the number of whole chunks already
                // present: 150000 bytes with 102400-byte chunks give 1. The partial file is copied
                // to a new name, File.Replace puts that copy in place of the temporary file with
                // the previous content going to fileCopyName, and fileCopyName is then deleted.
                if (currFileInfo.Exists && currFileInfo.Length > 0)
                {
                    currChunkNumber = (int)(currFileInfo.Length / maxSizeAttachmentChunkDownload);
                    System.IO.File.Copy(tempFilePath, fileBkp, true);
                    System.IO.File.Replace(fileBkp, tempFilePath, fileCopyName, true);
                    try
                    {
                        System.IO.File.Delete(fileCopyName);
                    }
                    catch { }
                    writer = new BinaryWriter(System.IO.File.Open(tempFilePath, FileMode.Open, FileAccess.Write));
                    // Truncates the file to whole chunks, so 150000 bytes become 102400 and the
                    // partial tail is requested again. Writing continues from the new end.
                    writer.BaseStream.SetLength((long)currChunkNumber * maxSizeAttachmentChunkDownload);
                    writer.Seek(0, SeekOrigin.End);
                }
                else
                {
                    // With no partial file to resume, a new one is started; FileMode.Create
                    // truncates an empty file left at that path.
                    writer = new BinaryWriter(System.IO.File.Open(tempFilePath, FileMode.Create));
                }

                numChunks = 0;
                // The full size is rounded up to whole chunks: 250000 bytes give 3 chunks, the
                // last one 45200 bytes long.
                if ((size % maxSizeAttachmentChunkDownload) == 0)
                {
                    numChunks = (int)(size / maxSizeAttachmentChunkDownload);
                }
                else
                {
                    numChunks = (int)(size / maxSizeAttachmentChunkDownload) + 1;
                }
                while (currChunkNumber < numChunks)
                {
                    _engineTokenSource.Token.ThrowIfCancellationRequested();
                    // A blocking 1 ms pause before each chunk request.
                    Thread.Sleep(1);
                    if (currChunkNumber != numChunks - 1)
                    {
                        // Each offset is the chunk number times the chunk size. The last chunk
                        // requests only the remaining bytes, for example 250000 - 2 * 102400 =
                        // 45200.
                        var t = await DownloadAttachmentChunk(attachmentId, (currChunkNumber * maxSizeAttachmentChunkDownload), maxSizeAttachmentChunkDownload);
                        // A refused chunk ends the download with false. The chunks written so far
                        // remain in the file for the resume logic above.
                        if (!t.Item1)
                        {
                            return false;
                        }

                        if (t.Item2 != null)
                        {
                            currChunkNumber++;
                            writer.Write(t.Item2);
                            transferred += t.Item2.Length;
                        }
                    }
                    else
                    {
                        var t = await DownloadAttachmentChunk(attachmentId, (currChunkNumber * maxSizeAttachmentChunkDownload),
                            (int)(size - (currChunkNumber * maxSizeAttachmentChunkDownload)));
                        if (!t.Item1)
                        {
                            return false;
                        }
                        if (t.Item2 != null)
                        {
                            currChunkNumber++;
                            writer.Write(t.Item2);
                            transferred += t.Item2.Length;
                        }
                    }

                    CurrFileTransferInfo.FileDownloadPerc = (int)((double)(transferred * 100) / size);
                    SyncUpdateAndNotifyFileProgress(false, CurrFileTransferInfo.CurrFileName);
                }
                CurrFileTransferInfo.FileDownloadPerc = 100;
                SyncUpdateAndNotifyFileProgress(false, CurrFileTransferInfo.CurrFileName);
                writer.Flush();
                writer.Close();
                return true;
            }
            catch (WebException ex)
            {
                Logger.Logger.Default.Log($"Connection unavailable ({ex.GetType()}). Error downloading file for attachment: {attachmentId}, chunk-N={currChunkNumber} of tot={numChunks}", LogType.Error);
                throw;
            }
            catch (AggregateException ex)
            {
                Logger.Logger.Default.Log($"Error downloading file for attachment: {attachmentId}, chunk-N={currChunkNumber} of tot={numChunks}", LogType.Error);
                var bex = ex.GetBaseException();
                Logger.Logger.Default.Log($"Exception: {bex}", LogType.Error);
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log($"Error downloading file for attachment: {attachmentId}, tempFilePath: {tempFilePath}, chunk-N={currChunkNumber} of tot={numChunks}", LogType.Error, ex);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Dispose();
                }
            }
            return false;
        }
        /// <summary>
        /// Requests length bytes starting at offset. It returns (true, data) only for a
        /// ResDownloadAttChunk that carries data. A ResException is logged and, like any other
        /// response, gives (false, null).
        /// </summary>
        private async Task<Tuple<bool, byte[]>> DownloadAttachmentChunk(int attachmentId, int offset, int length)
        {
            var cmd = new CmdDownloadAttChunk
            {
                AttachmentId = attachmentId,
                Offset = offset,
                Length = length,
                TokenGuid = AppSettings.SessionToken
            };
            var res = await ExecuteAndRetryIfExpiredSession(_clientFileTransfer, cmd);
            if (res is ResDownloadAttChunk && ((ResDownloadAttChunk)res).Data != null)
            {
                return new Tuple<bool, byte[]>(true, ((ResDownloadAttChunk)res).Data);
            }
            else if (res is ResException)
            {
                var excRes = (ResException)res;
                Logger.Logger.Default.Log("Error downloading chunk", excRes, new Logger.LogData("attachmentId", attachmentId));
            }
            return new Tuple<bool, byte[]>(false, null);
        }

        /// <summary>
        /// Fetches a 300 by 300 thumbnail into tempFilePath and returns true once it is written.
        /// The file is created before the request, so a failure can leave an empty file there,
        /// which the caller does not copy. WebException and cancellation are rethrown; other
        /// failures are logged and give false.
        /// </summary>
        private async Task<bool> DownloadImageThumbnail(int attachmentId, string tempFilePath)
        {
            BinaryWriter writer = null;
            try
            {
                writer = new BinaryWriter(System.IO.File.Open(tempFilePath, FileMode.Create));
                _engineTokenSource.Token.ThrowIfCancellationRequested();
                var cmd = new CmdDownloadThumbnail
                {
                    AttachmentId = attachmentId,
                    TokenGuid = AppSettings.SessionToken,
                    Height = 300,
                    Width = 300
                };
                var res = await ExecuteAndRetryIfExpiredSession(_clientFileTransfer, cmd);
                if (res is ResDownloadThumbnail)
                {
                    writer.Write(((ResDownloadThumbnail)res).Data);
                    writer.Flush();
                    writer.Close();
                    return true;
                }
                else if (res is ResException)
                {
                    var excRes = (ResException)res;
                    Logger.Logger.Default.Log("Error downloading thumbnail", excRes, new Logger.LogData("attachmentId", attachmentId));
                }
            }
            catch (WebException ex)
            {
                Logger.Logger.Default.Log($"Connection unavailable ({ex.GetType()}). Error downloading thumbnail for attachment: {attachmentId}", LogType.Error);
                throw;
            }
            catch (AggregateException ex)
            {
                Logger.Logger.Default.Log($"Error downloading thumbnail for attachment: {attachmentId}", LogType.Error);
                var bex = ex.GetBaseException();
                Logger.Logger.Default.Log($"Exception: {bex}", LogType.Error);
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log("Error downloading thumbnail", LogType.Error, ex, new Logger.LogData("attachmentId", attachmentId));
            }
            finally
            {
                if (writer != null)
                {
                    writer.Dispose();
                }
            }
            return false;
        }

        // service attachment upload
        private async Task<Tuple<int, int>> UploadAttachmentContent(FileObj fileObj, int maxSizeAttachmentChunkUpload)
        {
            // Uploads one local attachment and returns the server's attachment id and FileDataId.
            // The start request, keyed by the local attachment id and local token, either reports
            // both ids, in which case no data is sent, or gives the bytes already held and a
            // pending id to resume with. The chunks then go to that pending id, and the complete
            // request carries the activity, step and field data. WebException and cancellation are
            // rethrown unchanged, an AggregateException gives (0, 0), and any other failure
            // becomes a plain Exception.
            var buffer = new byte[maxSizeAttachmentChunkUpload];
            FileStream fs = null;
            // Progress shows the name of the file on disk, not the attachment's FileName.
            var filename = Path.GetFileName(fileObj.FilePath);
            
            try
            {
                //Start
                _engineTokenSource.Token.ThrowIfCancellationRequested();
                CurrFileTransferInfo.FileUploadPerc = 0;
                SyncUpdateAndNotifyFileProgress(true, filename);
                var cmdStart = new CmdStartAttUpload();
                cmdStart.LocalAttachmentId = fileObj.LocalAttachmentId;
                cmdStart.LocalToken = fileObj.LocalToken.GetValueOrDefault();
                cmdStart.TokenGuid = AppSettings.SessionToken;
                var uploadedSize = 0L;
                var pendingAttachmentId = 0;
                var res = await ExecuteAndRetryIfExpiredSession(_clientFileTransfer, cmdStart);
                if (res is ResStartAttUpload)
                {
                    var resAttStart = (ResStartAttUpload)res;
                    // When both ids are present, the server already has this upload and the ids
                    // are returned at once.
                    if (resAttStart.AttachmentId != null && resAttStart.FileDataId != null)
                    {
                        CurrFileTransferInfo.FileUploadPerc = 100;
                        SyncUpdateAndNotifyFileProgress(true, filename);
                        return new Tuple<int, int>((int)resAttStart.AttachmentId, (int)resAttStart.FileDataId);
                    }
                    
                    // Null values fall back to 0, so the upload starts at offset 0 with pending id
                    // 0.
                    uploadedSize = resAttStart.UploadedSize.GetValueOrDefault();
                    pendingAttachmentId = resAttStart.PendingAttachmentId.GetValueOrDefault();
                }
                else
                {
                    throw new Exception($"CmdStartAttUpload error", (res as ResException)?.Exception);
                }

                fs = System.IO.File.OpenRead(fileObj.FilePath);
                var fileLen = fs.Length;
                var lenToSend = fileLen - uploadedSize;
                // Share of the file already on the server. For example, 102400 bytes of 250000
                // give 40.
                CurrFileTransferInfo.FileUploadPerc = (int)((uploadedSize * 100) / fileLen);
                SyncUpdateAndNotifyFileProgress(true, filename);
                fs.Seek(uploadedSize, SeekOrigin.Begin);
                var numChunks = 0;
                // The remaining length is rounded up to whole chunks, as in the support upload.
                if ((lenToSend % maxSizeAttachmentChunkUpload) == 0)
                {
                    numChunks = (int)(lenToSend / maxSizeAttachmentChunkUpload);
                }
                else
                {
                    numChunks = (int)(lenToSend / maxSizeAttachmentChunkUpload) + 1;
                }
                var transferred = uploadedSize;
                for (var i = 0; i < numChunks; i++)
                {
                    _engineTokenSource.Token.ThrowIfCancellationRequested();
                    var success = false;
                    // Full chunks reuse the shared buffer. The last chunk gets an exact-size
                    // buffer: 45200 bytes when 250000 remain and chunks are 102400 bytes.
                    if (i != numChunks - 1)
                    {
                        fs.Read(buffer, 0, maxSizeAttachmentChunkUpload);
                        success = await UploadAttachmentChunk(pendingAttachmentId, buffer);
                        // Added before the success check. A refused chunk throws just below, so
                        // the value is not used on that path.
                        transferred += maxSizeAttachmentChunkUpload;
                    }
                    else
                    {
                        var buf = new byte[lenToSend - (long)i * maxSizeAttachmentChunkUpload];
                        fs.Read(buf, 0, buf.Length);
                        success = await UploadAttachmentChunk(pendingAttachmentId, buf);
                        transferred += buf.Length;
                        buf = null;
                    }
                    if (!success)
                    {
                        throw new Exception($"chunk i:{i}/totalChunks:{numChunks} transfer error, pendingAttachmentId:{pendingAttachmentId}, fileObj.FilePath:{fileObj.FilePath}");
                    }

                    CurrFileTransferInfo.FileUploadPerc = (int)((transferred * 100) / fileLen);
                    SyncUpdateAndNotifyFileProgress(true, filename);
                }
                CurrFileTransferInfo.FileUploadPerc = 100;
                SyncUpdateAndNotifyFileProgress(true, filename);
                fs.Close();
                _engineTokenSource.Token.ThrowIfCancellationRequested();
                //Complete
                var cmdComplete = new CmdCompleteAttUpload
                {
                    PendingAttachmentId = pendingAttachmentId,
                    TokenGuid = AppSettings.SessionToken,
                    ContentId = fileObj.ContentId,
                    ScheduledActivityId = fileObj.ScheduledActivityId,
                    ActivityId = fileObj.ActivityId,
                    RideId = fileObj.RideId,
                    CategoryId = fileObj.CategoryId,
                    StepId = fileObj.StepId,
                    Filename = fileObj.FileName,
                    StepName = fileObj.StepName,
                    StepIndex = fileObj.StepIndex,
                    FieldName = fileObj.FieldName
                };
                // The complete response provides the final attachment id and FileDataId. A
                // ResException is logged with its code and turned into a plain Exception.
                res = await ExecuteAndRetryIfExpiredSession(_clientFileTransfer, cmdComplete);
                if (res is ResCompleteAttUpload)
                {
                    var resAttCompl = (ResCompleteAttUpload)res;
                    return new Tuple<int, int>(resAttCompl.AttachmentId, resAttCompl.FileDataId);
                }
                else if (res is ResException)
                {
                    var excRes = (ResException)res;
                    Logger.Logger.Default.Log($"Error uploading attachment: {fileObj.LocalAttachmentId}");
                    Logger.Logger.Default.Log($"Code: {excRes._dwec}, Message: {(excRes.Exception != null ? excRes.Exception.ToString() : "NULL")}");
                    throw new Exception($"UploadAttachmentContent error");
                }
            }
            catch (WebException ex)
            {
                Logger.Logger.Default.Log($"Connection unavailable ({ex.GetType()}). Error uploading attachment: {fileObj.LocalAttachmentId}");
                throw;
            }
            catch (AggregateException ex)
            {
                // The exception is swallowed after logging, and the method returns (0, 0), which
                // the caller treats as a failed upload.
                Logger.Logger.Default.Log($"Error uploading attachment: {fileObj.LocalAttachmentId}");
                var bex = ex.GetBaseException();
                Logger.Logger.Default.Log($"Exception: {bex}");
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log("Error uploading attachment", ex, new Logger.LogData("fileObj.LocalAttachmentId", fileObj.LocalAttachmentId));
                throw new Exception($"UploadAttachmentContent error");
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
            }
            return new Tuple<int, int>(0, 0);
        }

        /// <summary>
        /// Sends one chunk for the pending upload. It returns true on acknowledgement and false
        /// otherwise, logging a ResException first.
        /// </summary>
        private async Task<bool> UploadAttachmentChunk(int pendingAttachmentId, byte[] data)
        {
            var cmd = new CmdUploadAttChunck
            {
                PendingAttachmentId = pendingAttachmentId,
                Data = data,
                TokenGuid = AppSettings.SessionToken
            };
            var res = await ExecuteAndRetryIfExpiredSession(_clientFileTransfer, cmd);
            if (res is ResUploadAttChunck)
            {
                return true;
            }
            else if (res is ResException)
            {
                var excRes = (ResException)res;
                Logger.Logger.Default.Log("Error uploading chunk", excRes, new Logger.LogData("pendingAttachmentId", pendingAttachmentId));
            }
            return false;
        }
        #endregion
    }
}
