// Stand-in for the park server (DeviceService.asmx): attachments and their files:
// metadata sync, chunked upload/download, PNG thumbnails, PDF reports, support files.
using rides.protocol;
using rides.protocol.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Codes = rides.protocol.ProtocolException.ErrorCodes;

namespace Briteria.DeviceService
{
    /// <summary>A stored file (blob); the seed's are a small image and a small PDF made for the purpose (Name says which).</summary>
    public class FileData
    {
        public int FileDataId { get; set; }
        public string Name { get; set; }
        public byte[] Data { get; set; }
    }

    public partial class ParkData
    {
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
        public List<FileData> Files { get; set; } = new List<FileData>();
    }

    public partial class Park
    {
        const int DocumentContentId = 1;

        class Upload
        {
            public int Id;
            public Guid Token;
            public int LocalAttachmentId;
            public string FileName;
            public MemoryStream Bytes = new MemoryStream();
        }

        readonly List<Upload> _uploads = new List<Upload>();
        readonly Dictionary<(Guid, int), Attachment> _uploaded = new Dictionary<(Guid, int), Attachment>();
        readonly Dictionary<Guid, Upload> _supportUploads = new Dictionary<Guid, Upload>();

        /// <summary>Support files received, by container file name (zip of the device's DB or logs).</summary>
        public Dictionary<string, byte[]> SupportFiles { get; } = new Dictionary<string, byte[]>();

        /// <summary>The bytes of a stored file; null when it is missing.</summary>
        public byte[] Blob(int fileDataId)
        {
            lock (this)
                return Data.Files.FirstOrDefault(f => f.FileDataId == fileDataId)?.Data;
        }

        int Store(byte[] bytes, string name)
        {
            var file = new FileData { FileDataId = Next(Data.Files.Select(f => f.FileDataId)), Name = name, Data = bytes };
            Data.Files.Add(file);
            return file.FileDataId;
        }

        /// <summary>Attachments of an activity follow its visibility; the others (rides, tools, documents) are for everyone.</summary>
        bool Sees(int userId, Attachment a)
        {
            return a.ScheduledActivityId == null || Data.Activities.Any(x => x.ScheduledActivityId == a.ScheduledActivityId && Sees(userId, x));
        }

        Attachment Meta(Attachment a)
        {
            var copy = Copy(a);
            var blob = Blob(a.FileDataId);
            copy.MissingOnFs = blob == null;
            copy.Size = blob?.Length ?? a.Size;
            return copy;
        }

