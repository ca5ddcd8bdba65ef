/*
 * Keeps a queue of files to send to the server in chunks and drains it on one background thread.
 * Either StartUploadAttachment overload stores the Android context, which every other method casts
 * to DBSyncService for the connection, token, chunk size, wait handle and broadcasts. The first
 * call creates the queue and starts UploadProc; while _started is set, later calls only append
 * under a lock. UploadProc works on copies of the queue and sends each file through
 * UploadAttachment, which opens or resumes a transfer and sends its parts; it then removes the
 * entry, caches the attachment id locally and deletes the file. When a pass finds the queue empty,
 * UploadProc clears _started, so the next call starts a new thread.
 */
using Android.Content;
using Briteria.BusinessLogic;
using Briteria.UserInterface.Resources.Services;
using rides.protocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Briteria.UserInterface.Resources.Background
{
    public class AttachmentUploadBKGround
    {
        /// <summary>
        /// Set by the first StartUploadAttachment call and cleared only at the end of UploadProc;
        /// volatile because callers read it on their own thread while the worker writes it.
        /// </summary>
        volatile bool _started;
		/// <summary>
		/// Session token put on every command; taken from the service when UploadProc starts and
		/// replaced only after a re-login in its catch block.
		/// </summary>
		SessionToken _token;
        private string path;

        /// <summary>
        /// Overwritten by every StartUploadAttachment call and cast to DBSyncService wherever it is
        /// used, so it must be that service.
        /// </summary>
        public Context ctx;

        /// <summary>
        /// One queued file. As a struct, List.Remove matches it by the values of all its fields, so
        /// the worker's copy from a snapshot removes the equal entry in the queue.
        /// </summary>
        public struct uploadFileObj
        {
            public int _scheduledActivityId;
            public int _contentId;
            public string _fileName;
            public string _filePath;
            /// <summary>
            /// Transfer id of an earlier, unfinished upload; when set, UploadAttachment asks the
            /// server where to resume instead of opening a new transfer.
            /// </summary>
            public String _UploadId;
            public int? _stepId;
        }

        /// <summary>
        /// Null until the first StartUploadAttachment call; locked on itself when appended to,
        /// copied or shrunk by the worker.
        /// </summary>
        List<uploadFileObj> _uploadQueueList;
        /// <summary>
        /// Empties the queue without stopping the worker: files already in its current copy are
        /// still tried, and the next copy comes back empty, which ends UploadProc.
        /// </summary>
        public void Dispose()
        {
            if (_uploadQueueList != null)
            {
                _uploadQueueList.Clear();
            }
        }

        /// <summary>
        /// Queues a whole batch; entries are appended as given, without the existence and
        /// duplicate-path checks of the single-file overload.
        /// </summary>
        public void StartUploadAttachment(List<uploadFileObj> uList,Context _ctx)
        {
            ctx = _ctx;
            if (!_started)
            {
                
                _started = true;

                _uploadQueueList = new List<uploadFileObj>();
                _uploadQueueList.AddRange(uList);
                // The broadcast carries the names of all pending files, not only the new ones.
                List<String> fileNames = _uploadQueueList.Select(t => t._fileName).ToList();
                ((DBSyncService)_ctx).DBSyncServiceBrodcast(fileNames, DBSyncService.Action.UploadAtt);
  
                new Thread(UploadProc).Start();
            }
            else {
                List<string> fileNames = null;
                lock (_uploadQueueList)
                {
                    _uploadQueueList.AddRange(uList);
                    fileNames = _uploadQueueList.Select(t => t._fileName).ToList();
                }
                if (fileNames != null && fileNames.Count>0)
                {
                    ((DBSyncService)ctx).DBSyncServiceBrodcast(fileNames, DBSyncService.Action.UploadAtt);
                }
               
            }
            
            
        }

        /// <summary>
        /// Queues one file and returns silently if the path does not exist. tempUploadId carries a
        /// transfer id from an earlier attempt so the upload can resume.
        /// </summary>
        public void StartUploadAttachment(string filePath,int scheduledActivityId, int contentId,string fileName, Context _ctx, int? stepId, string tempUploadId=null)
        {
            if (!File.Exists(filePath))
            {
                return;
            }
            uploadFileObj u;
            u._contentId = contentId;
            u._filePath = filePath;
            u._scheduledActivityId = scheduledActivityId;
            u._fileName = fileName;
            u._UploadId = tempUploadId;
            u._stepId = stepId;

            ctx = _ctx;
            if (!_started)
            {


                _started = true;

                _uploadQueueList = new List<uploadFileObj>();
                _uploadQueueList.Add(u);
                List<String> fileNames = _uploadQueueList.Select(t => t._fileName).ToList();
                if (fileNames.Any()) {
                    ((DBSyncService)_ctx).DBSyncServiceBrodcast(fileNames, DBSyncService.Action.UploadAtt);
                    
                    new Thread(UploadProc).Start();
                }
           
               
            }
            else
            {
                List<string> fileNames = null;
                lock (_uploadQueueList)
                {
                    // While running, a file whose path is already queued is dropped; fileNames
                    // then stays null and nothing is broadcast.
                    if (!_uploadQueueList.Exists(t => t._filePath.Equals(u._filePath)))
                    {
                        _uploadQueueList.Add(u);
                        fileNames = _uploadQueueList.Select(t => t._fileName).ToList();
                    }
                }
                if (fileNames != null && fileNames.Count > 0)
                {
                    ((DBSyncService)ctx).DBSyncServiceBrodcast(fileNames, DBSyncService.Action.UploadAtt);
                }
            }
            
        }

        /// <summary>
        /// firstProc is set true at the start of each attempt and set false only in the catch
        /// block. Any exception therefore restarts the whole attempt after the wait handle, from a
        /// fresh copy of the queue, so entries not yet removed are retried.
        /// </summary>
        async void UploadProc()
        {
            bool firstProc = false;
            _token = ((DBSyncService)ctx).LoginToken;
            while (!firstProc)
            {
                ((DBSyncService)ctx).waitHandleWifiMissing.WaitOne();
                try
                {
                    firstProc = true;

                    List<uploadFileObj> tmpQ;
                    lock (_uploadQueueList)
                    {
                        // Works on a copy so callers can append while uploads run; new entries are
                        // picked up when the copy is renewed after the pass.
                        tmpQ = _uploadQueueList.ToList(); ;
                    }
      
                    while (tmpQ.Count > 0)
                    {
                        ((DBSyncService)ctx).waitHandleWifiMissing.WaitOne();

                        for (int i = 0; i < tmpQ.Count; i++)
                        {
                            ((DBSyncService)ctx).waitHandleWifiMissing.WaitOne();

                            uploadFileObj obj = tmpQ[i];
                            if (UploadAttachment(obj))
                            {
                                List<string> fileNames;
                                lock (_uploadQueueList)
                                {
                                    // Removed before the id lookup and file deletion, so an
                                    // exception in those later steps reaches the catch without
                                    // this file being uploaded again.
                                    _uploadQueueList.Remove(obj);
                                    fileNames = _uploadQueueList.Select(t => t._fileName).ToList();
                                }
                                // Finds the server id of the file just uploaded by its name; a
                                // null id skips caching, but the file is still deleted.
                                int? attID = GetAttId(obj._contentId, obj._scheduledActivityId,obj._fileName);
                                if (attID != null)
                                {
                                    ((DBSyncService)ctx).AddInCacheFromLocal((int)attID, obj._fileName, false,obj._filePath);
                                }
                                File.Delete(obj._filePath);
                                
                                ((DBSyncService)ctx).DBSyncServiceBrodcast(fileNames, DBSyncService.Action.UploadAtt,null,null,obj._fileName);
                            }
                            else
                            {
                                // a refused upload leaves the queue, else it is tried again at once without end; its file stays
                                lock (_uploadQueueList)
                                {
                                    _uploadQueueList.Remove(obj);
                                }
                            }

                        }
                        // Example: the copy is [A], and C is appended during the pass; after A,
                        // the new copy is [C]; after C, it is empty and the loop ends.
                        lock (_uploadQueueList)
                        {
                            tmpQ = _uploadQueueList.ToList();
                        }
       
                    }
                }
                catch (System.Exception ex)
                {
                    ((DBSyncService)ctx).ServiceLog(ex.Message + ex.StackTrace, LogType.ERROR);
                    // Makes the outer loop run again.
                    firstProc = false;
                    // On exactly this message, the upload url switches to the other connection
                    // string: remote if IsLocalConnection is set, local otherwise.
                    if (ex.Message.Equals("Error: ConnectFailure (Connection refused)"))
                    {
                        if (((DBSyncService)ctx).IsLocalConnection)
                        {
                            ((DBSyncService)ctx)._BKGServiceAttUpload.url = ((DBSyncService)ctx).EnvironmentParameters._RemoteConnectionString;
                        }
                        else
                        {
                            ((DBSyncService)ctx)._BKGServiceAttUpload.url = ((DBSyncService)ctx).EnvironmentParameters._LocalConnectionString;
                        }
                    }

                    // On exactly this message, a fresh login is made with the stored credentials.
                    // A result that is neither null nor a ResException supplies the new token;
                    // otherwise the old token is kept for the retry.
                    if (ex.Message.Equals("Il valore non può essere null.\nParameter name: Invalid or null session token."))
                    {
                        CmdBase cmdSession = new CmdLogin();
                        ((CmdLogin)cmdSession).User = ((DBSyncService)ctx).EnvironmentParameters._userName;
                        ((CmdLogin)cmdSession).Password = ((DBSyncService)ctx).EnvironmentParameters._password;
                        ((CmdLogin)cmdSession).DeviceUDID = ((DBSyncService)ctx).EnvironmentParameters._userDevice;
                        ((CmdLogin)cmdSession).IsLocalConnected = ((DBSyncService)ctx).IsLocalConnection;

                        ResBase resultSessionToken = ((DBSyncService)ctx)._BKGServiceAttUpload.execute(cmdSession);
                        if (resultSessionToken != null && !(resultSessionToken is ResException))
                        {
                            _token = ((ResLogin)resultSessionToken).Token;
                        }
                    }
                    // One-second pause before the retry, so a failure that keeps repeating loops
                    // about once a second.
                    Java.Lang.Thread.Sleep(1000);
                }
            }
            // Reached once a pass finds the queue empty; a later StartUploadAttachment call then
            // starts a new thread.
            _started = false;
            ((DBSyncService)ctx).UploadAtt = false;
            ((DBSyncService)ctx).DBSyncServiceBrodcast(null, DBSyncService.Action.UploadAtt);
            ((DBSyncService)ctx).ProcessCompleted();
        }

        /// <summary>
        /// Lists the attachments of this content and scheduled activity and returns the id of the
        /// first whose FileName equals fileName exactly; a failing result or no match gives null.
        /// </summary>
        private int? GetAttId(int  contentID, int scheduledActivityID, String fileName)
        {
            CmdBase cmdGetAttachmentObj = new CmdGetAttachments();
            ((CmdGetAttachments)cmdGetAttachmentObj).ContentId = contentID;
            ((CmdGetAttachments)cmdGetAttachmentObj).ActivityId = null;
            ((CmdGetAttachments)cmdGetAttachmentObj).ScheduledActivityId = scheduledActivityID;
            ((CmdGetAttachments)cmdGetAttachmentObj).CategoryId = null;
            ((CmdGetAttachments)cmdGetAttachmentObj).RideId = null;
            ((CmdGetAttachments)cmdGetAttachmentObj).Token = _token;
            ((CmdGetAttachments)cmdGetAttachmentObj).ToolId = null;

            ResBase resultAttachmentList = ((DBSyncService)ctx)._BKGServiceAttUpload.execute(cmdGetAttachmentObj);

            if (resultAttachmentList != null && !(resultAttachmentList is ResException) && resultAttachmentList is ResGetAttachments)
            {
                Attachment lstAttachment = ((ResGetAttachments)resultAttachmentList).Attachments.Find(t => t.FileName.Equals(fileName));
                if (lstAttachment != null)
                {
                    return lstAttachment.AttachmentId;
                }
            }
            return null;
        }
        /// <summary>
        /// Sends one file in chunks of MaxSizeAttachmentChunkUpload bytes; true only when the
        /// server has all of it, and false makes UploadProc drop the entry. An empty file name
        /// gives false before anything is read.
        /// </summary>
        private bool UploadAttachment(uploadFileObj fileObj)
        {
            if (String.IsNullOrEmpty(fileObj._fileName))
            {
                return false;
            }
            String fileName = fileObj._fileName;
            int scheduledActivityId = fileObj._scheduledActivityId;
            int contentId = fileObj._contentId;
            // The whole file is held in memory, and every chunk is cut from this array.
            byte[] allData = File.ReadAllBytes(fileObj._filePath);
            int fileSize = allData.Length;
            
            String upload_token;
            bool uploaded = false;
            int part=0;

            int parts;
            // parts is the chunk count rounded up: 2500 bytes with 1000-byte chunks gives mod 500
            // and 3 parts, and 3000 bytes gives mod 0 and 3 parts. A chunk size of zero throws
            // DivideByZeroException.
            int mod = fileSize % ((DBSyncService)ctx).MaxSizeAttachmentChunkUpload;
            if (mod == 0)
            {
                parts = fileSize / ((DBSyncService)ctx).MaxSizeAttachmentChunkUpload;
            }
            else
            {
                parts = fileSize / ((DBSyncService)ctx).MaxSizeAttachmentChunkUpload + 1;
            }

            // The new transfer id is stored by the service against the file name, so a later
            // attempt can pass it back as _UploadId.
            if (String.IsNullOrEmpty(fileObj._UploadId))
            {
                upload_token = GetUploadAttachmentTransferID(fileName, scheduledActivityId, contentId, fileSize, fileObj._stepId);
                ((DBSyncService)ctx).UpdateToBeProcessedWithTemporaryUplID(fileObj._fileName, upload_token);
            }
            else
            {
                upload_token = fileObj._UploadId;
                // Resending the first chunk as part 0 shows where to resume. A result of 1 means
                // it was accepted, a number read from the server's refusal is the expected part,
                // and -1 means neither.
                part=RetrieveExpectedPart(upload_token, allData.Take(((DBSyncService)ctx).MaxSizeAttachmentChunkUpload).ToArray());
                // 0 means the server wants the file from the start, so a new transfer replaces the
                // stored id.
                if (part == 0)
                {
                    upload_token = GetUploadAttachmentTransferID(fileName, scheduledActivityId, contentId, fileSize,fileObj._stepId);
                    ((DBSyncService)ctx).UpdateToBeProcessedWithTemporaryUplID(fileObj._fileName, upload_token);
                }
                if (part == -1)
                {
                    return false;
                }
            }
            // Each chunk starts at i times the chunk size, and the last one takes only the
            // remainder: for 2500 bytes, part 2 is bytes 2000 to 2499.
            for (int i = part; i < parts; i++)
            {
                if (i != parts - 1)
                {
                    uploaded = UploadAttachmentPart(i, upload_token, allData.Skip(i * ((DBSyncService)ctx).MaxSizeAttachmentChunkUpload).Take(((DBSyncService)ctx).MaxSizeAttachmentChunkUpload).ToArray());
                }
                else
                {
                    int lastPartSize = mod == 0 ? ((DBSyncService)ctx).MaxSizeAttachmentChunkUpload : mod;
                    uploaded = UploadAttachmentPart(i, upload_token, allData.Skip(i * ((DBSyncService)ctx).MaxSizeAttachmentChunkUpload).Take(lastPartSize).ToArray());
                }

                // One refused chunk ends the attempt; the stored transfer id stays for a later
                // resume.
                if (!uploaded)
                {
                    return false;
                }
            }
            // When the loop sends nothing, the resume result alone decides. For a one-chunk file,
            // a probe result of 1 gives part 1 and parts 1, hence true. A fresh upload of an empty
            // file has 0 parts and returns false.
            return uploaded || (part > 0 && part >= parts);
        }

        /// <summary>
        /// Probes the transfer by sending data as part 0. A result with Success set gives 1; any
        /// other non-throwing result gives -1.
        /// </summary>
        private int RetrieveExpectedPart(String uploadToken, byte[] data)
        {
            CmdUploadAttachmentPart Command = new CmdUploadAttachmentPart();

            Command.Part = 0;
            Command.TransferId = uploadToken;
            Command.Data = data;
            Command.Token = _token;
            try
            {
                ResUploadAttachmentPart resultObj = (ResUploadAttachmentPart)((DBSyncService)ctx)._BKGServiceAttUpload.execute(Command);
                return (resultObj != null && resultObj.Success) ? 1 : -1;
            }
            catch (System.Exception ex)
            {
                // Only errors whose message contains RunUploadAttachmentPart are handled here; any
                // other error propagates to UploadProc's catch.
                if (!ex.Message.Contains("RunUploadAttachmentPart"))
                {
                    throw;
                }
                if (ex.Message.Contains("RunUploadAttachmentPart"))
                {
                    // The message must split into exactly nine space-separated words. The fourth,
                    // with trailing semicolons trimmed, is read as the expected part; if it is not
                    // a number, Convert.ToInt32 throws out of this catch. Any other word count
                    // gives -1.
                    List<String> spl = ex.Message.Split(' ').ToList();
                    if (spl.Count == 9)
                    {
                        return Convert.ToInt32(spl[3].TrimEnd(';'));
                    }
                }
                return -1;
            }

        }

        /// <summary>
        /// Sends one chunk under the transfer id; true only for a non-null result with Success set.
        /// A result of another type fails the cast and throws.
        /// </summary>
        private bool UploadAttachmentPart(int part,String uploadToken, byte[] data)
        {
            CmdUploadAttachmentPart Command = new CmdUploadAttachmentPart();

            Command.Part = part;
            Command.TransferId = uploadToken;
            Command.Data = data;
            Command.Token = _token;
            
            ResUploadAttachmentPart resultObj = (ResUploadAttachmentPart)((DBSyncService)ctx)._BKGServiceAttUpload.execute(Command);

            return resultObj != null &&
                    resultObj.Success;
        }

        /// <summary>
        /// Opens a transfer using the same rounded-up part count that UploadAttachment uses, so
        /// both agree on the number of parts. Returns the server's TransferId, or null when the
        /// result is null.
        /// </summary>
        private String GetUploadAttachmentTransferID(String fileName, int scheduledActivityId, int contentId, int fileSize, int? stepId)
        {
            CmdBase cmdGetAttachmentObj = new CmdUploadAttachment();
            if (fileSize % ((DBSyncService)ctx).MaxSizeAttachmentChunkUpload == 0)
            {
                ((CmdUploadAttachment)cmdGetAttachmentObj).TotalParts = fileSize / ((DBSyncService)ctx).MaxSizeAttachmentChunkUpload;
            }
            else
            {
                ((CmdUploadAttachment)cmdGetAttachmentObj).TotalParts = fileSize / ((DBSyncService)ctx).MaxSizeAttachmentChunkUpload + 1;
            }
            ((CmdUploadAttachment)cmdGetAttachmentObj).FileName = fileName;
            ((CmdUploadAttachment)cmdGetAttachmentObj).ScheduledActivityId = scheduledActivityId;
            ((CmdUploadAttachment)cmdGetAttachmentObj).ContentId = contentId;
            ((CmdUploadAttachment)cmdGetAttachmentObj).Token = _token;
            ((CmdUploadAttachment)cmdGetAttachmentObj).ScheduledActivityStepId = stepId;

            ResUploadAttachment resultAttachmentList = (ResUploadAttachment)((DBSyncService)ctx)._BKGServiceAttUpload.execute(cmdGetAttachmentObj);


            if (resultAttachmentList != null)
            {
                return resultAttachmentList.TransferId;
            }
            return null;
        }
    }
}
