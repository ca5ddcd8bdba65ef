using Briteria.BusinessLogic;
using Briteria.Common;
using Briteria.DeviceService;
using Briteria.Storage;
using Briteria.UIEntities.Entities;
using Briteria.Utils;
using Briteria.WebServiceBKGround;
using DatabaseManager.DB;
using rides.protocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TinyIoC;
using XLabs.Ioc;
using XLabs.Ioc.TinyIOC;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>The repositories the pages call (003): over the local database (001 RepoDBManager) and online (006 RR objects).</summary>
    [Collection("Device")]
    public class RepositoryTests : IDisposable
    {
        const int UserId = 2;
        readonly string _dir = Directory.CreateTempSubdirectory("briteria-repo-").FullName;
        readonly DeviceServer _server = DeviceServer.Start(0);

        // The device after Login: the user's database of the park in use, and the repositories initialised.
        public RepositoryTests()
        {
            Android.Device.Root = Path.Combine(_dir, "device");
            Android.Device.AssetsDir = Directory.CreateDirectory(Path.Combine(_dir, "Assets")).FullName;
            File.WriteAllText(Path.Combine(Android.Device.AssetsDir, "Config.xml"), "<configuration><appSettings /></configuration>");
            var app = new Android.App.Application();
            Android.App.Application.Context = app;
            var storage = new StorageManager(Path.Combine(_dir, StorageManager.ServiceDbFileName));
            var park = storage.AddPark("Park", "Briteria.db", _dir);
            storage.MarkParkAsInUse(park.Id);
            storage.CreateUserDbIfNotExists(UserId, park);
            storage.UpgradeDatabaseIfNecessary(UserId);
            var container = new TinyIoCContainer();
            container.Register(new RRGlobal(app));
            container.Register(storage);
            Resolver.SetResolver(new TinyResolver(container));
            AppSettings.SetCurrentUser(UserId, "mrossi", "rossi2024");
            AppSettings.SetCurrentDevice("TAB-WORKSHOP-01", "127.0.0.1");
            AppSettings.SetCurrentPark(0, new ParkConfig(), Path.Combine(_dir, "att"), Path.Combine(_dir, "thumb"), null, null, null);
            AppSettings.CurrentWebServiceUrl = _server.Url;
            RepoManager.Initialize();
            RepoRRManager.Initialize();
        }

        public void Dispose()
        {
            _server.Dispose();
            SQLite.SQLiteAsyncConnection.ResetPool();
        }

        [Fact]
        public async Task CategoryTree_StoredCategoriesAndRides_ListIndentedUnderTheirParents()
        {
            new DBCategory().InsertCategories(new List<Category>
            {
                new Category { CategoryId = 1, Description = "Coasters" },
                new Category { CategoryId = 2, Description = "Mine", RootCategoryId = 1 }
            });
            new DBRide().InsertRides(new List<Ride> { new Ride { RideId = 5, Name = "Mine Train", RootCategoryId = 2 } });
            // stored again from the server: the row is replaced, not doubled
            new DBCategory().InsertCategories(new List<Category> { new Category { CategoryId = 2, Description = "Gold Mine", RootCategoryId = 1 } });

            var list = await RepoManager.CategoryRepository.GetCategoryRideList();

            Assert.Equal(new[] { "Coasters", "   Gold Mine", "      Mine Train" }, list.Select(c => c.CategoryRideIndentedDescription));
            Assert.Equal(new[] { 1, 2, 5 }, list.Select(c => c.CategoryRideID));
            Assert.Equal(CategoryRide.CategoryType.Ride, list[2].Type);
        }

        [Fact]
        public void ActivityFromTheServer_StoresEachPartecipation_AlsoWithTheSameNote()
        {
            var activity = new ScheduledActivity { ScheduledActivityId = 12, ActivityId = 12 };
            activity.ActivityPartecipation.Add(new ActivityPartecipation { ActivityPartecipationId = 121, User = new User { UserId = UserId } });
            activity.ActivityPartecipation.Add(new ActivityPartecipation { ActivityPartecipationId = 122, User = new User { UserId = 3 } });

            new DBActivity().InsertScheduledActivity(activity);

            Assert.True(System.Threading.SpinWait.SpinUntil(() => Briteria.DBManager.Database.Database.DB
                .Table<Briteria.Storage.Entities.DB_ActivityPartecipation>().Count() == 2, 5000));
        }

        [Fact]
        public async Task ActivitiesUpdatedFromTheServer_AreAllStoredWhenTheUpdateEnds()
        {
            var activities = new[] { 13, 14 }.Select(id => new ScheduledActivity { ScheduledActivityId = id, ActivityId = id }).ToList();
            activities.ForEach(a => a.ActivitySteps.Add(new ActivityStep { ActivityStepId = a.ScheduledActivityId * 10, ShortDescr = "Check" }));

            await new DBActivity().UpdateScheduledActivities(activities);

            var steps = Briteria.DBManager.Database.Database.DB.Table<Briteria.Storage.Entities.DB_ActivityStep>().ToList();
            Assert.Equal(new[] { 130, 140 }, steps.Select(s => s.StepId).OrderBy(i => i));
        }

        [Fact]
        public async Task NotificationUpdates_DeletedOfOneType_AreGoneWhenTheDeleteEnds()
        {
            var db = new DBNotificationUpdates();
            db.InsertUpdates(NotificationTypes.Activities, new List<int> { 5, 6 });

            Assert.Equal(new[] { 5, 6 }, await db.GetItemsUpdated(NotificationTypes.Activities));
            await db.DelItemsUpdated(NotificationTypes.Activities);

            Assert.Empty(await db.GetItemsUpdated(NotificationTypes.Activities));
        }

        [Fact]
        public async Task ActivityAttachments_OnlyDownloadedFilesAreListed_TheOthersAreToDownload()
        {
            var content = new Content { ContentId = 3, Description = "Manuals" };
            var db = new DBAttachment();
            await db.InsertActAttAttachment(new List<Attachment>
            {
                new Attachment { AttachmentId = 40, FileName = "brakes.pdf", Size = 4, Content = content },
                new Attachment { AttachmentId = 41, FileName = "wiring.pdf", Size = 4, Content = content }
            }, 9);
            var stored = await db.GetAttachmentsAsync(null, 9, null, false);
            var brakes = stored.Single(a => a.FileName == "brakes.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(brakes.FilePath));
            File.WriteAllText(brakes.FilePath, "data");
            await db.AttachmentDownloaded(brakes.AttachmentId, brakes.FileName);

            var listed = await RepoManager.ActivityAttachmentRepository.GetAttachmentListFromActivity(9);

            Assert.Equal(new[] { "brakes.pdf" }, listed.Select(a => a.FileName));
            Assert.Equal(brakes.FilePath, await RepoManager.ActivityAttachmentRepository.GetAttachment(40));
            Assert.Equal(new[] { "wiring.pdf" }, (await db.GetAttachmentsToDownloadAsync()).Select(a => a.FileName));
        }

        [Fact]
        public async Task LocalAttachment_WhoseFileCannotBeCopied_IsNotKeptToUpload()
        {
            var db = new DBAttachment();
            var photo = new Attachment { FileName = "gone.jpg", FilePath = Path.Combine(_dir, "gone.jpg"), Content = new Content { ContentId = 1 } };

            Assert.Equal(0, await db.InsertSchedActLocalAttachment(photo, 9));
            Assert.Empty(await db.GetAttachmentsToUploadAsync());
        }

        [Fact]
        public async Task ServerTime_ComesFromTheServerThroughTheRRObjects()
        {
            Assert.Equal(LoginResult.Success, await ApiManager.LoginAsync());

            var time = await RepoManager.ServiceInfoFromServerRepository.GetDateTimeFromServer();

            Assert.InRange(time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.True(await RepoManager.ServiceInfoFromServerRepository.isWebServerAliveTask());
        }

        [Fact]
        public async Task NoServer_GivesNoServerTime()
        {
            Assert.Equal(LoginResult.Success, await ApiManager.LoginAsync());
            _server.Dispose();

            Assert.Equal(default(DateTime), await RepoManager.ServiceInfoFromServerRepository.GetDateTimeFromServer());
            Assert.False(RepoManager.ServiceInfoFromServerRepository.isWebServerAlive());
        }
    }
}