        void RegisterFiles()
        {
            On<CmdUpdateAttachments>((c, s) =>
            {
                var r = new ResUpdateAttachments();
                r.Attachments = Page(c, r, Data.Attachments, a => Sees(s.User.UserId, a), a => a.UploadDate, a => a.AttachmentId).Select(Meta).ToList();
                return r;
            });
            On<CmdGetAccessibleAttachments>((c, s) => new ResGetAccessibleAttachments
            {
                VisibleAttachmentIds = Data.Attachments.Where(a => Sees(c.UserId, a)).Select(a => a.AttachmentId).ToList()
            });
            On<CmdGetAttachmentsByIds>((c, s) =>
            {
                var found = (c.AttachmentIds ?? new List<int>()).Select(id => Data.Attachments.FirstOrDefault(a => a.AttachmentId == id)).ToList();
                return found.Contains(null) ? Error(Codes.missingAttachment) : new ResGetAttachmentsByIds { Attachments = found.Select(Meta).ToList() };
            });
            On<CmdStartAttDownload>((c, s) => new ResStartAttDownload
            {
                FileExistList = (c.AttachmentIds ?? new List<int>()).Where(id => Data.Attachments.Any(a => a.AttachmentId == id && Blob(a.FileDataId) != null)).ToList()
            });
            On<CmdDownloadAttChunk>(DownloadChunk);
            On<CmdDownloadThumbnail>(Thumbnail);
            On<CmdStartAttUpload>(StartUpload);
            On<CmdUploadAttChunck>((c, s) =>
            {
                var up = _uploads.FirstOrDefault(u => u.Id == c.PendingAttachmentId);
                if (up == null)
                    return Error(Codes.missingPendingAttachment);
                up.Bytes.Write(c.Data ?? new byte[0]);
                return new ResUploadAttChunck();
            });
            On<CmdCompleteAttUpload>(CompleteUpload);
            On<CmdGenerateReports>((c, s) =>
            {
                var ids = c.ScheduledActivityIdsToGenerateReports ?? new List<int>();
                var acts = Data.Activities.Where(a => ids.Contains(a.ScheduledActivityId)).ToList();
                foreach (var a in acts)
                {
                    var pdf = Report(a);
                    var name = "Report_" + a.ScheduledActivityId + ".pdf";
                    Data.Attachments.Add(new Attachment
                    {
                        AttachmentId = Next(Data.Attachments.Select(x => x.AttachmentId)),
                        FileDataId = Store(pdf, name),
                        FileName = name,
                        ContentId = DocumentContentId,
                        ScheduledActivityId = a.ScheduledActivityId,
                        UploadDate = Tick(),
                        Size = pdf.Length
                    });
                }
                return new ResGenerateReports { IsDone = acts.Count == ids.Distinct().Count() };
            });
            On<CmdStartSupportUpload>((c, s) =>
            {
                if (!_supportUploads.TryGetValue(c.LocalToken, out var up))
                    _supportUploads[c.LocalToken] = up = new Upload { Token = c.LocalToken, FileName = c.FileName };
                return new ResStartSupportUpload { UploadedSize = up.Bytes.Length };
            });
            On<CmdUploadSupportChunk>((c, s) =>
            {
                if (!_supportUploads.TryGetValue(c.FileToken, out var up))
                    return Error(Codes.uploadSessionExpired);
                up.Bytes.Write(c.Data ?? new byte[0]);
                return new ResUploadSupportChunk();
            });
            On<CmdCompleteSupportUpload>(CompleteSupportUpload);
        }

        /// <summary>An attachment and its file's bytes, or the error that says which is missing.</summary>
        ResException AttachmentFile(int attachmentId, out Attachment a, out byte[] blob)
        {
            blob = null;
            a = Data.Attachments.FirstOrDefault(x => x.AttachmentId == attachmentId);
            if (a == null)
                return Error(Codes.missingAttachment);
            blob = Blob(a.FileDataId);
            return blob == null ? Error(Codes.missingAttachmentFile) : null;
        }

        ResBase DownloadChunk(CmdDownloadAttChunk c, Session s)
        {
            var error = AttachmentFile(c.AttachmentId, out _, out var blob);
            if (error != null)
                return error;
            if (c.Offset < 0 || c.Length <= 0 || c.Offset >= blob.Length)
                return Error(Codes.invalidInput);
            return new ResDownloadAttChunk { Data = blob.Skip(c.Offset).Take(c.Length).ToArray() };
        }

        ResBase StartUpload(CmdStartAttUpload c, Session s)
        {
            if (c.LocalToken != Guid.Empty && _uploaded.TryGetValue((c.LocalToken, c.LocalAttachmentId), out var done))
                return new ResStartAttUpload { AttachmentId = done.AttachmentId, FileDataId = done.FileDataId };
            var up = c.LocalToken == Guid.Empty ? null : _uploads.FirstOrDefault(u => u.Token == c.LocalToken && u.LocalAttachmentId == c.LocalAttachmentId);
            if (up == null)
                _uploads.Add(up = new Upload { Id = Next(_uploads.Select(u => u.Id).Concat(Data.Attachments.Select(x => x.AttachmentId))), Token = c.LocalToken, LocalAttachmentId = c.LocalAttachmentId });
            return new ResStartAttUpload { PendingAttachmentId = up.Id, UploadedSize = up.Bytes.Length };
        }

