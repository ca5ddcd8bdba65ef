using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Briteria.Common;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Entities.Enum;
using rides.protocol;

namespace Briteria.UserInterface.Pages
{
    // The part of ActivityExecute that declares the members its other pieces call.
    partial class ActivityExecute
    {
        private const string TAG = "ActivityExecute";
        private const int RESULT_FROM_ACTIVITY_PARTECIPATION = 0x75;
        private const int RESULT_FROM_ACTIVITY_ATTACHMENT_CAMERA = RESULT_FROM_DIGITAL_SIGNATURE; // FirmaDigitale's image (StepTargetFile) joins the activity's images
        private const int RESULT_UPDATE_STEP_IMAGE_FROM_DETAIL = 0x77;
        private const int RESULT_FROM_EDIT_STEP_NOTE = RESULT_FROM_EDIT_NOTE; // a step's note comes back as the notes do, with its step id
        private const int RESULT_FROM_ACTIVITY_DETAILS_EXECUTE = 0x7A;
        private const int RESULT_FROM_ACTIVITY_DETAILS_PARTIAL_EXECUTE = 0x7B;

        private bool _init = true;
        private readonly object _lockMyStepState = new object();
        private List<View> _listStepsCustomViews = new List<View>();
        private List<DB_Attachment> _pendingAttImages = new List<DB_Attachment>();
        private List<DB_Attachment> _pendingAttVideos = new List<DB_Attachment>();
        private List<DB_Attachment> _pendingAttAudios = new List<DB_Attachment>();
        private List<DB_Attachment> _pendingAttFiles = new List<DB_Attachment>();
        private List<int> _deletedAttachmentIds = new List<int>();
        private Button finishButton;
        private Button pauseButton;

        /// <summary>
        /// Returning false leaves single taps unconsumed, so the views underneath still receive
        /// them.
        /// </summary>
        public bool OnSingleTapUp(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// With includeDeleted false, only attachments added on this page count; deletions are
        /// ignored.
        /// </summary>
        private bool AnyDirtyAttachments(bool includeDeleted)
        {
            return _pendingAttImages.Any() || _pendingAttVideos.Any() || _pendingAttAudios.Any() || _pendingAttFiles.Any()
                || (includeDeleted && _deletedAttachmentIds.Any());
        }

        // Keeps the attachments added on this page (they upload on the next sync) and removes the ones deleted on it.
        private void SaveChanges()
        {
            // With nothing added or deleted, no database connection is opened and _attachments is
            // not reloaded.
            if (!AnyDirtyAttachments(true))
                return;

            var repo = new AttachmentDbRepo(App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId));
            // The ids here are of attachments already stored; new ones are inserted after.
            repo.DeleteAttachmentsFromApp(_deletedAttachmentIds);
            var pending = new[] { (_pendingAttImages, ConstContent.Images), (_pendingAttVideos, ConstContent.Videos), (_pendingAttAudios, ConstContent.Audios), (_pendingAttFiles, ConstContent.Files) };
            foreach (var (list, content) in pending)
                list.ForEach(a => { a.ContentId = (int)content; a.ScheduledActivityId = _activity.ScheduledActivityId; a.FileSize = new FileInfo(a.FullFilePath).Length; });
            // All four lists go in one call, images first, then videos, audios and files.
            repo.InsertAttachmentsFromApp(pending.SelectMany(p => p.Item1).ToList(), _activity);
            // Clearing after the insert means a second call, for example on a swipe, inserts
            // nothing twice.
            _pendingAttImages.Clear();
            _pendingAttVideos.Clear();
            _pendingAttAudios.Clear();
            _pendingAttFiles.Clear();
            _deletedAttachmentIds.Clear();
            // Reloaded so the required-picture check sees the stored rows, not the pending lists.
            _attachments = repo.GetScheduledActivityAttachments(_activity);
        }

        // The activity came in conflict and no step of mine is in conflict any more.
        private bool IsConflictStateChanged()
        {
            // With no step states of mine, Any is false, so this is true whenever the activity
            // itself is in conflict.
            return _activity != null && _activity.ConflictedState != null && !_myStepStates.Any(s => s.ConflictedState != null);
        }

        private void CheckAndSetStepState(int position)
        {
            // position must index _activity.Steps and _stepViews alike.
            SaveStepStateFromChecks(_activity.Steps[position], _stepViews[position], position, AppSettings.CurrentUser.UserId);
        }

        private bool HasStepState(ActivityStepEx step)
        {
            // A step counts as set when my device state, or the state the other users agree on, is
            // not None.
            var state = GetGlobalState(step);
            return (state.HasMyState && state.MyDeviceState != StepCheckState.None)
                || (state.HasOtherStates && state.OtherState != StepCheckState.None);
        }

        private List<int> CheckAllStepsArePopulated()
        {
            // Returns the indexes of unset steps; an empty list means every step is set.
            return Enumerable.Range(0, _activity.Steps.Count).Where(i => !HasStepState(_activity.Steps[i])).ToList();
        }

        private List<int> CheckAllStepsHaveRequiredPicture()
        {
            // Only pending images meet the requirement; pending videos, audios and files do not. A
            // stored attachment counts unless it was deleted on this page.
            return Enumerable.Range(0, _activity.Steps.Count).Where(i =>
            {
                var step = _activity.Steps[i];
                return step.PictureRequired
                    && !_pendingAttImages.Any(a => a.StepId == step.StepId)
                    && !_attachments.Any(a => a.StepId == step.StepId && !_deletedAttachmentIds.Contains(a.Id));
            }).ToList();
        }

