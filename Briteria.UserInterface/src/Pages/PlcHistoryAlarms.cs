/*
 * Shows the alarm history page for one PLC chosen on PlcAlarms, with its name as a header row and
 * a date range selector of its own. OnCreate restores the period and the start and end ticks
 * passed by PlcAlarms when all three are present and the ticks are non-zero; otherwise the
 * selector starts on today. Changing a date, or changing the period through the popup menu, calls
 * UpdatePlcHistoryAlarmsFromServer. OnBack returns the current period and range as PlcAlarms_*
 * extras so that the list page adopts them, together with the LeftToRight transition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.BusinessLogic;
using static Briteria.BusinessLogic.RepoManager;
using rides.protocol;
using Briteria.DataBuffer;
using Briteria.UserInterface.UserControls;
using Briteria.UIEntities.Entities;
using Briteria.Utils;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Alarms", Icon="@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class PlcHistoryAlarms : UActivity, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Alarms for the shown PLC; created empty in OnCreate.
        /// </summary>
        List<PlcAlarmRaw> alarmsList;
        UGen_SelectDate _PlcHistoryAlarms_Date;
        /// <summary>
        /// Header row showing the PLC name from the PlcHistoryAlarms_PlcName extra.
        /// </summary>
        UGen_ListItemButton _PlcName;
        LinearLayout _PlcHistoryAlarms_AlarmsFoundSection;
        protected override int TopLayoutResourceId()
        {
            return Resource.Id.PagesTopLayout_PlcHistoryAlarms;
        }

        public override void OnBack(string previousPage = null)
        {
            Intent data = new Intent();
            if (previousPage != null)
                data.PutExtra("PreviousPage", previousPage);
            else
                data.PutExtra("PreviousPage", this.Intent.GetStringExtra("PreviousPage"));

            data.PutExtra("Translation", "LeftToRight");
            // PlcAlarms.OnActivityResult reads these keys to restore the period and range, so the
            // key names must match on both sides.
            data.PutExtra("PlcAlarms_SelectPeriod", _PlcHistoryAlarms_Date.GetSelectPeriod());
            data.PutExtra("PlcAlarms_StartDate", _PlcHistoryAlarms_Date.StartDate.Ticks);
            data.PutExtra("PlcAlarms_EndDate", _PlcHistoryAlarms_Date.EndDate.Ticks);

            SetResult(Result.Canceled, data);
            Finish();
        }

        private void UpdateDateDisplay()
        {
            _PlcHistoryAlarms_Date.SetDate(_startTime, _endTime);
        }

        protected override void OnStartDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnStartDateSet(sender, e);
            UpdatePlcHistoryAlarmsFromServer();

        }

        protected override void OnEndDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnEndDateSet(sender, e);
            UpdatePlcHistoryAlarmsFromServer();

        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.PagePlcHistoryAlarms);

            // Get the pages path.
            Init(Intent.GetStringArrayListExtra("PlcHistoryAlarmsPath").ToList());

            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            alarmsList = new List<PlcAlarmRaw>();

            _PlcHistoryAlarms_Date = new UGen_SelectDate(this);
            _PlcHistoryAlarms_Date.Init(FindViewById<LinearLayout>(Resource.Id.Date_PlcHistoryAlarms), true);

            _PlcHistoryAlarms_Date.SetPopupMenu(Resource.Menu.PopupMenuSelectPeriod);
            // GetLongExtra yields 0 for a missing key, so a zero tick count counts as absent. The
            // period and both dates must all be present for the range to be restored.
            if (Intent.GetStringExtra("PlcHistoryAlarms_SelectPeriod") != null
                && Convert.ToInt64(Intent.GetLongExtra("PlcHistoryAlarms_StartDate", 0)) != 0
                && Convert.ToInt64(Intent.GetLongExtra("PlcHistoryAlarms_EndDate", 0)) != 0)
            {
                _PlcHistoryAlarms_Date.SetSelectPeriod(Intent.GetStringExtra("PlcHistoryAlarms_SelectPeriod"));
                // The ticks rebuild the exact DateTime values that PlcAlarms sent.
                _PlcHistoryAlarms_Date.StartDate = new DateTime(Convert.ToInt64(Intent.GetLongExtra("PlcHistoryAlarms_StartDate", 0)));
                _PlcHistoryAlarms_Date.EndDate = new DateTime(Convert.ToInt64(Intent.GetLongExtra("PlcHistoryAlarms_EndDate", 0)));
                _PlcHistoryAlarms_Date.SetDate(_PlcHistoryAlarms_Date.StartDate, _PlcHistoryAlarms_Date.EndDate);
            }
            else
                _PlcHistoryAlarms_Date.SetDate(DateTime.Today);

            FindViewById<LinearLayout>(Resource.Id.Date_Button_PlcHistoryAlarms).Click += (s, arg) =>
            {
                // The menu handler is added when the date button is clicked. It refreshes only
                // when the chosen period actually changed.
                _PlcHistoryAlarms_Date.SelectPeriodPopupMenu.MenuItemClick += (s1, arg1) =>
                {
                    if (_PlcHistoryAlarms_Date.SelectedPeriodChanged == true)
                        UpdatePlcHistoryAlarmsFromServer();
                };
            };

            // Header row showing the PLC name in white, without a border.
            _PlcName = new UGen_ListItemButton(this);
            _PlcName.Init(FindViewById<LinearLayout>(Resource.Id.UGenLVPlcHistoryAlarmsResult_PlcName));
            _PlcName.SetTextStyleBody(Resource.Style.Body1_White);
            _PlcName.SetBody(Intent.GetStringExtra("PlcHistoryAlarms_PlcName"));
            _PlcName.ShowBorder(false);
            _PlcName.SetSeparatorColor(Resource.Color.SeparatorColor);
            _PlcHistoryAlarms_AlarmsFoundSection = FindViewById<LinearLayout>(Resource.Id.PlcHistoryAlarms_AlarmFoundSection);

            // Initial load for the restored or default range.
            UpdatePlcHistoryAlarmsFromServer();
        }

        private void PopulatePlcHistoryAlarmsListWithDataFromServer()
        {
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (data != null)
            {
                // The child's Translation value picks the animation used as this page reappears.
                if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                    OverridePendingTransition(Resource.Animation.SlideInTop, Resource.Animation.SlideOutBottom);

                else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                    OverridePendingTransition(Resource.Animation.SlideInLeft, Resource.Animation.SlideOutRight);

                // A MainMenu reply from a child closes this page too and forwards MainMenu to
                // PlcAlarms.
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                    OnBack("MainMenu");
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back goes through OnBack, so the current range is returned to PlcAlarms.
            if (keyCode == Keycode.Back)
            {
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Consumes every touch on the page.
            return true;
        }

        /// <summary>
        /// The gesture listener callbacks report each gesture as handled and take no action.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
           return true;
        }

        public void OnLongPress(MotionEvent e)
        {
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
           return true;
        }

        public void OnShowPress(MotionEvent e)
        {
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
           return true;
        }

        private async void UpdatePlcHistoryAlarmsFromServer()
        {
        }

    }
}
