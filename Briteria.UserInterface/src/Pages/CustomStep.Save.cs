/*
 * Saves the custom step page's form and opens a linked step in read-only mode. SaveForm first
 * checks any final-step-state selection and its remark. It then shows a wait dialog and runs a
 * background task that commits a new step, pending title changes, attachments and the thumbnail,
 * then calls SaveLogic. SaveLogic turns each control into a DB_ActivityData record through
 * InsertList_DB_ActivityData and maps the stored rows to ActivityData. When asked to go back,
 * SaveForm returns a result intent and finishes the page. State is shared through instance fields
 * such as _modifiedStepTitle, _finalStepState, _remarkText and _isModified.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Android.Runtime;
using rides.protocol;
using rides.step.def;

using Briteria.Storage.Repositories;
using Briteria.Storage.Entities;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.UserControls;
using Environment = System.Environment;
using System.Threading.Tasks;
using Briteria.Common;
using ZXing.Mobile;
using Briteria.UIEntities.Entities;

namespace Briteria.UserInterface.Pages
{
	public partial class CustomStep : UActivity, View.IOnTouchListener
	{
		/// <summary>
		/// Opens another instance of this page on a linked step, forced read-only. Because the
		/// method is async void, the caller cannot await it, and any exception it raises does not
		/// reach the caller.
		/// </summary>
		private async void GoToStepReadOnly(int scheduledActivityId, int? localScheduledActivityId, LinkedStepReference lsr)
		{
			var dbConnectionAsync = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
			var dbStepRepoAsync = new StepListDbRepoAsync(dbConnectionAsync);

			#region populate the activity data attachament

			List<string> ids = new List<string>();


			var dbDataRepo = new ActivityDataDbRepoAsync(dbConnectionAsync);
			var actDataIds = (await dbDataRepo.GetActivityData(scheduledActivityId, lsr.StepName, lsr.StepIndex)).Select(p => p.ActivityDataId).ToList();
			if (actDataIds != null && actDataIds.Any())
			{
				ids.AddRange(actDataIds.Select(r => r.Value.ToString()));
			}
			#endregion

			#region finds the step inside next custom
			var dbUserRepo = new UserDbRepoAsync(dbConnectionAsync);
			var user = await dbUserRepo.Get(AppSettings.CurrentUser.UserId);

			// First throws if no entry in the activity's custom step list has the same step name
			// and index. StepListId.Value also throws if that entry has no id.
			var linkedStepList = (await dbStepRepoAsync.GetCustomStepList(scheduledActivityId)).First(p => p.StepName.Equals(lsr.StepName) && p.StepIndex == lsr.StepIndex);
			int stepListId = linkedStepList.StepListId.Value;
			var nextIntent = new Intent(this, typeof(CustomStep));
			// Passes the current page's details path list on to the opened page unchanged.
			nextIntent.PutStringArrayListExtra(CustomStepData.KeyCustomStepDetailsPath, Intent.GetStringArrayListExtra(CustomStepData.KeyCustomStepDetailsPath).ToList());
			nextIntent.PutExtra(CustomStepData.KeyPreviousPage, "ActivityExecute");
			nextIntent.PutExtra(CustomStepData.KeyActivityStepName, lsr.StepName);
			nextIntent.PutExtra(CustomStepData.KeyActivityCustomStepIndex, lsr.StepIndex);
			nextIntent.PutExtra(CustomStepData.KeyActivityStepTitle, lsr.StepTitle);
			nextIntent.PutExtra(CustomStepData.KeyActivityPictureRequired, false);
			nextIntent.PutExtra(CustomStepData.KeySchedActivityId, scheduledActivityId);
			// The local scheduled activity id is always sent as an empty string here; the
			// localScheduledActivityId argument is not used.
			nextIntent.PutExtra(CustomStepData.KeyLocalScheduledActivityId, string.Empty);
			nextIntent.PutExtra(CustomStepData.KeyUser, user.FirstName + " " + user.LastName);
			nextIntent.PutExtra(CustomStepData.KeyNewStep, false);
			nextIntent.PutExtra(CustomStepData.KeyForceReadOnly, true);
			nextIntent.PutExtra(CustomStepData.KeyIsLinkedStep, true);

			// Starts the page with request code 0 so its result comes back to this activity. The
			// transition override then gives it the left slide animation.
			StartActivityForResult(nextIntent, 0);
			OverridePendingTransition(Resource.Transition.in_left, Resource.Transition.out_left);
			#endregion

		}

        /// <summary>
        /// Sizes a list view to fit all its rows, so it can sit inside a scrolling parent without
        /// scrolling itself. Each row is built through the adapter and measured with an unspecified
        /// spec (0, 0). Each measured height is then enlarged by a quarter using integer math: a 41
        /// px row counts as 41*5/4 = 51. One divider height per row is added on top.
        /// </summary>
        private void UpdateListViewSize(ListView listView)
        {
            if (listView == null)
            {
                return;
            }
            // The cast throws if the list view's adapter is not a LinkedStepReferenceAdapter.
            var adapter = (LinkedStepReferenceAdapter)listView.Adapter;
            if (adapter == null)
            {
                return;
            }


            int totalHeight = 0;

            for (int i = 0; i < adapter.Count; i++)
            {
                View listItem = adapter.GetView(i, null, listView);
                listItem.Measure(0, 0);
                totalHeight += listItem.MeasuredHeight * 5 / 4;
            }
            listView.DeferNotifyDataSetChanged();

            var layoutParams = listView.LayoutParameters;
            // The new parameters are LinearLayout ones with a match-parent width, which replace
            // whatever parameters the view had.
            layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                                        totalHeight + (listView.DividerHeight * adapter.Count));

            listView.LayoutParameters = layoutParams;
            listView.RequestLayout();



        }
        /// <summary>
        /// Writes pending step renames to the database. Each key in _modifiedStepTitle is a (step
        /// name, step index) pair, and its value is the new title.
        /// </summary>
        private async Task UpdateModifiedStepTitle()
        {
            if (!_modifiedStepTitle.Any())
            {
                return;
            }

            var dbConnectionAsync = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
            var dbStepRepoAsync = new StepListDbRepoAsync(dbConnectionAsync);
            // The query covers each distinct step name once. Keys (A,1), (A,2) and (B,1) load the
            // steps named A and B, and the loop then picks each index.
            var stepList = await dbStepRepoAsync.GetCustomStepList(_scheduledActivityId, _modifiedStepTitle.Select(s => s.Key).Select(s => s.Item1).Distinct().ToArray());

            foreach (var key in _modifiedStepTitle)
            {
                // First throws if a renamed step is missing from the loaded list, and that ends
                // the save with an error.
                var stepToUpdate = stepList.First(p => p.StepName.Equals(key.Key.Item1) && p.StepIndex == key.Key.Item2);
                stepToUpdate.StepTitle = key.Value;
                // Dirty marks the row as changed so it is picked up as a modification.
                stepToUpdate.Dirty = true;
                await dbStepRepoAsync.Update(stepToUpdate);


            }
            // _stepRenamed is sent back in the result intent. Clearing the map stops a later save
            // from writing the same titles again.
            _stepRenamed = true;
            _modifiedStepTitle.Clear();

        }


		/// <summary>
		/// Validates the form, then saves it under a wait dialog. When back is true, it returns the
		/// result to the calling page and closes this one.
		/// </summary>
		private async void SaveForm(Dictionary<int, Tuple<string, TypeDef>> listId, string stepName, int stepIndex, bool back, Dictionary<int, bool> modifiedControls)
		{
			foreach (KeyValuePair<int, Tuple<string, TypeDef>> pairId in listId)
			{
				ListView listView = FindViewById(pairId.Key) as ListView;
				if (listView != null && listView.Count > 0)
				{
					var listIds = listView.GetCheckItemIds();
					if (listIds != null && listIds.Length > 0)
					{
						// Only the list tagged as the final step state is checked here. Its stored
						// id is the checked position plus one, so the third row (position 2) is
						// state 3.
						if (listView.Tag.Equals(CustomStepData.KeyFinalStepState))
						{

							foreach (var errid in listIds)
							{
								_finalStepState = Convert.ToInt32(errid) + 1;

								//remark control
								var remarkEditText = (EditText)FindViewById(99999);
								_remarkText = remarkEditText.Text;


								var repository = new Briteria.Storage.Repositories.FinalStepStateDbRepo(App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId));
								CustomFinalStepState customFinalStepState = repository.GetFinalStepStateById(_finalStepState);
								// Any failed check shows a toast and returns before anything is
								// saved, and the page stays open. With several checked ids, the
								// checks run once per id.
								if (customFinalStepState == null)
								{
									Toast.MakeText(this, "Custom final step is missing", ToastLength.Long).Show();
									return;
								}

								if (string.IsNullOrEmpty(_remarkText) && customFinalStepState.RemarkIsMandatory)
								{
									var msg = AppResources.Msg_CustomStep_remark_is_mandatory;
									Toast.MakeText(this, msg, ToastLength.Long).Show();
									return;
								}
							}
						}
					}
				}
			}

			#region MAIN
			try
			{
				// The wait dialog is hidden on both the success path and the exception path.
				PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_please_wait_saving);

				int userId = AppSettings.CurrentUser.UserId;
				var dbAsync = App.Storage.NewAsyncDbConnection(userId);
				var dbSchedRepoAsync = new ActivityDbRepoAsync(dbAsync);
				var dbStepRepoAsync = new StepListDbRepoAsync(dbAsync);

				// The thumbnail bytes are read before the background task starts and decoded
				// inside it.
				var thumbnailByteArray = GetContentDescriptionToByteArray(false);
				await Task.Run(async () =>
				   {

					   // A new step's list row and its scheduled activity are marked to be
					   // committed before the field values are written.
					   if (_isNewStep)
					   {
						   await dbStepRepoAsync.UpdateCustomStepList(StepListId);
						   await dbSchedRepoAsync.MarkScheduledActivityToBeCommitted(_scheduledActivityId);
					   }

					   await UpdateModifiedStepTitle();
					   if (_listActivityDataAttachment.Any())
					   {
						   await InsertCustomStepAtt(_listActivityDataAttachment);
						   _listActivityDataAttachment = new List<ActivityDataAttachment>();
					   }

					   // A byte array of length 0 or 1 counts as no thumbnail and clears
					   // _initialThumbnail.
					   if (thumbnailByteArray != null && thumbnailByteArray.Length > 1)
					   {
						   _initialThumbnail = BitmapFactory.DecodeByteArray(thumbnailByteArray, 0, thumbnailByteArray.Length);
					   }
					   else
					   {
						   _initialThumbnail = null;
					   }

					   // This returns only from the lambda. With no controls, SaveLogic is skipped
					   // and no result is set, so the page stays open.
					   if (!listId.Any())
					   {
						   return;
					   }
					   await SaveLogic(dbAsync);
					   if (back)
					   {
						   var resultIntent = new Intent();
						   resultIntent.PutExtra(CustomStepData.KeyStepPosition, _stepPosition);
						   resultIntent.PutExtra("FinalStepState", _finalStepState);
						   // The image bytes are read again here, after SaveLogic has run.
						   resultIntent.PutExtra(CustomStepData.KeyImg, GetContentDescriptionToByteArray(false));
						   resultIntent.PutExtra(CustomStepData.KeyNewStep, _isNewStep);
						   resultIntent.PutExtra(CustomStepData.KeyReturnedPage, CustomStepData.KeyCustomStep);
						   resultIntent.PutExtra(CustomStepData.KeyPreviousPage, Intent.GetStringExtra(CustomStepData.KeyPreviousPage));
						   resultIntent.PutExtra(CustomStepData.KeyTranslation, CustomStepData.KeyLeftToRight);
						   resultIntent.PutExtra(CustomStepData.KeyHasChildReferenceWithModification, _stepHasChildReferenceWithModification);
						   resultIntent.PutExtra(CustomStepData.KeyStepRenamed, _stepRenamed);
						   // The parent control id and child reference are echoed back only when
						   // the caller supplied them.
						   if (Intent.HasExtra(CustomStepData.KeyCustomStep_ParentControlId))
							   resultIntent.PutExtra(CustomStepData.KeyCustomStep_ParentControlId, Intent.GetIntExtra(CustomStepData.KeyCustomStep_ParentControlId, -1));
						   if (Intent.HasExtra(CustomStepData.KeyCustomStep_ChildReference))
							   resultIntent.PutExtra(CustomStepData.KeyCustomStep_ChildReference, Intent.GetStringExtra(CustomStepData.KeyCustomStep_ChildReference));
						   resultIntent.PutExtra(CustomStepData.KeyStepListId, StepListId);

						   resultIntent.PutExtra(CustomStepData.KeyListActivityDataId, ListActivityDataId.ToArray());

						   SetResult(Result.Ok, resultIntent);
						   Finish();
					   }
				   });

				PresentationManager.HideWaitDialog();
			}
			catch (Exception ex)
			{
				PresentationManager.HideWaitDialog();

				Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
			}

			#endregion

		}

		/// <summary>
		/// Stores the value of every form control for the current step and returns the stored rows
		/// as ActivityData. If no connection is given, a new one is opened for the current user.
		/// </summary>
		private async Task<List<ActivityData>> SaveLogic(SQLite.SQLiteAsyncConnection dbConnectionAsync = null)
		{
			int userId = AppSettings.CurrentUser.UserId;
			if (dbConnectionAsync == null)
				dbConnectionAsync = App.Storage.NewAsyncDbConnection(userId);
			var dbDataRepoAsync = new ActivityDataDbRepoAsync(dbConnectionAsync);
			var dbSchedRepoAsync = new ActivityDbRepoAsync(dbConnectionAsync);
			var dbStepRepoAsync = new Briteria.Storage.Repositories.StepListDbRepoAsync(dbConnectionAsync);

			// The existing rows for this step are loaded once. Each control is then matched to its
			// row by field name.
			List<Briteria.Storage.Entities.DB_ActivityData> listData = await dbDataRepoAsync.GetActivityData(_scheduledActivityId, _stepName, _stepIndex);

			var dbActivityDataList = new List<DB_ActivityData>();

			var dbActivityPartecipation = (await dbSchedRepoAsync.GetActivityPartecipations(_scheduledActivityId, userId)).FirstOrDefault();
			int? actPartecipationId = null;
			// If the user has no participation record for the scheduled activity, one is inserted
			// from that activity before any data is written.
			if (dbActivityPartecipation != null)
			{
				actPartecipationId = dbActivityPartecipation.ActivityPartecipationId;
			}
			else
			{
				// genera un'entry x la partecipazione
				var entScheduledAct = await dbSchedRepoAsync.GetScheduledActivity(_scheduledActivityId, null);
				await dbSchedRepoAsync.InsertPartecipationFromApp(entScheduledAct, userId);


			}
			foreach (KeyValuePair<int, Tuple<string, TypeDef>> item in listId)
			{
				DB_ActivityData activityDataSetByGui;
				List<DB_ActivityData> tmpActivityDataList;
				// Entries with no field name, and the step title entry, are skipped. The title is
				// saved through UpdateModifiedStepTitle instead.
				if (item.Value == null || item.Value.Item1 == null || item.Value.Item1 == CustomStepData.KeyStepTitle)
				{
					continue;
				}

				View view = FindViewById(item.Key);

				string viewText = string.Empty;
				DB_ActivityData activityDataFromDb = listData.FirstOrDefault(p => p.FieldName.Equals(item.Value.Item1));
				// A fresh record is built for each control and filled according to the control's
				// kind.
				activityDataSetByGui = new DB_ActivityData
				{
					ControlId = item.Key
					,
					StepName = _stepName
					,
					StepIndex = _stepIndex
					,
					FieldName = item.Value.Item1
					,
					ScheduledActivityId = _scheduledActivityId
				};

				if (view is EditText)
				{
					viewText = ((EditText)view).Text;

					// An empty box stores null. Text that cannot be parsed makes Convert throw,
					// and SaveForm catches that and shows it as a toast.
					switch (item.Value.Item2)
					{
						case TypeDef.Int32:
							activityDataSetByGui.ValueInt32 = !viewText.Equals(string.Empty) ? Convert.ToInt32(viewText) : (int?)null;
							break;
						case TypeDef.Double:
							activityDataSetByGui.ValueFloat = !viewText.Equals(string.Empty) ? Convert.ToSingle(viewText) : (Single?)null;
							if (activityDataSetByGui.ValueFloat != null)
								activityDataSetByGui.ValueFloat = (float)Math.Round(activityDataSetByGui.ValueFloat.Value, 2, MidpointRounding.AwayFromZero);
							break;
						case TypeDef.String:
							activityDataSetByGui.ValueString = viewText;
							break;
						case TypeDef.DateTime:
							activityDataSetByGui.ValueDateTime = viewText != string.Empty ? Convert.ToDateTime(viewText) : (DateTime?)null;
							break;
						default:
							break;
					}

					// The false flag is used for single-value controls, while list selections pass
					// true.
					tmpActivityDataList = await dbDataRepoAsync.InsertList_DB_ActivityData(activityDataFromDb, activityDataSetByGui, false, listModifiedControls);
					dbActivityDataList.AddRange(tmpActivityDataList);

				}
				else if (view is CheckBox)
				{
					var cb = (CheckBox)view;
					activityDataSetByGui.ValueBool = (bool?)cb.Checked;

					tmpActivityDataList = await dbDataRepoAsync.InsertList_DB_ActivityData(activityDataFromDb, activityDataSetByGui, false, listModifiedControls);
					dbActivityDataList.AddRange(tmpActivityDataList);

				}
				else if (view is ListView)
				{
					var listView = (ListView)view;

					if (listView.Count > 0)
					{
						// Every stored row for this list field is deleted first, and then one row
						// is inserted for each checked item. This keeps unchecked items from
						// remaining in the database.
						await dbDataRepoAsync.DeleteActivityData(_stepName, item.Value.Item1, _scheduledActivityId, _stepIndex);

						var listIds = listView.GetCheckItemIds();
						if (listIds != null && listIds.Length > 0)
						{
							foreach (var errid in listIds)
							{
								string valueString = string.Empty;

								// The same record object is reused for each checked item, so
								// ValueString is reset at the start of every pass.
								activityDataSetByGui.ValueString = null;
								if (((ListView)view).Tag.Equals(CustomStepData.KeyFinalStepState))
								{

									_finalStepState = Convert.ToInt32(errid) + 1;

									//remark control
									var remarkEditText = (EditText)FindViewById(99999);
									_remarkText = remarkEditText.Text;


									// A final-step-state row stores the state id (position plus
									// one) as its integer value and the remark as its string
									// value.
									activityDataSetByGui.ValueInt32 = _finalStepState;
									activityDataSetByGui.ValueString = _remarkText;
									tmpActivityDataList = await dbDataRepoAsync.InsertList_DB_ActivityData(activityDataFromDb, activityDataSetByGui, true, listModifiedControls);
									dbActivityDataList.AddRange(tmpActivityDataList);
								}
								else
								{
									// Other lists store the text of the checked item, with no
									// integer value.
									valueString = ((ListView)view).GetItemAtPosition(Convert.ToInt32(errid)).ToString();
									activityDataSetByGui.ValueInt32 = (int?)null;
									activityDataSetByGui.ValueString = valueString;
									tmpActivityDataList = await dbDataRepoAsync.InsertList_DB_ActivityData(activityDataFromDb, activityDataSetByGui, true, listModifiedControls);
									dbActivityDataList.AddRange(tmpActivityDataList);
								}
							}
						}
						else
						{
							if (((ListView)view).Tag.Equals(CustomStepData.KeyFinalStepState))
							{
								_finalStepState = 0;
							}
							// With nothing checked, a single row with integer value 0 is written.
							// For the final-step-state list this also resets _finalStepState to 0.
							activityDataSetByGui.ValueInt32 = 0;
							tmpActivityDataList = await dbDataRepoAsync.InsertList_DB_ActivityData(activityDataFromDb, activityDataSetByGui, true, listModifiedControls);
							dbActivityDataList.AddRange(tmpActivityDataList);
						}
					}
				}
				else if (view != null)
				{
					// For other controls, the entity in the view's Tag writes its own values into
					// the record. With no entity (or an empty field entity), the record is filled
					// as empty. The default case inserts the record with only its key fields.
					switch (item.Value.Item2)
					{
						case TypeDef.SingleSource:
						case TypeDef.MandatorySingleSource:
						case TypeDef.TableReference:
						case TypeDef.Parent:
							var f = view.Tag as FieldDbEntity;
							if (f != null && !f.IsEmpty)
							{
								f.SetActivityData(ref activityDataSetByGui);
							}
							else
							{
								FieldDbEntity.FillDataAsEmpty(ref activityDataSetByGui);
							}
							break;
						case TypeDef.HyperLinkMaster:
							var lm = view.Tag as FieldLinkMasterEntity;
							if (lm != null)
							{
								lm.SetActivityData(ref activityDataSetByGui);
							}
							else
							{
								FieldLinkMasterEntity.FillDataAsEmpty(ref activityDataSetByGui);
							}
							break;
						case TypeDef.HyperLinkSlave:
							var ls = view.Tag as FieldLinkSlaveEntity;
							if (ls != null)
							{
								ls.SetActivityData(ref activityDataSetByGui);
							}
							else
							{
								FieldLinkSlaveEntity.FillDataAsEmpty(ref activityDataSetByGui);
							}
							break;

						case TypeDef.ActionButton:
							var ca = view.Tag as FieldActionButtonEntity;
							if (ca != null)
							{
								ca.SetActivityData(ref activityDataSetByGui);
							}
							else
							{
								FieldActionButtonEntity.FillDataAsEmpty(ref activityDataSetByGui);
							}
							break;
						default:
							break;
					}
					tmpActivityDataList = await dbDataRepoAsync.InsertList_DB_ActivityData(activityDataFromDb, activityDataSetByGui, false, listModifiedControls);
					dbActivityDataList.AddRange(tmpActivityDataList);

				}
			}
			// After a save, image change flags, the modified flag and the new-step map are reset,
			// so the form counts as unchanged.
			foreach (var item in _toShowImage)
			{
				item.IsChanged = false;
			}
			_isModified = false;
			_newStepDictionary = new Dictionary<int, IList<int>>();
			return ConvertToActivityDataList(dbActivityDataList);
		}

		/// <summary>
		/// Maps stored rows to ActivityData with a sequential ActivityDataAndroidId that starts at
		/// 1: three rows get 1, 2 and 3. A null LastModify becomes DateTime.MinValue. A null or
		/// empty input gives an empty list.
		/// </summary>
		private List<ActivityData> ConvertToActivityDataList(List<DB_ActivityData> dbActivityDataList)
		{
			var list = new List<ActivityData>();
			if (dbActivityDataList != null && dbActivityDataList.Any())
			{
				int counter = 1;
				foreach (var dbactdata in dbActivityDataList)
				{
					ActivityData actData = new ActivityData
					{
						ActivityDataAndroidId = counter++,
						StepName = dbactdata.StepName,
						StepTaskExecUtcDate = dbactdata.StepTaskExecDate,
						LastModify = dbactdata.LastModify ?? default(DateTime),
						StepIndex = dbactdata.StepIndex,
						FieldName = dbactdata.FieldName,
						ValueInt32 = dbactdata.ValueInt32,
						ValueFloat = dbactdata.ValueFloat,
						ValueString = dbactdata.ValueString,
						ValueBool = dbactdata.ValueBool,
						ValueDateTime = dbactdata.ValueDateTime,
						ValueReferenceTable = dbactdata.ValueReferenceTable
					};

					list.Add(actData);

				}
			}
			return list;
		}


	}

}
