/*
 * Shows the details of one PLC parameter under a date-range selector, with the PLC name at the top
 * and a one-cell description table below. OnCreate restores the period and start/end ticks passed
 * in the intent, or falls back to today, then builds the name row and the description table.
 * Picking an end date, or picking a different period from the pop-up menu, calls
 * UpdatePlcParamsDetailsFromServer. The start-date picker chains straight into the end-date
 * picker, so a range is chosen as a pair. OnBack hands the selected period and dates back to the
 * calling activity as a cancelled result.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.BusinessLogic;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteria.UserInterface.Pages
{
	/// <summary>
	/// The gesture-listener callbacks below take no action: each one that returns a bool returns
	/// true, and the two void ones are empty.
	/// </summary>
	[Activity(Label = "Alarms",
        Icon = "@drawable/BriteriaLogo_ind",
        Theme = "@style/Theme.NoTitle")]
    class PlcParamsDetails : UActivity, GestureDetector.IOnGestureListener
    {
        private PlcParameterStatusRawForUI param;
        private List<PlcParameterStatusRawForUI> parametersList;

        /// <summary>
        /// Created in OnCreate; OnBack reads its period and the Ticks of StartDate and EndDate, so
        /// it must exist before any back navigation.
        /// </summary>
        private UGen_SelectDate _PlcParamsDetails_Date;
        private UGen_ListItemButton _PlcName;
        private LinearLayout _Graphic;
        private LinearLayout _PlcParamsDetails_Details;
        private UGen_ViewText _Description;

        //**************************************************************
        protected override int TopLayoutResourceId()
        {
            // Layout id handed to the UActivity base through this override; OnCreate sets a
            // different layout as the content view.
            return Resource.Layout.ULayout_Activity_Plc_ParamsDetails;
        }

        //**************************************************************
        public override void OnBack(string previousPage = null)
        {
            Intent i = new Intent();
            // An explicit previousPage wins; otherwise the value this activity was started with is
            // passed back, so the caller can keep unwinding the chain of pages.
            i.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
            i.PutExtra("Transition", (int)GuiHelper.Transition.Slide_UP);
            i.PutExtra("PlcAlarms_SelectPeriod", _PlcParamsDetails_Date.GetSelectPeriod());
            // Dates travel as DateTime.Ticks (a long), so the receiver can rebuild them exactly
            // with new DateTime(ticks).
            i.PutExtra("PlcAlarms_StartDate", _PlcParamsDetails_Date.StartDate.Ticks);
            i.PutExtra("PlcAlarms_EndDate", _PlcParamsDetails_Date.EndDate.Ticks);
            // The result code is Canceled even on a normal back; OnActivityResult in these pages
            // checks only that data is non-null, not the code.
            SetResult(Result.Canceled, i);
            Finish();
        }

        //**************************************************************
        protected override void UpdateDateTimeDisplay()
        {
            // Copies the base class's _startTime and _endTime into the selector's display.
            _PlcParamsDetails_Date.SetDate(_startTime, _endTime);
        }

        //**************************************************************
        protected override void OnStartDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnStartDateSet(sender, e);
            // After the base stores the start date, the end-date picker opens at once, so a range
            // is always picked start first, then end.
            this._PlcParamsDetails_Date.callEndDate();
        }

        //**************************************************************
        protected override void OnEndDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnEndDateSet(sender, e);

            // Only the end-date callback reloads, so a new range triggers one reload per start/end
            // pair instead of one after each half.
            UpdatePlcParamsDetailsFromServer();
        }

        //**************************************************************
        protected override void OnResume()
        {
            base.OnResume();
            // Points the shared broadcast receiver at this activity on each resume, because other
            // pages such as PlcTest repoint it in their own OnResume.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }

        //**************************************************************
        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.TActivity_Plc_Params_Details); // Create your application here
            // The PlcParamsDetailsPath extra is required: if it is missing,
            // GetStringArrayListExtra returns null and ToList throws.
            Init(Intent.GetStringArrayListExtra("PlcParamsDetailsPath").ToList<string>());
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            parametersList = new List<PlcParameterStatusRawForUI>();

            _PlcParamsDetails_Date = new UGen_SelectDate(this);
            _PlcParamsDetails_Date.Init(FindViewById<LinearLayout>(Resource.Id.PlcParamsDetails_LayoutDate), true);
            _PlcParamsDetails_Date.SetPopupMenu(Resource.Menu.PopUp_SelectPeriod);

            // A period is restored only if the period string is present and both tick values are
            // non-zero; 0 is the default GetLongExtra returns for a missing key. For example, a
            // valid period and end with a missing start still falls back to DateTime.Today.
            if (Intent.GetStringExtra("PlcParamsDetails_SelectPeriod") != null && Intent.GetLongExtra("PlcParamsDetails_StartDate", 0) != 0 && Intent.GetLongExtra("PlcParamsDetails_EndDate", 0) != 0)
            {
                _PlcParamsDetails_Date.SetSelectPeriod(Intent.GetStringExtra("PlcParamsDetails_SelectPeriod"));
                // Convert.ToInt64 leaves the long unchanged; the ticks go straight back into
                // DateTime values.
                _PlcParamsDetails_Date.SetDate(new DateTime(Convert.ToInt64(Intent.GetLongExtra("PlcParamsDetails_StartDate", 0))), new DateTime(Convert.ToInt64(Intent.GetLongExtra("PlcParamsDetails_EndDate", 0))));
            }
            else
            {
                _PlcParamsDetails_Date.SetDate(DateTime.Today);
            }

            _PlcName = new UGen_ListItemButton(this);
            _PlcName.Init(FindViewById<LinearLayout>(Resource.Id.PlcParamsDetails_LayoutPlcName));
            _PlcName.SetTextStyleBody(Resource.Style.GenericFont_Small_BlueRemo);
            _PlcName.SetBody(Intent.GetStringExtra("PlcParamsDetails_PlcName"));
            _PlcName.ShowBorder(false);
            _PlcName.SetSeparatorColor(Resource.Color.ColorSilver);

            FindViewById<LinearLayout>(Resource.Id.PlcParamsDetails_LayoutSelPeriod).Click += (s, arg) =>
            {

                 // The period menu's item handler is attached from inside the layout click, and it
                 // reloads only when the selector reports that the period actually changed.
                 _PlcParamsDetails_Date.SelectPeriodPopupMenu.MenuItemClick += (s1, arg1) =>
                 {

                     if (_PlcParamsDetails_Date.SelectedPeriodChanged)
                     {
                         UpdatePlcParamsDetailsFromServer();
                     }
                 };
            };

            _PlcParamsDetails_Details = FindViewById<LinearLayout>(Resource.Id.PlcParamsDetails_LayoutValues);
            _Graphic = FindViewById<LinearLayout>(Resource.Id.PlcParamsDetails_LayoutGraphic);
            // Built on the application context rather than the activity, as a 1x1 table with zero
            // separators.
            _Description = new UGen_ViewText(this.ApplicationContext);
            _Description.Init(_PlcParamsDetails_Details, true);
            _Description.SetSeparatorSize(0, 0);
            _Description.SetTableSize(1, 1);
            // Cell (0,0) starts with the localized description label and an empty value.
            _Description.SetElement(0, 0, AppResources.PlcParamsDetails_description, string.Empty);

            UpdatePlcParamsDetailsFromServer();
        }

        //**************************************************************
        void PopulatePlcParamsDetailsListWithDataFromServer()
        {

            _Description.SetElement(0, 0, "DESCRIPTION", "param.Description");

            _Description.SetElement(0, 0, "DESCRIPTION", "PIPPO");

        }

        //**************************************************************
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // data is null when the child finished without setting a result, and then no
            // transition runs. If the child reports PreviousPage MainMenu, this page closes too
            // and forwards MainMenu, so the whole chain unwinds to the main menu.
            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                {
                    OnBack("MainMenu");
                }
            }
        }

        //**************************************************************
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                // OnBack already calls Finish; the base handler still runs afterwards for the same
                // key.
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

        //**************************************************************
        public override bool OnTouchEvent(MotionEvent e)
        {
            // Every touch that reaches the activity is reported as consumed, and the base
            // OnTouchEvent is never called.
            return true;
        }

        //**************************************************************
        public bool OnDown(MotionEvent e)
        {
            return true;
        }

        //**************************************************************
        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return true;
        }

        //**************************************************************
        public void OnLongPress(MotionEvent e)
        {
        }

        //**************************************************************
        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return true;
        }

        //**************************************************************
        public void OnShowPress(MotionEvent e)
        {
        }

        //**************************************************************
        public bool OnSingleTapUp(MotionEvent e)
        {
            return true;
        }

        //**************************************************************
        async void UpdatePlcParamsDetailsFromServer()
        {

        }


        //**************************************************************
        float Truncate(float value, int digits)
        {
            // Cuts toward zero instead of rounding: Truncate(3.14159f, 2) gives mult 100, then
            // 314.159 truncated to 314, then 3.14. Truncate(-2.567f, 1) gives -25.67 truncated to
            // -25, then -2.5.
            double mult = Math.Pow(10.0, digits);
            double result = Math.Truncate(mult * value) / mult;
            return (float)result;
        }
    }
}
