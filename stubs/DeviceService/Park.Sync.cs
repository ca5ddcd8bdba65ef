// Stand-in for the park server (DeviceService.asmx): the database sync commands:
// keyset-paged CmdUpdate*, visibility checks, and the commits of activities and tickets with their id maps.
using Newtonsoft.Json;
using rides.protocol;
using rides.protocol.Commands;
using rides.protocol.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using Codes = rides.protocol.ProtocolException.ErrorCodes;

namespace Briteria.DeviceService
{
    /// <summary>A row the server deleted (Kind = protocol class name), reported in ResUpdateBase.Deleted.</summary>
    public class Removal
    {
        public string Kind { get; set; }
        public int Id { get; set; }
        public DateTime When { get; set; }
    }

    public partial class ParkData
    {
        /// <summary>Groups with their users (Group.User); an activity with groups is visible to their members only.</summary>
        public List<Group> Groups { get; set; } = new List<Group>();
        public List<UrgencyCode> UrgencyCodes { get; set; } = new List<UrgencyCode>();
        public List<Tool> Tools { get; set; } = new List<Tool>();
        public List<SparePart> SpareParts { get; set; } = new List<SparePart>();
        public List<Warehouse> Warehouses { get; set; } = new List<Warehouse>();
        public List<ScheduledActivity> Activities { get; set; } = new List<ScheduledActivity>();
        public List<Ticket> Tickets { get; set; } = new List<Ticket>();
        public List<ActivityQueryLinkedTo> ActivityQueryLinks { get; set; } = new List<ActivityQueryLinkedTo>();
        public List<EntityFilterCode> EntityFilterCodes { get; set; } = new List<EntityFilterCode>();
        public List<CustomFinalStepState> CustomFinalStepStates { get; set; } = new List<CustomFinalStepState>();
        public List<Removal> Removed { get; set; } = new List<Removal>();
    }

    public partial class Park
    {
        const int DefaultMaxItems = 50;
        DateTime _clock;

