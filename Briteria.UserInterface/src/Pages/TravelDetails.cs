/*
 * Edits the travel details of one participation (time spent, extra time, outbound and return
 * travel hours, distance, vehicle and expenses). The participation arrives as XML in the launching
 * intent and is returned serialized when saved. Times chosen on a separate time-input page come
 * back through OnActivityResult, which updates both _partecipation and the matching picker. Save
 * copies the text fields into the object, sets _saveChanges and calls OnBack, which attaches the
 * XML with Ok only when that flag is set and otherwise returns Canceled.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using Android.Views;
using Android.Runtime;

using Briteria.UserInterface.Utils;
using Briteria.UIEntities.Entities;
using Briteria.Storage;
using Briteria.UserInterface.UserControls;
using Briteria.Common;

namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// Result-returning activity page for a participation's travel data; callers exchange data with
    /// it through the intent keys below.
    /// </summary>
    [Activity(
         Label = "Travel Detail",
         Icon = "@drawable/BriteriaLogo_ind",
         Theme = "@style/Theme.NoTitle"
     )]
    class TravelDetails : UActivity
    {
        /// <summary>
        /// Intent extra keys shared with callers: navigation path, title lines and the
        /// participation XML, which is read on entry and written back on save.
        /// </summary>
        public const string PathIntentName = "TravelDetails_Path";
        public const string TitleIntentName = "TravelDetails_Title";
        public const string PartecipationIntentName = "TravelDetails_Partecipation";

        ActivityPartecipationEx _partecipation;
        UGen_SelectTime _timeSpentView;
        UGen_SelectTime _timeExtraView;
        UGen_SelectTime _hourTripGoingView;
        UGen_SelectTime _hourTripBackView;

        /// <summary>
        /// Stays false unless Save is pressed, so back and cancel return Canceled without data.
        /// </summary>
        bool _saveChanges;

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.travel_details_layout_top;
        }

        public override void OnBack(string previousPage = null)
        {
            Intent returnTrip = new Intent();
            returnTrip.PutExtra("ReturnedPage", "TravelDetails");
            returnTrip.PutExtra("PreviousPage", previousPage ?? this.Intent.GetStringExtra("PreviousPage"));
            returnTrip.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
            if (_saveChanges)
            {
                returnTrip.PutExtra(PartecipationIntentName, Briteria.Storage.SerDes.ObjectToXmlString(_partecipation));
                SetResult(Result.Ok, returnTrip);
            }
            else
                SetResult(Result.Canceled, returnTrip);
            Finish();
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;

            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.travel_details);

            Init(this.Intent.GetStringArrayListExtra(PathIntentName).ToList());
            Window.SetSoftInputMode(SoftInput.AdjustResize);
            this.RequestedOrientation = ScreenOrientation.Portrait;
            
            SetPageTitle(this.Intent.GetStringArrayListExtra(TitleIntentName).ToList());

            // A missing extra or XML that fails to deserialize leaves an empty participation, so
            // the page opens blank instead of failing.
            if (!this.Intent.HasExtra(PartecipationIntentName) ||
                !Briteria.Storage.SerDes.TryXmlStringToObject<ActivityPartecipationEx>(this.Intent.GetStringExtra(PartecipationIntentName), out _partecipation))
            {
                _partecipation = new ActivityPartecipationEx();
            }

            _timeSpentView = new UGen_SelectTime(this);
            _timeSpentView.Init(FindViewById<LinearLayout>(Resource.Id.travel_details_layout_time_spent), true);
            _timeSpentView.SetText(AppResources.TravelDetails_time_spent);
            // Each picker is tagged with its PartecipationTimeType so a returned time can be
            // routed to the right field and view.
            _timeSpentView.SetTime(PartecipationTimeType.TimeSpent, _partecipation.Hour);

            _timeExtraView = new UGen_SelectTime(this);
            _timeExtraView.Init(FindViewById<LinearLayout>(Resource.Id.travel_details_layout_time_extra), true);
            _timeExtraView.SetText(AppResources.TravelDetails_time_extra);
            _timeExtraView.SetTime(PartecipationTimeType.TimeExtra, _partecipation.HourExtra);

            _hourTripGoingView = new UGen_SelectTime(this);
            _hourTripGoingView.Init(FindViewById<LinearLayout>(Resource.Id.travel_details_layout_hour_going), true);
            _hourTripGoingView.SetText(AppResources.TravelDetails_hour_trip_going);
            _hourTripGoingView.SetTime(PartecipationTimeType.TimeTravelGoing, _partecipation.TravelGoingHour);

            _hourTripBackView = new UGen_SelectTime(this);
            _hourTripBackView.Init(FindViewById<LinearLayout>(Resource.Id.travel_details_layout_hour_back), true);
            _hourTripBackView.SetText(AppResources.TravelDetails_hour_trip_back);
            _hourTripBackView.SetTime(PartecipationTimeType.TimeTravelReturn, _partecipation.TravelReturnHour);

            var distanceText = (EditText)this.FindViewById(Resource.Id.travel_details_distance_value);
            // Km is nullable; null is shown as 0.
            distanceText.Text = _partecipation.Km.GetValueOrDefault().ToString();
           
            var vehicleText = (EditText)this.FindViewById(Resource.Id.travel_details_vehicle_value);
            vehicleText.Text = _partecipation.Vehicle;

            var expensesText = (EditText)this.FindViewById(Resource.Id.travel_details_expenses_value);
            expensesText.Text = _partecipation.Receipt;

            // The no-overtime field is hidden on this page.
            var switchNoOverTime = (EditText)this.FindViewById(Resource.Id.travel_details_no_over_time_value);
            switchNoOverTime.Visibility = ViewStates.Gone;

            UGen_GroupButtons groupButtons = new UGen_GroupButtons(this.ApplicationContext);
            groupButtons.Init(FindViewById<LinearLayout>(Resource.Id.travel_details_layout_button), true);
            groupButtons.SetNumberCols(2);

            Button saveButton = new Button(this);
            saveButton.Text = AppResources.ButtonGeneric_save;
            // Time values are already in _partecipation from OnActivityResult, so Save copies only
            // the distance and text fields before closing with Ok.
            saveButton.Click += (sender, arg) =>
            {
                int distance = 0;

                if (!int.TryParse(distanceText.Text, out distance))
                {
                    Toast.MakeText(this, "Error: Invalid distance value", ToastLength.Long).Show();
                }
                _partecipation.Km = distance;

                _partecipation.Receipt = expensesText.Text;
                _partecipation.Vehicle = vehicleText.Text;                
                _saveChanges = true;
                OnBack();
            };
            groupButtons.Set(saveButton);

            Button cancelButton = new Button(this);
            cancelButton.Text = AppResources.ButtonGeneric_cancel;
            // Clearing the flag makes OnBack return Canceled and leaves the caller's data
            // untouched.
            cancelButton.Click += (sender, arg) =>
            {
                _saveChanges = false;
                OnBack();
            };
            groupButtons.Set(cancelButton);

            LocalizeResources();
        }

        /// <summary>
        /// Label texts come from localized resources instead of the layout.
        /// </summary>
        private void LocalizeResources()
        {
            FindViewById<TextView>(Resource.Id.travel_details_distance_label).Text = AppResources.TravelDetails_distance_trip;
            FindViewById<TextView>(Resource.Id.travel_details_vehicle_label).Text = AppResources.TravelDetails_vehicle;
            FindViewById<TextView>(Resource.Id.travel_details_expenses_label).Text = AppResources.TravelDetails_expenses;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                {
                    this.Intent.PutExtra("PreviousPage", "MainMenu");
                    OnBack("ActivityExecute");
                }
                else if (data.HasExtra("ReturnedPage") && string.Equals(data.GetStringExtra("ReturnedPage"), "InputPartecipationTime_Name", StringComparison.InvariantCultureIgnoreCase) && resultCode == Result.Ok)
                {
                    UGen_SelectTime timeView = null;

                    // A missing value defaults to 0 and a missing type to TimeSpent.
                    int time = data.GetIntExtra("InputPartecipationTime_Value", 0);
                    var type = (PartecipationTimeType)data.GetIntExtra("InputPartecipationTime_Type", (int)PartecipationTimeType.TimeSpent);
                    switch (type)
                    {
                        case PartecipationTimeType.TimeSpent:
                            _partecipation.Hour = time;
                            timeView = _timeSpentView;
                            break;
                        case PartecipationTimeType.TimeExtra:
                            _partecipation.HourExtra = time;
                            timeView = _timeExtraView;
                            break;
                        case PartecipationTimeType.TimeTravelGoing:
                            _partecipation.TravelGoingHour = time;
                            timeView = _hourTripGoingView;
                            break;
                        case PartecipationTimeType.TimeTravelReturn:
                            _partecipation.TravelReturnHour = time;
                            timeView = _hourTripBackView;
                            break;
                    }
                    // A type not handled by the switch leaves timeView null, so no view is
                    // updated.
                    timeView?.SetTime(type, time);
                }
            }
        }

        /// <summary>
        /// Each return to the foreground re-points broadcasts to this activity and refreshes the
        /// network indicator.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            AppServices.Broadcast.UpdateReceiverContext(this);

            RefreshNetworkStatus();
        }
    }
}
