/*
 * Runs server-side actions for a step field, and creates, renames and opens linked child steps
 * from within the CustomStep activity. CallOperaAction saves the page and sends the scheduled
 * activity's stored values to the server as an action command. If the field's custom format asks
 * for it, the returned values are written back to the local database and to the on-screen
 * controls. ShowUserPopupForAddStep asks for a title and hands it to CreateNewStepAndOpenDetail,
 * which inserts a step list row and empty field rows, then opens a new CustomStep for that step
 * under the CREATE_LINKED_STEP request code. ShowUserPopupForEditStep checks a new title and
 * passes it to EditStepTitle, which records it in _modifiedStepTitle and refreshes the matching
 * control, while GoToStep opens an existing linked step with request code 0. These methods share
 * the page fields listId, listModifiedControls, _isModified and _modifiedStepTitle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Util;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Briteria.Common;
using Briteria.Logger;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using rides.step.def;
using XLabs.Ioc;
using static Android.Views.View;


namespace Briteria.UserInterface.Pages
{
    public partial class CustomStep : UActivity, IOnTouchListener
    {
        #region private methods

        /// <summary>
        /// Returns an ActionButtonEntity describing the outcome rather than throwing for failures
        /// inside the try block: Running ends false on every path through the try, IsError tells
        /// success from failure, and Result holds either a formatted success message, an error code
        /// or the text Error.
        /// </summary>
        private async Task<ActionButtonEntity> CallOperaAction(FieldDef fieldDef)
        {
            // The wait dialog opened here is closed in the finally block, which runs on success,
            // on the early return after a failed command and on an exception inside the try.
            PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_please_wait);

            // The field's CustomFormat is JSON that supplies the action name sent back in the
            // entity and the UpdateFieldsAfterAction flag checked after a successful reply.
            var customAction = JsonConvert.DeserializeObject<CustomFormatAction>(fieldDef.CustomFormat);

            var dateStart = DateTime.UtcNow;

            // The entity starts as running and not in error; every exit path inside the try
            // overwrites Result, IsError and Running before it is returned.
            var action = new ActionButtonEntity()
            {
                ActionName = customAction.Action,
                LastActionStartTime = dateStart,
                LastActionCompletedTime = DateTime.UtcNow,
                IsError = false,
                Result = "",
                Running = true
            };

            var userId = AppSettings.CurrentUser.UserId;
            // One async connection is shared by the data and user repositories and is also handed
            // to SaveLogic, so all reads and writes in this method go through the same connection.
            var dbAsyncConnection = App.Storage.NewAsyncDbConnection(userId);
            var dbDataRepo = new ActivityDataDbRepoAsync(dbAsyncConnection);
            var dbUserRepo = new UserDbRepoAsync(dbAsyncConnection);

            // The user row is loaded only to put its FullName into the success or error message
            // built later.
            var user = await dbUserRepo.Get(AppSettings.CurrentUser.UserId);

            // dateEnd is captured before the server call, so the time shown in the success message
            // is when the request was about to start, not when the reply arrived.
            var dateEnd = DateTime.UtcNow;
            try
            {
                // SaveLogic runs before the step data is read, so whatever it writes through this
                // connection is included in the payload sent to the server.
                await SaveLogic(dbAsyncConnection);

                // This list is used twice: converted into the command payload, and later as the
                // lookup table for matching values returned by the server.
                var datas = await dbDataRepo.GetListSteps(_scheduledActivityId);

                #region call action on server

                // The command names the scheduled activity as the target entity, identifies the
                // triggering field by step name, step index and field name, and carries every
                // loaded row as script data.
                var cmdActionScript = new rides.protocol.CmdActionScript()
                {
                    EntityType = rides.protocol.OperaEntityType.ScheduledActivity,
                    EntityId = _scheduledActivityId,
                    ActionStep = new rides.protocol.ActivityDataScript()
                    {
                        StepName = _stepName,
                        StepIndex = _stepIndex,
                        FieldName = fieldDef.Name,
                    },
                    Data = ConvertToActivityScript(datas)
                };

                // A null reply or a reply of any other type counts as failure; only a
                // ResActionScript binds response, which the update path below relies on.
                if (!(await AppServices.Sync.ExecuteActionCommandAsync(cmdActionScript, 180) is rides.protocol.ResActionScript response))
                {
                    // For an API error the result is the API error code, otherwise it is the
                    // general task error code, so a maintainer can tell server-side rejections
                    // from transport problems in Result.
                    action.Result = AppServices.Sync.CommandErrorCode == Sync.TaskErrorCode.ApiError ? $"{AppServices.Sync.CommandApiErrorCode}" : $"{AppServices.Sync.CommandErrorCode}";
                    action.IsError = true;
                    action.Running = false;

                    // Each known error code gets its own toast; any other code shows nothing, but
                    // the entity is still returned marked as an error.
                    switch (AppServices.Sync.CommandErrorCode)
                    {
                        case Sync.TaskErrorCode.OtherOperationRunning:
                            Toast.MakeText(this, AppResources.Msg_ActivitiesPending_sync_activities_pending, ToastLength.Long).Show();
                            break;
                        case Sync.TaskErrorCode.ApiError:
                            Toast.MakeText(this, AppServices.Sync.CommandApiErrorCode.ToString(), ToastLength.Long).Show();
                            break;
                        case Sync.TaskErrorCode.ConnectionUnavailable:
                            Toast.MakeText(this, AppResources.SyncronizationPopup_status_waiting_for_connection, ToastLength.Long).Show();
                            break;
                        case Sync.TaskErrorCode.OperationTimeout:
                        case Sync.TaskErrorCode.OtherActiveSession:
                            Toast.MakeText(this, AppServices.Sync.CommandErrorCode.ToString(), ToastLength.Long).Show();
                            break;
                        default:
                            break;
                    }

                    // Returning from inside the try still runs the finally block, so the wait
                    // dialog is hidden on this path as well.
                    return action;
                }

                #endregion

                // Example: a reply received when dateEnd is 5 March 2024 14:07:09 formats the
                // first placeholder as 05/03/2024 14:07:09, with the user's full name as the
                // second.
                action.Result = string.Format(AppResources.CustomStep_ActionButton_success, dateEnd.ToString("dd/MM/yyyy HH:mm:ss"), user.FullName);
                action.IsError = false;
                action.Running = false;

                // Returned values only replace local data and controls when the custom format
                // enables it; otherwise a successful action only changes the returned entity.
                if (customAction.UpdateFieldsAfterAction)
                {
                    #region update fields

                    var newActivityData = new List<DB_ActivityData>();

                    // Each returned value is matched to a local row by the triple step name, step
                    // index and field name; the first match wins.
                    foreach (var ads in response.Data)
                    {
                        var addNew = false;

                        var activity = datas.FirstOrDefault(a =>
                            a.StepName.Equals(ads.StepName)
                            && a.StepIndex == ads.StepIndex
                            && a.FieldName.Equals(ads.FieldName));

                        // A value with no local row becomes a new row with Version 1. It is added
                        // to datas so the control refresh below can find it, and collected for one
                        // batch insert after the loop.
                        if (activity == null)
                        {
                            activity = new DB_ActivityData()
                            {
                                StepName = ads.StepName,
                                StepIndex = ads.StepIndex,
                                FieldName = ads.FieldName,
                                ScheduledActivityId = _scheduledActivityId,
                                Version = 1
                            };
                            datas.Add(activity);
                            addNew = true;
                            newActivityData.Add(activity);
                        }

                        // The server sends a double, which is narrowed to float for storage; null
                        // stays null.
                        activity.ValueFloat = ads.ValueFloat != null ? (float?)ads.ValueFloat : null;
                        activity.ValueDateTime = ads.ValueDateTime;
                        activity.ValueInt32 = ads.ValueInt32;
                        activity.ValueString = ads.ValueString;
                        activity.ValueBool = ads.ValueBool;
                        activity.LastModify = DateTime.UtcNow;
                        activity.StepTaskExecDate = DateTime.UtcNow;

                        // Existing rows are updated one at a time inside the loop, while new rows
                        // wait for the single insert that follows the loop.
                        if (!addNew)
                        {
                            await dbDataRepo.Update(activity);
                        }
                    }

                    if (newActivityData.Any())
                    {
                        await dbDataRepo.Insert_DB_ActivityData(newActivityData);
                    }

                    var llControlsStep = (LinearLayout)FindViewById(Resource.Id.llControlsStep);

                    // listId maps a view id to a pair of field name and TypeDef; entries without a
                    // pair or without a field name are skipped.
                    foreach (var item in listId)
                    {
                        if (item.Value == null)
                            continue;

                        if (item.Value.Item1 == null)
                            continue;

                        // The step title control is skipped, so a server reply cannot overwrite
                        // the title shown on the page.
                        if (item.Value.Item1 == CustomStepData.KeyStepTitle)
                            continue;

                        var view = FindViewById(item.Key);
                        // Only rows belonging to the step name and index of this page can change
                        // its controls; returned values for other steps are stored but not
                        // displayed here.
                        var activityData = datas.FirstOrDefault(p =>
                            p.StepName.Equals(_stepName)
                            && p.StepIndex == _stepIndex
                            && p.FieldName.Equals(item.Value.Item1));

                        if (activityData == null)
                            continue;

                        // Text fields are filled according to the field's TypeDef, with a missing
                        // number or date shown as empty text; check boxes treat a null bool as
                        // unchecked.
                        if (view is EditText textView)
                        {
                            switch (item.Value.Item2)
                            {
                                case TypeDef.Int32:
                                    textView.Text = activityData.ValueInt32.HasValue ? activityData.ValueInt32.Value.ToString() : string.Empty;
                                    break;

                                case TypeDef.Double:
                                    textView.Text = activityData.ValueFloat.HasValue ? activityData.ValueFloat.Value.ToString() : string.Empty;
                                    break;

                                case TypeDef.String:
                                    textView.Text = activityData.ValueString;
                                    break;

                                case TypeDef.DateTime:
                                    textView.Text = activityData.ValueDateTime.HasValue ? activityData.ValueDateTime.Value.ToString() : string.Empty;
                                    break;

                                default:
                                    break;
                            }
                        }
                        else if (view is CheckBox)
                        {
                            ((CheckBox)view).Checked = activityData.ValueBool.GetValueOrDefault(false);
                        }
                        else if (view is ListView listView)
                        {
                        }
                        else if (view != null)
                        {
                            // None of these cases writes a value to the view, yet the control is
                            // still flagged as modified below.
                            switch (item.Value.Item2)
                            {
                                case TypeDef.Pdf:
                                    break;

                                case TypeDef.File:
                                    break;

                                case TypeDef.HyperLinkMaster:
                                    break;

                                case TypeDef.HyperLinkSlave:
                                    break;

                                case TypeDef.QuestionableFlag:
                                    break;

                                case TypeDef.ActionButton:
                                    break;

                                default:
                                    break;
                            }
                        }

                        //flag modified
                        listModifiedControls[item.Key] = true;
                    }

                    // The page-level modified flag is raised once after the refresh, but only when
                    // the update path ran.
                    _isModified = true;

                    #endregion
                }
            }
            catch (Exception ex)
            {
                action.Result = string.Format(AppResources.CustomStep_ActionButton_success, dateEnd.ToString("dd/MM/yyyy HH:mm:ss"), user.FullName);
                // Any exception inside the try ends with Result set to the plain text Error and
                // the entity marked as failed and no longer running.
                action.Result = "Error";
                action.IsError = true;
                action.Running = false;
            }
            finally
            {
                PresentationManager.HideWaitDialog();
            }

            return action;
        }

        /// <summary>
        /// Maps each stored row to one script entry in the same order, widening float values to
        /// double and keeping nulls; an empty list yields an empty list.
        /// </summary>
        private List<rides.protocol.ActivityDataScript> ConvertToActivityScript(List<DB_ActivityData> datas)
        {
            var activities = new List<rides.protocol.ActivityDataScript>();
            foreach (var item in datas)
            {
                activities.Add(new rides.protocol.ActivityDataScript()
                {
                    StepName = item.StepName,
                    StepIndex = item.StepIndex,
                    FieldName = item.FieldName,
                    ValueInt32 = item.ValueInt32,
                    ValueFloat = item.ValueFloat != null ? (double?)item.ValueFloat : null,
                    ValueString = item.ValueString,
                    ValueBool = item.ValueBool,
                    ValueDateTime = item.ValueDateTime,
                    LastModify = item.LastModify
                });
            }

            return activities;
        }


        /// <summary>
        /// Asks the user for a name for a new linked child step and builds its title as the name
        /// followed by the master step title in brackets, for example Pump with master title Line A
        /// gives Pump [Line A].
        /// </summary>
        private void ShowUserPopupForAddStep(LinkedStepReference lsrMaster, StepDef childStepDef, bool pictureRequired, int currentStepListCount, int controlId)
        {
            
            var view = LayoutInflater.Inflate(Resource.Layout.DialogInputStepName, null);

            view.FindViewById<TextView>(Resource.Id.lblTitle).Text = AppResources.Msg_CustomStep_add_new_step_title;
            view.FindViewById<TextView>(Resource.Id.lblMessage).Text = GuiHelper.ReplaceSpecialCharacters(AppResources.Msg_CustomStep_add_new_step_message);
            view.FindViewById<EditText>(Resource.Id.editText1).Text = String.Empty;

            var alert = new AlertDialog.Builder(this);

            alert.SetView(view);            
            
            alert.SetPositiveButton(AppResources.ButtonGeneric_ok, (s, ev) =>
            {
                var newStepName = view.FindViewById<EditText>(Resource.Id.editText1).Text;

                // An empty entry only shows a toast; no step is created.
                if (string.IsNullOrEmpty(newStepName))
                {
                    Toast.MakeText(this, "Title cannot be empty or null", ToastLength.Short).Show();
                    return;
                }

                // Adding char values to a string appends them as text, which produces the space
                // and the brackets around the master title.
                string newTitle = (newStepName) + ' ' + '[' + lsrMaster.StepTitle + ']';
                CreateNewStepAndOpenDetail(lsrMaster, childStepDef, pictureRequired, currentStepListCount, controlId, newTitle);
            });

            alert.SetNegativeButton(AppResources.ButtonGeneric_cancel, (s, ev) =>
            {
                //do nothing
            });

            alert.Show();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Failures after the step list insert are
        /// reported by toast, and any exception is caught, shown and logged instead of escaping.
        /// </summary>
        private async void CreateNewStepAndOpenDetail(LinkedStepReference lsrMaster, StepDef childStepDef, bool pictureRequired, int currentStepListCount, int controlId, string userStepTitle = null)
        {
            try
            {
                var ids = new List<int>();
                var stepName = childStepDef.Name;

                var dbAsyncConnection = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
                var stepListDbRepo = new StepListDbRepoAsync(dbAsyncConnection);
                var dbDataRepo = new ActivityDataDbRepoAsync(dbAsyncConnection);
                var dbUserRepo = new UserDbRepoAsync(dbAsyncConnection);

                // Without a user title the default is the next position plus the step name, for
                // example a count of 2 and name Valve give 3_Valve.
                var stepTitle = string.IsNullOrEmpty(userStepTitle) ? $"{currentStepListCount + 1}_{stepName}" : userStepTitle;
                // This GUID is stored with the new step list row and sent to the child page as its
                // link reference, tying the child to the master field.
                Guid stepGuidReference = Guid.NewGuid();

                // The new step takes currentStepListCount as its step index, and the rows and
                // intent below use the same value.
                var res = await stepListDbRepo.InsertCustomStepList(_scheduledActivityId, stepName, currentStepListCount, false, pictureRequired, stepTitle, guid: stepGuidReference);
                if (!res)
                {
                    Toast.MakeText(this, AppResources.Msg_ActivityExecute_error_add_new_steplist, ToastLength.Long).Show();
                    return;
                }

                var stepsList = await stepListDbRepo.GetCustomStepList(_scheduledActivityId);
                // The row just inserted is found again by name and index to get its StepListId; if
                // none matches, First throws and the catch block shows the message.
                var stepListId = stepsList.First(p => p.StepName.Equals(stepName) && p.StepIndex == currentStepListCount).StepListId.Value;

                var dbDatas = new List<DB_ActivityData>();
                // ToList copies the definition's fields, so appending the default fields below
                // does not change childStepDef.Fields.
                var childFields = childStepDef.Fields.ToList();

                // The default fields are added only when the step definition has at least one
                // field of its own; each gets an empty PoolList so it passes the check below.
                if (childFields.Any())
                {
                    foreach (var field in CustomStepData.DefaultSteps)
                    {
                        childFields.Add(new FieldDef()
                        {
                            Name = field,
                            PoolList = new List<string>()
                        });
                    }
                }

                var date = DateTime.UtcNow;
                foreach (var newStep in childFields)
                {
                    // Only fields with an empty pool list get a row here; the others are left out
                    // of dbDatas.
                    if (newStep.PoolList.Count <= 0)
                    {
                        var activityData = new DB_ActivityData()
                        {
                            StepName = stepName,
                            StepTaskExecDate = date,
                            StepIndex = currentStepListCount,
                            ValueInt32 = null,
                            ValueFloat = null,
                            ValueString = null,
                            ValueBool = null,
                            ValueDateTime = null,
                            ValueReferenceTable = null,
                            FieldName = newStep.Name,
                            ScheduledActivityId = _scheduledActivityId,
                            IsMultiValue = false,
                            Dirty = false,
                            Version = 0, //not set, => don't update
                            LastModify = date,
                            AttachmentId = null, //set to null
                        };

                        // The title field is the only one given a starting value, which is the
                        // title chosen above.
                        if (newStep.Name.Equals(CustomStepData.KeyStepTitle))
                        {
                            activityData.ValueString = stepTitle;
                        }

                        //check if fields is of particular TypeDef
                        switch (newStep.Type)
                        {
                            // A slave link field records the master reference in its row;
                            // activityData is passed by ref, so SetActivityData may change or
                            // replace the object before it is stored.
                            case TypeDef.HyperLinkSlave:

                                var fls = new FieldLinkSlaveEntity()
                                {
                                    LinkedStepReference = lsrMaster
                                };

                                fls.SetActivityData(ref activityData);

                                break;

                            // An action button field starts from a fresh ActionButtonEntity, so
                            // the new step has no action result recorded.
                            case TypeDef.ActionButton:

                                var fab = new FieldActionButtonEntity() { 
                                    ActionButtonEntity = new ActionButtonEntity() };

                                fab.SetActivityData(ref activityData);

                                break;

                            default:
                                break;
                        }

                        dbDatas.Add(activityData);
                    }
                }

                // All new rows are written in one batch, and the child page opens only if that
                // insert reports success.
                bool result = await dbDataRepo.Insert_DB_ActivityData(dbDatas);

                if (!result)
                {
                    Toast.MakeText(this, AppResources.Msg_ActivityExecute_error_during_generate_new_step, ToastLength.Long).Show();
                }
                else
                {
                    // The rows are read back to learn their database ids; rows whose id is still
                    // null are dropped from the list passed to the child.
                    var dbDataLastStep = await dbDataRepo.GetActivityData(_scheduledActivityId, childStepDef.Name, currentStepListCount);
                    var resSummaryId = dbDataLastStep.Select(p => p.ActivityDataId).ToList();
                    if (resSummaryId != null && resSummaryId.Any())
                    {
                        ids.AddRange(resSummaryId
                                        .Where(r => r.HasValue)
                                        .Select(r => r.GetValueOrDefault(0)));
                    }

                    // This reference, serialized into the intent below, tells the child page which
                    // step it is under the master link, using the same GUID, index and title as
                    // the stored rows.
                    var lsrNew = new LinkedStepReferenceWrapper()
                    {
                        LinkReference = stepGuidReference,
                        StepIndex = currentStepListCount,
                        StepTitle = stepTitle,
                        StepName = childStepDef.Name
                    };

                    var intent = new Intent(this, typeof(CustomStep));
                    // The navigation path extra is copied from this page's own intent so the child
                    // keeps the same trail.
                    intent.PutStringArrayListExtra("CustomStepDetailsPath", Intent.GetStringArrayListExtra("CustomStepDetailsPath").ToList());
                    intent.PutExtra("ListActivityDataId", ids.ToArray());
                    intent.PutExtra("PreviousPage", "ActivityExecute");
                    intent.PutExtra("ActivityStepName", stepName);
                    intent.PutExtra("ActivityCustomStepIndex", currentStepListCount);
                    intent.PutExtra("ActivityStepTitle", stepTitle);
                    intent.PutExtra("ActivityPictureRequired", pictureRequired);
                    intent.PutExtra("SchedActivityId", _scheduledActivityId);
                    intent.PutExtra("LocalScheduledActivityId", "");
                    intent.PutExtra("User", _username);
                    intent.PutExtra("NewStep", true);
                    intent.PutExtra("StepListId", stepListId);
                    intent.PutExtra("CustomStep_ParentControlId", controlId);
                    intent.PutExtra("CustomStep_ChildReference", JsonConvert.SerializeObject(lsrNew));
                    // Request code CREATE_LINKED_STEP lets the returning result be told apart from
                    // GoToStep, which starts the same page with request code 0.
                    this.StartActivityForResult(intent, CREATE_LINKED_STEP);
                    this.OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
                Logger.Logger.Default.Log(ex);
            }
        }

        /// <summary>
        /// The dialog cannot be dismissed by tapping outside it. The OK handler checks for an
        /// unchanged title before an empty one, so clearing a title that was already empty reports
        /// it as not changed.
        /// </summary>
        private void ShowUserPopupForEditStep(LinkedStepReference lsr, int? controlId = null)
        {
            Button buttonCancel = new Button(this);

            // The button is not placed in any layout; its text supplies the label of the dialog's
            // negative button.
            buttonCancel.Text = AppResources.ButtonGeneric_cancel;

            var view = LayoutInflater.Inflate(Resource.Layout.DialogInputStepName, null);

            view.FindViewById<TextView>(Resource.Id.lblTitle).Text = AppResources.Msg_CustomStep_edit_step_title;
            view.FindViewById<TextView>(Resource.Id.lblMessage).Text = GuiHelper.ReplaceSpecialCharacters(AppResources.Msg_CustomStep_edit_step_message);
            view.FindViewById<EditText>(Resource.Id.editText1).Text = lsr.StepTitle;

            var alert = new AlertDialog.Builder(this);

            alert.SetView(view);
            alert.SetCancelable(false);
            alert.SetPositiveButton(AppResources.ButtonGeneric_ok, (s, ev) =>
            {
                var newTitle = view.FindViewById<EditText>(Resource.Id.editText1).Text;

                if (lsr.StepTitle.Equals(newTitle))
                {
                    Toast.MakeText(this, AppResources.Msg_CustomStep_title_not_changed, ToastLength.Short).Show();
                    return;
                }

                if (string.IsNullOrEmpty(newTitle))
                {
                    Toast.MakeText(this, AppResources.Msg_CustomStep_title_not_empty, ToastLength.Short).Show();
                    return;

                }

                EditStepTitle(lsr.StepName, lsr.StepIndex, newTitle, controlId);
            });

            alert.SetNegativeButton(buttonCancel.Text, (s, ev) =>
            {
                buttonCancel.CallOnClick();
            });

            alert.Show();
        }

        /// <summary>
        /// Stores the new title keyed by the pair step name and step index, replacing any earlier
        /// pending title for the same step, then refreshes the control identified by controlId when
        /// it is given and known in listId.
        /// </summary>
        private void EditStepTitle(string stepName, int stepIndex, string newValue, int? controlId = null)
        {
            var key = new Tuple<string, int>(stepName, stepIndex);

            if (!_modifiedStepTitle.ContainsKey(key))
            {
                _modifiedStepTitle.Add(key, newValue);
            }
            else
            {
                _modifiedStepTitle[key] = newValue;
            }

            if (controlId != null)
            {
                var control = FindViewById(controlId.Value);

                if (control != null && listId.ContainsKey(controlId.Value))
                {
                    var current = listId[controlId.Value];

                    // A plain string title field only needs its displayed text replaced.
                    if (current.Item1.Equals(CustomStepData.KeyStepTitle)
                        && current.Item2 == TypeDef.String)
                    {
                        var textView = (TextView)control;
                        textView.Text = newValue;
                    }
                    else if (current.Item2 == TypeDef.HyperLinkMaster)
                    {
                        // For a master link control, the linked step is found by step index alone
                        // within the control's LinkedSteps, and its title is changed in place
                        // before the list adapter is refreshed.
                        var fieldLinkMaster = control.Tag as FieldLinkMasterEntity;

                        var selectedStep = fieldLinkMaster.LinkedSteps.First(l => l.StepIndex == stepIndex);
                        selectedStep.StepTitle = newValue;

                        var listView = control.FindViewById<ListView>(Resource.Id.llLinkedSteps);
                        var el = (LinkedStepReferenceAdapter)listView.Adapter;
                        el.UpdateData(fieldLinkMaster.LinkedSteps);

                        // Marks that a child reference of this step changed, which is separate
                        // from the general page modified flag.
                        _stepHasChildReferenceWithModification = true;
                    }
                    else
                    {
                        Toast.MakeText(this, "!!!!! not implemented !!!!!", ToastLength.Long).Show();
                    }
                }
            }

            // The page is marked modified even when no control was refreshed, because the new
            // title is already stored in _modifiedStepTitle.
            _isModified = true;
        }

        /// <summary>
        /// Opens an existing linked step in a new CustomStep page, with the name, index and title
        /// of the given reference and the current user's first and last name from the database.
        /// </summary>
        private async void GoToStep(int scheduledActivityId, int? localScheduledActivityId, LinkedStepReference lsr)
        {
            var dbAsyncConnection = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
            var stepListDbRepo = new StepListDbRepoAsync(dbAsyncConnection);
            var dbDataRepo = new ActivityDataDbRepoAsync(dbAsyncConnection);
            var dbUserRepo = new UserDbRepoAsync(dbAsyncConnection);

            var ids = new List<string>();

            // Reads the step's rows and turns their ids into strings; r.Value assumes every
            // returned row already has a database id.
            var resSummaryId = (await dbDataRepo.GetActivityData(scheduledActivityId, lsr.StepName, lsr.StepIndex)).Select(p => p.ActivityDataId).ToList();
            if (resSummaryId != null && resSummaryId.Any())
            {
                ids.AddRange(resSummaryId.Select(r => r.Value.ToString()));
            }

            var user = await dbUserRepo.Get(AppSettings.CurrentUser.UserId);
            var stepsList = await stepListDbRepo.GetCustomStepList(scheduledActivityId);
            // The step list row is looked up by step name and index; First throws if the step is
            // not in the custom step list.
            var stepListId = stepsList.First(p => p.StepName.Equals(lsr.StepName) && p.StepIndex == lsr.StepIndex).StepListId.Value;

            Intent intent = new Intent(this, typeof(CustomStep));
            intent.PutStringArrayListExtra("CustomStepDetailsPath", Intent.GetStringArrayListExtra("CustomStepDetailsPath").ToList());
            intent.PutExtra("PreviousPage", "ActivityExecute");
            intent.PutExtra("ActivityStepName", lsr.StepName);
            intent.PutExtra("ActivityCustomStepIndex", lsr.StepIndex);
            intent.PutExtra("ActivityStepTitle", lsr.StepTitle);
            intent.PutExtra("ActivityPictureRequired", false);
            intent.PutExtra("SchedActivityId", scheduledActivityId);
            intent.PutExtra("LocalScheduledActivityId", string.Empty);
            intent.PutExtra("User", user.FirstName + " " + user.LastName);
            intent.PutExtra("NewStep", false);
            // When this page is itself a linked step, the step it opens is forced read-only, so
            // links followed from a linked step cannot be edited there.
            intent.PutExtra("ForceReadOnly", _isLinkedStep);
            intent.PutExtra("IsLinkedStep", true);
            this.StartActivityForResult(intent, 0);
            this.OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
        }

        #endregion
    }
}