        ResBase CompleteUpload(CmdCompleteAttUpload c, Session s)
        {
            var up = _uploads.FirstOrDefault(u => u.Id == c.PendingAttachmentId);
            if (up == null)
                return Error(Codes.missingPendingAttachment);
            var bytes = up.Bytes.ToArray();
            if (!string.IsNullOrEmpty(c.FileChecksum) && !string.Equals(c.FileChecksum, Md5(bytes), StringComparison.OrdinalIgnoreCase))
                return Error(Codes.uploadChecksumFail);
            var act = Data.Activities.FirstOrDefault(x => x.ScheduledActivityId == c.ScheduledActivityId);
            if (c.ScheduledActivityId != 0 && act == null)
                return Error(Codes.missingSchedAct);
            int? Link(int id) => id == 0 ? null : id;
            var att = new Attachment
            {
                AttachmentId = Next(Data.Attachments.Select(x => x.AttachmentId)),
                FileDataId = Store(bytes, c.Filename),
                LocalToken = up.Token == Guid.Empty ? null : up.Token,
                LocalAttachmentId = up.LocalAttachmentId,
                FileName = c.Filename,
                ContentId = c.ContentId,
                Size = bytes.Length,
                ScheduledActivityId = Link(c.ScheduledActivityId),
                ActivityId = Link(c.ActivityId),
                RideId = Link(c.RideId),
                CategoryId = Link(c.CategoryId),
                ScheduledActivityStepId = c.StepId,
                StepName = c.StepName,
                StepIndex = c.StepIndex,
                FieldName = c.FieldName,
                UploadDate = Tick()
            };
            Data.Attachments.Add(att);
            _uploads.Remove(up);
            if (up.Token != Guid.Empty)
                _uploaded[(up.Token, up.LocalAttachmentId)] = att;
            var field = act?.ActivityDataList.FirstOrDefault(d => d.StepName == c.StepName && d.StepIndex == c.StepIndex && d.FieldName == c.FieldName);
            if (field != null && !string.IsNullOrEmpty(c.StepName) && !string.IsNullOrEmpty(c.FieldName))
            {
                field.AttachmentId = att.AttachmentId;
                act.LastModify = att.UploadDate;
            }
            return new ResCompleteAttUpload { AttachmentId = att.AttachmentId, FileDataId = att.FileDataId };
        }

