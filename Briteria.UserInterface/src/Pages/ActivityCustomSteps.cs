// ActivityCustomSteps: ActivityExecute opens it for one StepName with ActivityDetailsPath, StepName, ExtendedResult,
// PreviousPage and waits for RESULT_FROM_CUSTOM_STEP.
// It lists that step's entries of the activity and hands the choice back: ActivityExecute opens it (IntentCustomStep)
// or makes a new entry where the step is a list (CreateNewStep).
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Briteria.Common;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UserInterface.Datastore;
using rides.step.def;

namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// Shows one step's entries sorted by StepIndex. Every exit finishes the page and returns the
    /// result in an Intent: Ok when an entry or a new one is chosen, Canceled when going back.
    /// </summary>
    [Activity(Label = "Custom Steps", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    public class ActivityCustomSteps : UActivity
    {
        private List<DB_StepList> _entries = new List<DB_StepList>();

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.ActivityCustomSteps_Top;
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ActivityCustomSteps);
            // ActivityDetailsPath must be passed. GetStringArrayListExtra returns null when the
            // extra is missing, and ToList cannot take null.
            Init(Intent.GetStringArrayListExtra("ActivityDetailsPath").ToList());

            var stepName = Intent.GetStringExtra("StepName");
            FindViewById<TextView>(Resource.Id.ActivityCustomSteps_StepName).Text = stepName;

            var repo = new StepListDbRepoAsync(App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId));
            // Entries are sorted once, and the adapter is built from this same list, so a row
            // position is also an index into _entries. A missing SchedActivityId is read as 0.
            _entries = (await repo.GetCustomStepList(Intent.GetIntExtra("SchedActivityId", 0), new[] { stepName })).OrderBy(s => s.StepIndex).ToList();

            var list = FindViewById<ListView>(Resource.Id.ActivityCustomSteps_List);
            list.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItemSingleChoice, _entries.Select(s => s.StepTitle).ToList());
            // The result carries the entry's own StepIndex, not the row position, because stored
            // indexes need not match the rows.
            list.ItemClick += (s, e) => Choose(_entries[e.Position].StepIndex, false);

            var stepDef = Globals.ActivityDefClass?.StepList?.FirstOrDefault(s => s.Name == stepName);
            var add = FindViewById<Button>(Resource.Id.ActivityCustomSteps_Add);
            add.Text = AppResources.ActivitiesExecute_add_new_step_title;
            // The button stays Gone if ActivityDefClass or StepList is null, or if no definition
            // has this name.
            add.Visibility = stepDef?.StepType == StepType.List ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            // The new entry's index is the current count. With 3 entries the result is 3, which is
            // one past the last index only if the indexes run 0..2.
            add.Click += (s, e) => Choose(_entries.Count, true);
        }

        private void Choose(int stepIndex, bool newStep)
        {
            var data = new Intent();
            data.PutExtra(CustomStepData.KeyReturnedPage, nameof(ActivityCustomSteps));
            data.PutExtra(CustomStepData.KeyActivityStepName, Intent.GetStringExtra("StepName"));
            data.PutExtra(CustomStepData.KeyActivityCustomStepIndex, stepIndex);
            data.PutExtra(CustomStepData.KeyNewStep, newStep);
            data.PutExtra(CustomStepData.KeyPreviousPage, Intent.GetStringExtra("PreviousPage"));
            SetResult(Result.Ok, data);
            Finish();
        }

        public override void OnBack(string previousPage = null)
        {
            var data = new Intent();
            // An explicit previousPage takes priority over the one this page received.
            data.PutExtra(CustomStepData.KeyPreviousPage, previousPage ?? Intent.GetStringExtra("PreviousPage"));
            SetResult(Result.Canceled, data);
            Finish();
        }

        public override void OnBackPressed()
        {
            OnBack();
        }
    }
}
