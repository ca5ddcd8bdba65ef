using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Briteria.Storage;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Enums;
using rides.protocol;
using rides.protocol.Entities;
using Xunit;

namespace Briteria.Tests
{
    // The local database of every job (008): a user database made by StorageManager as Login makes it.
    [Collection("Device")]
    public class StorageTests : IDisposable
    {
        private const int UserId = 7;
        private static readonly DateTime Today = DateTime.UtcNow.Date;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "briteria-storage-" + Guid.NewGuid().ToString("N"));
        private readonly StorageManager _storage;

        public StorageTests()
        {
            Directory.CreateDirectory(_dir);
            _storage = new StorageManager(Path.Combine(_dir, StorageManager.ServiceDbFileName));
            var park = _storage.AddPark("Park", "Briteria.db", _dir);
            _storage.MarkParkAsInUse(park.Id);
            _storage.CreateUserDbIfNotExists(UserId, park);
            _storage.UpgradeDatabaseIfNecessary(UserId);
            QrCodeHelper.ClearCurrentQrCode();
        }

        public void Dispose()
        {
            QrCodeHelper.ClearCurrentQrCode();
            SQLite.SQLiteAsyncConnection.ResetPool();
            Directory.Delete(_dir, true);
        }

        private ActivityDbRepoAsync Repo => new ActivityDbRepoAsync(_storage.NewAsyncDbConnection(UserId));

        // A scheduled activity as the server sends it: two steps, the user's partecipation and a checked first step.
        private static ScheduledActivity FromServer(int id, ActivityState state, int rideId = 3, int stepVersion = 1,
            StepCheckState stepState = StepCheckState.Pass)
        {
            var a = new ScheduledActivity
            {
                ScheduledActivityId = id, ActivityId = id, ScheduledActivityName = "Check brakes " + id, State = state,
                StateLastModify = Today, ExecutionDate = Today.AddDays(1), RideId = rideId, UrgencyCodeId = 1, ActivityTypeId = 1
            };
            a.ActivitySteps.Add(new ActivityStep { ActivityStepId = id * 10 + 1, Index = 0, ShortDescr = "Open panel" });
            a.ActivitySteps.Add(new ActivityStep { ActivityStepId = id * 10 + 2, Index = 1, ShortDescr = "Measure pads" });
            a.ActivityPartecipation.Add(new ActivityPartecipation { ActivityPartecipationId = id * 100, UserId = UserId, Date = Today });
            a.ActivityPartecipationSteps.Add(new ActivityPartecipationStep
            {
                ActivityPartecipationId = id * 100, ActivityStepId = id * 10 + 1, UserId = UserId, State = stepState,
                Version = stepVersion, CheckedUtcDate = Today
            });
            return a;
        }

        private void Store(ScheduledActivity activity)
        {
            using (var c = _storage.NewDbConnection(UserId))
            {
                new ActivityDbRepo(c).InsertOrUpdateScheduledActivityFromServer(activity, UserId);
            }
        }

        private async Task<int[]> Pending(bool guest, params ActivityState[] states)
        {
            var list = await Repo.GetPendingScheduledActivities(new ScheduledActivityFilter
            {
                UserId = UserId, IsGuest = guest, FromDate = Today.AddDays(-1), ToDate = Today.AddDays(7),
                ActivityStates = states.ToList(), Sorting = ActivitySorting.ExecutionDateUp
            });
            return list.Select(a => a.ScheduledActivityId).OrderBy(i => i).ToArray();
        }

        [Fact]
        public async Task ServerActivity_IsStoredWithItsSteps_AndListedAsPending()
        {
            Store(FromServer(501, ActivityState.ToPerform));

            var listed = Assert.Single(await Repo.GetPendingScheduledActivities(new ScheduledActivityFilter
            {
                UserId = UserId, FromDate = Today, ToDate = Today.AddDays(7),
                ActivityStates = new List<ActivityState> { ActivityState.ToPerform, ActivityState.Running, ActivityState.Paused }
            }));
            Assert.Equal("Check brakes 501", listed.ScheduledActivityName);
            var steps = await Repo.GetActivitySteps(501, null);
            Assert.Equal(new[] { "Open panel", "Measure pads" }, steps.OrderBy(s => s.Index).Select(s => s.ShortDescr));
        }

