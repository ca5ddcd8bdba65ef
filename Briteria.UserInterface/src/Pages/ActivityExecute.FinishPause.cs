/*
 * Handles the finish and pause actions of an activity run and resolves or saves the state of
 * single steps. Finishing first validates the steps, using the custom check or the three standard
 * checks. It then either asks the user to confirm or explains the first problem found. Both
 * confirmations save pending changes, write the new activity state through the async repository
 * and set _activityStateChanged before leaving the page. The step helpers locate a step state with
 * FindMyStepState, update it in the object and in the database, and then refresh the step's view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Briteria.Common;
using Briteria.Logger;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using rides.protocol;

namespace Briteria.UserInterface.Pages
{
	partial class ActivityExecute : UActivity, GestureDetector.IOnGestureListener
	{
		/// <summary>
		/// The button is disabled for the duration of this handler. The finally block re-enables it
		/// as soon as the dialog object has been built, not after the user answers.
		/// </summary>
		private async void finishButton_Click(object sender, EventArgs e)
		{
			finishButton.Enabled = false;

			try
			{
				var myStep1States = new List<int>();
				var myStep2States = new List<int>();
				var myStep3States = new List<int>();
				var errorMsgList = new List<string>();
				// Despite its name, this flag marks success for both the custom and the standard
				// path.
				var checkAllCustomOK = false;
				
				if (_isCustom == true)
				{
					// Custom activities report problems as text messages; an empty list means
					// every step is ready.
					errorMsgList = await CheckAllStepsCustomArePopulated();
					if (errorMsgList.Count == 0)
						checkAllCustomOK = true;
				}
				else
				{
					// Each standard check returns the zero-based indexes of failing steps; the
					// activity can finish only when all three lists are empty.
					myStep1States = CheckAllStepsArePopulated();

					myStep2States = CheckAllStepsHaveRequiredPicture();

					myStep3States = CheckAllStepsHaveRequiredMeasure();

					if (myStep1States.Count == 0
						&& myStep2States.Count == 0
						&& myStep3States.Count == 0)
						checkAllCustomOK = true;
				}


				if (checkAllCustomOK == true)
				{
					var yesButton = new Button(ApplicationContext);
					yesButton.Text = AppResources.ButtonGeneric_yes;
					// The state change happens only on "yes"; "no" has no handler, so nothing is
					// saved in that case.
					yesButton.Click += async (sender2, args) =>
					{
						SaveChanges();
						// The new state is Finished, and the activity's current LocalState is
						// passed along unchanged.
						await new ActivityDbRepoAsync(App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId)).UpdateScheduledActivityState(_activity, ActivityState.Finished, _activity.LocalState);
						_activityStateChanged = true;
						OnBack(null);
					};
					var noButton = new Button(ApplicationContext);
					noButton.Text = AppResources.ButtonGeneric_no;
					var uAlert = new UAlertDialog(this, AppResources.Msg_ActivityExecute_do_want_finish_activity, yesButton, noButton);
				}
				else
				{
					var OkButton = new Button(ApplicationContext);
					OkButton.Text = AppResources.ButtonGeneric_ok;

					// Only the first non-empty category is reported, in this order: unpopulated
					// steps, then missing photos, then missing measures.
					if (_isCustom == false)
					{
						if (myStep1States.Count > 0)
						{
							var uAlert =
								new UAlertDialog(this, Resource.Drawable.ic_report_problem_dialog,
									AppResources.Msg_ActivityExecute_activity_cannot_be_finished,
									AppResources.Msg_ActivityExecute_all_step_must_valorized, OkButton);
						}
						else if (myStep2States.Count > 1)
						{
							// Indexes are shown one-based. For example, missing photos at indexes
							// 0 and 2 are shown as "1, 3".
							var uAlert =
								new UAlertDialog(this, Resource.Drawable.ic_report_problem_dialog,
									AppResources.Msg_ActivityExecute_activity_cannot_be_finished,
									string.Format(AppResources.Msg_ActivityExecute_steps_require_photo, string.Join(", ", myStep2States.Select(i => i + 1))), OkButton);
						}
						else if (myStep2States.Count == 1)
						{
							// A separate singular message is used when exactly one step lacks a
							// photo.
							var uAlert =
								new UAlertDialog(this, Resource.Drawable.ic_report_problem_dialog,
									AppResources.Msg_ActivityExecute_activity_cannot_be_finished,
									string.Format(AppResources.Msg_ActivityExecute_step_require_photo, myStep2States[0] + 1), OkButton);
						}
						else if (myStep3States.Count > 1)
						{
							var uAlert =
								new UAlertDialog(this, Resource.Drawable.ic_report_problem_dialog,
									AppResources.Msg_ActivityExecute_activity_cannot_be_finished,
									string.Format(AppResources.Msg_ActivityExecute_steps_require_measure, string.Join(", ", myStep3States.Select(i => i + 1))), OkButton);
						}
						else if (myStep3States.Count == 1)
						{
							var uAlert =
								new UAlertDialog(this, Resource.Drawable.ic_report_problem_dialog,
									AppResources.Msg_ActivityExecute_activity_cannot_be_finished,
									string.Format(AppResources.Msg_ActivityExecute_step_require_measure, myStep3States[0] + 1), OkButton);
						}
					}
					else
					{
						// The custom messages are joined with a newline plus a space, so each one
						// gets its own line in the formatted text.
						var uAlert =
							new UAlertDialog(this, Resource.Drawable.ic_report_problem_dialog,
								AppResources.Msg_ActivityExecute_activity_cannot_be_finished,
								string.Format(AppResources.Msg_ActivityExecute_steps_must_valorized.ReplaceSpecialCharacters(),
									string.Join("\n ", errorMsgList.Select(p => p.ToString()))), OkButton);
					}
				}
			}
			finally
			{
				finishButton.Enabled = true;
			}
		}
		
		private async void pauseButton_Click(object sender, EventArgs e)
		{
			pauseButton.Enabled = false;

			try
			{
				var yesButton = new Button(ApplicationContext);
				yesButton.Text = AppResources.ButtonGeneric_yes;
				yesButton.Click += async (sender2, args) =>
				{
					SaveChanges();
					// The new state is Paused, and the existing LocalState is kept.
					await new ActivityDbRepoAsync(App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId)).UpdateScheduledActivityState(_activity, ActivityState.Paused, _activity.LocalState);
					_activityStateChanged = true;
					Intent intent = new Intent();
					intent.PutExtra("TransitionForNextPage", 1);
					intent.PutExtra("ActivityListPosition", _currentPosition);
					intent.PutExtra("ActivityChanged", _activityStateChanged);
					// Leaving this way returns Canceled with the list position and the changed
					// flag. That flag is true here, so the caller can refresh that row.
					this.SetResult(Result.Canceled, intent);
					this.Finish();
				};
				var noButton = new Button(ApplicationContext);
				noButton.Text = AppResources.ButtonGeneric_no;
				var uAlert = new UAlertDialog(this, AppResources.Msg_ActivityExecute_want_pause_activity, yesButton, noButton);
				
			}
			finally
			{
				pauseButton.Enabled = true;
			}
		}

		/// <summary>
		/// A local step id takes precedence over the server StepId when one is present. Returns
		/// null when no step state matches.
		/// </summary>
		ActivityStepStateEx FindMyStepState(GlobalStepState globalStepState)
		{
			if (globalStepState.LocalStepId.HasValue)
				return _myStepStates.FirstOrDefault(s => s.LocalStepId.HasValue && s.LocalStepId.Value == globalStepState.LocalStepId.Value);

			return _myStepStates.FirstOrDefault(s => s.StepId == globalStepState.StepId);
		}

		/// <summary>
		/// The user chose the server's state. The conflict is resolved in storage with the last
		/// known location, and then the in-memory state is aligned and its conflict marker is
		/// cleared.
		/// </summary>
		void KeepServerStepState(GlobalStepState globalStepState, UGen_ListItemButton stepView, int userId)
		{
			var activityDbRepo = new ActivityDbRepo(App.Storage.NewDbConnection(userId));
			var selectedState = globalStepState.MyServerState;

			var stepState = FindMyStepState(globalStepState);
			activityDbRepo.ResolveStepStateConflict(stepState, selectedState, AppServices.Location.LastKnownLatitude, AppServices.Location.LastKnownLongitude);
			stepState.State = selectedState;
			stepState.ConflictedState = null;

			UpdateStepView(globalStepState, stepView);
		}

		/// <summary>
		/// Same as KeepServerStepState, but keeps the device's state and refreshes the view by
		/// index instead of by view.
		/// </summary>
		void KeepDeviceStepState(GlobalStepState globalStepState, int stepIndex, int userId)
		{
			var activityDbRepo = new ActivityDbRepo(App.Storage.NewDbConnection(userId));
			var selectedState = globalStepState.MyDeviceState;

			var stepState = FindMyStepState(globalStepState);
			activityDbRepo.ResolveStepStateConflict(stepState, selectedState, AppServices.Location.LastKnownLatitude, AppServices.Location.LastKnownLongitude);
			stepState.State = selectedState;
			stepState.ConflictedState = null;

			UpdateStepView(stepIndex);
		}

		/// <summary>
		/// Unlike the conflict helpers, this one writes the chosen state through
		/// UpdateStepStateFromApp and leaves ConflictedState untouched.
		/// </summary>
		void ApplyStepState(GlobalStepState globalStepState, StepCheckState selectedState, int stepIndex, int userId)
		{
			var activityDbRepo = new ActivityDbRepo(App.Storage.NewDbConnection(userId));

			var stepState = FindMyStepState(globalStepState);
			stepState.State = selectedState;
			activityDbRepo.UpdateStepStateFromApp(stepState, AppServices.Location.LastKnownLatitude, AppServices.Location.LastKnownLongitude);

			UpdateStepView(stepIndex);
		}

		void SaveStepStateFromChecks(ActivityStepEx step, UGen_ListItemButton stepView, int stepIndex, int userId)
		{
			var activityDbRepo = new ActivityDbRepo(App.Storage.NewDbConnection(userId));

			// The participation record is created the first time a step is saved in this session,
			// before any step state is needed.
			if (_myPartecipation == null)
				_myPartecipation = activityDbRepo.InsertPartecipationFromApp(_activity, userId);

			var stepState = GetOrInsertStepState(step, userId, activityDbRepo);
			if (stepState == null)
			{
				Toast.MakeText(this, AppResources.Msg_Generic_unexpected_error, ToastLength.Short).Show();
				Logger.Logger.Default.Log("CheckAndSetStepState 2 - ActivityStepStateEx is null", LogType.Error);
				return;
			}

			// The pass checkbox wins if both boxes are checked; with neither checked the state
			// stays None.
			var state = StepCheckState.None;
			if (stepView.View.FindViewById<CheckBox>(Resource.Id.buttonCheck).Checked)
				state = StepCheckState.Pass;
			else if (stepView.View.FindViewById<CheckBox>(Resource.Id.buttonPirateCheck).Checked)
				state = StepCheckState.Fail;

			stepState.State = state;
			activityDbRepo.UpdateStepStateFromApp(stepState, AppServices.Location.LastKnownLatitude, AppServices.Location.LastKnownLongitude);
			stepState.ValoreMisurato = GetMeaseureValue(stepView.View.FindViewById<EditText>(Resource.Id.misura_value));
			// The measured value is stored in the database only when GetMeaseureValue yields a
			// value. An empty field leaves the stored measure as it was.
			if (stepState.ValoreMisurato.HasValue)
				activityDbRepo.UpdateValoreMisurato(step.StepId, stepState.ValoreMisurato.Value, step.ScheduledActivityId, userId);

			UpdateStepView(stepIndex);
		}
	}
	
}