        private List<int> CheckAllStepsHaveRequiredMeasure()
        {
            return Enumerable.Range(0, _activity.Steps.Count).Where(i =>
            {
                var step = _activity.Steps[i];
                // Steps without a measure description are never listed.
                if (string.IsNullOrEmpty(step.DescrizioneMisura))
                    return false;
                // Steps with a LocalStepId are matched on it, others on StepId. A step with no
                // state of mine counts as unmeasured.
                var myState = step.LocalStepId.HasValue
                    ? _myStepStates.FirstOrDefault(s => s.LocalStepId == step.LocalStepId)
                    : _myStepStates.FirstOrDefault(s => s.StepId == step.StepId);
                return myState?.ValoreMisurato == null;
            }).ToList();
        }

        // One message per required field of each custom step entry that has no value yet.
        private async Task<List<string>> CheckAllStepsCustomArePopulated()
        {
            var errors = new List<string>();
            // Without an activity definition there is nothing to check, so no errors.
            if (Datastore.Globals.ActivityDefClass == null)
                return errors;

            var db = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
            var data = await new ActivityDataDbRepoAsync(db).GetListSteps(_activity.ScheduledActivityId);
            var entries = await new StepListDbRepoAsync(db).GetCustomStepList(_activity.ScheduledActivityId);
            foreach (var step in Datastore.Globals.ActivityDefClass.StepList.OrderBy(s => s.Order))
            {
                foreach (var entry in entries.Where(e => e.StepName == step.Name).OrderBy(e => e.StepIndex))
                {
                    foreach (var field in step.Fields.Where(f => f.Required && f.AtExecTime))
                    {
                        var values = data.Where(d => d.StepName == step.Name && d.StepIndex == entry.StepIndex && d.FieldName == field.Name);
                        // A field is filled if any of its rows holds any value. ValueBool false
                        // counts as filled; an empty ValueString does not. Messages follow the
                        // step Order, then StepIndex.
                        if (!values.Any(d => d.ValueInt32 != null || d.ValueFloat != null || !string.IsNullOrEmpty(d.ValueString)
                                             || d.ValueBool != null || d.ValueDateTime != null || d.AttachmentId != null))
                            errors.Add($"{entry.StepTitle}: {field.Description ?? field.Name}");
                    }
                }
            }
            return errors;
        }

        // the entry chosen on ActivityCustomSteps: opened, or made new where the step is a list
        private async void OpenChosenCustomStep(Intent data)
        {
            // The index extra defaults to 0. First throws when no entry or definition matches the
            // name.
            var stepName = data.GetStringExtra(Datastore.CustomStepData.KeyActivityStepName);
            var db = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
            var customStepList = await new StepListDbRepoAsync(db).GetCustomStepList(_activity.ScheduledActivityId);
            if (data.GetBooleanExtra(Datastore.CustomStepData.KeyNewStep, false))
                ShowMessagePopupForAddStep(Datastore.Globals.ActivityDefClass.StepList.First(s => s.Name == stepName), false, customStepList, new ActivityDataDbRepoAsync(db));
            else
                IntentCustomStep(customStepList.First(s => s.StepName == stepName && s.StepIndex == data.GetIntExtra(Datastore.CustomStepData.KeyActivityCustomStepIndex, 0)));
        }

        private Color GetColorPriority(UrgencyCode urgencyCode)
        {
            return string.IsNullOrEmpty(urgencyCode?.Color) ? Color.White : Color.ParseColor("#" + urgencyCode.Color); // RRGGBB, as the other pages read it
        }

        // The urgency code as the park names it (its codes are the park's own).
        private string GetLocalizedPriority(UrgencyCode urgencyCode)
        {
            // An empty string when there is no urgency code or it has no description.
            return urgencyCode?.Description ?? string.Empty;
        }

        // Swiping left/right opens the next/previous activity of the list.
        private class SwipeListener : GestureDetector.SimpleOnGestureListener
        {
            readonly ActivityExecute _activityExecute;

            public SwipeListener(ActivityExecute activityExecute)
            {
                _activityExecute = activityExecute;
            }

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                // The thresholds are in dp, so the same finger movement triggers a swipe at any
                // screen density.
                var distance = _activityExecute.ConvertDpToPixels(RRConstants.DistanceThreshold);
                var velocity = _activityExecute.ConvertDpToPixels(RRConstants.VelocityThreshold);
                // Only the horizontal speed is tested; vertical flings are rejected here.
                if (Math.Abs(velocityX) <= velocity)
                    return false;
                // The finger moving left opens the next activity, unless this is the last one.
                // Changes are saved before the page leaves.
                if (e1.GetX() - e2.GetX() > distance && _activityExecute._currentPosition < _activityExecute._activityIds.Length - 1)
                {
                    _activityExecute.SaveChanges();
                    _activityExecute.OpenScheduledActivity(false);
                    return true;
                }
                // The finger moving right opens the previous activity, unless this is the first
                // one.
                if (e2.GetX() - e1.GetX() > distance && _activityExecute._currentPosition > 0)
                {
                    _activityExecute.SaveChanges();
                    _activityExecute.OpenScheduledActivity(true);
                    return true;
                }
                return false;
            }
        }
    }
}