        [Fact]
        public async Task ActivityCreatedOnTheDevice_MovesWithItsStepToTheServerIds()
        {
            var repo = Repo;
            var local = await repo.InsertScheduledActivityFromApp(new CreateNewActivityParameter
            {
                UserId = UserId, Description = "Noise at the gate", CategoryRide = new CategoryNode { RideId = 3 },
                PriorityId = 1, TypeId = 1, ActivityState = ActivityState.Running
            });
            var localStep = Assert.Single(await repo.GetActivitySteps(local.ScheduledActivityId, local.LocalScheduledActivityId));

            await repo.UpdateScheduledActivityIdMapping(new ActivityIdMap
            {
                ScheduledActivityIds = new IdMap(local.ScheduledActivityId, 9001),
                ActivityStepIds = new List<IdMap> { new IdMap(localStep.StepId, 90011) }
            }, UserId);

            Assert.Equal(new[] { 9001 }, await Pending(false, ActivityState.Running));
            Assert.Equal(90011, Assert.Single(await repo.GetActivitySteps(9001, null)).StepId);
        }

        [Fact]
        public async Task UsageOfAPartecipationMadeOnTheDevice_MovesToTheServerIds()
        {
            Store(FromServer(504, ActivityState.Running));
            using (var c = _storage.NewDbConnection(UserId))
            {
                new ActivityDbRepo(c).InsertActivityPartecipationUsagesFromApp(new ActivityPartecipationUsagesEx
                {
                    ActivityPartecipationUsageId = -5, LocalActivityPartecipationUsageId = -5, ActivityPartecipationId = -50,
                    LocalActivityPartecipationId = -50, ToolId = 2, UsedQty = 4
                }, UserId);
            }

            await Repo.UpdateScheduledActivityIdMapping(new ActivityIdMap
            {
                ScheduledActivityIds = new IdMap(504, 504),
                ActivityPartecipationIds = new IdMap(-50, 50400),
                ActivityPartecipationUsageIds = new List<IdMap> { new IdMap(-5, 77) }
            }, UserId);

            using (var c = _storage.NewDbConnection(UserId))
            {
                var usage = c.Table<Briteria.Storage.Entities.DB_ActivityPartecipationUsage>().Single();
                Assert.Equal((77, 50400), (usage.ActivityPartecipationUsageId, usage.ActivityPartecipationId));
            }
        }

        [Fact]
        public async Task ServerUsage_ReplacesTheUsersQuantityOnlyWhenNewer()
        {
            var activity = FromServer(505, ActivityState.Running);
            activity.ActivityPartecipation[0].Version = 1;
            Store(activity);
            activity.ActivityPartecipation[0].ActivityPartecipationUsages.Add(new ActivityPartecipationUsage
            {
                ActivityPartecipationUsageId = 78, LocalActivityPartecipationUsageId = -6, ActivityPartecipationId = 50500,
                ToolId = 2, WarehouseId = 1, UsedQty = 4, Version = 1
            });
            await Repo.UpdateActivityAsync(activity, UserId);
            using (var c = _storage.NewDbConnection(UserId))
            {
                var id = c.Table<Briteria.Storage.Entities.DB_ActivityPartecipationUsage>().Single().Id.Value;
                new ActivityDbRepo(c).UpdatePartecipationUsagesFromApp(new ActivityPartecipationUsagesEx { Id = id, UsedQty = 6, WarehouseId = 1 });
            }

            await Repo.UpdateActivityAsync(activity, UserId);
            using (var c = _storage.NewDbConnection(UserId))
                Assert.Equal(6, c.Table<Briteria.Storage.Entities.DB_ActivityPartecipationUsage>().Single().UsedQty);

            activity.ActivityPartecipation[0].ActivityPartecipationUsages[0].Version = 2;
            await Repo.UpdateActivityAsync(activity, UserId);
            using (var c = _storage.NewDbConnection(UserId))
                Assert.Equal(4, c.Table<Briteria.Storage.Entities.DB_ActivityPartecipationUsage>().Single().UsedQty);
        }