        /// <summary>The change clock: strictly increasing UTC stamps (ms) for LastModify.</summary>
        public DateTime Tick()
        {
            lock (this)
            {
                var now = new DateTime(Now.Ticks / TimeSpan.TicksPerMillisecond * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
                return _clock = now > _clock ? now : _clock.AddMilliseconds(1);
            }
        }

        /// <summary>Deletes a row of the park (as an administrator would) and remembers it for the next updates.</summary>
        public void Remove<T>(List<T> list, Func<T, int> id, int value)
        {
            lock (this)
            {
                list.RemoveAll(x => id(x) == value);
                Data.Removed.Add(new Removal { Kind = typeof(T).Name, Id = value, When = Tick() });
            }
        }

        static T Copy<T>(T item)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item));
        }

        bool Sees(int userId, ScheduledActivity a)
        {
            return a.Group.Count == 0 || a.Group.Any(g => Data.Groups.Any(x => x.GroupId == g.GroupId && (x.User ?? new List<User>()).Any(u => u.UserId == userId)));
        }

        static bool IsHistory(ActivityState state)
        {
            return state == ActivityState.Finished;
        }

        /// <summary>Keyset page after the command's cursor (LastModify, Id); Deleted/Unauthorized over the whole range.</summary>
        List<T> Page<T>(CmdUpdateBase c, ResUpdateBase res, IEnumerable<T> all, Func<T, bool> visible, Func<T, DateTime> lastModify, Func<T, int> id)
        {
            var from = c.MaxLocalLastModify ?? DateTime.MinValue;
            var after = all.Where(i => lastModify(i) > from || lastModify(i) == from && id(i) > c.MaxIdOfMaxLastModify).ToList();
            var page = after.Where(visible).OrderBy(lastModify).ThenBy(id).ToList();
            int max = c.MaxItems > 0 ? c.MaxItems : DefaultMaxItems;
            res.ToBeContinued = page.Count > max;
            if (c.IncludeDeleted)
                res.Deleted = Data.Removed.Where(r => r.Kind == typeof(T).Name && r.When > from).Select(r => r.Id).Distinct().ToList();
            if (c.IncludeUnauthorized)
                res.Unauthorized = after.Where(i => !visible(i)).Select(id).ToList();
            return page.Take(max).Select(Copy).ToList();
        }

        List<ScheduledActivity> Activities(CmdUpdateBase c, ResUpdateBase res, Session s, bool history, Func<ScheduledActivity, bool> wanted)
        {
            return Page(c, res, Data.Activities.Where(a => IsHistory(a.State) == history),
                a => Sees(s.User.UserId, a) && wanted(a), a => a.LastModify, a => a.ScheduledActivityId);
        }

        void RegisterSync()
        {
            On<CmdUpdateUsers>((c, s) => { var r = new ResUpdateUsers(); r.Users = Page(c, r, Data.Users, u => true, u => u.LastModify, u => u.UserId); return r; });
            // urgency codes have no LastModify: the whole list every time
            On<CmdUpdateUrgencyCodes>((c, s) => new ResUpdateUrgencyCodes { UrgencyCodes = Data.UrgencyCodes.Select(Copy).ToList() });
            On<CmdUpdateCategories>((c, s) => { var r = new ResUpdateCategories(); r.Categories = Page(c, r, Data.Categories, x => true, x => x.LastModify, x => x.CategoryId); return r; });
            On<CmdUpdateRides>((c, s) =>
            {
                var r = new ResUpdateRides();
                r.Rides = Page(c, r, Data.Rides, x => true, x => x.LastModify, x => x.RideId);
                r.Rides.ForEach(x => x.SparePartIds = x.SparePartIds ?? new List<int>());
                return r;
            });
            On<CmdUpdateTools>((c, s) => { var r = new ResUpdateTools(); r.Tools = Page(c, r, Data.Tools, x => true, x => x.LastModify, x => x.ToolId); return r; });
            On<CmdUpdateSpareParts>(UpdateSpareParts);
            On<CmdUpdateWarehouses>(UpdateWarehouses);
            On<CmdUpdatePendingActivities>((c, s) =>
            {
                var r = new ResUpdatePendingActivities();
                r.Activities = Activities(c, r, s, false, a => (c.MinExecutionDate == null || a.ExecutionDate >= c.MinExecutionDate)
                    && (c.MaxExecutionDate == null || a.ExecutionDate <= c.MaxExecutionDate)
                    || (c.NextScheduledActivities ?? new List<int>()).Contains(a.ScheduledActivityId));
                return r;
            });
            On<CmdUpdateHistoryActivities>((c, s) => { var r = new ResUpdateHistoryActivities(); r.Activities = Activities(c, r, s, true, a => true); return r; });
            On<CmdGetActivityQueryLinkTo>((c, s) => new ResGetActivityQueryLinkTo { ActivityQueryLinkedToList = Data.ActivityQueryLinks.Select(Copy).ToList() });
            On<CmdGetEntityFilterCode>((c, s) => new ResGetEntityFilterCode
            {
                Data = Data.EntityFilterCodes.Where(f => f.EntityType == c.EntityType && f.LastModify > c.LastModify).OrderBy(f => f.LastModify).Select(Copy).ToList()
            });
            On<CmdGetCustomFinalStepStates>((c, s) => new ResGetCustomFinalStepStates { CustomFinalStepStates = Data.CustomFinalStepStates.Select(Copy).ToList() });
            On<CmdGetUnhautorizedPendingActivities>((c, s) => Unauthorized(c.AutorizedActivityIds, s));
            On<CmdGetUnhautorizedHistActivities>((c, s) => Unauthorized(c.AutorizedActivityIds, s));
            On<CmdGetSparePartsRemoved>((c, s) => new ResGetSparePartsRemoved
            {
                RemovableSpareParts = (c.ExistingSpareParts ?? new List<SparePartLite>())
                    .Select(sp => new SparePartLite
                    {
                        SparePartId = sp.SparePartId,
                        Tools = sp.Tools.Where(t => !Data.SpareParts.Any(x => x.SparePartId == sp.SparePartId && x.Tools.Any(xt => xt.ToolId == t.ToolId))).ToList()
                    })
                    .Where(sp => sp.Tools.Count > 0).ToList()
            });
            On<CmdCommitActivity>(CommitActivity);
            On<CmdCommitTicket>(CommitTicket);
            RegisterFiles();
        }

        ResBase Unauthorized(List<int> ids, Session s)
        {
            return new ResGetUnhautorizedActivities
            {
                UnhautorizedActivityIds = (ids ?? new List<int>()).Where(id => !Data.Activities.Any(a => a.ScheduledActivityId == id && Sees(s.User.UserId, a))).ToList()
            };
        }

        /// <summary>Spare parts page by (LastModify, SparePartId, ToolId): one spare part's tools may be split across pages.</summary>
        ResBase UpdateSpareParts(CmdUpdateSpareParts c, Session s)
        {
            var r = new ResUpdateSpareParts();
            var rows = Data.SpareParts.SelectMany(sp => sp.Tools.Select(t => (sp, t))).ToList();
            var key = (c.MaxLocalLastModify ?? DateTime.MinValue, c.LastSparePartId ?? 0, c.LastToolId ?? 0);
            var page = Rows(c, r, rows, x => (x.sp.LastModify, x.sp.SparePartId, x.t.ToolId), key, typeof(SparePart).Name);
            r.SpareParts = page.GroupBy(x => x.sp).Select(g => { var sp = Copy(g.Key); sp.Tools = g.Select(x => Copy(x.t)).ToList(); return sp; }).ToList();
            return r;
        }

        ResBase UpdateWarehouses(CmdUpdateWarehouses c, Session s)
        {
            var r = new ResUpdateWarehouses();
            var rows = Data.Warehouses.SelectMany(w => (w.WarehouseStock ?? new List<WarehouseStock>()).Select(t => (w, t))).ToList();
            var key = (c.MaxLocalLastModify ?? DateTime.MinValue, c.LastWarehouseId ?? 0, c.LastToolId ?? 0);
            var page = Rows(c, r, rows, x => (x.w.LastModify, x.w.WarehouseId, x.t.ToolId), key, typeof(Warehouse).Name);
            r.Warehouses = page.GroupBy(x => x.w).Select(g => { var w = Copy(g.Key); w.WarehouseStock = g.Select(x => Copy(x.t)).ToList(); return w; }).ToList();
            return r;
        }

        List<T> Rows<T>(CmdUpdateBase c, ResUpdateBase r, List<T> rows, Func<T, (DateTime, int, int)> key, (DateTime, int, int) after, string kind)
        {
            var page = rows.Where(x => key(x).CompareTo(after) > 0).OrderBy(key).ToList();
            int max = c.MaxItems > 0 ? c.MaxItems : DefaultMaxItems;
            r.ToBeContinued = page.Count > max;
            if (c.IncludeDeleted)
                r.Deleted = Data.Removed.Where(x => x.Kind == kind && x.When > after.Item1).Select(x => x.Id).Distinct().ToList();
            return page.Take(max).ToList();
        }

        static int Next(IEnumerable<int> ids)
        {
            return ids.DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>Creates (non-positive id / unseen LocalToken) or merges an activity the device changed; returns the id map.</summary>
        ResBase CommitActivity(CmdCommitActivity c, Session s)
        {
            var created = c.ActivityCreated;
            var sa = c.ScheduledActivityId > 0 ? Data.Activities.FirstOrDefault(a => a.ScheduledActivityId == c.ScheduledActivityId) : null;
            if (sa == null && created?.LocalToken != null)
                sa = Data.Activities.FirstOrDefault(a => a.LocalToken == created.LocalToken);
            var map = new ActivityIdMap { ActivityStepIds = new List<IdMap>(), ActivityPartecipationUsageIds = new List<IdMap>() };
            if (sa == null)
            {
                if (created == null)
                    return Error(Codes.missingSchedAct);
                sa = new ScheduledActivity
                {
                    ScheduledActivityId = Next(Data.Activities.Select(a => a.ScheduledActivityId)),
                    ActivityId = created.ActivityId > 0 ? created.ActivityId : Next(Data.Activities.Select(a => a.ActivityId)),
                    ScheduledActivityName = c.ScheduledActivityName ?? created.ActivityShortDescr,
                    LocalScheduledActivityId = c.ScheduledActivityId,
                    LocalToken = created.LocalToken,
                    RideId = created.RideId,
                    CategoryId = created.CategoryId,
                    ActivityTypeId = created.ActivityTypeId,
                    UrgencyCodeId = created.UrgencyCodeId,
                    ActivityShortDescr = created.ActivityShortDescr,
                    ActivityLongDescr = created.ActivityLongDescr,
                    Ticket = created.Ticket,
                    ExecutionDate = created.ExecutionDate,
                    ActivityInsertByOperator = true,
                    State = c.State,
                    StateLastModify = c.StateLastModify
                };
                int stepId = Next(Data.Activities.SelectMany(a => a.ActivitySteps).Select(st => st.ActivityStepId));
                foreach (var step in created.ActivitySteps ?? new List<ActivityStep>())
                {
                    var st = Copy(step);
                    st.LocalActivityStepId = step.ActivityStepId;
                    st.ActivityStepId = stepId++;
                    sa.ActivitySteps.Add(st);
                }
                Data.Activities.Add(sa);
            }
            else if (c.ScheduledActivityId > 0 && c.Version != sa.Version)
            {
                map.ScheduledActivityIds = new IdMap(sa.ScheduledActivityId, sa.ScheduledActivityId);
                return new ResCommitActivity { IdMap = map, OutOfDate = true };
            }
            map.ScheduledActivityIds = new IdMap(c.ScheduledActivityId, sa.ScheduledActivityId);
            map.ActivityIds = new IdMap(created?.ActivityId ?? sa.ActivityId, sa.ActivityId);
            foreach (var st in sa.ActivitySteps)
                map.ActivityStepIds.Add(new IdMap(st.LocalActivityStepId != 0 && c.ScheduledActivityId != sa.ScheduledActivityId ? st.LocalActivityStepId : st.ActivityStepId, st.ActivityStepId));
            int StepOf(int clientId) => map.ActivityStepIds.FirstOrDefault(m => m.ClientId == clientId)?.ServerId ?? clientId;

            var now = Tick();
            if (c.StateLastModify >= sa.StateLastModify)
            {
                sa.State = c.State;
                sa.StateLastModify = c.StateLastModify;
            }
            if (c.ConflictedState != null && c.ConflictedStateLastModify >= sa.StateLastModify) // the state the device asks for
            {
                sa.State = c.ConflictedState.Value;
                sa.StateLastModify = c.ConflictedStateLastModify.Value;
            }
            sa.CoordinateGPS = c.CoordinateGPS ?? sa.CoordinateGPS;

            var part = MergePartecipation(c.ActivityPartecipation, sa, s.User.UserId, map, now);
            foreach (var step in c.ActivityPartecipationSteps ?? new List<ActivityPartecipationStep>())
            {
                var st = Copy(step);
                st.ActivityStepId = StepOf(step.ActivityStepId);
                st.UserId = s.User.UserId;
                st.ActivityPartecipationId = part.ActivityPartecipationId;
                var old = sa.ActivityPartecipationSteps.FirstOrDefault(x => x.ActivityStepId == st.ActivityStepId && x.UserId == st.UserId);
                if (old != null && old.CheckedUtcDate > st.CheckedUtcDate)
                    continue;
                sa.ActivityPartecipationSteps.Remove(old);
                st.Version = (old?.Version ?? 0) + 1;
                st.LastModify = now;
                sa.ActivityPartecipationSteps.Add(st);
            }
            foreach (var ad in c.ActivityDataList ?? new List<ActivityData>())
            {
                var same = sa.ActivityDataList.Where(x => x.StepName == ad.StepName && x.StepIndex == ad.StepIndex && x.FieldName == ad.FieldName).ToList();
                if (ad.IsMultiValue && same.Any(x => x.ValueString == ad.ValueString && x.ValueInt32 == ad.ValueInt32 && x.AttachmentId == ad.AttachmentId))
                    continue;
                if (!ad.IsMultiValue)
                    sa.ActivityDataList.RemoveAll(same.Contains);
                var data = Copy(ad);
                data.LastModify = now;
                sa.ActivityDataList.Add(data);
            }
            foreach (var step in c.StepList ?? new List<CustomStep>())
            {
                sa.StepList.RemoveAll(x => x.StepName == step.StepName && x.StepIndex == step.StepIndex);
                sa.StepList.Add(Copy(step));
            }
            sa.Version++;
            sa.LastModify = now;
            return new ResCommitActivity { IdMap = map };
        }

        ActivityPartecipation MergePartecipation(ActivityPartecipation sent, ScheduledActivity sa, int userId, ActivityIdMap map, DateTime now)
        {
            // step states need their user's participation: one is made when the device sent none
            var part = sa.ActivityPartecipation.FirstOrDefault(p => p.UserId == userId);
            if (part == null)
            {
                part = new ActivityPartecipation { ActivityPartecipationId = Next(Data.Activities.SelectMany(a => a.ActivityPartecipation).Select(p => p.ActivityPartecipationId)), UserId = userId, ScheduledActivityId = sa.ScheduledActivityId, Date = now, LastModify = now, Version = 1 };
                sa.ActivityPartecipation.Add(part);
            }
            if (sent == null)
                return part;
            map.ActivityPartecipationIds = new IdMap(sent.ActivityPartecipationId, part.ActivityPartecipationId);
            part.ScheduledActivityId = sa.ScheduledActivityId;
            part.Note = sent.Note;
            part.Hour = sent.Hour;
            part.Minute = sent.Minute;
            part.Date = sent.Date;
            part.TravelGoingHour = sent.TravelGoingHour;
            part.TravelReturnHour = sent.TravelReturnHour;
            part.HourExtra = sent.HourExtra;
            part.Receipt = sent.Receipt;
            part.Km = sent.Km;
            part.Vehicle = sent.Vehicle;
            part.Version++;
            part.LastModify = now;
            foreach (var usage in sent.ActivityPartecipationUsages ?? new List<ActivityPartecipationUsage>())
            {
                var old = part.ActivityPartecipationUsages.FirstOrDefault(u => u.ActivityPartecipationUsageId == usage.ActivityPartecipationUsageId
                    || usage.LocalToken != null && u.LocalToken == usage.LocalToken);
                if (old == null)
                {
                    old = Copy(usage);
                    old.ActivityPartecipationUsageId = Next(Data.Activities.SelectMany(a => a.ActivityPartecipation).SelectMany(p => p.ActivityPartecipationUsages).Select(u => u.ActivityPartecipationUsageId));
                    part.ActivityPartecipationUsages.Add(old);
                }
                old.ActivityPartecipationId = part.ActivityPartecipationId;
                old.ToolId = usage.ToolId;
                old.UsedQty = usage.UsedQty;
                old.WarehouseId = usage.WarehouseId;
                old.Version++;
                old.LastModify = now;
                map.ActivityPartecipationUsageIds.Add(new IdMap(usage.ActivityPartecipationUsageId, old.ActivityPartecipationUsageId));
            }
            return part;
        }

        /// <summary>Creates or updates a ticket; IdMap.TicketIds always set, ActivityStepIds left null (the client's mapping reads them with the activity's ids).</summary>
        ResBase CommitTicket(CmdCommitTicket c, Session s)
        {
            var sent = c.Ticket;
            if (sent == null)
                return Error(Codes.missingParameters);
            var t = sent.TicketId > 0 ? Data.Tickets.FirstOrDefault(x => x.TicketId == sent.TicketId) : null;
            if (t == null && sent.LocalToken != null)
                t = Data.Tickets.FirstOrDefault(x => x.LocalToken == sent.LocalToken);
            var map = new ActivityIdMap { TicketStepIds = new List<IdMap>() };
            if (t != null && sent.TicketId > 0 && sent.Version != t.Version)
            {
                map.TicketIds = new IdMap(t.TicketId, t.TicketId);
                return new ResCommitTicket { IdMap = map, OutOfDate = true };
            }
            if (t == null)
            {
                t = Copy(sent);
                t.TicketId = Next(Data.Tickets.Select(x => x.TicketId));
                t.LocalTicketId = sent.TicketId;
                t.ActivityCreatorUserId = s.User.UserId;
                t.TicketSteps = new List<TicketStep>();
                Data.Tickets.Add(t);
            }
            map.TicketIds = new IdMap(sent.TicketId, t.TicketId);
            foreach (var step in sent.TicketSteps ?? new List<TicketStep>())
            {
                var old = t.TicketSteps.FirstOrDefault(x => x.TicketStepId == step.TicketStepId || step.LocalToken != null && x.LocalToken == step.LocalToken);
                if (old == null)
                {
                    old = Copy(step);
                    old.LocalTicketStepId = step.TicketStepId;
                    old.TicketStepId = Next(Data.Tickets.SelectMany(x => x.TicketSteps).Select(x => x.TicketStepId));
                    t.TicketSteps.Add(old);
                }
                old.ShortDescr = step.ShortDescr;
                old.LongDescr = step.LongDescr;
                old.PictureRequired = step.PictureRequired;
                old.Index = step.Index;
                old.Dirty = false;
                map.TicketStepIds.Add(new IdMap(step.TicketStepId, old.TicketStepId));
            }
            t.ShortDescr = sent.ShortDescr;
            t.LongDescr = sent.LongDescr;
            t.Notes = sent.Notes;
            t.Version++;
            t.LastModify = Tick();
            return new ResCommitTicket { IdMap = map };
        }
    }
}
