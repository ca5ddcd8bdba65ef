using Briteria.BusinessLogic;
using Briteria.Common;
using Briteria.DeviceService;
using Briteria.Storage;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UserInterface;
using Briteria.UserInterface.Sync;
using Briteria.UserInterface.Utils;
using Android.Views;
using Android.Widget;
using rides.protocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Device = Android.Device;

namespace Briteria.Tests
{
    /// <summary>The sync job (SyncEngine) against the park server stand-in: a device past login with an empty user database.</summary>
    [Collection("Device")]
    public class SyncTests : IDisposable
    {
        const int UserId = 2;
        readonly AppDevice _device = new AppDevice();

        // Past the licence check: the helper signs in, runs the first sync as Login does and opens MainMenu (which syncs too).
        public SyncTests()
        {
            _device.SignInBehindLicenceCheck();
            Idle();
        }

        public void Dispose() => _device.Dispose();

        static SyncEngine Engine => AppServices.Sync;

        static void Idle() => Assert.True(SpinWait.SpinUntil(() => !Engine.IsDbSyncRunning && !Engine.IsFileTransferRunning, 60000));

        DeviceServer Server => _device.Server;

        SQLite.SQLiteConnection Db => App.Storage.NewDbConnection(UserId);

        static async Task Sync(DbSyncOptions options = DbSyncOptions.All)
        {
            var start = DateTime.Now;
            await Engine.StartAwaitableDbSync(options, 10);
            Assert.True(Engine.LastDbSyncInfo.SuccessEndTime >= start, Engine.LastDbSyncInfo.ErrorCode + " " + Engine.LastDbSyncInfo.ApiErrorCode);
        }

        ScheduledActivity OnServer(int id) => Server.Park.Data.Activities.Single(a => a.ScheduledActivityId == id);

        [Fact]
        public async Task FirstSync_FillsTheUserDatabase_ThenCommitsAStepStateChangedLocally()
        {
            using (var db = Db)
            {
                // activity 4 belongs to another team, attachment 3 to that activity (4 and 5: ride and category documents)
                Assert.Equal(new[] { 1, 2, 3, 5 }, db.Table<DB_ScheduledActivity>().OrderBy(a => a.ScheduledActivityId).Select(a => a.ScheduledActivityId));
                Assert.Equal(3, db.Table<DB_Category>().Count());
                Assert.Equal(new[] { 1, 2, 4, 5, 6 }, db.Table<DB_Attachment>().OrderBy(a => a.AttachmentId).Select(a => a.AttachmentId));
                Assert.Equal(3, db.Table<DB_ActivityStep>().Count(s => s.ScheduledActivityId == 1));
            }

            using (var db = Db)
            {
                // as ActivityExecute does
                var repo = new ActivityDbRepo(db);
                var step = repo.GetScheduledActivity(1, null).Steps.Single(s => s.StepId == 102);
                var state = repo.InsertStepStateFromApp(step, UserId);
                state.State = StepCheckState.Pass;
                state.Note = "fins ok";
                repo.UpdateStepStateFromApp(state);
            }
            await new ActivityDbRepoAsync(App.Storage.NewAsyncDbConnection(UserId)).MarkScheduledActivityToBeCommitted(1);
            await Sync();

            var onServer = OnServer(1).ActivityPartecipationSteps.Single(s => s.ActivityStepId == 102 && s.UserId == UserId);
            Assert.Equal(StepCheckState.Pass, onServer.State);
            Assert.Equal("fins ok", onServer.Note);
            using (var db = Db)
                Assert.Empty(db.Table<DB_ScheduledActivity>().Where(a => a.Dirty));
        }

        [Fact]
        public async Task FileTransfer_UploadsALocalFileInChunks_AndDownloadsTheParksFilesWithThumbnails()
        {
            var bytes = Enumerable.Range(0, 250000).Select(i => (byte)(i % 251)).ToArray();
            var path = Path.Combine(App.Global.TempDataPath, "noise.bin");
            File.WriteAllBytes(path, bytes);
            await new AttachmentDbRepoAsync(App.Storage.NewAsyncDbConnection(UserId)).InsertAttachmentsFromApp(new List<DB_Attachment>
            {
                new DB_Attachment { FileName = "noise.bin", FullFilePath = path, FileSize = bytes.Length, ContentId = 1, ScheduledActivityId = 1, ToUpload = true, FileLocalAvailable = true }
            });

            await Engine.StartAwaitableFileTransfer();

            var uploaded = Server.Park.Data.Attachments.Single(a => a.FileName == "noise.bin");
            Assert.Equal(bytes, Server.Park.Blob(uploaded.FileDataId));
            using (var db = Db)
            {
                Assert.Equal(uploaded.AttachmentId, db.Table<DB_Attachment>().Single(a => a.FileName == "noise.bin").AttachmentId);
                var image = db.Table<DB_Attachment>().Single(a => a.AttachmentId == 1);
                var manual = db.Table<DB_Attachment>().Single(a => a.AttachmentId == 2);
                var activityImage = db.Table<DB_Attachment>().Single(a => a.AttachmentId == 6); // came in the sync that brought its activity
                Assert.True(image.FileLocalAvailable && manual.FileLocalAvailable && activityImage.FileLocalAvailable);
                Assert.True(File.Exists(image.ThumbFilePath) && File.Exists(manual.FullFilePath));
            }
        }