        [Fact]
        public async Task ServerStepState_ReplacesTheUsersOnlyWhenNewer_AndThenKeepsTheUsersAsConflict()
        {
            Store(FromServer(502, ActivityState.Running));
            var mine = Assert.Single(await Repo.GetActPartStepsToBeCommitted(502, null, false));
            await Repo.UpdateStepStateFromApp(new ActivityStepStateEx { Id = mine.Id, State = StepCheckState.Fail });

            Store(FromServer(502, ActivityState.Running, stepVersion: 1));
            var same = Assert.Single(await Repo.GetActPartStepsToBeCommitted(502, null, false));
            Assert.Equal((StepCheckState.Fail, (StepCheckState?)null), (same.State, same.ConflictedState));

            Store(FromServer(502, ActivityState.Running, stepVersion: 2));
            var newer = Assert.Single(await Repo.GetActPartStepsToBeCommitted(502, null, false));
            Assert.Equal((StepCheckState.Pass, (StepCheckState?)StepCheckState.Fail), (newer.State, newer.ConflictedState));
        }

        [Fact]
        public void ServerStepStates_OfTwoUsersOnOneStep_StayEachUsersOnTheNextUpdate()
        {
            var activity = FromServer(503, ActivityState.Running);
            activity.ActivityPartecipation.Add(new ActivityPartecipation { ActivityPartecipationId = 50301, UserId = 8, Date = Today });
            activity.ActivityPartecipationSteps.Add(new ActivityPartecipationStep
            {
                ActivityPartecipationId = 50301, ActivityStepId = 5031, UserId = 8, State = StepCheckState.Fail, Version = 1, CheckedUtcDate = Today
            });
            Store(activity);
            Store(activity);

            using (var c = _storage.NewDbConnection(UserId))
            {
                var states = c.Table<Briteria.Storage.Entities.DB_ActivityStepState>().Where(s => s.StepId == 5031).ToList().OrderBy(s => s.UserId);
                Assert.Equal(new[] { (UserId, StepCheckState.Pass), (8, StepCheckState.Fail) }, states.Select(s => (s.UserId, s.State)));
            }
        }

        [Theory]
        [InlineData(false, new[] { ActivityState.Running }, 0, new[] { 602 })]
        [InlineData(true, new[] { ActivityState.ToPerform, ActivityState.Running }, 0, new[] { 602 })]
        [InlineData(false, new[] { ActivityState.ToPerform, ActivityState.Running, ActivityState.Paused }, 30, new[] { 603 })]
        public async Task PendingList_FiltersByState_GuestAndQrCode(bool guest, ActivityState[] states, int qrRideId, int[] expected)
        {
            Store(FromServer(601, ActivityState.ToPerform, rideId: 10));
            Store(FromServer(602, ActivityState.Running, rideId: 20));
            Store(FromServer(603, ActivityState.Paused, rideId: 30));
            Store(FromServer(604, ActivityState.Finished, rideId: 30));
            if (qrRideId != 0)
            {
                QrCodeHelper.SetCurrentQrCode($"[Park]-{(int)QrCodeEntityType.Ride}-{qrRideId}", null);
            }

            Assert.Equal(expected, await Pending(guest, states));
        }

        [Fact]
        public async Task FinishedActivity_IsInTheHistory_NotInThePendingList()
        {
            Store(FromServer(611, ActivityState.Finished));
            Store(FromServer(612, ActivityState.Running));

            var history = await Repo.GetHistoryScheduledActivities(UserId, Today.AddDays(-1), Today.AddDays(1), null, null, null, null,
                ActivitySorting.ExecutionDateUp);

            Assert.Equal(611, Assert.Single(history).ScheduledActivityId);
            Assert.Equal(new[] { 612 }, await Pending(false, ActivityState.ToPerform, ActivityState.Running, ActivityState.Paused));
        }
    }
}
