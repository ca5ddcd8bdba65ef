/*
 * Reconciles the local SQLite tables for step states, step lists, activity data, participations
 * and usages with incoming data that carries server ids, versions and confirmed versions. Each
 * synchronous method opens its own read-write connection from DbConnectionFactory on DbFilename,
 * so the database file is the only state they share, and the async methods just move such work
 * onto Task.Run. Dirty flags mark local rows that still differ from what was confirmed, and
 * comparisons between Version and ConfirmedVersion decide whether incoming data may overwrite a
 * local row. Some orders are fixed: UpdateStepStatesUnsafe merges duplicate step states before
 * matching, UpdateActivityDataUnsafe classifies fields before cleaning and then restores local
 * ids, and MarkActivityDataDirtyUnsafe hands its row to SetDbActivityData to set the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using rides.protocol;
using Briteria.Storage.Entities;
using Briteria.Logger;
using Briteria.UIEntities;
using System.IO;

namespace Briteria.Storage.Repositories
{
    public partial class ActivityDbRepoAsync : DbRepoAsync<DB_ScheduledActivity>
    {
		/// <summary>
		/// Runs SaveActivityDataUnsafe on a thread-pool thread and completes when it returns; an
		/// exception thrown there surfaces on the awaited task.
		/// </summary>
		public async Task SaveActivityDataAsync(ScheduledActivity activity)
		{
			await Task.Run(() => SaveActivityDataUnsafe(activity));
		}

		#region handle updates

		/// <summary>
		/// Copies server step ids onto local step-state rows, one IdMap at a time, awaiting each
		/// lookup and update in turn.
		/// </summary>
		public async Task UpdateStepStatesServerIdUnsafeAsync(List<IdMap> idMaps)
		{
			// Maps with no server id are skipped, so the ServerId ?? 0 below never falls back to
			// zero.
			foreach (var stepIdMap in idMaps.Where(m => m.ServerId != null))
			{
				// ClientId is matched against the row's own primary key Id, not its StepId column.
				var item =
					await GetOneByItemValueAsync<DB_ActivityStepState>(x => x.Id == stepIdMap.ClientId);

				if (item != null)
				{
					// A row with no version yet adopts the map's version, with null read as 0:
					// Version 0 and map Version 3 gives 3, so the next check can pass. This change
					// is only saved if the update below runs.
					if (item.Version <= 0)
					{
						item.Version = stepIdMap.Version ?? 0;
					}

					// Only a row that is still dirty and whose version equals the map's gets the
					// server StepId; a row with any other version is left as it is.
					if (item.Version == (stepIdMap.Version ?? 0) && item.Dirty)
					{
						// update only Id: title, note and state will be updated with the next partecipation state sync
						item.StepId = stepIdMap.ServerId ?? 0;
						await UpdateAsync(item);
					}
				}
			}
		}

		/// <summary>
		/// update step state's version, confirm version and title known.
		/// set clean flag
		/// this function is thread unsafe
		/// </summary>
		/// <param name="state"></param>
		/// <returns></returns>
		public async Task ConfirmStepStateSync(ActivityPartecipationStep state)
		{
			// Looks the row up by server step id (StepId cast to int) and user, so it finds a row
			// only after its StepId has been replaced with the server value.
			var dbState =
				await GetOneByItemValueAsync<DB_ActivityStepState>(p =>
					(int)p.StepId == state.ActivityStepId
					&& p.UserId == state.UserId);

			// No matching row means there is nothing to confirm.
			if (dbState == null)
			{
				return;
			}
			// The row is marked clean only when the confirmed version equals the local one; a row
			// whose local version has moved past the confirmed one keeps Dirty set and its old
			// title.
			if (dbState.Version == state.ConfirmedVersion)
			{
				dbState.StepTitle = state.StepTitle;
				dbState.ConfirmedVersion = state.ConfirmedVersion;
				dbState.Dirty = false;
				await UpdateAsync(dbState);
			}
		}

		#endregion

		#region handle save

		/// <summary>
		/// Collapses step-state rows that share a UserId and StepId into one, keeping the row with
		/// the highest Id, merging the others' fields into it and deleting the others.
		/// </summary>
		private void CheckActivityStepStatesAreDistinct()
		{
			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				// The whole table is read into memory and grouped there, so this cost grows with
				// every step state stored.
				var dbActStepStates = connection.Table<DB_ActivityStepState>().ToList();
				var result = new List<DB_ActivityStepState>();
				var grpByUser = dbActStepStates.GroupBy(g => g.UserId);

				foreach (var usr in grpByUser)
				{
					var grpByStep = usr.GroupBy(g => g.StepId);
					var idsToDel = new List<int>();

					foreach (var grp in grpByStep)
					{

						// A single row in a group needs no merge.
						if (grp.Count() > 1)
						{
							Logger.Logger.Default.Log(
                               string.Format("Found {0} step with same id: {1}", grp.Count(), grp.Key),
								LogType.Info);
							// Descending Id order makes the newest row the one that is kept; the
							// rest are visited newest first.
							var orderedSteps =
								grp
									.OrderByDescending(g => g.Id);
							var candidate = orderedSteps.FirstOrDefault();
							Logger.Logger.Default.Log(
								string.Format("Candidate {0}", candidate.Id),
								LogType.Info);

							foreach (var step in orderedSteps.Skip(1))
							{
								Logger.Logger.Default.Log(
									string.Format("Step {0}", step.Id), LogType.Info);
								// Dirty is OR-ed: if any duplicate has unsent changes, the kept
								// row is dirty too.
								if (candidate.Dirty == false && step.Dirty)
								{
									Logger.Logger.Default.Log("- Update: Dirty = true", LogType.Info);
									candidate.Dirty = true;
								}

								// Version keeps the maximum, e.g. candidate 2 and duplicates 5 and
								// 3 ends at 5.
								if (candidate.Version < step.Version)
								{
									Logger.Logger.Default.Log(
									string.Format("- Update:  Version = {0} (origin= {1})",
									step.Version, candidate.Version), LogType.Info);
									candidate.Version = step.Version;
								}

								// Local ids are filled only while the kept row has none, so the
								// first non-null value found (newest first) wins.
								if (candidate.LocalStepId == null)
								{
									if (step.LocalStepId != null)
									{
										Logger.Logger.Default.Log(
									string.Format("- Update:  LocalStepId = {0} (origin= {1})",
									step.LocalStepId,
									candidate.LocalStepId != null ? candidate.LocalStepId.ToString() : "null"), LogType.Info);
										candidate.LocalStepId = step.LocalStepId;
									}
								}

								if (candidate.LocalScheduledActivityId == null)
								{
									if (step.LocalScheduledActivityId != null)
									{
										Logger.Logger.Default.Log(
											string.Format("- Update:  LocalScheduledActivityId = {0} (origin= {1})",
											step.LocalScheduledActivityId,
											candidate.LocalScheduledActivityId != null ?
											candidate.LocalScheduledActivityId.ToString() : "null"), LogType.Info);
										candidate.LocalScheduledActivityId = step.LocalScheduledActivityId;
									}
								}

								// A non-empty note replaces an empty one or a different one, so
								// after the loop the note comes from the oldest row with a
								// non-empty note; empty notes never overwrite.
								if ((string.IsNullOrEmpty(candidate.Note) && !string.IsNullOrEmpty(step.Note)) ||
									(!string.IsNullOrEmpty(candidate.Note) && !string.IsNullOrEmpty(step.Note) &&
									candidate.Note != step.Note))
								{
									Logger.Logger.Default.Log(
										"- Update:  Note = " + step.Note +
										" (origin= " + (!string.IsNullOrEmpty(candidate.Note) ? candidate.Note : "null") + ")", LogType.Info);
									candidate.Note = step.Note;
								}

								// Negative ScheduledActivityId values are client-side ids; a
								// positive one from a duplicate replaces a negative one on the
								// kept row.
								if (candidate.ScheduledActivityId < 0 && step.ScheduledActivityId > 0)
								{
									Logger.Logger.Default.Log(
										string.Format("- Update:  ScheduledActivityId = {0} (origin= {1})",
										step.ScheduledActivityId,
										candidate.ScheduledActivityId), LogType.Info);
									candidate.ScheduledActivityId = step.ScheduledActivityId;
								}

								// If the id is still negative, the scheduled activity whose
								// LocalScheduledActivityId equals it supplies its server id, when
								// that id is positive.
								if (candidate.ScheduledActivityId < 0)
								{
									Logger.Logger.Default.Log("- Try to update ScheduledActivityId value", LogType.Info);
									var actComplited = connection
										.Get<DB_ScheduledActivity>(s =>
										s.LocalScheduledActivityId.HasValue &&
										s.LocalScheduledActivityId.Value == candidate.ScheduledActivityId);

									if (actComplited != null && actComplited.ScheduledActivityId > 0)
									{
										Logger.Logger.Default.Log(
										string.Format("- Update: ScheduledActivityId = {0} (origin= {1})",
										actComplited.ScheduledActivityId,
										candidate.ScheduledActivityId), LogType.Info);
										candidate.ScheduledActivityId = actComplited.ScheduledActivityId;
									}
								}

								Logger.Logger.Default.Log(
									string.Format("Step {0} will be remove", step.Id), LogType.Info);
								// A duplicate with a null Id is queued as 0.
								idsToDel.Add(step.Id.GetValueOrDefault());
								// The kept row is written after every merged duplicate, so it is
								// saved even if the deletes below fail.
								connection.Update(candidate);
							}
							result.Add(candidate);
						}
						else
						{
							result.Add(grp.First());
						}
					}

					// Deletions for a user run only after all of that user's groups have been
					// merged.
					Logger.Logger.Default.Log(string.Format("Remove {0} step", idsToDel.Count), LogType.Info);
					foreach (var delId in idsToDel)
					{
						Logger.Logger.Default.Log(string.Format("Remove {0}", delId), LogType.Info);
						connection.Delete<DB_ActivityStepState>(delId);
					}
				}
			}
		}

		/// <summary>
		/// For each step state, aligns its step-list rows with the incoming custom steps of the
		/// same StepName: deletes rows no longer listed, copies new StepIndex values by title and
		/// inserts steps that have no row to take an index.
		/// </summary>
		public void UpdateStepListPositionUnsafe(List<CustomStep> customStepList)
		{
			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				// Each step state is handled on its own; the DB_StepList table is reloaded for
				// each one.
				var dbActStepStates = connection.Table<DB_ActivityStepState>().ToList();

				foreach (var stepState in dbActStepStates)
				{
					// Incoming steps belong to a state when their StepName equals the state's
					// StepName.
					var serverCustomStepList =
						(from
						 c in customStepList
						 where c.StepName == stepState.StepName
						 select c).ToList();

					// The full step-list table, not only this state's rows; titles are matched
					// against all of it.
					var dbStepList = connection.Table<DB_StepList>().ToList();

					// remove deleted steplist items
					var dbCustomStepListsToUpdate = new List<DB_StepList>();
					// Stored rows that share a title with an incoming step are kept; the first row
					// with that title is taken.
					foreach (var server in serverCustomStepList)
					{
						var dbCustomStep = dbStepList.FirstOrDefault(d => d.StepTitle == server.StepTitle);
						if (dbCustomStep != null)
						{
							dbCustomStepListsToUpdate.Add(dbCustomStep);
						}
					}

					// Rows owned by this state whose Id is not among the kept rows' StepListId
					// values are deleted.
					var stepListIdsToDel =
						from l in dbStepList
						where l.ActivityPartecipationStepId == stepState.Id
						select l.Id into s
						where
						!(from dbs in dbCustomStepListsToUpdate
						 select dbs.StepListId).Contains(s)
						select s;

					foreach (var id in stepListIdsToDel)
					{
						connection.Delete<DB_StepList>(id);
					}

					var customStepListsToUpdate = new List<CustomStep>();
					// Collects the incoming steps whose title matches a stored row but whose index
					// differs; one incoming step can be added once per stored row with its title.
					foreach (var dbStep in dbStepList)
					{
						var serverStep =
								(from
								 s in serverCustomStepList
								 where
								 s.StepTitle == dbStep.StepTitle &&
								 s.StepIndex != dbStep.StepIndex
								 select s).FirstOrDefault();

						if (serverStep != null)
						{
							customStepListsToUpdate.Add(serverStep);
						}

					}
					customStepListsToUpdate = customStepListsToUpdate.OrderBy(c => c.StepTitle).ToList();

					// More reindexed steps than kept rows means the extra ones need new rows: with
					// 3 steps and 2 kept rows, diff is 1 and the last step by title moves to the
					// insert list.
					var diff = customStepListsToUpdate.Count() - dbCustomStepListsToUpdate.Count();

					List<CustomStep> customStepsToInsert = null;
					if (diff > 0)
					{
						customStepsToInsert = customStepListsToUpdate.GetRange(customStepListsToUpdate.ToList().Count - diff, diff);
						customStepListsToUpdate.RemoveRange(customStepListsToUpdate.ToList().Count - diff, diff);
					}

					dbCustomStepListsToUpdate = dbCustomStepListsToUpdate.OrderBy(l => l.StepTitle).ToList();

					// Both lists sorted by title are paired by position, so the i-th kept row
					// takes the i-th step's index.
					customStepListsToUpdate = customStepListsToUpdate.OrderBy(c => c.StepTitle).ToList();

					// Unequal counts leave no safe pairing, so the method throws
					// InvalidDataException with both counts instead of writing a partial reindex.
					if (customStepListsToUpdate.Count() == dbCustomStepListsToUpdate.Count())
					{
						for (int i = 0; i < dbCustomStepListsToUpdate.Count; i++)
						{
							dbCustomStepListsToUpdate[i].StepIndex = customStepListsToUpdate[i].StepIndex;
							connection.Update(dbCustomStepListsToUpdate[i]);
						}
					}
					else
					{
						throw new InvalidDataException(
							string.Format("Serv: {0}: DB: {1}",
							customStepListsToUpdate.Count().ToString(),
							dbCustomStepListsToUpdate.Count().ToString()));
					}

					if (customStepsToInsert != null)
					{
						foreach (var step in customStepsToInsert)
						{
							// New rows get the step's id as LocalStepId with StepId null, like the
							// other inserts in this file.
							connection.Insert(
								new DB_StepList()
								{
									ActivityPartecipationStepId = stepState.Id,
									StepId = null,
									LocalStepId = step.StepId,
									StepIndex = step.StepIndex,
									StepName = step.StepName,
									StepTitle = step.StepTitle,
								});
						}
					}

				}
			}
		}

		/// <summary>
		/// For each step state, removes its step-list rows whose title no incoming step has and
		/// inserts incoming steps whose name no row has; any error is logged and rethrown.
		/// </summary>
		public void UpdateStepList(List<CustomStep> customStepList)
		{
			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				try
				{
					var dbActStepStates = connection.Table<DB_ActivityStepState>().ToList();

					foreach (var stepState in dbActStepStates)
					{
						var serverCustomStepList =
							(from
							 c in customStepList
							 where c.StepName == stepState.StepName
							 select c).ToList();
						// Only rows owned by this step state, read before any delete or insert.
						var localCustomStepList = connection.Table<DB_StepList>().Where(l => l.ActivityPartecipationStepId == stepState.Id).ToList();

						// remove delete
						var customListIdsToDel =
							from l in localCustomStepList
							select l.Id into l
							where !
							(from customStep in serverCustomStepList
							 select customStep.StepTitle).Contains(
								(from localCustomStep in localCustomStepList
								 where localCustomStep.Id == l
								 select localCustomStep.StepTitle).FirstOrDefault())
							select l;

						foreach (var id in customListIdsToDel)
						{
							connection.Delete<DB_StepList>(id);
						}

						// add new
						var customListToInsert =
							from customStep in serverCustomStepList
							where !
							(from l in localCustomStepList
							 select l.StepName).Contains(customStep.StepName)
							select customStep;

						foreach (var newStep in customListToInsert)
						{
							connection.Insert(
								new DB_StepList()
								{
									ActivityPartecipationStepId = stepState.Id,
									LocalStepId = newStep.StepId,
									StepId = null,
									StepIndex = newStep.StepIndex,
									StepName = newStep.StepName,
									StepTitle = newStep.StepTitle,
									ParentStepId = newStep.ParentStepId,
									ParentStepName = newStep.ParentStepName,
									FileRef = newStep.FileRef,
									FileRequired = newStep.FileRequired
								});
						}
					}
				}
				catch (Exception exc)
				{
					Log(exc.Message, LogType.Error, exc);
					throw;
				}
			}
		}

		/// <summary>
		/// Syncs each step state's step-list rows and notifications with the incoming steps, and
		/// resets LimitBreached and the step status on the matching participation-step row
		/// depending on the state's StepStateValue; each phase logs and rethrows its errors.
		/// </summary>
		private void UpdateStepListAndNotifications(List<CustomStep> customStepList)
		{
			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				try
				{
					var dbActStepStates = connection.Table<DB_ActivityStepState>().ToList();

					foreach (var stepState in dbActStepStates)
					{
						var serverCustomStepList =
							(from
							 c in customStepList
							 where c.StepName == stepState.StepName
							 select c).ToList();
						// This state's rows are read once, before any change, and all later
						// decisions use this snapshot.
						var localCustomStepList = connection.Table<DB_StepList>().Where(l =>
						   l.ActivityPartecipationStepId == stepState.Id).ToList();
						// query for have the equivalent of  localCustomStepList in server 
						var localAsServerCustomStepList =
							from localStep in localCustomStepList
							where
							serverCustomStepList.Select(cs => cs.StepTitle).Contains(localStep.StepTitle)
							select localStep;

						// Added and removed steps count only when the state is NOT_DONE or
						// NOT_DONE_REDONE; otherwise both queries are empty.
						var localAdded =
							from customStep in serverCustomStepList
							where !
							(from l in localCustomStepList
							 select l.StepName).Contains(customStep.StepName)
							where (stepState.StepStateValue == StepStatusEnum.NOT_DONE || stepState.StepStateValue == StepStatusEnum.NOT_DONE_REDONE)
							select customStep;

						var localDeleted =
							from l in localCustomStepList
							where
							!serverCustomStepList.Select(cs => cs.StepName).Contains(l.StepName)
							where stepState.StepStateValue == StepStatusEnum.NOT_DONE || stepState.StepStateValue == StepStatusEnum.NOT_DONE_REDONE
							select l;

						// Notification ids of added steps and of removed rows, materialized below
						// before any row is changed.
						var notificationsFromAdded = localAdded
							.SelectMany(la => la.Notifications)
							.Concat(localDeleted.SelectMany(la => la.Notifications
							));


						// Notification ids in this list are left out when notifications are copied
						// onto inserted rows.
						var notificationfromAddedIds = (from an in notificationsFromAdded
														select an.NotificationId).ToList();

						var queryNotIds = from na in notificationfromAddedIds
										  select na;

						// remove delete						
						var customListIdsForDel =
						  from l in localCustomStepList
						  select l.Id into l
						  where
						  !
						  (from customStep in serverCustomStepList
						   select customStep.StepTitle).Contains(
							  (from localCustomStep in localCustomStepList
							   where localCustomStep.Id == l
							   select localCustomStep.StepTitle).FirstOrDefault())
						  select l;

						if (localCustomStepList.Count > 0)
						{
							// reset of notification level
							try
							{
								// Each row is re-read by Id and its Notifications list emptied, so
								// every step row of this state starts without notifications before
								// inserts.
								foreach (var dbStepListIdToNotificationIsRead in localCustomStepList)
								{
									var customStepToNotification = connection.Table<DB_StepList>()
									.Where(l => l.Id == dbStepListIdToNotificationIsRead.Id).FirstOrDefault();
									customStepToNotification.Notifications.Clear();
									connection.Update(customStepToNotification);
								}
							}
							catch (Exception exc)
							{
								Log(exc.Message, LogType.Error, exc);
								throw;
							}
						}

						// With no incoming steps for this state, only LimitBreached is reset, in
						// the final else.
						if (serverCustomStepList.Count > 0)
						{
							try
							{
								// UPDATE PHASE
								foreach (var dbStepUpd in localAsServerCustomStepList)
								{
									var localToUpd = connection.Table<DB_StepList>()
									.Where(l => l.Id == dbStepUpd.Id && l.StepTitle == dbStepUpd.StepTitle).FirstOrDefault();

									// The row was chosen by title, so this match holds; the first
									// incoming step with that title supplies the index, and the
									// row is written only if the index changed.
									if (serverCustomStepList.Any(ss => ss.StepTitle == localToUpd.StepTitle))
									{
										var serverStepUpd =
											(from
											 s in serverCustomStepList
											 where
											 s.StepTitle == localToUpd.StepTitle
											 select s).FirstOrDefault();

										if (localToUpd.StepIndex != serverStepUpd.StepIndex)
										{
											localToUpd.StepIndex = serverStepUpd.StepIndex;
											connection.Update(localToUpd);
										}
									}
								}
							}
							catch (Exception exc)
							{
								Log(exc.Message, LogType.Error, exc);
								throw;
							}

							try
							{
								// add new
								var customListToInsert =
									from customStep in serverCustomStepList
									where !
									(from l in localCustomStepList
									 select l.StepName).Contains(customStep.StepName)
									select customStep;

								// only if database row isn't limitbreached				
								if (stepState.LimitBreached == 0)
								{
									if (stepState.StepStateValue == StepStatusEnum.NOT_DONE ||
										stepState.StepStateValue == StepStatusEnum.NOT_DONE_REDONE)
									{
										foreach (var newStep in customListToInsert)
										{
											try
											{
												// notification to insert with the step
												List<NotificationEntry> newNotifications = new List<NotificationEntry>();
												// Copies each notification not in the excluded id
												// list into a new entry for the inserted row.
												foreach (var notificationForNewStep in newStep.Notifications)
												{
													if (!queryNotIds.Contains(notificationForNewStep.NotificationId))
													{
														newNotifications.Add(
															   new NotificationEntry()
															   {
																   NotificationId
															   = notificationForNewStep
																   .NotificationId,
																   Author
															   = notificationForNewStep
																   .Author,
																   Value
															   = notificationForNewStep
																   .Value,
																   TimeStamp
															   = notificationForNewStep
																   .TimeStamp,
																   Reason
															   = notificationForNewStep
																   .Reason,
																   Active
															   = notificationForNewStep
																   .Active,
																   Level
															   = notificationForNewStep
																   .Level
															   }
														);
													}
												}

												connection.Insert(
													new DB_StepList()
													{
														ActivityPartecipationStepId = stepState.Id,
														LocalStepId = newStep.StepId,
														StepId = null,
														StepIndex = newStep.StepIndex,
														StepName = newStep.StepName,
														StepTitle = newStep.StepTitle,
														ParentStepId = newStep.ParentStepId,
														ParentStepName = newStep.ParentStepName,
														Notifications = newNotifications
													});
											}
											catch (Exception exc)
											{
												Log(exc.Message, LogType.Error, exc);
												throw;
											}
										}
									}
								}
								else
								{
									// LimitBreached non-zero: runs whatever the step status, and
									// re-reads this state's rows for each step so a step with the
									// same title and index already stored is not inserted twice.
									foreach (var newStep in customListToInsert)
									{
										var updDbConnTable = connection.Table<DB_StepList>()
											.Where(l => l.ActivityPartecipationStepId == stepState.Id).
												ToList();

										var alreatdyInBDStepState = (from updConTbl in updDbConnTable
																	 where
																   newStep.StepTitle == updConTbl.StepTitle
																	 &&
																   newStep.StepIndex == updConTbl.StepIndex
																	 select updConTbl).FirstOrDefault();
										if (alreatdyInBDStepState == null)
										{
											try
											{
												// notification to update step status LimitBreached = 0
												List<NotificationEntry> newNotifications = new List<NotificationEntry>();
												foreach (var notificationForNewStep in newStep.Notifications)
												{
													if (!queryNotIds.Contains(notificationForNewStep.NotificationId))
													{
														newNotifications.Add(
																   new NotificationEntry()
																   {
																	   NotificationId
																   = notificationForNewStep
																	   .NotificationId,
																	   Author
																   = notificationForNewStep
																	   .Author,
																	   Value
																   = notificationForNewStep
																	   .Value,
																	   TimeStamp
																   = notificationForNewStep
																	   .TimeStamp,
																	   Reason
																   = notificationForNewStep
																	   .Reason,
																	   Active
																   = notificationForNewStep
																	   .Active,
																	   Level
																   = notificationForNewStep
																	   .Level
																   }
														);
													}
												}

												// The participation-step row sharing stepState's Id
												// gets LimitBreached 0, then the step is inserted.
												var partecipationStepTable = connection.Table<DB_ActivityPartecipationStep>()
													.Where(l => l.Id == stepState.Id).
														ToList();
												if (partecipationStepTable.FirstOrDefault() ==
													partecipationStepTable.Where(l => l.Id == stepState.Id).FirstOrDefault())
												{
													// update in registry
													partecipationStepTable[0].LimitBreached = 0;

													connection.Update(partecipationStepTable[0]);


													connection.Insert(
														new DB_StepList()
														{
															ActivityPartecipationStepId = stepState.Id,
															LocalStepId = newStep.StepId,
															StepId = null,
															StepIndex = newStep.StepIndex,
															StepName = newStep.StepName,
															StepTitle = newStep.StepTitle,
															ParentStepId = newStep.ParentStepId,
															ParentStepName = newStep.ParentStepName,
															Notifications = newNotifications
														});
												}
											}
											catch (Exception exc)
											{
												Log(exc.Message, LogType.Error, exc);
												throw;
											}
										}
									}
								}
								// Delete	
								// delete (only ACTIVITIES NOT DONE AND ACTIVITIES NOT DONE REDONE) 
								// more notification to eliminate regarding
								if (stepState.StepStateValue == StepStatusEnum.NOT_DONE ||
									stepState.StepStateValue == StepStatusEnum.NOT_DONE_REDONE)
								{
									// Deletion runs only for NOT_DONE or NOT_DONE_REDONE states;
									// rows of other states are kept.
									foreach (var idToDel in customListIdsForDel)
									{
										try
										{
											connection.Delete<DB_StepList>(idToDel);
										}
										catch (Exception exc)
										{
											Log(exc.Message, LogType.Error, exc);
											throw;
										}
									}
								}
							}
							catch (Exception exc)
							{
								Log(exc.Message, LogType.Error, exc);
								throw;
							}

							// For a NOT_DONE state whose row count matched the incoming count
							// before any change, the participation-step row gets LimitBreached 0
							// and stays NOT_DONE.
							if (stepState.StepStateValue == StepStatusEnum.NOT_DONE)
							{
								// only ACTIVITIES NOT DONE can MAKE DONE
								// insert and update the value of the status and limitBreached
								try
								{
									// The counts are from the snapshot and the incoming list, not
									// from the table after inserts and deletes.
									if (localCustomStepList.Count == serverCustomStepList.Count)
									{
										var updDbConnTable = connection.Table<DB_ActivityPartecipationStep>()
										.Where(l => l.Id == stepState.Id).
											ToList();
										if (updDbConnTable.FirstOrDefault() ==
											updDbConnTable.Where(l => l.Id == stepState.Id).FirstOrDefault())
										{
											// UPDATE LimitBreached to zero

											// update in registry
											updDbConnTable[0].LimitBreached = 0;


											// ........ ActivityPartecipationStepState
											updDbConnTable[0].StepStateValue = StepStatusEnum.NOT_DONE;
											// will be caused synchros locally, to be sent to server with the next sync

											connection.Update(updDbConnTable[0]);
										}
									}
								}
								catch (Exception exc)
								{
									Log(exc.Message, LogType.Error, exc);
									throw;
								}
							}

							// NOT_DONE_REDONE and ERROR states both end as NOT_DONE_REDONE with
							// LimitBreached 0, whatever the row counts.
							if (stepState.StepStateValue == StepStatusEnum.NOT_DONE_REDONE ||
								stepState.StepStateValue == StepStatusEnum.ERROR)
							{
								// insert and update the value of the status and limitBreached
								try
								{
									var updDbConnTable = connection.Table<DB_ActivityPartecipationStep>()
									.Where(l => l.Id == stepState.Id).
										ToList();

									if (updDbConnTable.FirstOrDefault() ==
										updDbConnTable.Where(l => l.Id == stepState.Id).FirstOrDefault())
									{
										// UPDATE LimitBreached to zero

										// update in registry
										updDbConnTable[0].LimitBreached = 0;

										// ........ ActivityPartecipationStepState
										updDbConnTable[0].StepStateValue = StepStatusEnum.NOT_DONE_REDONE;
										// will be caused synchros locally, to be sent to server with the next sync

										connection.Update(updDbConnTable[0]);
									}
								}
								catch (Exception exc)
								{
									Log(exc.Message, LogType.Error, exc);
									throw;
								}
							}
						}
						else
						{
							try
							{
								var updDbConnTable = connection.Table<DB_ActivityPartecipationStep>()
									.Where(l => l.Id == stepState.Id)
									.ToList();

								if (updDbConnTable.FirstOrDefault() ==
									updDbConnTable.Where(l => l.Id == stepState.Id).FirstOrDefault())
								{
									// update in registry
									updDbConnTable[0].LimitBreached = 0;

									connection.Update(updDbConnTable[0]);
								}
							}
							catch (Exception exc)
							{
								Log(exc.Message, LogType.Error, exc);
								throw;
							}
						}
					}
				}
				catch (Exception exc)
				{
					Log(exc.Message, LogType.Error, exc);
					throw;
				}
			}
		}

		/// <summary>
		/// Applies incoming step states whose Version equals their ConfirmedVersion to the local
		/// step-state rows, matching rows through several fallbacks, then updating or inserting.
		/// </summary>
		private void UpdateStepStatesUnsafe(List<ActivityPartecipationStep> states, List<IdMap> stepIdMaps)
		{
			// Unconfirmed states are skipped; the query is lazy and runs in the foreach.
			var confirmedStates =
				from
					s in states
				where
					s.Version == s.ConfirmedVersion
				select s;

			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				// Duplicates are merged first so the lookups below find at most one row per user
				// and step; the merge opens its own connection.
				CheckActivityStepStatesAreDistinct();
				foreach (var state in confirmedStates)
				{
					var dbPartecipation =
						connection.Table<DB_ActivityPartecipation>()
						.Where(p => p.ActivityPartecipationId == state.ActivityPartecipationId)
						.FirstOrDefault();

					// Only states of the participation's own user are applied; the participation
					// must exist for the incoming ActivityPartecipationId.
					if (state.UserId == dbPartecipation.UserId)
					{
						var dbStepStates =
							connection.Table<DB_ActivityStepState>()
							.Where(p =>
								p.StepId == state.ActivityStepId &&
								p.UserId == state.UserId)
							.ToList();

						// Second try: the row may still hold the client id that the IdMap pairs
						// with this server step id. stepIdMaps must hold such a map, since First
						// throws when none matches.
						if (dbStepStates.Count() == 0)
						{
							// legacy check for app migration
							dbStepStates =
							connection.Table<DB_ActivityStepState>()
							.Where(p =>
								p.StepId ==
								stepIdMaps.First(m => m.ServerId == state.ActivityStepId).ClientId &&
								p.UserId == state.UserId)
							.ToList();
						}

						// Third try, for states with no LocalStepId: rows whose LocalStepId equals
						// the mapped client id; with several matches the first is used and all are
						// logged.
						if (dbStepStates.Count() == 0 &&
							state.LocalStepId == null)	// maybe server knows only client generated ids
						{
							var candidates = connection.Table<DB_ActivityStepState>()
								.Where(p =>
									p.LocalStepId ==
									stepIdMaps.First(m => m.ServerId == state.ActivityStepId).ClientId &&
									p.UserId == state.UserId)
								.ToList();

							if (candidates.Count() > 1)
							{
								Logger.Logger.Default.Log("found candidates: " +
									string.Join(",",
										candidates.Select(c => c.Id.GetValueOrDefault().ToString())));
								Logger.Logger.Default.Log("choose: " +
									candidates.First().Id.GetValueOrDefault().ToString());
							}
							dbStepStates = candidates.Take(1).ToList();
						}

						// Last try, for states with a LocalStepId: rows whose StepId equals the
						// mapped client id, first one kept.
						if (dbStepStates.Count() == 0)
						{
							if (state.LocalStepId.HasValue)
							{
								// none client state talks the same server id, find by local state id.
								// can be happen only when we have a lost connection with faults
								var localGeneratedId =
									stepIdMaps.First(m => m.ServerId == state.ActivityStepId);

								var candidates = connection.Table<DB_ActivityStepState>()
								.Where(p =>
									p.StepId == localGeneratedId.ClientId &&
									p.UserId == state.UserId)
								.ToList();

								if (candidates.Count() > 1)
								{
									Logger.Logger.Default.Log("found candidates: " +
										string.Join(",",
											candidates.Select(c => c.Id.GetValueOrDefault().ToString())));
									Logger.Logger.Default.Log("choose: " +
										candidates.First().Id.GetValueOrDefault().ToString());
								}
								dbStepStates = candidates.Take(1).ToList();
							}
						}

						// No row found by any route means the state is new locally and is inserted
						// as given.
						if (dbStepStates.Count() == 0)
						{
							// create
							connection.Insert(state.AsDb());
						}
						else
						{
							// update
							var dbStepState = dbStepStates.First();	// assume only one step state matchs

							// copy id of the step
							var originalId = dbStepState.Id;

							// A row whose ConfirmedVersion is above the incoming Version is left
							// untouched. Otherwise CopyTo overwrites it, the local primary key is
							// put back so the update hits the same row, and Dirty is cleared.
							if (state.Version >= dbStepState.ConfirmedVersion)
							{
								state.CopyTo(dbStepState);
								dbStepState.Id = originalId;
								dbStepState.Dirty = false;

								connection.Update(dbStepState);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes each incoming participation's data onto the stored participation of the same
		/// user: CompanyId and ActivityPartecipationId only when still null, ServerVersion always.
		/// Always returns 0.
		/// </summary>
		private int UpdateActivityPartecipationsUnsafe(List<ActivityPartecipation> activityPartecipations)
		{
			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				foreach (var p in activityPartecipations)
				{
					// The user's participation is expected to exist; with several rows for one
					// user the first is updated.
					var dbPartecipation =
						connection.Table<DB_ActivityPartecipation>()
						.Where(partecipation => partecipation.UserId == p.UserId)
						.FirstOrDefault();

					if (dbPartecipation.CompanyId == null)
					{
						dbPartecipation.CompanyId = p.CompanyId;
					}
					if (dbPartecipation.ActivityPartecipationId == null)
					{
						dbPartecipation.ActivityPartecipationId = p.ActivityPartecipationId;
					}
					dbPartecipation.ServerVersion = p.Version;
					connection.Update(dbPartecipation);
				}
				return 0;
			}
		}

		/// <summary>
		/// For each usage, stores its Version as ServerVersion on the row with the same ToolId and
		/// sets Dirty when Version and ConfirmedVersion differ, e.g. 4 and 3 gives dirty, 4 and 4
		/// clean.
		/// </summary>
		private void UpdateActivityPartecipationUsagesUnsafe(List<ActivityPartecipationUsage> usages)
		{
			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				foreach (var usage in usages)
				{
					var dbUsage =
						connection.Table<DB_ActivityPartecipationUsage>()
						.Where(u => u.ToolId == usage.ToolId)
						.FirstOrDefault();
					dbUsage.ServerVersion = usage.Version;
					dbUsage.Dirty = usage.Version != usage.ConfirmedVersion;
					connection.Update(dbUsage);
				}
			}
		}

		/// <summary>
		/// Links stored step-list rows to the incoming steps: sets each matching row's StepId and
		/// points it at the activity's participation step.
		/// </summary>
		private void UpdateStepListsUnsafe(List<CustomStep> customSteps, ScheduledActivity activity)
		{
			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				foreach (var customStep in customSteps)
				{
					// Exact match on name and index first, then the first row with the same name;
					// steps with no row at all are skipped.
					var dbStep =
						connection.Table<DB_StepList>()
						.Where(s => s.StepName == customStep.StepName && s.StepIndex == customStep.StepIndex)
						.FirstOrDefault();

					if (dbStep == null)
					{
						dbStep =
						connection.Table<DB_StepList>()
						.Where(s => s.StepName == customStep.StepName)
						.FirstOrDefault();
					}

					if (dbStep != null)
					{
						// The activity's participation step supplies ActivityPartecipationStepId;
						// it is expected to exist when a step row matched.
						var state =
							connection.Table<DB_ActivityPartecipationStep>()
							.Where(s =>
								s.ActivityPartecipationId == Convert.ToInt32(activity.ActivityPartecipationId))
							.FirstOrDefault();

						dbStep.StepId = customStep.StepId;
						dbStep.ActivityPartecipationStepId = state.Id;

						connection.Update(dbStep);
					}
				}
				CheckStepListIntegrity
					(connection, activity.ActivityPartecipationId.GetValueOrDefault(),
					customSteps);
			}
		}

		/// <summary>
		/// Looks up the participation, its participation step and that step's step-list rows
		/// through the caller's connection.
		/// </summary>
		private void CheckStepListIntegrity(SQLite.SQLiteConnection connection, int activityPartecipationId, List<CustomStep> customSteps)
		{
			var dbParteciption =
				connection.Get<DB_ActivityPartecipation>(p =>
				p.ActivityPartecipationId == activityPartecipationId);
			var dbParteciptionStep =
				connection.Get<DB_ActivityPartecipationStep>(p =>
					p.ActivityPartecipationId == activityPartecipationId);
			var dbStepListLst =
				connection.Table<DB_StepList>()
				.Where(s => s.ActivityPartecipationStepId == dbParteciptionStep.Id)
				.ToList();
		}

		/// <summary>
		/// Merges incoming activity data into DB_ActivityData: sorts each item's (StepName,
		/// StepIndex, FieldName) coordinates into server-owned or locally dirty, cleans and upserts
		/// with those lists, then restores local ids.
		/// </summary>
		private void UpdateActivityDataUnsafe(IEnumerable<ActivityData> multipleWsrHistoryDataList, ScheduledActivity activity)
		{
			var coordsOfServerFields = new List<Tuple<string, int, string>>();
			var coordsOfDirtyFields = new List<Tuple<string, int, string>>();
			foreach (var ad in multipleWsrHistoryDataList)
				CollectNonDirtyCoordinates(ad, activity, coordsOfDirtyFields, coordsOfServerFields);
			//Query: All ActivityDataIds by StepName=A, StepIndex=0, FieldName=F and Dirty=False (no any value for this field)
			CleanNonDirtyFields(activity, coordsOfServerFields, coordsOfDirtyFields);
			RestoreLocalStepId(activity);
		}


		/// <summary>
		/// Deletes every non-dirty row whose coordinates are not server-owned, then inserts or
		/// updates each of the activity's own data entries that is not locally dirty.
		/// </summary>
		private void CleanNonDirtyFields(ScheduledActivity activity, List<Tuple<string, int, string>> coordsOfServerFields, List<Tuple<string, int, string>> coordsOfDirtyFields)
		{
			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				// The filter runs in memory over the whole table, across all activities; Tuple
				// compares by value, so a coordinate matches when all three parts are equal.
				var adsToClean =
					 (from
					 ad in connection
					   .Table<DB_ActivityData>().ToList()
						where
						!ad.Dirty
						&& !coordsOfServerFields.Contains(new Tuple<string, int, string>(ad.StepName, ad.StepIndex, ad.FieldName))
						select ad
					 ).ToList();

				foreach (var ad in adsToClean)
				{
					connection.Delete(ad);
				}

				// Entries whose coordinates are locally dirty are skipped, so incoming data never
				// overwrites an unsent local change.
				var dataList =
					from
						ad in activity.DataList
					where
						!coordsOfDirtyFields.Contains(new Tuple<string, int, string>(ad.StepName, ad.StepIndex, ad.FieldName))
					select ad;

				foreach (var data in dataList)
				{
					// A null LocalScheduledActivityId on the activity drops the local-id test and
					// matches on the server id alone.
					var cleanRow =
					  connection
						  .Find<DB_ActivityData>(
						  d =>
						  d.ScheduledActivityId == activity.ScheduledActivityId
						  && (activity.LocalScheduledActivityId == null || activity.LocalScheduledActivityId == d.LocalScheduledActivityId)
						  && d.StepName == data.StepName
						  && d.FieldName == data.FieldName
						  && d.StepIndex == data.StepIndex
						  );

					if (cleanRow == null)
					{
						var row = data.AsDb();
						connection.Insert(row);
					}
					else
					{
						// A stored row with no server activity id gets the activity's id, or 0 if
						// the activity has none either.
						if (cleanRow.ScheduledActivityId == null || cleanRow.ScheduledActivityId == 0)
						{
							cleanRow.ScheduledActivityId = activity.ScheduledActivityId.GetValueOrDefault();
						}
						connection.Update(cleanRow);
					}
				}
			}
		}

		/// <summary>
		/// Adds the item's coordinates to the server list when the activity has a positive server
		/// id or a stored row exists and is not dirty, and to the dirty list otherwise, including
		/// when no row exists for an activity without a positive id.
		/// </summary>
		private void CollectNonDirtyCoordinates(ActivityData ad, ScheduledActivity activity, List<Tuple<string, int, string>> coordsOfDirtyFields, List<Tuple<string, int, string>> coordsOfServerFields)
		{
			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				// A new connection is opened for every item, since each call does one lookup.
				var adTmp = connection
					.Find<DB_ActivityData>(
					d =>
					d.ScheduledActivityId == activity.ScheduledActivityId
					&& d.StepName == ad.StepName
					&& d.FieldName == ad.FieldName
					&& d.StepIndex == ad.StepIndex);

				if (adTmp == null)
				{
					if (activity.ScheduledActivityId > 0)
					{
						coordsOfServerFields.Add(new Tuple<string, int, string>(ad.StepName, ad.StepIndex, ad.FieldName));
					}
					else
					{
						coordsOfDirtyFields.Add(new Tuple<string, int, string>(ad.StepName, ad.StepIndex, ad.FieldName));
					}
				}
				else
				{
					if (activity.ScheduledActivityId > 0)
					{
						coordsOfServerFields.Add(new Tuple<string, int, string>(ad.StepName, ad.StepIndex, ad.FieldName));
					}
					else if (adTmp.Dirty)
					{
						coordsOfDirtyFields.Add(new Tuple<string, int, string>(ad.StepName, ad.StepIndex, ad.FieldName));
					}
					else
					{
						coordsOfServerFields.Add(new Tuple<string, int, string>(ad.StepName, ad.StepIndex, ad.FieldName));
					}
				}
			}
		}

		/// <summary>
		/// Sets LocalScheduledActivityId on every data row of the activity's server id, including
		/// rows just inserted or updated by CleanNonDirtyFields.
		/// </summary>
		private void RestoreLocalStepId(ScheduledActivity activity)
		{
			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				var dataList =
					connection
					  .Table<DB_ActivityData>().Where(ad => ad.ScheduledActivityId == activity.ScheduledActivityId).ToList();

				foreach (var data in dataList)
				{
					data.LocalScheduledActivityId = activity.LocalScheduledActivityId;
					connection.Update(data);
				}
			}
		}

		/// <summary>
		/// Finds the data row to mark dirty and returns its ActivityDataId, -1 when none is found,
		/// or 0 when the found row has no id.
		/// </summary>
		internal int MarkActivityDataDirtyUnsafe(ActivityData actData, int markDirtyId)
		{
			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				var rows =
						(from
						 ad in connection.Table<DB_ActivityData>()
						 where
						 ad.ActivityDataId == markDirtyId
						 select ad).ToList();

				// Fallback by coordinates, if the activity has a local id or a non-negative server
				// id. Each side coalesces: a row with local id 7 and no server id compares 7
				// against both of actData's ids.
				if (rows.Count() == 0 && (actData.LocalScheduledActivityId != null || actData.ScheduledActivityId >= 0))
				{
					rows =
					(from
					ad in connection.Table<DB_ActivityData>()
					 where
					 ad.StepName == actData.StepName
					 && ad.FieldName == actData.FieldName
					 && ad.StepIndex == actData.StepIndex
					 && (
					 (ad.LocalScheduledActivityId ?? ad.ScheduledActivityId) == actData.LocalScheduledActivityId
					 || (ad.ScheduledActivityId ?? ad.LocalScheduledActivityId) == actData.ScheduledActivityId
					 )
					 select ad).ToList();
				}

				if (rows.Count() == 0)
				{
					Logger.Logger.Default.Log(
						string.Format("Can't mark dirty  ActivityDataId: {0}",
						markDirtyId));
					return -1;
				}
				// Only a single match with a higher incoming StepState is written: row StepState 1
				// and incoming 2 stores 2 and then sets Dirty through SetDbActivityData.
				if (rows.Count() == 1)
				{

					Logger.Logger.Default.Log(
						string.Format("Repo mark dirty: markDirtyId = {0}",
						markDirtyId));
					var row = rows.First();

					if (actData.StepState > row.StepState)
					{
						row.StepState = actData.StepState;
						connection.Update(row);

						SetDbActivityData(actData, row);
						return row.ActivityDataId.GetValueOrDefault();
					}
				}

				// Several matches, or a StepState that is not higher, change nothing; the first
				// row's id is returned.
				Logger.Logger.Default.Log(
					string.Format("No need Repo mark dirty: markDirtyId = {0}; founded dirty data: {1}",
					markDirtyId, string.Join("; ", rows.Select(r => r.ActivityDataId == null ? "null" : r.ActivityDataId.ToString()))));

				return rows.First().ActivityDataId.GetValueOrDefault();
			}
		}

		/// <summary>
		/// For each (StepName, StepIndex, FieldName) group of incoming data, uses the first entry
		/// and passes it to InsertExec when its string or integer value differs from the stored
		/// row's.
		/// </summary>
		internal void UpdateActivityDataAttemtps(List<ActivityData> activityData)
		{
			var multi =
				from
					ad in activityData
				group ad by
					new
					{
						ad.StepName,
						ad.StepIndex,
						ad.FieldName
					};
			foreach (var adMulti in multi)
			{
				ActivityData actData = new ActivityData();
				// Duplicate coordinates are logged with their integer values; the first entry is
				// used either way.
				if (adMulti.Count() > 1)
				{
					string lst = "";
					foreach (var d in adMulti)
					{
						lst += " " + d.ValueInt32;
					}
					Logger.Logger.Default.Log(string.Format("MULTI: {0} {1} {2} - {3} values [{4}]", adMulti.Key.StepName, adMulti.Key.StepIndex, adMulti.Key.FieldName, adMulti.Count(), lst), LogType.Info);
					actData = adMulti.First();
				}
				else
				{
					actData = adMulti.First();
				}

				using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
				{
					// The stored row is expected to exist for these coordinates, matched without
					// an activity filter, and is only read here; the write goes through
					// InsertExec.
					var row =
						connection.Get<DB_ActivityData>(a =>
							a.StepName == adMulti.Key.StepName
							&& a.StepIndex == adMulti.Key.StepIndex
							&& a.FieldName == adMulti.Key.FieldName);

					row.Attempt = actData.Attempt;

					if ((actData.ValueString != row.ValueString) || (actData.ValueInt32 != row.ValueInt32))
					{
						actData.Attempt = row.Attempt;

						InsertExec(new List<ActivityData>() { actData });
					}
				}
			}
		}

		/// <summary>
		/// Sets Dirty on the stored data row, first finding its id by coordinates if the row has
		/// none; when no id is found the row is inserted instead.
		/// </summary>
		internal int SetDbActivityData(ActivityData ad, DB_ActivityData row)
		{
			using (var connection = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				if (row.ActivityDataId == null || row.ActivityDataId <= 0)
				{
					// The ScheduledActivityId column is queried with the data's
					// LocalScheduledActivityId value.
					var sql = "SELECT ActivityDataId FROM DB_ActivityData"
					+ "  WHERE ScheduledActivityId = ?"
					+ "  AND StepName = ?"
					+ "  AND  FieldName = ?"
					+ "  AND  StepIndex = ?";

					row.ActivityDataId =
					connection
						.ExecuteScalar<int>(sql, ad.LocalScheduledActivityId, row.StepName, row.FieldName, row.StepIndex);
				}

				// A lookup that yields no positive id leads to the insert branch.
				if (row.ActivityDataId != null && row.ActivityDataId > 0)
				{
					var sql = "UPDATE DB_ActivityData"
					+ "  SET Dirty = ?"
					+ " WHERE ActivityDataId = ?";

					var ret =
						connection
							.ExecuteScalar<int>(sql, true, row.ActivityDataId);

					return ret;
				}
				else
				{
					// Id is cleared so the insert lets the database assign it.
					row.ActivityDataId = null;
					return connection.Insert<DB_ActivityData>(row);
				}
			}
		}

		/// <summary>
		/// Inserts the data as a new row when it has no ActivityDataId and updates the row
		/// otherwise; always returns 0.
		/// </summary>
		private static int Execute(ActivityData data, SQLite.SQLiteConnection connection)
		{
			if (data.ActivityDataId == null)
				connection.Insert(data.AsDb());
			else
				connection.Update(data.AsDb());

			return 0;
		}
		#endregion


		/// <summary>
		/// Deletes the DB_StepList row whose primary key is idtodelete.
		/// </summary>
		public void DeleteActivityPartecipationStepIdFromStepList(int idtodelete)
		{
			using (var db = DbConnectionFactory.GetRWConnection(DbFilename))
			{
				db.Delete<DB_StepList>(idtodelete);
			}
		}
		#region local handle item changing
		/// <summary>
		/// Runs SetItemDirtyUnsafe for the participation on a thread-pool thread; the overloads
		/// below do the same for their types.
		/// </summary>
		public async Task SetItemDirtyAsync(ActivityPartecipation item)
		{
			await Task.Run(() => SetItemDirtyUnsafe(item));
		}

		public async Task SetItemDirtyAsync(ActivityPartecipationStep item)
		{
			await Task.Run(() => SetItemDirtyUnsafe(item));
		}

		public async Task SetItemDirtyAsync(ActivityPartecipationUsage item)
		{
			await Task.Run(() => SetItemDirtyUnsafe(item));
		}

		/// <summary>
		/// Writes a debug line, then runs InsertOrUpdateUnsafe on the list on a thread-pool thread.
		/// </summary>
		public async Task SetItemDirtyAsync(List<ActivityData> activityData)
		{
			System.Diagnostics.Debug.WriteLine("####### SETTING DIRTY ######### SetActivityItemDirtyAsync from ActivityDbRepoAsync");

			await Task.Run(() => InsertOrUpdateUnsafe(activityData));
		}

		#endregion
	}
}
