/*
 * Keeps a local SQLite copy of scheduled activities and their field values (ActivityData) in step
 * with a server, and records changes made in the app. The Dirty flag ties the pieces together:
 * rows created or edited locally are set Dirty, data arriving from the server skips or keeps Dirty
 * rows rather than overwriting them, and GetMaxLastModify considers only rows that are not Dirty.
 * An activity created in the app gets a fresh LocalToken, and a later server copy carrying that
 * token is matched to it and moved onto the server's id. Work that touches several rows or tables
 * runs inside RunInTransactionAsync, so it commits or rolls back as a whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteria.Storage.Entities;
using rides.protocol;
using SQLite;
using System.Collections.Concurrent;
using Briteria.UIEntities.Entities;
using System.Runtime.InteropServices;
using rides.protocol.Entities;
using rides.protocol.Commands;

namespace Briteria.Storage.Repositories
{
  public partial class ActivityDbRepoAsync : DbRepoAsync<DB_ScheduledActivity>
  {
    #region scheduled activity

    /// <summary>
    /// Returns the newest LastModify, with its ScheduledActivityId, among rows that are not Dirty
    /// and, when states are given, are in one of those states. The pair (DateTime.MinValue, 0)
    /// comes back when no row qualifies, when that row has no LastModify, or when anything throws.
    /// </summary>
    public async Task<Tuple<DateTime,int>>GetMaxLastModify(params ActivityState[] activityStates)
    {
      try
      {
        string where;
        // With two states whose integer values are 1 and 3, the clause becomes "WHERE DIRTY = 0
        // AND ( State = 1 OR  State = 3)". With null or no states, only the Dirty filter applies.
        if (activityStates != null && activityStates.Any())
        {
          where = $"WHERE DIRTY = 0 AND ({string.Join(" OR ", activityStates.Select(s => $" State = {(int)s}"))})";
        }
        else
          where = $"WHERE DIRTY = 0 ";

        // GetMaxLastModifyEntity receives the whole clause, including the WHERE keyword.
        DB_ScheduledActivity sa = await this.GetMaxLastModifyEntity(where);
        if (sa == null || sa.LastModify == null)
          return new Tuple<DateTime, int>(DateTime.MinValue, 0);

        return new Tuple<DateTime, int>(sa.LastModify.Value, sa.ScheduledActivityId);
      }
      catch (Exception ex)
      {
        return new Tuple<DateTime, int>(DateTime.MinValue, 0);
      }
    }

    /// <summary>
    /// Returns the ids of activities in state 0 whose ExecutionDate falls in a window around today
    /// in UTC. It blocks on the query rather than awaiting it.
    /// </summary>
    public List<int> GetNextScheduledActivities(int maximumActivityRunningDays)
    {
      // With maximumActivityRunningDays = 2 and today at 00:00 UTC, the window runs from two days
      // ago at 00:00 to three days ahead at 00:00. Both bounds are inclusive.
      DateTime minDT = DateTime.UtcNow.Date.AddDays(-maximumActivityRunningDays);
      DateTime maxDt = DateTime.UtcNow.Date.AddDays(maximumActivityRunningDays + 1);
      // The bounds are written into the SQL as tick counts, so the comparison assumes
      // ExecutionDate is stored as ticks.
      string sql = $" SELECT * " +
        $" FROM ScheduledActivity " +
        $" WHERE " +
        $"    State = 0 " +
        $"    AND ExecutionDate >= {minDT.Ticks} " +
        $"    AND ExecutionDate <= {maxDt.Ticks} ";
      return _db.QueryAsync<DB_ScheduledActivity>(sql).Result
        .Select(s => s.ScheduledActivityId).ToList();
    }

    /// <summary>
    /// Applies one activity received from the server inside a single transaction. Its row is
    /// matched by LocalToken to an activity created in the app, or else by ScheduledActivityId, and
    /// is then updated or inserted. The activity's field data is merged only on the
    /// ScheduledActivityId path.
    /// </summary>
    public async Task InsertOrUpdateScheduledActivityFromServer(rides.protocol.ScheduledActivity activity, int userId)
    {
      var oldId = 0;
      bool hasLocalId = false;
      int localScheduledActivityId = 0;
      await _db.RunInTransactionAsync(c =>
      {
        DB_ScheduledActivity local = null;

        //Ho ricevuto una conferma di salvataggio di un progettino in locale
        //Il server mi ha rimandato i progettini. In locale IN UN'UNICA TRANSAZIONE devo:
        //- mettere Dirty a false
        //- aggiornare eventualmente l'id locale con quello del server
        //- aggiungere o aggiornare eventuali eventi (pianificati)
        if (activity.LocalToken != null && c.Table<DB_ScheduledActivity>()
          .Where(sa => sa.ActivityId == 0 && sa.LocalToken == activity.LocalToken).FirstOrDefault()
          is var contemporary && contemporary != null)
        {
          // The old key is captured before SetScheduledActivityFromServer replaces it with the
          // server's ScheduledActivityId.
          oldId = contemporary.ScheduledActivityId;
          SetScheduledActivityFromServer(activity, userId, contemporary);
          // Moves the row's key from the local id to the server id, so that the following Update,
          // which locates the row by primary key, finds it under the new id.
          c.Execute("UPDATE ScheduledActivity SET ScheduledActivityId = ? WHERE ScheduledActivityId = ?", contemporary.ScheduledActivityId, oldId);
          c.Update(contemporary);

          // This path leaves local null, so the ActivityData merge below is skipped for a token
          // match.
          if (contemporary.LocalScheduledActivityId.HasValue)
          {
            hasLocalId = true;
            localScheduledActivityId = contemporary.LocalScheduledActivityId.Value;
          }
        }
        else
        {
          local = c.Table<DB_ScheduledActivity>().Where(sa => sa.ScheduledActivityId == activity.ScheduledActivityId)
            .FirstOrDefault();
          if (local == null)
          {
            local = new DB_ScheduledActivity();
            SetScheduledActivityFromServer(activity, userId, local);
            c.Insert(local);
          }
          else
          {
            SetScheduledActivityFromServer(activity, userId, local);
            c.Update(local);
          }
        }

        // Merging runs in two passes. The loop first collects rows into addDataToLocal, and the
        // second loop then writes them.
        if (local != null)
        {
          List<DB_ActivityData> addDataToLocal = new();
          List<int> deleteDataToLocal = new();
          // A null ActivityDataList is treated as empty, so no data is merged.
          foreach (ActivityData ad in activity.ActivityDataList ?? new List<ActivityData>())
          {
            // Finds a local row identical in coordinates (step name, step index, field name) and
            // in ValueInt32 and AttachmentId. "IS ?" is used so that a null parameter matches a
            // null column, which "=" would not.
            DB_ActivityData local_ad = c.Query<DB_ActivityData>(
              "SELECT * FROM ActivityData WHERE " +
              "ScheduledActivityId = ?  " +
              "AND StepName = ? " +
              "AND StepIndex = ? " +
              "AND FieldName = ? " +
              "AND ValueInt32 IS ? " +
              "AND AttachmentId IS ? ",
              local.ScheduledActivityId, ad.StepName, ad.StepIndex, ad.FieldName, ad.ValueInt32, ad.AttachmentId)
              .FirstOrDefault();

            // Every local row at the same coordinates, whatever its value. It is only consulted
            // for multi-value fields.
            var isMultiValueDeteched = c.Query<DB_ActivityData>(
              "SELECT * FROM ActivityData WHERE " +
              "ScheduledActivityId = ?  " +
              "AND StepName = ? " +
              "AND StepIndex = ? " +
              "AND FieldName = ?",
              local.ScheduledActivityId, ad.StepName, ad.StepIndex, ad.FieldName);
            //Se in locale era marcato Dirty, faccio sopravvivere il locale, in quanto NON  
            //deve aver vinto il record del server, ma quello dell'utente loggato

            if (local_ad != null)
            {
              // The local row is Dirty, so the server item is skipped entirely and the user's edit
              // is kept.
              if (local_ad.Dirty == true)
              {
                continue;
              }

              if (ad.IsMultiValue)
              {
                //Verifico se ho una versione più aggiornata da cancellare e da non aggiungere in locale
                //se non è Dirty 
                if (isMultiValueDeteched != null && isMultiValueDeteched.Count > 0)
                {
                  // Deletes local rows at these coordinates that have no value-equal item anywhere
                  // in the server's full ActivityDataList, not only among items at these
                  // coordinates.
                  var idsDelete = GetActivityDataToRemove(isMultiValueDeteched, activity.ActivityDataList);
                  foreach (var id in idsDelete)
                  {
                    c.Delete<DB_ActivityData>(id);
                  }
                }
              }

              /*dammi tutti gli attachementId che non sono nella lista ad*/
              List<DB_ActivityData> oldDeleted = c.Query<DB_ActivityData>(
                "SELECT * FROM ActivityData WHERE " +
              "ScheduledActivityId = ?  " +
              "AND StepName = ? " +
              "AND StepIndex = ? " +
              "AND FieldName = ? " +
              "AND AttachmentId <> 0 " +
              "AND AttachmentId not in (select AttachmentId from ActivityData ad where ad.ScheduledActivityId = ? and ad.StepName = ? and ad.StepIndex = ? and ad.FieldName =? and ad.AttachmentId=0) ",
                local.ScheduledActivityId, ad.StepName, ad.StepIndex, ad.FieldName,
                 activity.ScheduledActivityId, ad.StepName, ad.StepIndex, ad.FieldName);

              // Queues each given row with Dirty cleared. Rows without an attachment are queued as
              // read. Rows with an attachment are re-read by ActivityDataId, and the stored copy
              // is queued when it still exists.
              Action<List<DB_ActivityData>> reload = (l) =>
              {
                foreach (DB_ActivityData firstAd in l)
                {
                  DB_ActivityData _local = c.Query<DB_ActivityData>(
                 "SELECT * FROM ActivityData WHERE " +
                 "ActivityDataId = ?",
                     firstAd.ActivityDataId).FirstOrDefault();
                  firstAd.ScheduledActivityId = int.Parse(firstAd.ScheduledActivityId + "");
                  firstAd.Dirty = false;

                  if (firstAd.AttachmentId == null || firstAd.AttachmentId == 0)
                  {
                    addDataToLocal.Add(firstAd);
                  }
                  else
                  {
                    if (_local == null)
                    {
                      addDataToLocal.Add(firstAd);
                    }
                    else
                    {
                      addDataToLocal.Add(_local.PopulateFromDBEntity());
                    }
                  }
                }

              };

              reload(oldDeleted);
            }
            else
            {
              /* non trovato lo aggiungo */
              List<DB_ActivityData> oldDeleted = c.Query<DB_ActivityData>(
               "SELECT * FROM ActivityData WHERE " +
             "ScheduledActivityId = ?  " +
             "AND StepName = ? " +
             "AND StepIndex = ? " +
             "AND FieldName = ? " +
             "AND AttachmentId not in (select AttachmentId from ActivityData ad where ad.ScheduledActivityId = ? and ad.StepName = ? and ad.StepIndex = ? and ad.FieldName =? and ad.AttachmentId =0)  ",
               local.ScheduledActivityId, ad.StepName, ad.StepIndex, ad.FieldName,
                activity.ScheduledActivityId, ad.StepName, ad.StepIndex, ad.FieldName);

              Action<List<DB_ActivityData>> reload = (l) =>
                {
                  foreach (DB_ActivityData firstAd in l)
                  {
                    DB_ActivityData _local = c.Query<DB_ActivityData>(
                   "SELECT * FROM ActivityData WHERE " +
                   "ActivityDataId = ?",
                       firstAd.ActivityDataId).FirstOrDefault();
                    firstAd.ScheduledActivityId = int.Parse(firstAd.ScheduledActivityId + "");
                    firstAd.Dirty = false;

                    if (firstAd.AttachmentId == null || firstAd.AttachmentId == 0)
                    {
                      addDataToLocal.Add(firstAd);
                    }
                    else
                    {
                      if (_local == null)
                      {
                        addDataToLocal.Add(firstAd);
                      }
                      else
                      {
                        addDataToLocal.Add(_local.PopulateFromDBEntity());
                      }
                    }
                  }

                };

              reload(oldDeleted);

              // The server item itself is queued after the existing rows at its coordinates.
              addDataToLocal.Add(ad.PopulateFromDBEntity());
            }
          }

          foreach (var idToDel in deleteDataToLocal)
          {
            c.Delete<DB_ActivityData>(idToDel);
          }

          List<int> deprecateIds = new List<int>();

          // Second pass. Each queued row is looked up by ActivityDataId and then inserted,
          // replaced or left alone.
          foreach (DB_ActivityData ad in addDataToLocal)
          {
            var ent = c.Table<DB_ActivityData>().Where(a => a.ActivityDataId == ad.ActivityDataId).FirstOrDefault();

            // True only when a row with this ActivityDataId exists and belongs to the same
            // ScheduledActivityId.
            bool hasActivitiOnTheTable = c.Table<DB_ActivityData>().Where(a => a.ActivityDataId == ad.ActivityDataId)
              .Where(a => a.ScheduledActivityId == ad.ScheduledActivityId).Count() > 0;
            if (ent == null)
            {
              // No row has this id, so a new entity is built from the queued values, with an
              // AttachmentId of 0 stored as null.
              ent = new DB_ActivityData()
              {
                StepTaskExecDate = ad.StepTaskExecDate,
                ScheduledActivityId = ad.ScheduledActivityId,
                StepName = ad.StepName,
                StepIndex = ad.StepIndex,
                FieldName = ad.FieldName,
                ValueInt32 = ad.ValueInt32,

                ValueBool = ad.ValueBool,
                ValueDateTime = ad.ValueDateTime,
                ValueFloat = ad.ValueFloat,
                ValueString = ad.ValueString,
                ValueReferenceTable = ad.ValueReferenceTable,
                IsMultiValue = ad.IsMultiValue,
                Version = ad.Version,
                LastModify = ad.LastModify,

                AttachmentId = ad.AttachmentId == 0 ? null : ad.AttachmentId,
              };

              c.InsertOrReplace(ent);
            }
            else
            {
              // An existing multi-value row is written only when the queued value has a non-empty
              // ValueString and no row with this id exists under this activity. It is then stamped
              // with today's UTC date.
              if (ent.IsMultiValue == true)
              {
                //Se ha la stessa chiave di un riga da cancellare, allora non devo inserirla
                var der = deprecateIds.Where(i => i.Equals(ad.ActivityDataId));

                if (!string.IsNullOrEmpty(ad.ValueString) && (der == null || der.Count() == 0))
                {
                  if (!hasActivitiOnTheTable)
                  {
                    ad.StepTaskExecDate = DateTime.UtcNow.Date;

                    ent = ad.PopulateFromDBEntity();

                    ent = new DB_ActivityData()
                    {
                      StepTaskExecDate = ad.StepTaskExecDate,
                      ScheduledActivityId = ad.ScheduledActivityId,
                      StepName = ad.StepName,
                      StepIndex = ad.StepIndex,
                      FieldName = ad.FieldName,
                      ValueInt32 = ad.ValueInt32,

                      ValueBool = ad.ValueBool,
                      ValueDateTime = ad.ValueDateTime,
                      ValueFloat = ad.ValueFloat,
                      ValueString = ad.ValueString,
                      ValueReferenceTable = ad.ValueReferenceTable,
                      IsMultiValue = ad.IsMultiValue,
                      Version = ad.Version,
                      LastModify = ad.LastModify,

                      AttachmentId = ad.AttachmentId == 0 ? null : ad.AttachmentId,
                    };

                    c.InsertOrReplace(ent);
                  }
                }
              }
              else
              {
                // An existing single-value row is overwritten by key with the queued values, and
                // StepTaskExecDate is reset to today's UTC date.
                ad.StepTaskExecDate = DateTime.UtcNow.Date;

                ent = ad.PopulateFromDBEntity();

                c.InsertOrReplace(ent);
              }
            }
          }
        }
      });
    }

    // The activity's row from the server's copy (as ActivityDbRepo.InsertOrUpdateScheduledActivityFromServer aligns it).
    private void SetScheduledActivityFromServer(rides.protocol.ScheduledActivity activity, int userId, DB_ScheduledActivity entity)
    {
      // Whether the entity is new must be read before the next line overwrites its id with the
      // server's.
      bool isNew = entity.ScheduledActivityId == 0;
      entity.ScheduledActivityId = activity.ScheduledActivityId;
      EntityHelper.AlignDbEntityWithProtocolEntity(ref entity, activity, true, isNew);
    }

    /// <summary>
    /// Replaces the stored history of an activity's field data with the server's list, inside the
    /// caller's connection. Every coordinate that holds a Dirty local row keeps its local rows and
    /// ignores the server's items.
    /// </summary>
    private void InsertOrUpdateActivityDataFromServer(SQLiteConnection c, rides.protocol.ScheduledActivity activity)
    {
      //Lista di ActivityData da aggiungere o meglio 
      //la verità dello storico attualmente nel DB
      if (activity.ActivityDataList == null)
      {
        // The null list is replaced on the caller's object, so later code in the method can
        // enumerate it.
        activity.ActivityDataList = new List<ActivityData>();
      }
      var localActivityDatas = c.Table<DB_ActivityData>().Where(a => a.ScheduledActivityId == activity.ScheduledActivityId).ToList();

      // Coordinates (step name, step index, field name) where at least one local row is Dirty.
      // Server items at these coordinates are dropped further down.
      var coordsOfDirtyFields = localActivityDatas
        .GroupBy(ad => new { StepName = ad.StepName, StepIndex = ad.StepIndex, FieldName = ad.FieldName })
        .Where(g => g.Any(ad => ad.Dirty == true))
        .Select(g => g.Key)
        .ToList();

      //Cordinate che il server manda
      var coordsOfServerFields = activity.ActivityDataList
        .GroupBy(ad => new { StepName = ad.StepName, StepIndex = ad.StepIndex, FieldName = ad.FieldName })
        .Select(g => g.Key)
        .ToList();

      // When a coordinate has several rows and one is Dirty, its clean siblings are flagged Dirty
      // in memory only, so that the delete below spares them. For example, rows A (Dirty) and B
      // (clean) at one coordinate both survive, while a lone clean row at another coordinate is
      // deleted.
      var markDirtyIds = localActivityDatas
        .GroupBy(ad => new { StepName = ad.StepName, StepIndex = ad.StepIndex, FieldName = ad.FieldName })
        .Where(g => g.Count() > 1 && g.Any(ad => ad.Dirty == true))
        .SelectMany(ad => ad).Where(ad => ad.Dirty == false)
        .Select(ad => ad.ActivityDataId.Value).ToList();
      foreach (var markDirtyId in markDirtyIds)
      {
        localActivityDatas.First(ad => ad.ActivityDataId == markDirtyId).Dirty = true;
      }

      // Every row still not flagged is deleted. After this, the only local rows left are those at
      // coordinates holding a Dirty row.
      var toRemove = localActivityDatas
        .Where(ad => ad.Dirty != true)
        .Select(ad => ad.ActivityDataId.Value).ToList();

      foreach (var id in toRemove.ToList())
      {
        c.Delete<DB_ActivityData>(id);
      }

      if (activity.ActivityDataList.Any())
      {
        // Only server items at coordinates with no Dirty local row go on.
        List<ActivityData> adDedup = activity.ActivityDataList
          .Where(ad => !coordsOfDirtyFields.Any(k => k.StepName == ad.StepName && k.StepIndex == ad.StepIndex && k.FieldName == ad.FieldName)).ToList();

        var adsMulti = adDedup.Where(ad => ad.IsMultiValue)
          .GroupBy(ad => new { StepName = ad.StepName, StepIndex = ad.StepIndex, FieldName = ad.FieldName }).ToList();

        foreach (var adMulti in adsMulti)
        {
          var lda = localActivityDatas.Where(a => a.StepName == adMulti.Key.StepName && a.StepIndex == adMulti.Key.StepIndex && a.FieldName == adMulti.Key.FieldName).ToList();
          // For each multi-value coordinate, deletes the local rows that have no value-equal
          // partner among the server's items for that coordinate.
          var removeFromEnd = GetActivityDataToRemove(lda, adMulti.ToList());
          foreach (var id in removeFromEnd)
          {
            c.Delete<DB_ActivityData>(id);
          }
        }

        foreach (ActivityData actData in adDedup)
        {
          DB_ActivityData ad = null;
          // A single-value item reuses the first local row at its coordinates. A multi-value item
          // also requires ValueInt32 and ValueString to match.
          if (!actData.IsMultiValue)
          {
            ad = localActivityDatas.FirstOrDefault(a => a.StepName == actData.StepName
            && a.StepIndex == actData.StepIndex
            && a.FieldName == actData.FieldName);
          }
          else
          {
            ad = localActivityDatas.FirstOrDefault(a => a.StepName == actData.StepName
           && a.StepIndex == actData.StepIndex
           && a.FieldName == actData.FieldName
           && a.ValueInt32 == actData.ValueInt32
           && a.ValueString == actData.ValueString);
          }
          // A match still carries its ActivityDataId, so InsertOrReplace below writes it back
          // under the same key, even though the row was deleted above. Only an unmatched item gets
          // a new entity.
          if (ad == null)
          {
            //Se cambia l'id del DB_ActivityData può creare doppioni che si porta dietro la stessa data:
            //è buona norma assegnare SEMPRE la data di server
            ad = new DB_ActivityData() { StepTaskExecDate = actData.StepTaskExecUtcDate };
          }
          // A reused row keeps its own StepTaskExecDate. All value fields and the AttachmentId are
          // taken from the server.
          ad.ScheduledActivityId = activity.ScheduledActivityId;
          ad.StepName = actData.StepName;
          ad.StepIndex = actData.StepIndex;
          ad.FieldName = actData.FieldName;
          ad.ValueInt32 = actData.ValueInt32;
          // The server's double value is narrowed to float for storage.
          ad.ValueFloat = actData.ValueFloat == null ? null : (float?)actData.ValueFloat;
          ad.ValueString = actData.ValueString;
          ad.ValueBool = actData.ValueBool;
          ad.ValueDateTime = actData.ValueDateTime;
          ad.ValueReferenceTable = actData.ValueReferenceTable;
          ad.IsMultiValue = actData.IsMultiValue;
          ad.Version = actData.Version;
          ad.LastModify = actData.LastModify;
          ad.AttachmentId = actData.AttachmentId;
          c.InsertOrReplace(ad);
        }
      }
    }

    /// <summary>
    /// Pairs stored rows with incoming items one-to-one, using IsActivityDataEqual, and returns the
    /// ActivityDataId of each stored row left without a partner. For stored ValueInt32 values [5,
    /// 5, 7] and incoming [5, 7], the first 5 and the 7 are paired, so only the second 5's id is
    /// returned.
    /// </summary>
    private List<int> GetActivityDataToRemove(List<DB_ActivityData> dbAdList, List<ActivityData> toAddList)
    {
      // With no stored rows there is nothing to delete, even if incoming items exist.
      if (!dbAdList.Any()) return new List<int>();
      var toDelete = new List<DB_ActivityData>(dbAdList);
      var toAdd = new List<ActivityData>(toAddList);
      foreach (var item in dbAdList)
      {
        // Once every incoming item is used, the remaining stored rows stay in toDelete unexamined.
        if (!toAdd.Any())
          break;

        ActivityData candidate = null;
        foreach (var itemadd in toAdd)
        {
          if (IsActivityDataEqual(item, itemadd))
          {
            //trovato corrispondente, rimuovilo da quelli da riaggiungere e da quelli da rimuovere
            toDelete.Remove(item);
            candidate = itemadd;
            break;
          }
        }
        if (candidate != null)
        {
          // Each incoming item can pair with only one stored row, so duplicate values need
          // duplicate items to be kept.
          toAdd.Remove(candidate);
        }
      }

      return toDelete.Select(d => d.ActivityDataId.Value).ToList();
    }

    /// <summary>
    /// Compares value fields only. Coordinates, attachment, version and dates other than
    /// ValueDateTime are ignored.
    /// </summary>
    bool IsActivityDataEqual(DB_ActivityData a, ActivityData b)
    {
      if (a.ValueBool != b.ValueBool)
        return false;
      if (a.ValueDateTime != b.ValueDateTime)
        return false;
      // The stored float is widened to double before being compared with the server's double. Two
      // nulls compare as equal.
      double? aAsDouble = a.ValueFloat == null ? null : (double?)a.ValueFloat;
      if (aAsDouble != b.ValueFloat)
        return false;
      if (a.ValueInt32 != b.ValueInt32)
        return false;
      if (a.ValueString != b.ValueString)
        return false;
      if (a.ValueReferenceTable != b.ValueReferenceTable)
        return false;
      return true;
    }

    /// <summary>
    /// Creates a new app-side activity in one transaction. It writes the activity row, a
    /// participation row carrying the note, a single step at index 0 and a permission row for the
    /// creating user. After the commit it re-reads the activity through GetScheduledActivity.
    /// </summary>
    public async Task<ScheduledActivityEx> InsertScheduledActivityFromApp(CreateNewActivityParameter cp)
    {
      int newId = 0;
      int? newLocalId = 0;

      await _db.RunInTransactionAsync(c =>
      {
        //Un record in ScheduledActivity
        var newSA = new DB_ScheduledActivity();
        // The same generated value fills both the id and the local id, so the row can be found by
        // either until the server assigns its own id.
        int timespanid = LocalEntityHelper.GetNewTimeStampId();
        newSA.ScheduledActivityId = timespanid;
        newSA.LocalScheduledActivityId = timespanid;
        newSA.ScheduledActivityName = cp.Description;
        newSA.ShortDescr = cp.Description;
        newSA.LongDescr = cp.Description;
        newSA.ActivityCreatorUserId = cp.UserId;
        newSA.InsertByOperator = true;
        newSA.RideId = cp.CategoryRide.RideId ?? 0;
        newSA.CategoryId = cp.CategoryRide.CategoryId ?? 0;
        newSA.UrgencyCodeId = cp.PriorityId;
        newSA.ActivityTypeId = cp.TypeId;
        newSA.ExecutionDate = DateTime.UtcNow.Date;
        newSA.Ticket = cp.IsTicket;
        // A null ActivityState from the caller falls back to ActivityState.Create.
        newSA.State = cp.ActivityState ?? ActivityState.Create;
        newSA.StateLastModify = DateTime.UtcNow;
        // This token is what InsertOrUpdateScheduledActivityFromServer later matches against the
        // server's copy.
        newSA.LocalToken = Guid.NewGuid();
        // Dirty marks the activity as pending upload and keeps it out of GetMaxLastModify.
        newSA.Dirty = true;
        c.Insert(newSA);

        //Un record in ActivityPartecipation con la nota
        var newAP = new DB_ActivityPartecipation();
        var ts = LocalEntityHelper.GetNewTimeStampId();
        newAP.ActivityPartecipationId = ts;
        newAP.LocalActivityPartecipationId = ts;
        newAP.ScheduledActivityId = newSA.ScheduledActivityId;
        newAP.LocalScheduledActivityId = newSA.LocalScheduledActivityId;
        newAP.UserId = cp.UserId;
        newAP.Date = DateTime.UtcNow;
        newAP.Note = cp.Notes;
        // Hour and Minute are set only when a time was supplied.
        if (cp.Time.HasValue)
        {
          newAP.Hour = cp.Time.Value.Hour;
          newAP.Minute = cp.Time.Value.Minute;
        }
        newAP.Dirty = true;
        c.Insert(newAP);

        //Un record in ActivityStep
        var newStep = new DB_ActivityStep();
        var ts2 = LocalEntityHelper.GetNewTimeStampId();
        newStep.StepId = ts2;
        newStep.LocalStepId = ts2;
        newStep.ScheduledActivityId = newSA.ScheduledActivityId;
        newStep.LocalScheduledActivityId = newSA.LocalScheduledActivityId;
        newStep.ShortDescr = cp.Description;
        newStep.LongDescr = cp.Description;
        newStep.Index = 0;
        newStep.PictureRequired = false;
        // The step shares the activity's LocalToken.
        newStep.LocalToken = newSA.LocalToken;
        c.Insert(newStep);

        //un record in ScheduledActivity_User_Permission
        var newSAUP = new DB_ScheduledActivity_User_Permission();
        newSAUP.UserId = cp.UserId;
        newSAUP.ScheduledActivityId = newSA.ScheduledActivityId;
        c.Insert(newSAUP);

        // The ids are copied out of the lambda so that the activity can be reloaded after the
        // transaction has committed.
        newId = newSA.ScheduledActivityId;
        newLocalId = newSA.LocalScheduledActivityId;
      });

      var newsa = await GetScheduledActivity(newId, newLocalId, true);
      return newsa;
    }

    /// <summary>
    /// Records a state change and GPS coordinates, and always marks the activity Dirty. When the
    /// activity has a local id, its current key is resolved inside a transaction. Otherwise the row
    /// is found directly by ScheduledActivityId.
    /// </summary>
    public async Task UpdateScheduledActivityState(ScheduledActivityEx scheduledActivity, ActivityState newState, ActivityState oldState, string gps = null)
    {
      if (scheduledActivity.LocalScheduledActivityId != null)
      {
        await _db.RunInTransactionAsync(c =>
        {
          var saId = LocalEntityHelper.GetScheduledActivityIdFromDb(c, scheduledActivity);
          var saFromDb = c.Find<DB_ScheduledActivity>(saId);
          saFromDb.Dirty = true;
          // A different state on an activity with a non-zero ActivityId is stored as
          // ConflictedState, leaving State untouched. For example, a stored Create state with
          // ActivityId 12 and a new state of anything else leaves State as Create. In every other
          // case State is set and any conflict is cleared.
          if (newState != saFromDb.State && saFromDb.ActivityId != 0)
          {
            //Gestione concorrenza
            saFromDb.ConflictedState = newState;
            saFromDb.ConflictedStateLastModify = DateTime.UtcNow;
          }
          else
          {
            saFromDb.State = newState;
            saFromDb.StateLastModify = DateTime.UtcNow;
            saFromDb.ConflictedState = null;
            saFromDb.ConflictedStateLastModify = null;
          }
          // GPS is overwritten even when none is passed, which clears a stored value.
          saFromDb.CoordinateGPS = gps;
          c.Update(saFromDb);
        });
      }
      else
      {
        // Same state and conflict rule as above, applied without a transaction.
        var saFromDb = await _db.FindAsync<DB_ScheduledActivity>(scheduledActivity.ScheduledActivityId);
        saFromDb.Dirty = true;
        if (newState != saFromDb.State && saFromDb.ActivityId != 0)
        {
          //Gestione concorrenza
          saFromDb.ConflictedState = newState;
          saFromDb.ConflictedStateLastModify = DateTime.UtcNow;
        }
        else
        {
          saFromDb.State = newState;
          saFromDb.StateLastModify = DateTime.UtcNow;
          saFromDb.ConflictedState = null;
          saFromDb.ConflictedStateLastModify = null;
        }
        saFromDb.CoordinateGPS = gps;
        await _db.UpdateAsync(saFromDb);
      }
    }

    /// <summary>
    /// Re-keys an activity's related rows after its id may have changed. Nothing happens when the
    /// activity has no local id, when both the passed id and the stored id are negative, or when
    /// either of them is 0.
    /// </summary>
    public Task UpdateScheduledActivityDetailFromApp(ScheduledActivityEx activity)
    {
      if (activity.LocalScheduledActivityId == null)
        return Task.CompletedTask;
      return _db.RunInTransactionAsync(c =>
      {
        int scheduledActivityId = LocalEntityHelper.GetScheduledActivityIdFromDb(c, activity);
        if (activity.ScheduledActivityId < 0 && scheduledActivityId < 0)
          return;
        // The passed id is negative but the stored one is positive. Participation, step and
        // step-state rows are moved from the local activity id to the stored one, and each step
        // gets the id resolved by GetStepIdFromDb.
        if (activity.ScheduledActivityId < 0 && scheduledActivityId > 0)
        {
          //La stessa attività è stata passata a server e conclusa in un'altra sessione
          string cmdActivityPartecipation = "UPDATE ActivityPartecipation SET ScheduledActivityId = ? WHERE ScheduledActivityId = ?";
          c.Execute(cmdActivityPartecipation, new object[] { scheduledActivityId, activity.LocalScheduledActivityId });
          foreach (var step in activity.Steps)
          {
            int stepId = LocalEntityHelper.GetStepIdFromDb(c, step);
            string cmdActivityStep = "UPDATE ActivityStep SET ScheduledActivityId = ?, StepId = ? WHERE ScheduledActivityId = ? and StepId = ?";
            c.Execute(cmdActivityStep, new object[] { scheduledActivityId, stepId, activity.LocalScheduledActivityId, step.LocalStepId });
            string cmdActivityStepState = "UPDATE ActivityStepState SET ScheduledActivityId = ?, StepId = ? WHERE ScheduledActivityId = ? and StepId = ?";
            c.Execute(cmdActivityStepState, new object[] { scheduledActivityId, stepId, activity.LocalScheduledActivityId, step.LocalStepId });
          }
        }
        else if (activity.ScheduledActivityId > 0)
        {
          //Ho completato l'attività su Server ma la devo aggiornare rispetto a nuove attività inserite da altri utenti
          foreach (var step in activity.Steps)
          {
            int stepId = LocalEntityHelper.GetStepIdFromDb(c, step);
            string cmdActivityStep = "UPDATE ActivityStep SET StepId = ? WHERE ScheduledActivityId = ? and StepId = ?";
            c.Execute(cmdActivityStep, new object[] { stepId, scheduledActivityId, step.LocalStepId });
            string cmdActivityStepState = "UPDATE ActivityStepState SET StepId = ? WHERE ScheduledActivityId = ? and StepId = ?";
            c.Execute(cmdActivityStepState, new object[] { stepId, scheduledActivityId, step.LocalStepId });
          }
        }
      });
    }

    /// <summary>
    /// Runs the connection-level overload inside its own transaction.
    /// </summary>
    public Task UpdateScheduledActivityIdMapping(ActivityIdMap idMap, int userId)
    {
      return _db.RunInTransactionAsync(c => UpdateScheduledActivityIdMapping(idMap, userId, c));
    }

    public Task MarkScheduledActivityCommittedAndUpdateMapping(CmdCommitActivity sentSchedAct, ActivityIdMap idMap, int userId)
    {
      // Marking the activity committed and updating its id mapping share one transaction, so a
      // failure in either rolls back both.
      return _db.RunInTransactionAsync(c =>
      {
        MarkScheduledActivityCommitted(sentSchedAct, userId, c);
        //query update 
        UpdateScheduledActivityIdMapping(idMap, userId, c);
      });
    }

    /// <summary>
    /// Sets Dirty back to 1, which puts the activity back among pending changes and excludes it
    /// from GetMaxLastModify. An id with no row changes nothing.
    /// </summary>
    public Task MarkScheduledActivityToBeCommitted(int scheduledActivityId)
    {
      return _db.RunInTransactionAsync(c =>
      {
        string cmd = "UPDATE ScheduledActivity SET Dirty = 1 WHERE ScheduledActivityId = ? ";
        c.Execute(cmd, new object[] { scheduledActivityId });
      });
    }

    #endregion
  }

}
