/*
 * Lists PLCs as tappable rows for a chosen date range and opens the alarm history of the tapped
 * PLC. The range comes from a UGen_SelectDate control, initialised through ChangeDate with the
 * menuDateNow item. Picking a start or end date, or changing the period in the popup menu, calls
 * UpdatePlcAlarmsFromServer, which empties plcList and the row container.
 * PopulatePlcAlarmsListWithDataFromServer turns plcList into rows. A tap on a row starts
 * PlcHistoryAlarms with that PLC and the current range, and OnActivityResult applies the range and
 * period that page sends back, so both pages stay on the same dates. Touch and gesture callbacks
 * are consumed without action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.BusinessLogic;
using static Briteria.BusinessLogic.RepoManager;
using Briteria.DataBuffer;
using Briteria.UserInterface.UserControls;
using Briteria.UIEntities.Entities;
using Briteria.Utils;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Alarms", Icon="@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class PlcAlarms : UActivity, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Source for the rows. PopulatePlcAlarmsListWithDataFromServer draws nothing when this is
        /// null.
        /// </summary>
        List<PlcForUI> plcList;
        UGen_SelectDate _PlcAlarms_Date;
        LinearLayout _PlcAlarms_AlarmsFoundSection;
        protected override int TopLayoutResourceId()
        {
            return Resource.Id.PageTopLayout_PlcAlarms;
        }

        public override void OnBack(string previousPage = null)
        {
            Intent data = new Intent();
            if (previousPage != null)
                data.PutExtra("PreviousPage", previousPage);
            else
                data.PutExtra("PreviousPage", this.Intent.GetStringExtra("PreviousPage"));

            // LeftToRight makes the caller's OnActivityResult play the slide-in-left,
            // slide-out-right transition.
            data.PutExtra("Translation", "LeftToRight");
            SetResult(Result.Canceled, data);
            Finish();
        }

        private void UpdateDateDisplay()
        {
            _PlcAlarms_Date.SetDate(_startTime, _endTime);
        }

        protected override void OnStartDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // The base records the newly picked start date, and the list is then refreshed for the
            // new range.
            base.OnStartDateSet(sender, e);
            UpdatePlcAlarmsFromServer();

        }

        protected override void OnEndDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnEndDateSet(sender, e);
            UpdatePlcAlarmsFromServer();

        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.PagePlcAlarms);

            // Get the pages path.
            Init(Intent.GetStringArrayListExtra("PlcAlarmsPath").ToList());

            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            plcList = new List<PlcForUI>();

            _PlcAlarms_Date = new UGen_SelectDate(this);
            _PlcAlarms_Date.Init(FindViewById<LinearLayout>(Resource.Id.Date_PlcAlarms), true);

            _PlcAlarms_Date.SetPopupMenu(Resource.Menu.PopupMenuSelectPeriod);
            _PlcAlarms_Date.ChangeDate(Resource.Id.menuDateNow);

            // The popup menu handler is subscribed when the date button is clicked. It refreshes
            // only if the menu choice actually changed the period.
            FindViewById<LinearLayout>(Resource.Id.Date_Button_PlcAlarms).Click += (s, arg) =>
            {
                _PlcAlarms_Date.SelectPeriodPopupMenu.MenuItemClick += (s1, arg1) =>
                {
                    if (_PlcAlarms_Date.SelectedPeriodChanged == true)
                        UpdatePlcAlarmsFromServer();
                };
            };

            _PlcAlarms_AlarmsFoundSection = FindViewById<LinearLayout>(Resource.Id.PlcAlarms_AlarmFoundSection);

            UpdatePlcAlarmsFromServer();
        }

        private void PopulatePlcAlarmsListWithDataFromServer()
        {
            // Old rows are cleared first, so repeated calls rebuild the list rather than append to
            // it.
            _PlcAlarms_AlarmsFoundSection.RemoveAllViews();

            UGen_ListItemButton buttonRow = new UGen_ListItemButton(this);
            // One layout parameter object is shared by every row: full width and natural height.
            LinearLayout.LayoutParams toAdd = new LinearLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent);
            
            if (plcList != null)
                foreach (var plc in plcList)
                {
                    buttonRow = new UGen_ListItemButton(this);
                    buttonRow.Init(_PlcAlarms_AlarmsFoundSection, false);
                    buttonRow.SetImageArrow(Resource.Drawable.icon_arrow);
                    buttonRow.ShowBorder(false);
                    buttonRow.SetTextStyleBody(Resource.Style.Body2_LightBlue);
                    buttonRow.SetBody(plc.Plc.Description);
                    // The number shown is plcList.Count minus the PLC id; with 5 PLCs, the one
                    // with id 2 shows 3. The same value is sent to the history page.
                    buttonRow.SetNumber_R(plcList.Count - plc.Plc.PlcId);
                    // Each row's handler captures that iteration's plc, so a tap opens the history
                    // of the row's own PLC.
                    buttonRow._View.FindViewById<LinearLayout>(Resource.Id.UGenLVPlcImageButton).Click += (s, arg) =>
                    {
                        Intent intent = new Intent(this, typeof(PlcHistoryAlarms));
                        List<string> listArgument = new List<string>();
                        listArgument.Add("Alarms");
                        intent.PutStringArrayListExtra("PlcHistoryAlarmsPath", listArgument);
                        // PlcHistoryAlarms hands this value back through OnBack when the user
                        // simply leaves it.
                        intent.PutExtra("PreviousPage", "MenuStatus");
                        intent.PutExtra("PlcHistoryAlarms_NumberAlarm", plcList.Count - plc.Plc.PlcId);
                        intent.PutExtra("PlcHistoryAlarms_PlcName", plc.Plc.Description);
                        intent.PutExtra("PlcHistoryAlarms_PlcID", plc.Plc.PlcId);
                        intent.PutExtra("PlcHistoryAlarms_SelectPeriod", this._PlcAlarms_Date.GetSelectPeriod());
                        // Dates travel as tick counts and are rebuilt with new DateTime(ticks) on
                        // the other side.
                        intent.PutExtra("PlcHistoryAlarms_StartDate", this._PlcAlarms_Date.StartDate.Ticks);
                        intent.PutExtra("PlcHistoryAlarms_EndDate", this._PlcAlarms_Date.EndDate.Ticks);
                        StartActivityForResult(intent, 0);
                        OverridePendingTransition(Resource.Animation.SlideInRight,
                                                  Resource.Animation.SlideOutLeft);

                    };
                    _PlcAlarms_AlarmsFoundSection.AddView(
                            buttonRow._View,
                            toAdd);
                }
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

                // When the child reports MainMenu, this page closes too and passes MainMenu on,
                // which unwinds the stack back to the main menu.
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                    OnBack("MainMenu");

                // PlcHistoryAlarms returns its period and range here. A tick count of 0 is what
                // GetLongExtra gives for a missing key, so the dates are applied only when both
                // are non-zero.
                if (data.GetStringExtra("PlcAlarms_SelectPeriod") != null)
                    _PlcAlarms_Date.SetSelectPeriod(data.GetStringExtra("PlcAlarms_SelectPeriod"));
                if (data.GetLongExtra("PlcAlarms_StartDate", 0) != 0
                    && data.GetLongExtra("PlcAlarms_EndDate", 0) != 0)
                    _PlcAlarms_Date.SetDate(new DateTime(data.GetLongExtra("PlcAlarms_StartDate", 0)),
                    new DateTime(data.GetLongExtra("PlcAlarms_EndDate", 0)));
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back finishes the page through OnBack, and the base handler then also receives the
            // key.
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
        /// The GestureDetector.IOnGestureListener callbacks report every gesture as handled and do
        /// nothing with it.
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

        /// <summary>
        /// Runs at creation and after each date or period change, and empties both plcList and the
        /// displayed rows.
        /// </summary>
        private async void UpdatePlcAlarmsFromServer()
        {
            plcList.Clear();
            _PlcAlarms_AlarmsFoundSection.RemoveAllViews();
        }
    }
}