        ResBase CompleteSupportUpload(CmdCompleteSupportUpload c, Session s)
        {
            if (!_supportUploads.TryGetValue(c.FileToken, out var up))
                return Error(Codes.uploadSessionExpired);
            var bytes = up.Bytes.ToArray();
            if (!string.Equals(c.FileHash, Md5(bytes), StringComparison.OrdinalIgnoreCase))
                return Error(Codes.uploadChecksumFail);
            _supportUploads.Remove(c.FileToken);
            if (!c.Compress)
            {
                SupportFiles[c.ContainerFilename] = bytes;
                return new ResCompleteSupportUpload();
            }
            var zip = new MemoryStream();
            if (SupportFiles.TryGetValue(c.ContainerFilename, out var old))
                zip.Write(old);
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Update, true))
            using (var entry = archive.CreateEntry(Path.GetFileName(up.FileName)).Open())
                entry.Write(bytes);
            SupportFiles[c.ContainerFilename] = zip.ToArray();
            return new ResCompleteSupportUpload();
        }

        static string Md5(byte[] bytes)
        {
            return BitConverter.ToString(MD5.HashData(bytes)).Replace("-", "");
        }

        /// <summary>A one-page PDF of the activity: header, step states, recorded data.</summary>
        byte[] Report(ScheduledActivity a)
        {
            var lines = new List<string> { "Report " + a.ScheduledActivityName, "State: " + a.State + "  Executed: " + a.StateLastModify.ToString("u") };
            lines.AddRange(a.ActivitySteps.Select(st => st.Index + ". " + st.ShortDescr + ": "
                + string.Join(", ", a.ActivityPartecipationSteps.Where(p => p.ActivityStepId == st.ActivityStepId).Select(p => p.State + (string.IsNullOrEmpty(p.Note) ? "" : " (" + p.Note + ")")))));
            lines.AddRange(a.ActivityDataList.Select(d => d.StepName + "/" + d.FieldName + " = " + (d.ValueString ?? d.ValueInt32?.ToString() ?? d.ValueFloat?.ToString() ?? d.ValueBool?.ToString())));
            return Pdf(lines);
        }

        static byte[] Pdf(IEnumerable<string> lines)
        {
            var text = "BT /F1 11 Tf 50 800 Td 14 TL " + string.Concat(lines.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '")) + " ET";
            var objs = new[]
            {
                "<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>", "<</Length " + text.Length + ">>\nstream\n" + text + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objs.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 6\n0000000000 65535 f \n").Append(string.Concat(offsets.Select(o => o.ToString("D10") + " 00000 n \n")));
            pdf.Append("trailer\n<</Size 6/Root 1 0 R>>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        ResBase Thumbnail(CmdDownloadThumbnail c, Session s)
        {
            var error = AttachmentFile(c.AttachmentId, out var a, out var blob);
            if (error != null)
                return error;
            var png = Png.Thumbnail(blob, c.Width, c.Height);
            return png == null ? Error(Codes.invalidInput) : new ResDownloadThumbnail { Filename = Path.GetFileNameWithoutExtension(a.FileName) + "_thumb.png", Data = png };
        }
    }

    /// <summary>PNG (8-bit grey/RGB/RGBA, not interlaced) decoded, scaled to fit a box and re-encoded as RGBA.</summary>
    static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static byte[] Thumbnail(byte[] file, int maxW, int maxH)
        {
            if (file.Length < 33 || !file.Take(8).SequenceEqual(Signature))
                return null;
            int w = Int(file, 16), h = Int(file, 20), depth = file[24], type = file[25];
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 6 ? 4 : 0;
            if (depth != 8 || channels == 0 || file[28] != 0)
                return null;
            double scale = Math.Min(1, Math.Min(maxW > 0 ? (double)maxW / w : 1, maxH > 0 ? (double)maxH / h : 1));
            if (scale == 1)
                return file;
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= file.Length; p += Int(file, p) + 12)
                if (Encoding.ASCII.GetString(file, p + 4, 4) == "IDAT")
                    idat.Write(file, p + 8, Int(file, p));
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                z.CopyTo(raw);
            var px = Unfilter(raw.ToArray(), w, h, channels);
            int tw = Math.Max(1, (int)(w * scale)), th = Math.Max(1, (int)(h * scale));
            var rows = new MemoryStream();
            for (int y = 0; y < th; y++)
            {
                rows.WriteByte(0);
                for (int x = 0; x < tw; x++)
                {
                    int i = ((y * h / th) * w + x * w / tw) * channels;
                    byte r = px[i], g = px[i + (channels >= 3 ? 1 : 0)], b = px[i + (channels >= 3 ? 2 : 0)];
                    rows.Write(new[] { r, g, b, channels == 4 ? px[i + 3] : (byte)255 });
                }
            }
            var z2 = new MemoryStream();
            using (var zs = new ZLibStream(z2, CompressionLevel.Optimal, true))
                rows.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(Signature);
            Chunk(png, "IHDR", Be(tw).Concat(Be(th)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", z2.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] Unfilter(byte[] raw, int w, int h, int bpp)
        {
            int stride = w * bpp;
            var px = new byte[stride * h];
            for (int y = 0; y < h; y++)
            {
                int f = raw[y * (stride + 1)], src = y * (stride + 1) + 1, row = y * stride;
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= bpp ? px[row + x - bpp] : 0, b = y > 0 ? px[row - stride + x] : 0, c = x >= bpp && y > 0 ? px[row - stride + x - bpp] : 0;
                    int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                    int pred = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    px[row + x] = (byte)(raw[src + x] + pred);
                }
            }
            return px;
        }

        static int Int(byte[] b, int p)
        {
            return b[p] << 24 | b[p + 1] << 16 | b[p + 2] << 8 | b[p + 3];
        }

        static byte[] Be(int v)
        {
            return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(Be(data.Length));
            s.Write(body);
            s.Write(Be((int)Crc(body)));
        }

        static uint Crc(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var d in data)
            {
                crc ^= d;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
