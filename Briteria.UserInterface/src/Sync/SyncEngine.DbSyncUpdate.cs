using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteria.Common;
using Briteria.Logger;
using Briteria.Storage;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using DatabaseManager.DB;
using rides.protocol;
using rides.protocol.Commands;

namespace Briteria.UserInterface.Sync
{
    partial class SyncEngine
    {
        #region Private Methods - Update

        // Downloads the park's changes phase by phase: each CmdUpdate* starts after the newest row stored locally
        // (LastModify, Id) and is repeated while the server has more (ToBeContinued); Deleted and Unauthorized rows are removed.
        private async Task ExecuteDbSyncUpdate(UserSettings user, DbSyncOptions options)
        {
            var asyncConn = App.Storage.NewAsyncDbConnection(user.UserId);
            var serviceDbRepo = new ServiceDbRepoAsync(App.Storage.NewServiceAsyncDbConnection());
            var park = App.Storage.GetParkInUse();

            var userRepo = new UserDbRepoAsync(asyncConn);
            await ExecuteDbSyncUpdatePhase(DbSyncPhase.UpdateUsers, new CmdUpdateUsers(), userRepo.GetMaxLastModify, async (ResUpdateUsers res) =>
            {
                await userRepo.InsertUsers(res.Users);
                // Users also go to the park's service database, which is opened without a user id.
                await serviceDbRepo.InsertOrUpdateUsers(park.Id, res.Users);
                // Union also drops ids present in both lists. Deleted and Unauthorized are used
                // without a null check, while a null Users only counts as 0.
                await userRepo.DeleteUsers(res.Deleted.Union(res.Unauthorized).ToList());
                return res.Users?.Count ?? 0;
            });

            // urgency codes have no LastModify: the whole list replaces the stored one
            var utilRepo = new UtilDbRepoAsync(asyncConn);
            await ExecuteDbSyncUpdatePhase(DbSyncPhase.UpdateUrgencyCodes, new CmdUpdateUrgencyCodes(), () => Task.FromResult(new Tuple<DateTime, int>(DateTime.MinValue, 0)), async (ResUpdateUrgencyCodes res) =>
            {
                // Clearing first makes each reply replace the stored codes instead of adding to
                // them.
                await utilRepo.ClearUrgencyCodes();
                await utilRepo.InsertUrgencyCodes(res.UrgencyCodes);
                return res.UrgencyCodes?.Count ?? 0;
            });

            var categoryRepo = new CategoryDbRepoAsync(asyncConn);
            await ExecuteDbSyncUpdatePhase(DbSyncPhase.UpdateCategories, new CmdUpdateCategories(), categoryRepo.GetMaxLastModify, async (ResUpdateCategories res) =>
            {
                await categoryRepo.InsertCategories(res.Categories);
                await categoryRepo.DeleteCategories(res.Deleted.Union(res.Unauthorized).ToList());
                return res.Categories?.Count ?? 0;
            });

            var toolRepo = new ToolDbRepoAsync(asyncConn);
            await ExecuteDbSyncUpdatePhase(DbSyncPhase.UpdateTools, new CmdUpdateTools(), toolRepo.GetMaxLastModify, async (ResUpdateTools res) =>
            {
                await toolRepo.InsertTools(res.Tools);
                await toolRepo.DeleteTools(res.Deleted.Union(res.Unauthorized).ToList());
                return res.Tools?.Count ?? 0;
            });

            // spare parts and warehouses page by (LastModify, id, ToolId): one row per tool
            var spRepo = new SparePartDbRepoAsync(asyncConn);
            var cmdSpareParts = new CmdUpdateSpareParts();
            await ExecuteDbSyncUpdatePhase(DbSyncPhase.UpdateSpareParts, cmdSpareParts, async () =>
            {
                var last = await spRepo.GetMaxLastModify();
                // The spare part and tool ids are written onto the command here because
                // ExecuteDbSyncUpdatePhase fills only the date and one id. This lambda runs before
                // each request, so these ids move with every page. A null spare part id, meaning
                // nothing is stored, becomes 0 in the tuple.
                cmdSpareParts.LastSparePartId = last.SparePartId;
                cmdSpareParts.LastToolId = last.ToolId;
                return new Tuple<DateTime, int>(last.LastModify, last.SparePartId.GetValueOrDefault());
            }, async (ResUpdateSpareParts res) =>
            {
                await spRepo.InsertSpareParts(res.SpareParts);
                await spRepo.DeleteSpareParts(res.Deleted.Union(res.Unauthorized).ToList());
                return res.SpareParts?.Count ?? 0;
            });

            var rideRepo = new RideDbRepoAsync(asyncConn);
            await ExecuteDbSyncUpdatePhase(DbSyncPhase.UpdateRides, new CmdUpdateRides(), rideRepo.GetMaxLastModify, async (ResUpdateRides res) =>
            {
                await rideRepo.InsertRides(res.Rides);
                await rideRepo.DeleteRides(res.Deleted.Union(res.Unauthorized).ToList());
                return res.Rides?.Count ?? 0;
            });

            var warehouseRepo = new WarehouseDbRepoAsync(asyncConn);
            var cmdWarehouses = new CmdUpdateWarehouses();
            await ExecuteDbSyncUpdatePhase(DbSyncPhase.UpdateWarehouses, cmdWarehouses, async () =>
            {
                var last = await warehouseRepo.GetMaxLastModify();
                // As for spare parts, the warehouse and tool ids are set on the command before
                // each request.
                cmdWarehouses.LastWarehouseId = last.WarehouseId;
                cmdWarehouses.LastToolId = last.ToolId;
                return new Tuple<DateTime, int>(last.LastModify, last.WarehouseId.GetValueOrDefault());
            }, async (ResUpdateWarehouses res) =>
            {
                await warehouseRepo.InsertOrUpdateWarehouse(res.Warehouses);
                await warehouseRepo.DeleteWarehouses(res.Deleted.Union(res.Unauthorized).ToList());
                return res.Warehouses?.Count ?? 0;
            });

            var actRepo = new ActivityDbRepoAsync(asyncConn);
            SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.UpdateActivityLinkedTo, 0);
            // These two replies are not paged: one request each, and the whole result is stored.
            var linkedTo = (ResGetActivityQueryLinkTo)await ExecuteDbSyncCommand(new CmdGetActivityQueryLinkTo());
            await actRepo.InsertOrUpdateQueryLinkTo(linkedTo.ActivityQueryLinkedToList);
            var finalStates = (ResGetCustomFinalStepStates)await ExecuteDbSyncCommand(new CmdGetCustomFinalStepStates());
            await new FinalStepStateDbRepoAsync(asyncConn).InsertOrUpdateCustomFinalStepState(finalStates.CustomFinalStepStates);

            SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.UpdateQrCodeFilter, 0);
            var filterRepo = new EntityFilterCodeDbRepoAsync(asyncConn);
            // One request per entity type, each starting after that type's newest stored code; the
            // ToBeContinued loop is not used here.
            foreach (var entityType in new[] { QrCodeEntityType.Ride, QrCodeEntityType.Category, QrCodeEntityType.SparePart })
            {
                var last = await filterRepo.GetMaxLastModify((int)entityType);
                var filterRes = (ResGetEntityFilterCode)await ExecuteDbSyncCommand(new CmdGetEntityFilterCode
                {
                    EntityType = (int)entityType,
                    LastModify = last.Item1,
                    LastEntityId = last.Item2
                });
                await filterRepo.InsertOrUpdateAssetFilterCode(filterRes.Data);
                SyncUpdateAndNotifyCurrentPhaseMoreItems(filterRes.Data?.Count ?? 0);
            }

            // pending activities: up to the last running day, plus the scheduled ones held locally
            var days = AppSettings.MaximumActivityRunningDays;
            // With days > 0 the limit is the start of the UTC day days + 1 ahead: days 3 on the
            // 10th gives the 14th at 00:00. With 0 or less no limit is sent.
            // NextScheduledActivities is computed once and goes with every page.
            var cmdPending = new CmdUpdatePendingActivities
            {
                MaxExecutionDate = days > 0 ? DateTime.UtcNow.Date.AddDays(days + 1) : (DateTime?)null,
                NextScheduledActivities = actRepo.GetNextScheduledActivities(days)
            };
            // The cursor comes only from activities in these states, while the completed phase
            // reads Finished only, so each phase pages from its own rows.
            await ExecuteDbSyncUpdatePhase(DbSyncPhase.UpdatePendingActivities, cmdPending,
                () => actRepo.GetMaxLastModify(ActivityState.ToPerform, ActivityState.Running, ActivityState.Paused, ActivityState.Approving, ActivityState.Signing, ActivityState.Rejected, ActivityState.Create),
                (ResUpdatePendingActivities res) => ApplyActivitiesFromServer(actRepo, user, res));

