/*
 * Handles the step list of the execution page. It opens the custom-step editor and the step detail
 * popup, passing each the extras it needs. It can also create a new instance of a custom step in
 * the local database and then open it. Finally, it keeps each step row's check boxes, background
 * color and attachment image in line with stored states. GetGlobalState merges the current user's
 * state from _myStepStates with other users' states from _activity.StepStates into a
 * GlobalStepState, and UpdateStepView turns that into color and check marks. CreateNewStep writes
 * a step-list row, reads back its id, writes one activity-data row per plain field, then hands
 * those ids to the editor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Briteria.Common;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using rides.protocol;
using rides.step.def;

namespace Briteria.UserInterface.Pages
{
    partial class ActivityExecute : UActivity, GestureDetector.IOnGestureListener
    {
        #region AUTO METHODS

        /// <summary>
        /// Opens the custom-step editor on an instance already saved as a step-list row, with
        /// NewStep false and no activity-data ids. The path extra is copied from this page's own
        /// "ActivityExecutePath" extra, so this page must have been started with it; ToList on a
        /// missing (null) list would throw.
        /// </summary>
        private void IntentCustomStep(DB_StepList item)
        {
            var nextIntent = new Intent(this, typeof(CustomStep));
            nextIntent.PutStringArrayListExtra("CustomStepDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath").ToList());
            nextIntent.PutExtra("PreviousPage", "ActivityExecute");
            nextIntent.PutExtra("ActivityStepName", item.StepName);
            nextIntent.PutExtra("ActivityCustomStepIndex", item.StepIndex);
            nextIntent.PutExtra("ActivityStepTitle", item.StepTitle);
            nextIntent.PutExtra("ActivityPictureRequired", item.PicRequired);
            nextIntent.PutExtra("SchedActivityId", _activity.ScheduledActivityId);
            // The local id travels as text, an empty string when the activity has none.
            nextIntent.PutExtra("LocalScheduledActivityId", _activity.LocalScheduledActivityId.HasValue ? _activity.LocalScheduledActivityId.Value.ToString() : "");
            nextIntent.PutExtra("User", _userName);
            nextIntent.PutExtra("NewStep", false);
            // Key from GetStepUiKey, joining index and title: index 2 with title "3_Visit" gives
            // "2|3_Visit)".
            nextIntent.PutExtra("StepPosition", GetStepUiKey(item));
            StartActivityForResult(nextIntent, RESULT_FROM_CUSTOM_STEP);
            OverridePendingTransition(Resource.Animation.popup_show, Resource.Animation.popup_hide);
        }

        /// <summary>
        /// Same launch for a bare step definition: the index is the definition's Order, no
        /// ActivityStepTitle extra is sent, and a picture is never required.
        /// </summary>
        private void IntentCustomStep(StepDef item)
        {
            var nextIntent = new Intent(this, typeof(CustomStep));
            nextIntent.PutStringArrayListExtra("CustomStepDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath").ToList());
            nextIntent.PutExtra("PreviousPage", "ActivityExecute");
            nextIntent.PutExtra("ActivityStepName", item.Name);
            nextIntent.PutExtra("ActivityCustomStepIndex", item.Order);
            nextIntent.PutExtra("ActivityPictureRequired", false);
            nextIntent.PutExtra("SchedActivityId", _activity.ScheduledActivityId);
            nextIntent.PutExtra("LocalScheduledActivityId", _activity.LocalScheduledActivityId.HasValue ? _activity.LocalScheduledActivityId.Value.ToString() : "");
            nextIntent.PutExtra("User", _userName);
            nextIntent.PutExtra("NewStep", false);
            nextIntent.PutExtra("StepPosition", GetStepUiKey(item));
            StartActivityForResult(nextIntent, RESULT_FROM_CUSTOM_STEP);
            OverridePendingTransition(Resource.Animation.popup_show, Resource.Animation.popup_hide);
        }


        /// <summary>
        /// New instances of a step are numbered by how many rows with the same name already exist
        /// in customStepList. Two existing "Visit" rows (indexes 0 and 1) give currentStepListCount
        /// 2, a default title "3_Visit", and StepIndex 2 for both the step-list row and every data
        /// row written below.
        /// </summary>
        private async void CreateNewStep(StepDef item, bool pictureRequired, List<DB_StepList> customStepList, ActivityDataDbRepoAsync dbDataRepo, string userStepTitle = null)
        {
            List<int?> idStepNew;
            List<int> ids = new List<int>();
            StepListDbRepoAsync stepListDbRepo;

            string stepName = item.Name;
            SQLite.SQLiteAsyncConnection dbAsync = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
            stepListDbRepo = new StepListDbRepoAsync(dbAsync);
            // Matching is an exact, case-sensitive name comparison; the ordering does not change
            // the count.
            var tmp = customStepList.Where(p => p.StepName.Equals(stepName)).OrderBy(o => o.StepIndex).ToList();
            int currentStepListCount = tmp.Count();

            // A caller-supplied title replaces the default only for the step-list row; the editor
            // is still sent the "{n}_{name}" form further down.
            string Title = string.IsNullOrEmpty(userStepTitle) ? string.Format("{0}_{1}", currentStepListCount + 1, stepName) : userStepTitle;

            // A fresh Guid is generated for every new row. If the insert reports failure, a toast
            // is shown and nothing else is written.
            var globalId = Guid.NewGuid();
            //Inserimento di uno StepList:
            if (!await stepListDbRepo.InsertCustomStepList(_activity.ScheduledActivityId, stepName, currentStepListCount, false, pictureRequired, Title, false, globalId))
            {
                Toast.MakeText(this, @AppResources.Msg_ActivityExecute_error_add_new_steplist, ToastLength.Long).Show();
                return;
            }

            List<DB_StepList> CustomStepList = await stepListDbRepo.GetCustomStepList(_activity.ScheduledActivityId);
            // The generated StepListId is found by reading the list back and matching the name and
            // the index just used; First throws if no such row comes back.
            int idStepList = CustomStepList.First(p => p.StepName.Equals(stepName) && p.StepIndex == currentStepListCount).StepListId.Value;

            //Inserimento di uno stepData:
            List<DB_ActivityData> activityDataList = new List<DB_ActivityData>();
            // Fields are copied so that appending the default fields leaves item.Fields untouched.
            // The defaults from CustomStepData.DefaultSteps are added only when the definition has
            // at least one field, so a definition without fields yields no data rows.
            List<FieldDef> fields = item.Fields.ToList();
            if (fields.Any())
            {
                foreach (string defaultStep in CustomStepData.DefaultSteps)
                {
                    fields.Add(new FieldDef { Name = defaultStep, PoolList = new List<string>() });
                }
            }
            // One UTC instant serves as both execution date and LastModify for every row of this
            // instance.
            DateTime dtNow = DateTime.UtcNow;
            foreach (FieldDef field in fields)
            {
                // Only fields with an empty PoolList get a row here; PoolList must be non-null,
                // which the default fields satisfy by getting an empty list.
                if (field.PoolList.Count <= 0)
                {
                    string stepTitle = null;
                    // Only the title field starts with a value, written with a space rather than
                    // an underscore, e.g. "3 Visit"; all other values start null.
                    if (field.Name.Equals(CustomStepData.KeyStepTitle))
                    {
                        stepTitle = string.Format("{0} {1}", currentStepListCount + 1, stepName);
                    }

                    // New rows start with Dirty false and Version 0.
                    DB_ActivityData newstepdata = new DB_ActivityData()
                    {
                        StepName = stepName,
                        StepTaskExecDate = dtNow,
                        StepIndex = currentStepListCount,
                        ValueInt32 = null,
                        ValueFloat = null,
                        ValueString = stepTitle,
                        ValueBool = null,
                        ValueDateTime = null,
                        ValueReferenceTable = null,
                        FieldName = field.Name,
                        ScheduledActivityId = _activity.ScheduledActivityId,
                        IsMultiValue = false,
                        Dirty = false,
                        Version = 0,
                        LastModify = dtNow,
                        AttachmentId = null,
                    };

                    activityDataList.Add(newstepdata);
                }
            }

            // On failure the method returns after a toast; the step-list row inserted earlier
            // stays in the database.
            if (!await dbDataRepo.Insert_DB_ActivityData(activityDataList))
            {
                Toast.MakeText(this, @AppResources.Msg_ActivityExecute_error_during_generate_new_step, ToastLength.Long).Show();
                return;
            }

            //aggiunta nuovo stepdata a listIds per lanciare Custom step di tipo NewStep
            idStepNew = (await dbDataRepo.GetActivityData(_activity.ScheduledActivityId, item.Name, currentStepListCount)).Select(p => p.ActivityDataId).ToList();

            // The ids read back for this name and index go to the editor as ListActivityDataId, so
            // it opens the rows just created.
            if (idStepNew != null && idStepNew.Any())
            {
                ids.AddRange(idStepNew.Select(r => r.Value));
            }

            // Unlike IntentCustomStep, this launch sets NewStep true and also passes the data ids
            // and the new StepListId.
            var intent = new Intent(this, typeof(CustomStep));
            intent.PutStringArrayListExtra("CustomStepDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath").ToList());
            intent.PutExtra("PreviousPage", "ActivityExecute");
            intent.PutExtra("ActivityStepName", stepName);
            intent.PutExtra("ActivityCustomStepIndex", currentStepListCount);
            intent.PutExtra("ActivityStepTitle", string.Format("{0}_{1}", currentStepListCount + 1, stepName));
            intent.PutExtra("ActivityPictureRequired", pictureRequired);
            intent.PutExtra("SchedActivityId", _activity.ScheduledActivityId);
            intent.PutExtra("LocalScheduledActivityId", _activity.LocalScheduledActivityId.HasValue ? _activity.LocalScheduledActivityId.Value.ToString() : "");
            intent.PutExtra("User", _userName);
            intent.PutExtra("NewStep", true);
            intent.PutExtra("ListActivityDataId", ids.ToArray());
            intent.PutExtra("StepListId", idStepList);
            StartActivityForResult(intent, RESULT_FROM_CUSTOM_STEP);
            OverridePendingTransition(Resource.Animation.popup_show, Resource.Animation.popup_hide);

        }
        /// <summary>
        /// Asks for confirmation first; only OK creates the step, and it does so with no custom
        /// title, so the default "{n}_{name}" title is used. Cancel does nothing.
        /// </summary>
        private void ShowMessagePopupForAddStep(StepDef item, bool pictureRequired, List<DB_StepList> customStepList, ActivityDataDbRepoAsync dbDataRepo)
        {
            var ad = new AlertDialog.Builder(this);
            ad.SetTitle(@AppResources.ActivitiesExecute_add_new_step_title);
            ad.SetMessage(@AppResources.ActivitiesExecute_add_new_step_message);

            ad.SetPositiveButton(@AppResources.ButtonGeneric_ok, async (c, ev) =>
            {
                CreateNewStep(item, pictureRequired, customStepList, dbDataRepo);
            });

            ad.SetNegativeButton(@AppResources.ButtonGeneric_cancel, delegate
            {
            });

            var added = ad.Create();
            added.Show();
        }

        /// <summary>
        /// Shows the row as currently displayed rather than as stored, so unsaved check marks and
        /// measure text appear. step_num is one-based (position 0 becomes 1).
        /// </summary>
        private void ShowModalPopup(int position, ActivityStepEx step, UGen_ListItemButton stepView)
        {
            bool isPassChecked = stepView.View.FindViewById<CheckBox>(Resource.Id.buttonCheck).Checked;
            bool isFailChecked = stepView.View.FindViewById<CheckBox>(Resource.Id.buttonPirateCheck).Checked;
            string text = stepView.View.FindViewById<EditText>(Resource.Id.misura_value).Text;

            var intent = new Intent(this, typeof(ModalPopup));
            intent.PutExtra("step_num", position + 1);
            intent.PutExtra("step_short_descr", step.ShortDescr);
            intent.PutExtra("step_long_descr", step.LongDescr);
            // "na" marks a missing measure description here, as it does for empty measure text and
            // for each null attachment id below.
            intent.PutExtra("step_measure_descr", !string.IsNullOrEmpty(step.DescrizioneMisura) ? step.DescrizioneMisura : "na");
            intent.PutExtra("step_measure_value", !string.IsNullOrEmpty(text) ? text : "na");
            // Order is pass box, then fail box.
            intent.PutExtra("step_checkbox", new bool[] { isPassChecked, isFailChecked });
            intent.PutExtra("step_atts", new string[]
            {
                step.Attach1.HasValue ? ((int)step.Attach1).ToString() : "na",
                step.Attach2.HasValue ? ((int)step.Attach2).ToString() : "na",
                step.Attach3.HasValue ? ((int)step.Attach3).ToString() : "na",
                step.Attach4.HasValue ? ((int)step.Attach4).ToString() : "na",
            });

            StartActivityForResult(intent, RESULT_FROM_STEP_MODAL_POPUP);
            OverridePendingTransition(Resource.Animation.popup_show, Resource.Animation.popup_hide);
        }

        #endregion

        private string GetStepUiKey(StepDef item)
        {
            return $"{item.Order}|{item.Name})";
        }

        private string GetStepUiKey(DB_StepList item)
        {
            return $"{item.StepIndex}|{item.StepTitle})";
        }

        /// <summary>
        /// Picks a result icon. A null state gives the default icon. With useExtendedResult,
        /// CustomFinalStepStateId 0–6 is mapped; otherwise State 0–3 is mapped. Any other value in
        /// the chosen field throws InvalidDataException instead of falling back to a default icon.
        /// </summary>
        private int FinalStepStateIcon(CustomFinalStepState custom, bool useExtendedResult)
        {
            if (custom == null)
            {
                return Resource.Drawable.ic_res_default;
            }

            if (useExtendedResult)
            {
                switch (custom.CustomFinalStepStateId)
                {
                    case 0:
                        return Resource.Drawable.ic_res_default;
                    case 1:
                        return Resource.Drawable.res_ko_caregiver;
                    case 2:
                        return Resource.Drawable.res_ko_disease;
                    case 3:
                        return Resource.Drawable.res_ko_change_patient_home;
                    case 4:
                        return Resource.Drawable.res_ko_crex_or_other;
                    case 5:
                        return Resource.Drawable.res_ok_almost_all;
                    case 6:
                        return Resource.Drawable.res_ok_complete;
                }
            }
            else
            {
                switch (custom.State)
                {
                    case 0:
                        return Resource.Drawable.ic_res_default;
                    case 1:
                        return Resource.Drawable.ic_res_success;
                    case 2:
                        return Resource.Drawable.ic_res_success_more;
                    case 3:
                        return Resource.Drawable.ic_res_aborted;
                }
            }

            throw new InvalidDataException("Invalid state value");
        }

        /// <summary>
        /// Whether a measure is required depends only on the row showing a measure description. A
        /// missing or unparsable number shows a toast and stops before CheckAndSetStepState is
        /// called.
        /// </summary>
        private void StepButtonClicked(ActivityStepEx step, UGen_ListItemButton stepView, int position)
        {

            #region Se il measure esiste allora va valorizzato...

            // with or without a range (ValoreMinimo/ValoreMassimo) the step is set, its measure given
            {
                EditText edit = stepView.View.FindViewById<EditText>(Resource.Id.misura_value);
                if (!string.IsNullOrEmpty(stepView.View.FindViewById<TextView>(Resource.Id.misura_descrizione).Text))
                {
                    if (!GetMeaseureValue(edit).HasValue)
                    {
                        Toast.MakeText(this, @AppResources.Msg_ActivityExecute_measure_is_required, ToastLength.Long).Show();
                        return;
                    }
                }

                CheckAndSetStepState(position);
            }
            #endregion

        }
        /// <summary>
        /// Commas are turned into dots and the text is parsed with the invariant culture, so "3,5"
        /// gives 3.5. Text with both separators, such as "1,234.5", becomes "1.234.5", fails to
        /// parse and returns null, as empty text does.
        /// </summary>
        private double? GetMeaseureValue(EditText edit)
        {
            if (!string.IsNullOrEmpty(edit.Text))
            {
                double doubleValue;
                if (double.TryParse(edit.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
                {
                    return doubleValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Loads the current user's record through a repository built on the given connection.
        /// </summary>
        private async System.Threading.Tasks.Task<User> GetInfo(SQLite.SQLiteAsyncConnection dbSync)
        {
            return await new UserDbRepoAsync(dbSync).GetUser(AppSettings.CurrentUser.UserId, false);
        }

        /// <summary>
        /// Builds the combined state of one step. The user's own state is matched by LocalStepId
        /// when the step has one, otherwise by StepId. Other users' states are matched by StepId
        /// only, and those still at None are ignored. Checks run in order and return early: own
        /// local conflict, then disagreement among others, then others agreeing but differing from
        /// the user's non-None device state. Example: others Pass, Pass and mine Fail gives
        /// OtherState Pass with HasConflictUserCanResolve; others Pass, Fail gives
        /// HasUnsolvableConflict whatever mine is.
        /// </summary>
        private GlobalStepState GetGlobalState(ActivityStepEx stepStateEx)
        {
            var state = new GlobalStepState();
            state.StepId = stepStateEx.StepId;
            int myUserId = AppSettings.CurrentUser.UserId;
            ActivityStepStateEx myState;
            if (stepStateEx.LocalStepId != null)
            {
                state.LocalStepId = stepStateEx.LocalStepId;
                myState = _myStepStates
                    .FirstOrDefault(s => (s.LocalStepId != null && s.LocalStepId == stepStateEx.LocalStepId));
            }
            else
            {
                myState = _myStepStates.FirstOrDefault(s => s.StepId == stepStateEx.StepId);
            }

            var otherStates = _activity.StepStates
                .Where(s => (s.StepId == stepStateEx.StepId) && (s.User.UserId != myUserId) && (s.State != StepCheckState.None))
                .ToList();
            state.HasMyState = myState != null;
            state.HasOtherStates = otherStates.Count > 0;
            if (state.HasMyState)
            {
                // The server copy is in State and the device copy in ConflictedState. Returning
                // here leaves OtherState unset even when HasOtherStates is true.
                if (myState.ConflictedState != null)
                {
                    state.HasLocalConflict = true;
                    state.MyServerState = myState.State;
                    state.MyDeviceState = myState.ConflictedState.Value;
                    return state;
                }
                // Without a local conflict, the device and server states are the same value.
                state.MyDeviceState = state.MyServerState = myState.State;
            }
            if (state.HasOtherStates)
            {
                if (otherStates.Select(s => s.State).Distinct().Count() > 1)
                {
                    state.HasUnsolvableConflict = true;
                    return state;
                }
                // All other users agree at this point, so the first entry stands for them all.
                state.OtherState = otherStates[0].State;
                if (state.HasMyState && ((state.MyDeviceState != StepCheckState.None) && (state.MyDeviceState != state.OtherState)))
                {
                    state.HasConflictUserCanResolve = true;
                    return state;
                }
            }
            return state;
        }

        /// <summary>
        /// Only the first non-null of Attach1, Attach2 and Attach3 is shown; Attach4 is used only
        /// when all three are null, and then shows the fixed ic_getfoto drawable. A missing
        /// attachment record, or no attachments at all, hides the image.
        /// </summary>
        private void UpdateStepImage(ActivityStepEx step, AttachmentDbRepo dbRepo, UGen_ListItemButton stepView)
        {
            ImageView imageView = stepView.View.FindViewById<ImageView>(Resource.Id.stepAttachment);
            if ((step.Attach1 != null) || (step.Attach2 != null) || (step.Attach3 != null))
            {
                //Attach1, Attach2, Attach3
                int attachId;
                if (step.Attach1 != null)
                {
                    attachId = (int)step.Attach1;
                }
                else if (step.Attach2 != null)
                {
                    attachId = (int)step.Attach2;
                }
                else
                {
                    attachId = (int)step.Attach3;
                }

                var itemAttachment = dbRepo.FindByAttachmentId(attachId);

                if (itemAttachment != null)
                {
                    string attachFilePath = string.Empty;

                    // A decrypted copy of the full file is preferred, and decryption is tried only
                    // when that file exists; the stored thumbnail is the fallback.
                    if (!string.IsNullOrEmpty(itemAttachment.FullFilePath) && File.Exists(itemAttachment.FullFilePath))
                    {

                        var decryptRes = CryptoHelper.DecryptAttachment(itemAttachment);

                        if (decryptRes.Success)
                        {
                            attachFilePath = decryptRes.DestinationFile;
                        }
                    }

                    if (string.IsNullOrEmpty(attachFilePath))
                    {
                        if (!string.IsNullOrEmpty(itemAttachment.ThumbFilePath) && File.Exists(itemAttachment.ThumbFilePath))
                        {
                            attachFilePath = itemAttachment.ThumbFilePath;
                        }
                    }

                    if (string.IsNullOrEmpty(attachFilePath))
                    {
                        // Marks the attachment for download only if it is not already flagged,
                        // then shows the not-downloaded icon. It also tags the row view so other
                        // code can tell the image is still pending; the tag is cleared once a file
                        // is shown.
                        if (!itemAttachment.ToDownload)
                        {
                            dbRepo.MarkAttachmentsToDownload(new List<int> { itemAttachment.AttachmentId });
                        }

                        imageView.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ic_imagenotdownloaded));
                        stepView.View.Tag = attachment_not_yet_downloaded;
                    }
                    else
                    {
                        imageView.SetImageURI(Android.Net.Uri.Parse(attachFilePath));
                        stepView.View.Tag = null;
                    }

                    imageView.Visibility = ViewStates.Visible;
                }
                else
                {
                    //Non ci sono attachments
                    imageView.Visibility = ViewStates.Gone;
                }
            }
            else if (step.Attach4 != null)
            {
                //Attach4
                imageView.Visibility = ViewStates.Visible;
                imageView.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ic_getfoto));
                stepView.View.Tag = null;
            }
            else
            {
                //Non ci sono attachments
                imageView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Every kind of conflict gets the conflict color. The shown check state is None for a
        /// local or unsolvable conflict and the device state for a conflict the user can resolve.
        /// Otherwise it is the other users' state, which wins over the user's own matching state.
        /// When only the user's own state exists, it shows that state. Example: own Pass and no
        /// other states gives the pending color with the pass box checked.
        /// </summary>
        private void UpdateStepView(GlobalStepState stepState, UGen_ListItemButton stepView)
        {
            StepCheckState checkState = StepCheckState.None;

            if (stepState.HasLocalConflict)
            {
                stepView.SetBackgroundColor(Resource.Color.step_conflict, true);
            }
            else if (stepState.HasUnsolvableConflict || stepState.HasConflictUserCanResolve)
            {
                stepView.SetBackgroundColor(Resource.Color.step_conflict, true);
                if (stepState.HasConflictUserCanResolve)
                {
                    checkState = stepState.MyDeviceState;
                }
            }
            else if (stepState.HasOtherStates)
            {
                stepView.SetBackgroundColor(Resource.Color.step_pending, true);
                checkState = stepState.OtherState;
            }
            else if (stepState.HasMyState)
            {
                stepView.SetBackgroundColor(Resource.Color.step_pending, true);
                checkState = stepState.MyDeviceState;
            }
            else
            {
                stepView.SetBackgroundColor(Resource.Color.step_pending, true);
            }
            // Pass and fail boxes are set as a pair, so at most one is checked; a value outside
            // these three cases leaves both boxes as they were.
            switch (checkState)
            {
                case StepCheckState.None:
                    stepView.View.FindViewById<CheckBox>(Resource.Id.buttonCheck).Checked = false;
                    stepView.View.FindViewById<CheckBox>(Resource.Id.buttonPirateCheck).Checked = false;
                    break;
                case StepCheckState.Pass:
                    stepView.View.FindViewById<CheckBox>(Resource.Id.buttonCheck).Checked = true;
                    stepView.View.FindViewById<CheckBox>(Resource.Id.buttonPirateCheck).Checked = false;
                    break;
                case StepCheckState.Fail:
                    stepView.View.FindViewById<CheckBox>(Resource.Id.buttonCheck).Checked = false;
                    stepView.View.FindViewById<CheckBox>(Resource.Id.buttonPirateCheck).Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Uses one index into both _activity.Steps and _stepViews, so the two lists must stay in
        /// the same order and length.
        /// </summary>
        private void UpdateStepView(int stepIndex)
        {
            ActivityStepEx step = _activity.Steps[stepIndex];
            GlobalStepState stepState = GetGlobalState(step);
            UGen_ListItemButton stepView = _stepViews[stepIndex];
            UpdateStepView(stepState, stepView);
        }
    }
}
