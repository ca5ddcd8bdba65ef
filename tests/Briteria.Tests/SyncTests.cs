using Briteria.DeviceService;
using Briteria.WebServiceBKGround;
using rides.protocol;
using rides.protocol.Commands;
using rides.protocol.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>The sync commands of the park server stand-in, through the client's DeviceServiceClient.</summary>
    public class SyncTests : IDisposable
    {
        readonly DeviceServer _server = DeviceServer.Start(0);
        readonly DeviceServiceClient _client = new DeviceServiceClient();
        Guid _token;

        public SyncTests()
        {
            _client.SetUrl(_server.Url);
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
        }

        async Task<T> Run<T>(CmdBase cmd, string user = "mrossi", string password = "rossi2024") where T : ResBase
        {
            if (_token == Guid.Empty)
                _token = ((ResLogin)await _client.ExecuteAsync(new CmdLogin { Username = user, Password = password, DeviceId = "TAB-WORKSHOP-01", ClientVersion = "9.0", UtcNow = DateTime.UtcNow, CloseOtherActiveSession = true }, 30)).TokenGuid;
            cmd.TokenGuid = _token;
            var res = await _client.ExecuteAsync(cmd, 30);
            Assert.IsType<T>(res);
            return (T)res;
        }

        [Fact]
        public async Task Update_PagesAfterTheCursor_UntilNotToBeContinued()
        {
            var first = await Run<ResUpdatePendingActivities>(new CmdUpdatePendingActivities { MaxItems = 1 });
            Assert.True(first.ToBeContinued);
            var last = first.Activities.Single();
            var next = await Run<ResUpdatePendingActivities>(new CmdUpdatePendingActivities { MaxItems = 1, MaxLocalLastModify = last.LastModify, MaxIdOfMaxLastModify = last.ScheduledActivityId });

            Assert.False(next.ToBeContinued);
            // activity 4 belongs to another team, 3 is finished (history)
            Assert.Equal(new[] { 1, 2 }, first.Activities.Concat(next.Activities).Select(a => a.ScheduledActivityId));
            Assert.Equal(3, (await Run<ResUpdateHistoryActivities>(new CmdUpdateHistoryActivities())).Activities.Single().ScheduledActivityId);
        }

        [Fact]
        public async Task Update_ReportsDeletedAndNoLongerVisibleRows()
        {
            var park = _server.Park;
            park.Remove(park.Data.Categories, c => c.CategoryId, 3);
            park.Data.Groups.Single(g => g.GroupId == 1).User.RemoveAll(u => u.UserId == 2);
            park.Data.Activities.Single(a => a.ScheduledActivityId == 2).LastModify = park.Tick();
            var cursor = new DateTime(2024, 3, 4, 0, 0, 0, DateTimeKind.Utc);

            var categories = await Run<ResUpdateCategories>(new CmdUpdateCategories { MaxLocalLastModify = cursor, IncludeDeleted = true });
            var activities = await Run<ResUpdatePendingActivities>(new CmdUpdatePendingActivities { MaxLocalLastModify = cursor, IncludeUnauthorized = true });

            Assert.Equal(new[] { 3 }, categories.Deleted);
            Assert.Equal(new[] { 2 }, activities.Unauthorized);
            Assert.Equal(new[] { 2, 4 }, (await Run<ResGetUnhautorizedActivities>(new CmdGetUnhautorizedPendingActivities { AutorizedActivityIds = new List<int> { 1, 2, 4 } })).UnhautorizedActivityIds);
        }

        [Fact]
        public async Task CommitOfANewActivity_MapsNegativeIds_OnceEvenIfResent()
        {
            var token = Guid.NewGuid();
            var cmd = new CmdCommitActivity
            {
                ScheduledActivityId = -3011200,
                State = ActivityState.Running,
                StateLastModify = DateTime.UtcNow,
                ActivityCreated = new ActivityCreated { LocalToken = token, RideId = 1, ActivityShortDescr = "Squeaking wheel", ActivitySteps = new List<ActivityStep> { new ActivityStep { ActivityStepId = -3011201, ShortDescr = "Check" } } },
                ActivityPartecipation = new ActivityPartecipation { ActivityPartecipationId = -3011202, Note = "found a loose bolt" },
                ActivityPartecipationSteps = { new ActivityPartecipationStep { ActivityStepId = -3011201, State = StepCheckState.Pass, CheckedUtcDate = DateTime.UtcNow } }
            };

            var map = (await Run<ResCommitActivity>(cmd)).IdMap;
            var again = (await Run<ResCommitActivity>(cmd)).IdMap;

            Assert.Equal(-3011200, map.ScheduledActivityIds.ClientId);
            Assert.Equal(5, map.ScheduledActivityIds.ServerId);
            Assert.Equal(5, again.ScheduledActivityIds.ServerId);
            var step = map.ActivityStepIds.Single(m => m.ClientId == -3011201);
            Assert.True(step.ServerId > 0);
            Assert.Equal(-3011202, map.ActivityPartecipationIds.ClientId);
            var created = _server.Park.Data.Activities.Single(a => a.LocalToken == token);
            Assert.Equal(StepCheckState.Pass, created.ActivityPartecipationSteps.Single(s => s.ActivityStepId == step.ServerId).State);
        }

        [Fact]
        public async Task CommitOfAnOldVersion_IsOutOfDate_AndChangesNothing()
        {
            var res = await Run<ResCommitActivity>(new CmdCommitActivity { ScheduledActivityId = 2, Version = 1, State = ActivityState.Finished, StateLastModify = DateTime.UtcNow });

            Assert.True(res.OutOfDate);
            Assert.Equal(2, res.IdMap.ScheduledActivityIds.ServerId);
            Assert.Equal(ActivityState.Running, _server.Park.Data.Activities.Single(a => a.ScheduledActivityId == 2).State);
        }

        [Fact]
        public async Task Upload_InChunks_ArrivesWhole_AndARestartIsAnsweredWithTheAttachment()
        {
            var bytes = Enumerable.Range(0, 250000).Select(i => (byte)(i * 7)).ToArray();
            var token = Guid.NewGuid();
            var start = await Run<ResStartAttUpload>(new CmdStartAttUpload { LocalAttachmentId = 9, LocalToken = token });
            foreach (var chunk in bytes.Chunk(102400))
                await Run<ResUploadAttChunck>(new CmdUploadAttChunck { PendingAttachmentId = start.PendingAttachmentId.Value, Data = chunk });
            var done = await Run<ResCompleteAttUpload>(new CmdCompleteAttUpload { PendingAttachmentId = start.PendingAttachmentId.Value, ScheduledActivityId = 1, ContentId = 1, Filename = "log.bin" });

            Assert.Equal(bytes, _server.Park.Blob(done.FileDataId));
            var restart = await Run<ResStartAttUpload>(new CmdStartAttUpload { LocalAttachmentId = 9, LocalToken = token });
            Assert.Equal(done.AttachmentId, restart.AttachmentId);
            Assert.Equal(15, (int)(await _client.ExecuteAsync(new CmdUploadAttChunck { TokenGuid = _token, PendingAttachmentId = 999 }, 30) as ResException)._dwec);
        }

        [Fact]
        public async Task Download_GivesChunksOfTheFile_AndAThumbnailThatFits()
        {
            var seedPng = _server.Park.Blob(1);
            var chunk = await Run<ResDownloadAttChunk>(new CmdDownloadAttChunk { AttachmentId = 1, Offset = 1000, Length = 102400 });
            var thumb = await Run<ResDownloadThumbnail>(new CmdDownloadThumbnail { AttachmentId = 1, Width = 300, Height = 300 });

            Assert.Equal(seedPng.Skip(1000), chunk.Data);
            Assert.Equal(300, thumb.Data[16] << 24 | thumb.Data[17] << 16 | thumb.Data[18] << 8 | thumb.Data[19]);
            Assert.Equal(225, thumb.Data[20] << 24 | thumb.Data[21] << 16 | thumb.Data[22] << 8 | thumb.Data[23]);
            var pdfThumb = await _client.ExecuteAsync(new CmdDownloadThumbnail { TokenGuid = _token, AttachmentId = 2, Width = 300, Height = 300 }, 30);
            Assert.Equal(ProtocolException.ErrorCodes.invalidInput, ((ResException)pdfThumb)._dwec);
        }

        [Fact]
        public async Task SupportFiles_AreCheckedByMd5_AndLogsGoIntoOneZip()
        {
            var container = "Park_20240301_100000_u2_LOGS.zip";
            foreach (var name in new[] { "0peraApp-1.log", "0peraApp-2.log" })
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes("log of " + name);
                var token = Guid.NewGuid();
                await Run<ResStartSupportUpload>(new CmdStartSupportUpload { FileName = name, LocalToken = token });
                await Run<ResUploadSupportChunk>(new CmdUploadSupportChunk { FileToken = token, Data = bytes });
                await Run<ResCompleteSupportUpload>(new CmdCompleteSupportUpload { FileToken = token, ContainerFilename = container, Compress = true, FileHash = Convert.ToHexString(MD5.HashData(bytes)) });
            }

            using (var zip = new ZipArchive(new MemoryStream(_server.Park.SupportFiles[container])))
                Assert.Equal(new[] { "0peraApp-1.log", "0peraApp-2.log" }, zip.Entries.Select(e => e.Name));
        }
    }
}
