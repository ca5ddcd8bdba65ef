/*
 * Android activity for a detail page about one PLC's parameters, where the PLC is named in the
 * starting intent. OnCreate restores the date filter from the intent or defaults it to today,
 * shows the PLC name as a header row and builds a one-cell DESCRIPTION table, then calls
 * UpdatePlcParamsDetailsFromServer. The same method runs again when an end date is picked or when
 * the period menu reports a change. Choosing dates is a two-step flow: the start date, then the
 * end date, then the refresh. Leaving the page, by the Back key or when a child page asks to
 * return to the main menu, goes through OnBack, which hands the chosen period and date range back
 * to the caller. Every touch and gesture is consumed without any action.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Briteria.DataLogic;
using Briteria.Resources.UserControls;
using Android.Runtime;
using Briteria.BusinessLogic;
using System.Collections.Generic;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.Resources.pages;
using Briteria.DataBuffer;

using Briteria.UserInterface.Resources.Receivers;

namespace Briteria.Resources.Pages
{
    [Activity(Label = "Alarms", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class PlcParamsDetails : UActivity, GestureDetector.IOnGestureListener
    {
        // CURRENT params detailed showed 
        PlcParameterStatusRawForUI param;
        List<PlcParameterStatusRawForUI> parametersList;

        // Detailed Description UI
        UGen_SelectDate _PlcParamsDetails_Date;
        UGen_ListItemButton _PlcName;

        LinearLayout _Graphic;

        LinearLayout _PlcParamsDetails_Details;
        UGen_ViewText _Description;

        #region UActivity virtual methods
        protected override int TopLayoutResourceId()
        {
            return Resource.Id.PlcParamsDetails;
        }

        /// <summary>
        /// back to previous page
        /// </summary>
        /// <param name="previousPage">
        /// the previous page.
        /// </param>
        public override void OnBack(string previousPage = null)
        {
            Intent intent = new Intent();
            // An explicit page name takes precedence; otherwise the PreviousPage extra this
            // activity was started with is passed back unchanged, so the value can be forwarded
            // along a chain of pages.
            if (previousPage != null)
            {
                intent.PutExtra("PreviousPage", previousPage);
            }
            else
            {
                intent.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            }
            intent.PutExtra("Translation", "LeftToRight");
            
            // data panel filtering
            intent.PutExtra("PlcAlarms_SelectPeriod", _PlcParamsDetails_Date.GetSelectPeriod());
            intent.PutExtra("PlcAlarms_StartDate", _PlcParamsDetails_Date._StartDate.Ticks);
            intent.PutExtra("PlcAlarms_EndDate", _PlcParamsDetails_Date._EndDate.Ticks);
            
            // The result is Canceled but still carries data, which the caller's OnActivityResult
            // reads for Translation and PreviousPage.
            SetResult(Result.Canceled, intent);
            Finish();
        }
        #endregion

        #region date & time

        /// <summary>
        /// Refresh UI date & time display.
        /// </summary>
        protected override void UpdateDateTimeDisplay()
        {
            // Copies the base class's _StartDateTime and _EndDateTime into the date control.
            _PlcParamsDetails_Date.SetDate(_StartDateTime, _EndDateTime);
        }

        /// <summary>
        /// Date picker event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnStartDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnStartDateSet(sender, e);
            // Picking a start date immediately opens the end-date step, so data is reloaded only
            // once both ends of the range are chosen.
            _PlcParamsDetails_Date.callEndDate();
        }
        protected override void OnEndDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnEndDateSet(sender, e);
            // The end date is the second step of the pair, so the reload happens here.
            UpdatePlcParamsDetailsFromServer();
        }
        #endregion

        #region activity methods & events

        protected override void OnResume()
        {
            base.OnResume();
            // Update receiver context
            Receivers.BR.updateReceiverContext(this);
            refreshNetworkStatus();
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Unhandled Exception management
            (Application as UnhandledExceptionApplication).CurrentActivity = this;
            // --------------
            // Init page
            // --------------
            base.OnCreate(bundle);

            // explore UI
            this.SetContentView(Resource.Layout._PlcParamsDetails);
            Init(Intent.GetStringArrayListExtra("PlcParamsDetailsPath").ToList());

            // keep the keyboard hidden
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            // force portrait mode
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            // current objects

            parametersList = new List<PlcParameterStatusRawForUI>();

            _PlcParamsDetails_Date = new UGen_SelectDate(this);
            _PlcParamsDetails_Date.Init(FindViewById<LinearLayout>(Resource.Id.Page_Alarms_PlcParamsDetails_Date), true);
            _PlcParamsDetails_Date.SetPopupMenu(Resource.Menu.DateAlarmsPopupMenu);
            // data panel filtering
            if (Intent.GetStringExtra("PlcParamsDetails_SelectPeriod") != null && Intent.GetLongExtra("PlcParamsDetails_StartDate", 0) != 0 && Intent.GetLongExtra("PlcParamsDetails_EndDate", 0) != 0)
            {
                _PlcParamsDetails_Date.SetSelectPeriod(Intent.GetStringExtra("PlcParamsDetails_SelectPeriod"));
                _PlcParamsDetails_Date.SetDate(new DateTime(Convert.ToInt64(Intent.GetLongExtra("PlcParamsDetails_StartDate", 0))),
                    new DateTime(Convert.ToInt64(Intent.GetLongExtra("PlcParamsDetails_EndDate", 0))));
            }
            else
            {
                _PlcParamsDetails_Date.SetDate(DateTime.Today);
            }

            _PlcName = new UGen_ListItemButton(this);
            _PlcName.Init(this.FindViewById<LinearLayout>(Resource.Id.Page_Alarms_PlcParamsDetails_PlcName));
            _PlcName.SetTextStyleBody(Resource.Style.VelridexUI_StatusPage_Title);
            _PlcName.SetBody(Intent.GetStringExtra("PlcParamsDetails_PlcName"), null);
            _PlcName.ShowBorder(false);
            _PlcName.SetSeparatorColor(Resource.Color.BriteriaUI_LightBlue);

            // Each tap on the month/year area attaches a handler to the period popup menu; a menu
            // click reloads data only when the date control reports that the selected period
            // actually changed.
            this.FindViewById<LinearLayout>(Resource.Id.GeneralBodyFilter_MonthYear_LinearLayout).Click += (s, arg) =>
            {
                _PlcParamsDetails_Date._SelectPeriodPopupMenu.MenuItemClick += (s1, arg1) =>
                {
                    if (_PlcParamsDetails_Date._SelectedPeriodChanged)
                    {
                        UpdatePlcParamsDetailsFromServer();
                    }
                };
            };

            _PlcParamsDetails_Details = FindViewById<LinearLayout>(Resource.Id.Page_Alarms_PlcParamsDetails_Details);
            
            // Graph area
            _Graphic = this.FindViewById<LinearLayout>(Resource.Id.PlcParams_Detail_Graph);

            // A one-row, one-column table with zero-size separators that holds the DESCRIPTION
            // label, whose value starts empty.
            _Description = new UGen_ViewText(this.ApplicationContext);
            _Description.Init(_PlcParamsDetails_Details, true);
            _Description.SetSeparatorSize(0, 0);
            _Description.SetTableSize(1, 1);
            _Description.SetElement(0, 0, "DESCRIPTION", string.Empty);

            // Init param details
            UpdatePlcParamsDetailsFromServer();
        }

        private void PopulatePlcParamsDetailsListWithDataFromServer()
        {
            // Both calls write cell (0,0), so only the second value stays on screen.
            _Description.SetElement(0, 0, "DESCRIPTION", "param.Description");
            _Description.SetElement(0, 0, "DESCRIPTION", "PIPPO");
        }

        /// <summary>
        /// Runs when a page started from here returns. The Translation extra picks the animation:
        /// "TopToBottom" or "LeftToRight", with any other value playing none. A PreviousPage of
        /// "MainMenu" closes this page too and forwards "MainMenu", so each page on the stack
        /// unwinds in turn.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (data != null)
            {
                if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                {
                    this.OverridePendingTransition(Resource.Animation.VelridexUI_Transition_OpenPage_TopToBottom, Resource.Animation.VelridexUI_Transition_None);
                }
                else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                {
                    this.OverridePendingTransition(Resource.Animation.VelridexUI_Transition_OpenPage_LeftToRight, Resource.Animation.VelridexUI_Transition_ClosePage_LeftToRight);
                }
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                {
                    OnBack("MainMenu");
                }
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                // Back finishes the page through OnBack, and the base handler still receives the
                // key afterwards.
                OnBack(null);
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Returning true marks every touch on the activity as handled; the gesture-listener
            // methods below likewise report each gesture as consumed and do nothing else.
            return true;
        }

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

        #endregion

        #region private & protected & public methods
        private async void UpdatePlcParamsDetailsFromServer()
        {
            
        }

        /// <summary>
        /// Cuts toward zero to the given number of decimals instead of rounding: for value 3.14159
        /// and digits 2, mult is 100 and 314.159 truncates to 314, which gives 3.14; -3.149 gives
        /// -3.14.
        /// </summary>
        private float Truncate(float value, int digits)
        {
            double mult = Math.Pow(10.0, digits);
            double result = Math.Truncate(mult * value) / mult;
            return (float)result;
        }
        #endregion
    }
}
