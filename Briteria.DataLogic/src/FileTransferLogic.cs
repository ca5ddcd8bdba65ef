/*
 * Moves attachments between device and server in fixed-size chunks over a DeviceServiceClient, and
 * also looks up attachment lists, attachment info, thumbnails and ride spare parts. Each request
 * builds a protocol command and attaches a SessionToken whose Guid is the 32-hex-digit "N" form of
 * the caller's token. It then runs the command through the client and checks the response type.
 * Downloads write parts in order to a local file and resume from the whole chunks already on disk.
 * Uploads get a transfer id from GetUploadAttachmentTransferId, send parts numbered from zero
 * through UploadAttachmentPart, and resume an earlier transfer by asking RetrieveExpectedPart
 * which part the server expects. Many failures come back as null or as a response with Success
 * false rather than as exceptions.
 */
using Briteria.DataLogic;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Entities;
using Briteria.WebServiceBKGround;
using rides.protocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briteria.DataLogic
{

    public class FileTransferLogic
    {
        /// <summary>
        /// Client that every command is sent through; the constructor sets it once.
        /// </summary>
        private DeviceServiceClient _client;


        public FileTransferLogic(DeviceServiceClient client)
        {
            _client = client;
        }


        /// <summary>
        /// Method to download attachment content by parts and store it in device file
        /// </summary>
        /// <param name="filename">file name on device</param>
        /// <param name="size">attachment byte[] size in bytes</param>
        /// <param name="attId">attachment ID</param>
        /// <param name="docListFilePath">directory where file will be saved</param>
        /// <returns>device file name and path</returns>
        ///
        public string DownloadAttachmentContent(string filename, int size, int attId, string docListFilePath, int maxSizeAttachmentChunkDownload, Guid token)
        {
            // The temp and bkup paths get fresh random names with the file's extension. The temp
            // and bkup subfolders under docListFilePath must already exist, or the copy or replace
            // throws and the method returns null.
            string _destinationPath = Path.Combine(docListFilePath, filename);
            string _extt = Path.GetExtension(filename);
            string _destinationPathTemp = Path.Combine(docListFilePath, "temp", string.Format("{0}{1}", Guid.NewGuid().ToString("N"), _extt));
            string _destinationPathBkup = Path.Combine(docListFilePath, "bkup", string.Format("{0}{1}", Guid.NewGuid().ToString("N"), _extt));
            FileInfo FileSave = new FileInfo(_destinationPath);
            int from = 0;
            BinaryWriter writer = null;
            try
            {
                if (FileSave.Exists && FileSave.Length > 0)
                {
                    // Resumes after the whole chunks already on disk: a 1500-byte file with
                    // 1000-byte chunks gives from = 1, so part 1 is the next one requested.
                    from = (int)(FileSave.Length / maxSizeAttachmentChunkDownload);
                    System.IO.File.Copy(_destinationPath, _destinationPathTemp, true);
                    // File.Replace puts the temp copy back over the destination and moves the
                    // previous file to the backup path, which is deleted next, so only the
                    // destination remains.
                    System.IO.File.Replace(_destinationPathTemp, _destinationPath, _destinationPathBkup, true);
                    System.IO.File.Delete(_destinationPathBkup);
                    writer = new BinaryWriter(File.Open(_destinationPath, FileMode.Open, FileAccess.Write));
                    // Truncating to from * chunk size drops a partly written final chunk (1500
                    // becomes 1000 bytes), so that chunk is downloaded again whole; seeking to the
                    // end makes the writes append.
                    writer.BaseStream.SetLength((long)from * maxSizeAttachmentChunkDownload);
                    writer.Seek(0, SeekOrigin.End);
                }
                else
                {
                    // No file, or an empty one: FileMode.Create starts it fresh and the download
                    // begins at part 0.
                    writer = new BinaryWriter(File.Open(_destinationPath, FileMode.Create));
                }

                int parts = 0;

                // Ceiling division: size 2500 with 1000-byte chunks gives 2 full parts plus 1, so
                // parts = 3; size 2000 gives exactly 2.
                if (size % maxSizeAttachmentChunkDownload == 0)
                {
                    parts = size / maxSizeAttachmentChunkDownload;
                }
                else
                {
                    parts = size / maxSizeAttachmentChunkDownload + 1;
                }

                int retrycount = 0;
                while (from < parts)
                {
                    System.Threading.Thread.Sleep(1);
                    // Every part but the last asks for a full chunk at offset from * chunk size.
                    if (from != parts - 1)
                    {
                        // A null part stops the download with null, but the bytes already written
                        // stay on disk, so a later call resumes from them.
                        byte[] content = DownloadAttachmentPart(attId, from * maxSizeAttachmentChunkDownload, maxSizeAttachmentChunkDownload, token);
                        if (content != null)
                        {
                            from++;
                            writer.Write(content);
                        }
                        else
                        {
                            retrycount++;
                            return null;
                        }
                    }
                    else
                    {
                        // The last part asks only for the remainder: size 2500, chunk 1000, from =
                        // 2 requests offset 2000 and length 500.
                        byte[] content = DownloadAttachmentPart(attId, from * maxSizeAttachmentChunkDownload, size - (from * maxSizeAttachmentChunkDownload), token);
                        if (content != null)
                        {
                            from++;
                            writer.Write(content);
                        }
                        else
                        {
                            return null;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any I/O or service exception gives null; the finally block still flushes and
                // closes the writer, so parts already written are kept.
                return null;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                    writer.Dispose();
                }
            }
            // Reached only after every part has been written.
            return _destinationPath;
        }

        /// <summary>
        /// Method to get an attachment part
        /// </summary>
        /// <param name="attachmentId">attachment ID</param>
        /// <param name="from">attachment part start</param>
        /// <param name="length">attachment part length in bytes</param>
        /// <returns>attachment part</returns>
        public byte[] DownloadAttachmentPart(int attachmentId, int from, int length, Guid token)
        {
            // Returns the part bytes only when the response is a ResGetAttachmentPart; any other
            // response gives null, which DownloadAttachmentContent treats as failure.
            CmdGetAttachmentPart order = new CmdGetAttachmentPart() { AttachmentId = attachmentId, From = from, Length = length, Token = new SessionToken() { Guid = token.ToString("N") } };
            var res = _client.Execute(order);
            if (res is ResGetAttachmentPart)
            {
                return ((ResGetAttachmentPart)res).Content;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same as DownloadAttachmentPart, but it takes a ready SessionToken and awaits
        /// ExecuteAsync instead of blocking.
        /// </summary>
        public async Task<byte[]> DownloadAttachmentPartAsync(int attachmentId, int from, int length, SessionToken token)
        {
            CmdGetAttachmentPart order = new CmdGetAttachmentPart() { AttachmentId = attachmentId, From = from, Length = length, Token = token };

            var res = await _client.ExecuteAsync(order, 0);

            if (res is ResGetAttachmentPart)
            {
                return ((ResGetAttachmentPart)res).Content;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Getting an image in parts
        /// </summary>
        /// <param name="_fileName">file name to be saved on ddevice</param>
        /// <param name="_attId">attachment ID</param>
        /// <param name="DocListFilePATH">directory to save image file</param>
        /// <returns>image file content</returns>
        public string DownloadImageThumbnail(string _fileName, int _attId, string DocListFilePATH, Guid _token)
        {
            string _destinationPath = Path.Combine(DocListFilePATH, _fileName);

            // The destination is created, or truncated, before the thumbnail is requested.
            BinaryWriter writer = new BinaryWriter(File.Open(_destinationPath, FileMode.Create));
            CmdGetThumbnail order = new CmdGetThumbnail();
            order.AttachmentId = _attId;
            order.Token = new SessionToken() { Guid = _token.ToString("N") };
            // Asks the server for a fixed 300 by 300 thumbnail.
            order.Height = 300;
            order.Width = 300;

            try
            {
                // Direct cast: a response of another type throws InvalidCastException, which the
                // catch turns into null, and a null response also ends in null.
                ResGetThumbnail res = (ResGetThumbnail)_client.Execute(order);
                if (res != null)
                {
                    writer.Write(res.Content);
                    writer.Flush();
                    writer.Close();
                    writer.Dispose();
                    return _destinationPath;
                }
            }
            catch (Exception ex)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Method to getting a list of attachments connected to content, activity or scheduled activity
        /// </summary>
        /// <param name="contentID">content ID (if attachment belongs to content)</param>
        /// <param name="activityID">activity ID (if attachment belongs to activity)</param>
        /// <param name="scheduledActivityID"></param>
        /// <returns></returns>
        public List<Attachment> GetAttachmentsList(int? contentID, int? activityID, int? scheduledActivityID, int? rideId, int? categoryId, int? toolId, Guid _token)
        {
            // Every filter is nullable and is copied into the command as given; the result is the
            // server's list, or null when the response is null.
            CmdGetAttachments order = new CmdGetAttachments();
            order.ContentId = contentID;
            order.ActivityId = activityID;
            order.ScheduledActivityId = scheduledActivityID;
            order.CategoryId = categoryId;
            order.RideId = rideId;
            order.Token = new SessionToken() { Guid = _token.ToString("N") };
            order.ToolId = toolId;
            ResGetAttachments res = null;
            // A response of another type makes this cast throw, and nothing in this method catches
            // it.
            res = (ResGetAttachments)_client.Execute(order);
            if (res != null)
            {
                return res.Attachments;
            }
            return null;
        }

        public List<Tool> GetRideTools(int rideId, Guid _token)
        {
            CmdGetRideSpareParts order = new CmdGetRideSpareParts();
            order.Token = new SessionToken() { Guid = _token.ToString("N") };
            order.RideId = rideId;
            ResGetRideSpareParts res = null;
            // Returns the ride's SpareParts list, or null when the response is null.
            res = (ResGetRideSpareParts)_client.Execute(order);
            if (res != null)
            {
                return res.SpareParts;
            }
            return null;
        }

        /// <summary>
        /// Get attachmentInfo by Id
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        public AttachmentInfo GetAttachmentInfo(int attachmentId, Guid _token)
        {
            CmdGetAttachmentInfo order = new CmdGetAttachmentInfo();
            order.AttachmentId = attachmentId;
            order.Token = new SessionToken() { Guid = _token.ToString("N") };
            ResGetAttachmentInfo res = null;
            res = (ResGetAttachmentInfo)_client.Execute(order);
            if (res != null)
            {
                // ID comes from the argument, not from the response; the other fields are copied
                // from the response.
                return new AttachmentInfo()
                {
                    AttachmentGuidSession = res.AttachmentGuidSession,
                    FileName = res.FileName,
                    Size = res.Size,
                    Extension = res.Extension,
                    LastModify = res.LastModify,
                    ID = attachmentId
                };

            }
            return null;
        }

        /// <summary>
        /// Gets thumbnail for attachment by Id
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        public Thumbnail GetThumbnail(int attachmentId, int Width, int Height, Guid _token)
        {
            CmdGetThumbnail order = new CmdGetThumbnail();
            order.Token = new SessionToken() { Guid = _token.ToString("N") };
            order.AttachmentId = attachmentId;
            order.Height = Height;
            order.Width = Width;
            ResGetThumbnail res = null;
            res = (ResGetThumbnail)_client.Execute(order);
            // Returns null when the response or its content is missing.
            if (res != null && res.Content != null)
            {
                return new Thumbnail() { Content = res.Content, FileName = res.FileName };
            }
            return null;
        }

        /// <summary>
        /// Upload an attachment
        /// </summary>
        /// <param name="att"></param>
        /// <returns></returns>
        public ResUploadAttachmentPart UploadAttachment(FileObj fileObj, int maxSizeAttachmentChunkUpload, Guid token, int minutes)
        {
            ResUploadAttachmentPart resp;
            // Without a file name it fails at once, before the file is opened or the server is
            // contacted.
            if (string.IsNullOrEmpty(fileObj.FileName))
            {
                resp = new ResUploadAttachmentPart();
                resp.AttachmentId = null;
                resp.Success = false;
                return resp;
            }

            string _fileName = fileObj.FileName;
            int _scheduledActivityId = fileObj.ScheduledActivityId;
            int _contentId = fileObj.ContentId;

            byte[] chunk = new byte[maxSizeAttachmentChunkUpload];
            FileStream fStream = File.OpenRead(fileObj.FilePath);
            resp = new ResUploadAttachmentPart();
            // Example: a 2500-byte file with 1000-byte chunks gives lastChunkLength 500 and parts
            // = 3.
            int lengthFile = (int)fStream.Length;
            string uploadToken;
            int retry = 0;
            int parts;
            var lastChunkLength = lengthFile % maxSizeAttachmentChunkUpload;
            if (lastChunkLength == 0)
            {
                parts = lengthFile / maxSizeAttachmentChunkUpload;
            }
            else
            {
                parts = lengthFile / maxSizeAttachmentChunkUpload + 1;
            }

            //validate if resending upload
            if (string.IsNullOrEmpty(fileObj.UploadId))
            {
                // New transfer: retry stays 0, so parts are sent from part 0 starting at the
                // beginning of the stream.
                uploadToken = GetUploadAttachmentTransferId(_fileName, _scheduledActivityId, _contentId, lengthFile, fileObj.StepId, maxSizeAttachmentChunkUpload, token);
            }
            else
            {
                uploadToken = fileObj.UploadId;
                // The first chunk is read and sent as part 0 by RetrieveExpectedPart, which
                // returns 1 if it is accepted, the part number the server reports, or -1 on any
                // other failure.
                fStream.Read(chunk, 0, maxSizeAttachmentChunkUpload);
                retry = RetrieveExpectedPart(uploadToken, chunk, token);
                if (retry == 0)
                {
                    // The server expects part 0, so a new transfer id is requested and the stream
                    // rewound, because the first chunk was already read.
                    uploadToken = GetUploadAttachmentTransferId(_fileName, _scheduledActivityId, _contentId, lengthFile, fileObj.StepId, maxSizeAttachmentChunkUpload, token);
                    fStream.Position = 0;
                }
                if (retry == -1)
                {
                    fStream.Close();
                    fStream.Dispose();
                    resp = new ResUploadAttachmentPart();
                    resp.AttachmentId = null;
                    resp.Success = false;
                    return resp;
                }
            }

            // Skips the chunks already on the server; the first chunk was read above, so for retry
            // = 3 two more reads leave the stream at the start of part 3, and retry 0 or 1 skips
            // nothing.
            for (int i = 1; i < retry; i++)
            {
                fStream.Read(chunk, 0, maxSizeAttachmentChunkUpload);
            }

            // Parts go out in order from retry up to parts - 1, reusing one buffer for every full
            // chunk.
            for (int i = retry; i < parts; i++)
            {
                if (i != parts - 1)
                {
                    fStream.Read(chunk, 0, maxSizeAttachmentChunkUpload);
                    resp = UploadAttachmentPart(i, uploadToken, chunk, token, minutes);

                }
                else
                {
                    // The final part gets an exact-size buffer so stale bytes from the shared
                    // chunk are not sent: 500 bytes in the 2500-byte example, or a full chunk when
                    // the size divides evenly.
                    int lastLength = lastChunkLength == 0 ? maxSizeAttachmentChunkUpload : lastChunkLength;
                    byte[] lastChunk = new byte[lastLength];
                    fStream.Read(lastChunk, 0, lastLength);
                    resp = UploadAttachmentPart(i, uploadToken, lastChunk, token, minutes);
                }

                // Stops at the first failed part and sends nothing further.
                if (!resp.Success)
                {
                    fStream.Close();
                    fStream.Dispose();
                    resp = new ResUploadAttachmentPart();
                    resp.AttachmentId = null;
                    resp.Success = false;
                    return resp;
                }
            }

            fStream.Close();
            fStream.Dispose();

            // Returns the last part's response; for an empty file the loop never runs and the
            // freshly built default response is returned.
            return resp;
        }

        /// <summary>
        /// RetrieveExpectedPArt
        /// </summary>
        /// <param name="uploadToken"></param>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public int RetrieveExpectedPart(string uploadToken, byte[] data, Guid token)
        {
            // Sends the given data as part 0 of the transfer; a normal response counts as part 0
            // accepted, so 1 is returned.
            CmdUploadAttachmentPart order = new CmdUploadAttachmentPart();
            order.Part = 0;
            order.TransferId = uploadToken;
            order.Data = data;
            order.Token = new SessionToken() { Guid = token.ToString("N") };
            try
            {
                ResUploadAttachmentPart resp = (ResUploadAttachmentPart)_client.Execute(order);
            }
            catch (Exception e)
            {
                // A message containing "RunUploadAttachmentPart" that splits on spaces into
                // exactly nine words has its fourth word, trailing semicolons trimmed, parsed as
                // the expected part number; every other exception returns -1.
                if (e.Message.Contains("RunUploadAttachmentPart"))
                {
                    List<string> list = e.Message.Split(' ').ToList();
                    if (list.Count == 9)
                    {
                        return Convert.ToInt32(list[3].TrimEnd(';'));
                    }
                }

                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Сохранение части вложения
        /// </summary>
        /// <param name="part">номер сохраняемой части вложения</param>
        /// <param name="uploadToken">токен сохраняемого вложения</param>
        /// <param name="data">содержимое вложения</param>
        /// <returns>ответ о сохранении части вложения</returns>
        public ResUploadAttachmentPart UploadAttachmentPart(int part, string uploadToken, byte[] data, Guid token, int minutes = 0)
        {
            // Uploads one numbered part; any response that is not a ResUploadAttachmentPart is
            // turned into a failure with a null AttachmentId.
            CmdUploadAttachmentPart order = new CmdUploadAttachmentPart();
            order.Part = part;
            order.TransferId = uploadToken;
            order.Data = data;
            // Stamps the command with the current time converted to UTC.
            order.CreationUtcDate = DateTime.Now.ToUniversalTime();
            order.Token = new SessionToken() { Guid = token.ToString("N") };

            ResBase res = _client.Execute(order);
            if (res is ResUploadAttachmentPart)
            {
                return (ResUploadAttachmentPart)res;
            }
            else
            {
                ResUploadAttachmentPart resp = new ResUploadAttachmentPart();
                resp.AttachmentId = null;
                resp.Success = false;
                return resp;
            }

        }

        /// <summary>
        /// Same as UploadAttachmentPart, but it takes a ready SessionToken and awaits ExecuteAsync.
        /// </summary>
        public async Task<ResUploadAttachmentPart> UploadAttachmentPartAsync(int part, string uploadToken, byte[] data, SessionToken token, int minutes = 0)
        {
            CmdUploadAttachmentPart order = new CmdUploadAttachmentPart();
            order.Part = part;
            order.TransferId = uploadToken;
            order.Data = data;
            order.CreationUtcDate = DateTime.Now.ToUniversalTime();
            order.Token = token;
            ResBase res = await _client.ExecuteAsync(order, 0);

            if (res is ResUploadAttachmentPart)
            {
                return (ResUploadAttachmentPart)res;
            }
            else
            {
                ResUploadAttachmentPart resp = new ResUploadAttachmentPart();
                resp.AttachmentId = null;
                resp.Success = false;
                return resp;
            }

        }

        /// <summary>
        /// getting a transfer token of attachment to upload
        /// </summary>
        /// <param name="fileName">attachment file name</param>
        /// <param name="contentId">content ID to attach file to</param>
        /// <param name="fileSize">attachment file size</param>
        /// <returns></returns>
        public string GetUploadAttachmentTransferId(string fileName, int scheduledActivityId, int contentId, int fileSize, int? stepId, int maxSizeAttachmentChunkUpload, Guid token)
        {

            // TotalParts uses the same ceiling division as UploadAttachment, so the server expects
            // exactly the number of parts that will be sent: 2500 bytes at 1000 per chunk gives 3.
            CmdUploadAttachment order = new CmdUploadAttachment();
            //Считаем количество частей, на которое нужно разбить файл
            if (fileSize % maxSizeAttachmentChunkUpload == 0)
            {
                order.TotalParts = fileSize / maxSizeAttachmentChunkUpload;
            }
            else
            {
                order.TotalParts = fileSize / maxSizeAttachmentChunkUpload + 1;
            }
            order.FileName = fileName;
            order.ScheduledActivityId = scheduledActivityId;
            order.ContentId = contentId;
            order.Token = new SessionToken() { Guid = token.ToString("N") };
            order.ScheduledActivityStepId = stepId;
            var res = _client.Execute(order);
            if (res is ResUploadAttachment)
            {
                // The transfer id names this upload in every later UploadAttachmentPart call; a
                // response of another type gives null.
                return ((ResUploadAttachment)res).TransferId;
            }
            else
            {
                return null;
            }
        }


    }

}