        [Fact]
        public async Task FileTransfer_ResumesADownloadThatStoppedBeforeItWasSaved_WithoutDoublingItsBytes()
        {
            await Engine.StartAwaitableFileTransfer(); // the one the sign-in started
            // the category image came whole into its temp file, then the app stopped before saving it; it is asked again
            var temp = Path.Combine(App.Global.TempDataPath, "coaster-map.png");
            File.WriteAllBytes(temp, Server.Park.Blob(3));
            var repo = new AttachmentDbRepoAsync(App.Storage.NewAsyncDbConnection(UserId));
            await repo.MarkAttachmentDownloadStarted(3, temp);
            await repo.MarkAttachmentsToDownload(new List<int> { 5 });

            await Engine.StartAwaitableFileTransfer();

            var image = CryptoHelper.DecryptAttachment(await repo.FindByAttachmentId(5));
            Assert.Equal(Server.Park.Blob(3), File.ReadAllBytes(image.DestinationFile));
        }

        [Fact]
        public async Task FileTransfer_AFileTheServerNoLongerServesWhole_IsPostponed_NotTriedAgainForever()
        {
            await Engine.StartAwaitableFileTransfer();
            using (var db = Db)
            {
                // the manual to download again, its row saying it is larger than the server's file: the last chunk is refused
                File.Delete(db.Table<DB_Attachment>().Single(a => a.AttachmentId == 2).FullFilePath);
                db.Execute("UPDATE Attachment SET FileLocalAvailable = 0, ToDownload = 1, FullFilePath = NULL, FileSize = 300000 WHERE AttachmentId = 2");
            }

            Assert.True(Engine.StartAwaitableFileTransfer().Wait(30000));

            Assert.Contains(AppDevice.Text("SyncFile_MessageUpdatingPostponed"), Engine.LastFileTransferInfo.Warnings);
        }

        [Fact]
        public async Task FileTransfer_WhenTheServerGoesAway_KeepsThePendingDownloadsToDownload()
        {
            await Engine.StartAwaitableFileTransfer();
            var path = Path.Combine(App.Global.TempDataPath, "note.txt");
            File.WriteAllText(path, "fins ok");
            await new AttachmentDbRepoAsync(App.Storage.NewAsyncDbConnection(UserId)).InsertAttachmentsFromApp(new List<DB_Attachment>
            {
                new DB_Attachment { FileName = "note.txt", FullFilePath = path, FileSize = 7, ContentId = 1, ScheduledActivityId = 1, ToUpload = true, FileLocalAvailable = true }
            });
            using (var db = Db)
            {
                File.Delete(db.Table<DB_Attachment>().Single(a => a.AttachmentId == 2).FullFilePath);
                db.Execute("UPDATE Attachment SET FileLocalAvailable = 0, ToDownload = 1, FullFilePath = NULL WHERE AttachmentId = 2");
            }
            _device.StopServer();

            await Engine.StartAwaitableFileTransfer();

            using (var db = Db)
                Assert.True(db.Table<DB_Attachment>().Single(a => a.AttachmentId == 2).FileRemoteAvailable); // not marked missing on the server
        }

        [Fact]
        public async Task SessionExpiredMidSync_SignsInAgainAndFinishes()
        {
            var expired = AppSettings.SessionToken;
            Server.Park.ExpireSessions();

            await Sync();

            Assert.NotEqual(expired, AppSettings.SessionToken);
        }