            if (!(options == DbSyncOptions.IgnoreHistory || options == DbSyncOptions.IgnoreHistoryAndUncompleted))
            {
                await ExecuteDbSyncUpdatePhase(DbSyncPhase.UpdateCompletedActivities, new CmdUpdateHistoryActivities(),
                    () => actRepo.GetMaxLastModify(ActivityState.Finished),
                    (ResUpdateHistoryActivities res) => ApplyActivitiesFromServer(actRepo, user, res));
            }

            // attachments last: 008 marks one to download only when its activity is already stored
            var attRepo = new AttachmentDbRepoAsync(asyncConn);
            var attDbRepo = new AttachmentDbRepo(App.Storage.NewDbConnection(user.UserId));
            await ExecuteDbSyncUpdatePhase(DbSyncPhase.UpdateAttachments, new CmdUpdateAttachments(), attRepo.GetMaxLastModify, async (ResUpdateAttachments res) =>
            {
                await attRepo.InsertOrUpdateAttachmentsFromServer(res.Attachments, serviceDbRepo, park.Id, attDbRepo);
                await attRepo.DeleteAttachmentsFromServer(res.Deleted.Union(res.Unauthorized).ToList());
                return res.Attachments?.Count ?? 0;
            });
        }

        private async Task<int> ApplyActivitiesFromServer(ActivityDbRepoAsync actRepo, UserSettings user, ResUpdateActivities res)
        {
            using (var conn = App.Storage.NewDbConnection(user.UserId))
            {
                var actDbRepo = new ActivityDbRepo(conn);
                foreach (var activity in res.Activities ?? new List<ScheduledActivity>())
                {
                    // steps, participations, step states and permission; then the custom step data
                    actDbRepo.InsertOrUpdateScheduledActivityFromServer(activity, user.UserId);
                    await actRepo.InsertOrUpdateScheduledActivityFromServer(activity, user.UserId);
                    if (!string.IsNullOrWhiteSpace(activity.XMLFile))
                        await actRepo.UpdateActivityAsync(activity, user.UserId); // the custom step definition (XML) and its step list
                }
            }
            // Ids in Deleted or Unauthorized go to DeleteActivityAuthorizationsForUser for this
            // user only. The count returned covers the activities received.
            await actRepo.DeleteActivityAuthorizationsForUser(res.Deleted.Union(res.Unauthorized).ToList(), user.UserId);
            return res.Activities?.Count ?? 0;
        }

        /// <summary>
        /// Pages one table. The cursor is read again from the local database before every request,
        /// so getMaxLastModify must see the rows apply stored in the previous round; otherwise the
        /// cursor does not move. The loop runs while the server sets ToBeContinued, and
        /// cancellation is checked before each page.
        /// </summary>
        private async Task ExecuteDbSyncUpdatePhase<TRes>(DbSyncPhase phase, CmdUpdateBase cmd, Func<Task<Tuple<DateTime, int>>> getMaxLastModify, Func<TRes, Task<int>> apply)
            where TRes : ResUpdateBase
        {
            SyncUpdateAndNotifyCurrentPhase(phase, 0);
            TRes res;
            do
            {
                _engineTokenSource.Token.ThrowIfCancellationRequested();
                var maxLastModify = await getMaxLastModify();
                // DateTime.MinValue means nothing is stored yet and is sent as null. The id
                // separates rows that share that LastModify.
                cmd.MaxLocalLastModify = maxLastModify.Item1 == DateTime.MinValue ? (DateTime?)null : maxLastModify.Item1;
                cmd.MaxIdOfMaxLastModify = maxLastModify.Item2;
                cmd.MaxItems = DefaultMaxItemsPerRequest;
                cmd.IncludeDeleted = true;
                cmd.IncludeUnauthorized = true;
                // A reply of another type throws InvalidCastException, which ends the sync.
                res = (TRes)await ExecuteDbSyncCommand(cmd);
                // The count that apply returns covers only the rows received, not the deletions.
                SyncUpdateAndNotifyCurrentPhaseMoreItems(await apply(res));
            } while (res.ToBeContinued);
        }

        private async Task<ResBase> ExecuteDbSyncCommand(CmdBase cmd)
        {
            // The session token is read at send time, so each command carries the token the
            // session holds at that moment.
            cmd.TokenGuid = AppSettings.SessionToken;
            var res = await ExecuteAndRetryIfExpiredSession(_clientDbSync, cmd);
            if (res is ResException)
            {
                Logger.Logger.Default.Log($"ResException: Error executing {cmd.GetType().Name}", LogType.Error);
                throw ((ResException)res).Exception;
            }
            return res;
        }

        #endregion

        #region Private Methods - Commit

        // Sends every activity and ticket changed on the device; the reply's id map turns local (negative) ids into the server's.
        private async Task ExecuteDbSyncCommit(UserSettings user, DbSyncOptions options)
        {
            var asyncConn = App.Storage.NewAsyncDbConnection(user.UserId);
            var actRepo = new ActivityDbRepoAsync(asyncConn);
            var attRepo = new AttachmentDbRepoAsync(asyncConn);
            List<DB_ScheduledActivity> dirtyActivities;
            using (var conn = App.Storage.NewDbConnection(user.UserId))
            {
                // The dirty list is read once through a short-lived connection. Activities that
                // become dirty during the loop wait for the next sync.
                dirtyActivities = new ActivityDbRepo(conn).GetDirtyActivities();
            }

            // The total is the number of dirty activities, but out-of-date ones are skipped
            // without progress, so the processed count can end below it.
            SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.CommitScheduledActivity, dirtyActivities.Count);
            foreach (var sa in dirtyActivities)
            {
                _engineTokenSource.Token.ThrowIfCancellationRequested();
                var cmd = await NewCommitActivity(actRepo, attRepo, sa, user.UserId);
                var res = (ResCommitActivity)await ExecuteDbSyncCommand(cmd);
                if (res.OutOfDate)
                {
                    // changed by someone else meanwhile: stays dirty, the next update brings the server's version
                    CurrDbSyncInfo.Warnings.Add($"Activity {sa.ScheduledActivityName} ({sa.ScheduledActivityId}) is out of date");
                    continue;
                }
                // Runs only for an accepted commit: marks the activity committed and maps its
                // local ids through res.IdMap.
                await actRepo.MarkScheduledActivityCommittedAndUpdateMapping(cmd, res.IdMap, user.UserId);
                SyncUpdateAndNotifyCurrentPhaseMoreItems(1);
            }

            var tickets = await actRepo.GetTicketToBeCommitted(user.UserId);
            SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.CommitTicket, tickets.Count);
            foreach (var t in tickets)
            {
                _engineTokenSource.Token.ThrowIfCancellationRequested();
                // A null LastModify is sent as DateTime.MinValue, and every step goes with Dirty
                // set.
                var ticket = new Ticket
                {
                    TicketId = t.TicketId,
                    ShortDescr = t.ShortDescr,
                    LongDescr = t.LongDescr,
                    Notes = t.Notes,
                    CreationUtcDate = t.CreationUtcDate,
                    UrgencyCodeId = t.UrgencyCodeId,
                    ActivityCreatorUserId = t.ActivityCreatorUserId,
                    RideId = t.RideId,
                    CategoryId = t.CategoryId,
                    ActivityTypeId = t.ActivityTypeId,
                    LocalTicketId = t.LocalTicketId,
                    LocalToken = t.LocalToken,
                    Version = t.Version,
                    LastModify = t.LastModify.GetValueOrDefault()
                };
                foreach (var s in await actRepo.GetTicketSteps(t.TicketId, t.LocalTicketId))
                {
                    ticket.TicketSteps.Add(new TicketStep
                    {
                        TicketStepId = s.TicketStepId,
                        ShortDescr = s.ShortDescr,
                        LongDescr = s.LongDescr,
                        PictureRequired = s.PictureRequired,
                        Index = s.Index,
                        LocalTicketStepId = s.LocalTicketStepId.GetValueOrDefault(),
                        LocalToken = s.LocalToken,
                        Dirty = true
                    });
                }
                var cmd = new CmdCommitTicket { Ticket = ticket };
                var res = (ResCommitTicket)await ExecuteDbSyncCommand(cmd);
                if (res.OutOfDate)
                {
                    CurrDbSyncInfo.Warnings.Add($"Ticket {t.ShortDescr} ({t.TicketId}) is out of date");
                    continue;
                }
                await actRepo.MarkTicketCommittedAndUpdateMapping(cmd, res.IdMap, user.UserId);
                SyncUpdateAndNotifyCurrentPhaseMoreItems(1);
            }
            SyncUpdateAndNotifyCurrentPhase(DbSyncPhase.CommitFinalize, 0);
        }

        /// <summary>
        /// Builds the commit for one dirty activity from the local rows still marked to be
        /// committed.
        /// </summary>
        private async Task<CmdCommitActivity> NewCommitActivity(ActivityDbRepoAsync actRepo, AttachmentDbRepoAsync attRepo, DB_ScheduledActivity sa, int userId)
        {
            var cmd = new CmdCommitActivity
            {
                ScheduledActivityId = sa.ScheduledActivityId,
                Version = sa.Version,
                State = sa.State,
                StateLastModify = sa.StateLastModify,
                CoordinateGPS = sa.CoordinateGPS,
                ConflictedState = sa.ConflictedState,
                ConflictedStateLastModify = sa.ConflictedStateLastModify,
                IsTicket = sa.Ticket,
                ScheduledActivityName = sa.ScheduledActivityName,
                ImagesAttachmentsCountToUpload = (await attRepo.GetAttachmentsImagesCountToUpload(sa.ScheduledActivityId)).Count
            };
            // Only an activity created on the device, with a local id and a negative
            // ScheduledActivityId, carries ActivityCreated with its steps, all flagged
            // IsLocalAdded. A ride or category of 0 is sent as null.
            if (sa.LocalScheduledActivityId != null && sa.ScheduledActivityId < 0)
            {
                var steps = await actRepo.GetActivitySteps(sa.ScheduledActivityId, sa.LocalScheduledActivityId);
                cmd.ActivityCreated = new ActivityCreated
                {
                    LocalToken = sa.LocalToken,
                    ActivityId = sa.ActivityId,
                    RideId = sa.RideId == 0 ? (int?)null : sa.RideId,
                    CategoryId = sa.CategoryId == 0 ? (int?)null : sa.CategoryId,
                    ActivityTypeId = sa.ActivityTypeId,
                    UrgencyCodeId = sa.UrgencyCodeId,
                    ActivityShortDescr = sa.ShortDescr,
                    ActivityLongDescr = sa.LongDescr,
                    Ticket = sa.Ticket,
                    ExecutionDate = sa.ExecutionDate,
                    ActivitySteps = steps.Select(s => new ActivityStep
                    {
                        ActivityStepId = s.StepId,
                        LocalToken = s.LocalToken,
                        LocalActivityStepId = s.LocalStepId.GetValueOrDefault(),
                        IsLocalAdded = true,
                        ShortDescr = s.ShortDescr,
                        LongDescr = s.LongDescr,
                        PictureRequired = s.PictureRequired,
                        Index = s.Index,
                        DescrizioneMisura = s.DescrizioneMisura,
                        ValoreMassimo = s.ValoreMassimo,
                        ValoreMinimo = s.ValoreMinimo,
                        Attach1 = s.Attach1,
                        Attach2 = s.Attach2,
                        Attach3 = s.Attach3,
                        Attach4 = s.Attach4
                    }).ToList()
                };
            }

            // At most one participation goes with each commit, together with its usages.
            var part = await actRepo.GetActPartToBeCommitted(sa.ScheduledActivityId, sa.LocalScheduledActivityId);
            if (part != null)
            {
                cmd.ActivityPartecipation = new ActivityPartecipation
                {
                    ActivityPartecipationId = part.ActivityPartecipationId,
                    ScheduledActivityId = part.ScheduledActivityId,
                    UserId = part.UserId,
                    Version = part.Version,
                    LastModify = part.LastModify,
                    Note = part.Note,
                    Hour = part.Hour,
                    Minute = part.Minute,
                    Date = part.Date,
                    TravelGoingHour = part.TravelGoingHour,
                    TravelReturnHour = part.TravelReturnHour,
                    HourExtra = part.HourExtra,
                    Receipt = part.Receipt,
                    Km = part.Km,
                    Vehicle = part.Vehicle
                };
                foreach (var u in await actRepo.GetActPartUsagesToBeCommitted(part.ActivityPartecipationId, part.LocalActivityPartecipationId))
                {
                    cmd.ActivityPartecipation.ActivityPartecipationUsages.Add(new ActivityPartecipationUsage
                    {
                        ActivityPartecipationUsageId = u.ActivityPartecipationUsageId,
                        ActivityPartecipationId = u.ActivityPartecipationId,
                        ToolId = u.ToolId,
                        UsedQty = u.UsedQty,
                        WarehouseId = u.WarehouseId,
                        Version = u.Version,
                        LastModify = u.LastModify,
                        LocalActivityPartecipationId = u.LocalActivityPartecipationId,
                        LocalActivityPartecipationUsageId = u.LocalActivityPartecipationUsageId
                    });
                }
            }

            foreach (var s in await actRepo.GetActPartStepsToBeCommitted(sa.ScheduledActivityId, sa.LocalScheduledActivityId))
            {
                // Without a participation to commit, the steps go with ActivityPartecipationId 0.
                cmd.ActivityPartecipationSteps.Add(new ActivityPartecipationStep
                {
                    ActivityPartecipationId = part?.ActivityPartecipationId ?? 0,
                    ActivityStepId = s.StepId,
                    UserId = s.UserId,
                    Version = s.Version,
                    LastModify = s.LastModify,
                    Note = s.Note,
                    CheckedUtcDate = s.StateLastModify,
                    State = s.State,
                    LocalToken = s.LocalToken,
                    ValoreMisurato = s.ValoreMisurato
                });
            }

            cmd.StepList = (await actRepo.GetStepListToBeCommitted(sa.ScheduledActivityId)).Select(s => new CustomStep
            {
                StepName = s.StepName,
                StepIndex = s.StepIndex,
                Critical = s.Critical,
                PicRequired = s.PicRequired,
                StepTitle = s.StepTitle,
                Guid = s.Guid
            }).ToList();

            cmd.ActivityDataList = (await actRepo.GetActDataToBeCommitted(sa.ScheduledActivityId)).Select(d => new ActivityData
            {
                ActivityDataAndroidId = d.ActivityDataId.GetValueOrDefault(),
                StepName = d.StepName,
                StepIndex = d.StepIndex,
                FieldName = d.FieldName,
                StepTaskExecUtcDate = d.StepTaskExecDate,
                ValueInt32 = d.ValueInt32,
                ValueFloat = d.ValueFloat,
                ValueString = d.ValueString,
                ValueBool = d.ValueBool,
                ValueDateTime = d.ValueDateTime,
                ValueReferenceTable = d.ValueReferenceTable,
                IsMultiValue = d.IsMultiValue,
                AttachmentId = d.AttachmentId,
                Version = d.Version,
                LastModify = d.LastModify.GetValueOrDefault()
            }).ToList();
            return cmd;
        }

        #endregion
    }
}