        [Fact]
        public async Task Commit_OfAnActivityCreatedOffline_TakesTheServerIds()
        {
            var repo = new ActivityDbRepoAsync(App.Storage.NewAsyncDbConnection(UserId));
            var local = await repo.InsertScheduledActivityFromApp(new CreateNewActivityParameter
            {
                UserId = UserId, Description = "Squeaking wheel", CategoryRide = new CategoryNode { RideId = 1 }, PriorityId = 1, TypeId = 1, ActivityState = ActivityState.Running
            });
            Assert.True(local.ScheduledActivityId < 0);

            await Sync();

            var created = Server.Park.Data.Activities.Single(a => a.ScheduledActivityName == "Squeaking wheel");
            using (var db = Db)
            {
                var row = db.Table<DB_ScheduledActivity>().Single(a => a.ScheduledActivityName == "Squeaking wheel");
                Assert.Equal(created.ScheduledActivityId, row.ScheduledActivityId);
                Assert.False(row.Dirty);
                Assert.Equal(created.ActivitySteps.Single().ActivityStepId, db.Table<DB_ActivityStep>().Single(s => s.ScheduledActivityId == row.ScheduledActivityId).StepId);
            }
        }

        [Fact]
        public async Task Update_RemovesDeletedAndNoLongerVisibleRows()
        {
            var park = Server.Park;
            park.Remove(park.Data.Categories, c => c.CategoryId, 3);
            park.Data.Groups.Single(g => g.GroupId == 1).User.RemoveAll(u => u.UserId == UserId);
            OnServer(2).LastModify = park.Tick();

            await Sync();

            using (var db = Db)
            {
                Assert.DoesNotContain(3, db.Table<DB_Category>().Select(c => c.CategoryId));
                Assert.Empty(db.Table<DB_ScheduledActivity_User_Permission>().Where(p => p.ScheduledActivityId == 2));
            }
            var pending = await RepoManager.ScheduledActivityRepository.GetActivityPendingList(DateTime.MinValue, DateTime.MaxValue, true, true, true, null, null, null, null, null, null, null);
            Assert.Equal(new[] { 1, 5 }, pending.Activities.Select(a => a.ScheduledActivityId).OrderBy(id => id));
        }

        [Fact]
        public void MainMenuSyncButton_OpensTheStatusDialog_AndTheSyncItStartsCompletes()
        {
            Server.Park.Data.Categories.Add(new Category { CategoryId = 9, Description = "Kiddie rides", LastModify = Server.Park.Tick() });
            var start = DateTime.Now;

            Device.Click("imgSyncMainMenu");
            Assert.Equal(AppDevice.Text("SyncStatus_title"), Device.Find<TextView>("txtTitle").Text);
            Idle();
            Device.WaitIdle();

            Assert.True(Engine.LastDbSyncInfo.SuccessEndTime >= start);
            Assert.Equal(GuiHelper.FormatDate(Engine.LastDbSyncInfo.EndTime), Device.Find<TextView>("txtDbLastOpe").Text);
            Assert.Equal(ViewStates.Gone, Device.Find("txtDbError").Visibility);
            using (var db = Db)
                Assert.Contains(9, db.Table<DB_Category>().Select(c => c.CategoryId));
        }

        [Fact]
        public void SendLog_FromTheInfoMenu_UploadsTheDatabaseAndLogsToTheServer()
        {
            Device.Click("imgRemorBrand");
            Device.PressDialogButton(AppDevice.Text("PopupMenu_send_log"));
            Device.Click("sync_support_operation_button_ok");
            Assert.True(SpinWait.SpinUntil(() => Device.Find("sync_support_operation_completation").Visibility == ViewStates.Visible, 60000));

            Assert.Equal(ViewStates.Visible, Device.Find("sync_support_operation_completation_ok").Visibility);
            Assert.Equal(new[] { "_u2_DB.zip", "_u2_LOGS.zip" }, Server.Park.SupportFiles.Keys.Select(k => k.Substring(k.LastIndexOf("_u"))).OrderBy(k => k));
            using (var zip = new System.IO.Compression.ZipArchive(new MemoryStream(Server.Park.SupportFiles.Values.First())))
                Assert.NotEmpty(zip.Entries);
        }

        [Fact]
        public void CancellAll_AsLogoutDoes_ReturnsOnlyOnceTheSendLogHasStopped()
        {
            var busy = new ManualResetEventSlim();
            Engine.FileSupportPhaseProgress += (s, e) =>
            {
                if (!busy.IsSet)
                {
                    busy.Set();
                    Thread.Sleep(1000); // still zipping the database
                }
            };
            Engine.StartFileSupportTransfer(120);
            Assert.True(busy.Wait(30000));

            Engine.CancellAll();

            Assert.False(Engine.IsFileSupportTransferRunning);
        }

        [Fact]
        public void InfoMenu_TheAppVersionEntry_DoesNotStartTheSendLog()
        {
            Device.Click("imgRemorBrand");
            Device.PressDialogButton(string.Format(AppDevice.Text("PopupMenu_appversion"), App.Global.AppVersion));

            Assert.Null(Device.Find("sync_support_operation_button_ok"));
            Assert.Empty(Device.Dialogs);
        }
    }
}
