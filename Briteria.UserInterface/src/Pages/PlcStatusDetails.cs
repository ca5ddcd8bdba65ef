/*
 * Shows live status for one PLC, chosen by an id from the starting intent, as a list with two
 * tabs: parameter readings and alarms. OnCreate builds the tab bar and list, then queues a
 * thread-pool loop. Once a second, the loop fetches only the selected tab's data from the ride
 * repository. When a different list instance comes back, it swaps it into the activity's list
 * fields and posts RefreshUI to the UI thread. RefreshUI creates the nested adapter on first use
 * and afterwards hands it the current list through ChangeData. OnBack and OnDestroy cancel the
 * loop's token and spin until the loop sets the volatile pollingStopped flag, which is the only
 * handshake between the two threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.BusinessLogic;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface;
using Briteria.UserInterface.Utils;
using Briteria.UserInterface.UserControls;
using Android.App;
using rides.protocol;

namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// Android activity with a title-less theme, locked to portrait in OnCreate. Each instance
    /// shows one PLC and owns the polling worker it starts.
    /// </summary>
    [Activity(Label = "Status", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class PlcStatusDetails : UActivity
    {
        #region Layout

        // TabButton
        UGen_TabButton _TabButton;
        // ListView
        ListView _PlcStatusDetails_Details;
        // Adapter
        PlcStatusDetailsSection _PlcStatusDetailsSection;
        #endregion

        #region Data
        /// <summary>
        /// Latest parameter list for the parameters tab. The polling worker replaces it as a whole
        /// rather than editing it in place.
        /// </summary>
        List<PlcParameterStatusRawForUI> _PlcParameterStatusRaw;
        /// <summary>
        /// Latest alarm list for the alarms tab, replaced as a whole by the polling worker in the
        /// same way.
        /// </summary>
        List<PlcAlarmRawForUI> _PlcAlarmRaw;
        List<ScheduledActivity> _ScheduledActivity;
        #endregion

        #region Overrides
        /// <summary>
        /// Override hook that gives the base activity the id of this page's top toolbar.
        /// </summary>
        protected override int TopLayoutResourceId()
        {
            return Resource.Id.toptoolbarPlus;
        }
        #endregion

        #region Constants
        /// <summary>
        /// Multiplier applied to ThresholdMin in GetView: with ThresholdMin 10, the cut-off becomes
        /// 11.
        /// </summary>
        const float attentionMinThreshold = 1.1f;
        /// <summary>
        /// Multiplier applied to ThresholdMax in GetView: with ThresholdMax 100, the cut-off
        /// becomes 90.
        /// </summary>
        const float attentionMaxThreshold = 0.9f;
        #endregion

        #region Behavior Methods
        /// <summary>
        /// If "Back" action, stop polling, close activity and return to the previous page
        /// </summary>
        /// <param name="previousPage"></param>
        public override void OnBack(string previousPage = null)
        {
            // Cleared first so nothing restarts polling. The stop call then blocks until the
            // worker acknowledges cancellation, before the result intent is built and the activity
            // finishes.
            IsRealTimeVisualizationMode = false;
            this.StopPollingAndWaitForCompletion();
            Intent returnIntent = new Intent();
            // A null argument forwards the PreviousPage extra this activity was started with, so
            // the back target passes through unchanged.
            returnIntent.PutExtra("PreviousPage", previousPage == null ? Intent.GetStringExtra("PreviousPage") : previousPage);
            // Lets the page below pick its closing animation, as this page does with
            // GuiHelper.ExecuteTransition in OnActivityResult.
            returnIntent.PutExtra("Transition", (int)Common.RRConstants.Transition.TopToBottom);
            // Canceled is the result code for every exit from this page, whatever the target.
            SetResult(Result.Canceled, returnIntent);
            Finish();
        }
        protected override void OnStartDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnStartDateSet(sender, e);

            // After the base class handles the chosen start date, the list is refreshed with the
            // current tab's data.
            RefreshUI();
        }
        protected override void OnEndDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnEndDateSet(sender, e);

            // Same refresh after the base class handles the chosen end date.
            RefreshUI();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Points the shared broadcast receiver at this instance on every resume, then updates
            // the network indicator.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();

        }

        protected override void OnDestroy()
        {
            // Stops the worker before base teardown. After OnBack this returns at once, because
            // the token is already cancelled.
            this.StopPollingAndWaitForCompletion();
            base.OnDestroy();
        }

        protected override void OnCreate(Bundle bundle)
        {
            (Application as UnhandledExceptionApplication).CurrentActivity = this;

            // CurrentActivity is set on the application before base.OnCreate runs.
            base.OnCreate(bundle); // Calling base class method

            SetContentView(Resource.Layout.PlcStatusDetails); // Set layout

            // Update path
            Init(Intent.GetStringArrayListExtra("PlcStatusDetailsPath").ToList());

            // Avoid showing keyboard on start activity
            Window.SetSoftInputMode(SoftInput.StateHidden);
            // Lock portrait orientation
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;


            // Id passed to every repository call in the polling loop; it is 0 when the extra is
            // missing.
            selectedPlcID = Intent.GetIntExtra("PlcStatusDetails_PlcID", 0);

            // Empty lists are created up front, so RefreshUI and the adapter never see null before
            // the first poll returns.
            _PlcParameterStatusRaw = new List<PlcParameterStatusRawForUI>();
            _PlcAlarmRaw = new List<PlcAlarmRawForUI>();
            _ScheduledActivity = new List<ScheduledActivity>();

            //Find View Elements
            _TabButton = new UGen_TabButton(this); // Set tab button control

            _TabButton.Init(FindViewById<LinearLayout>(Resource.Id.UGen_TabButton), true);
            _TabButton.SetButton1(Resource.Drawable.tabBtn_ic_status, AppResources.PlcStatusDetail_params);
            _TabButton.SetButton2(Resource.Drawable.tabBtn_ic_alarms, AppResources.PlcStatusDetail_alarms);
            _TabButton.ShowButton3 = false;
            _TabButton.MutualExclusionChecked = true;
            // The alarms button is clicked before the handlers below are attached. This selects
            // the alarms tab at start without running their RefreshUI or notification-clearing
            // code.
            _TabButton.View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2).PerformClick();
            // Each handler checks its tab's flag, so a tap only refreshes when that tab ended up
            // selected. The polling loop picks up the new tab on its next pass, within about a
            // second.
            _TabButton.View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button1).Click += (s, arg) =>
            {
                if (_TabButton.Button1IsClick)
                {
                    RefreshUI();
                }
            };

            _TabButton.View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2).Click += (s, arg) =>
            {
                if (_TabButton.Button2IsClick)
                {
                    RefreshUI();
                    // Opening the alarms tab also clears the stored alarm notification.
                    Briteria.DataBuffer.NotificationStorage.clearAlarmNotification();

                }
            };

            // Filter menu (disabled)
            FindViewById<LinearLayout>(Resource.Id.PlcStatusDetail_header).Visibility = ViewStates.Gone;

            // Set real time visualization
            IsRealTimeVisualizationMode = true;
            FindViewById<LinearLayout>(Resource.Id.PlcStatusDetails_CompletionIndex).Visibility = ViewStates.Gone;
            // Set Details List Layout
            _PlcStatusDetails_Details = FindViewById<ListView>(Resource.Id.PlcStatusDetails_Details);
            _PlcStatusDetails_Details.SetBackgroundResource(Resource.Color.color_list_background);

            // Update UI with PLC status from server
            UpdatePlcStatusDetailsFromServer();
        }
        /// <summary>
        /// Runs on the UI thread, either from handlers or through RunOnUiThread from the worker.
        /// The first call creates the adapter for the selected tab and attaches it; later calls
        /// swap its data with ChangeData and notify the ListView. If neither tab is selected on the
        /// first call, the adapter stays null and the next call tries again.
        /// </summary>
        void RefreshUI()
        {
            if (_PlcStatusDetailsSection == null)
            {
                if (_TabButton.Button1IsClick)
                {
                    _PlcStatusDetailsSection = new PlcStatusDetailsSection(this, _PlcParameterStatusRaw);
                }
                else if (_TabButton.Button2IsClick)
                {
                    _PlcStatusDetailsSection = new PlcStatusDetailsSection(this, _PlcAlarmRaw);
                }
                _PlcStatusDetails_Details.Adapter = _PlcStatusDetailsSection;
                // Returning here skips NotifyDataSetChanged, because attaching a new adapter
                // already makes the ListView load it.
                return;
            }
            if (_TabButton.Button1IsClick)
            {
                _PlcStatusDetailsSection.ChangeData(_PlcParameterStatusRaw);
            }
            else if (_TabButton.Button2IsClick)
            {
                _PlcStatusDetailsSection.ChangeData(_PlcAlarmRaw);
            }
            _PlcStatusDetailsSection.NotifyDataSetChanged();
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                // When a child page reports it is going back to the main menu, this page closes
                // too and passes the same target up. Each page in the stack then unwinds in turn.
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                {
                    OnBack("MainMenu");
                }
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Resets the lists, then starts the worker only in real-time mode, which OnCreate turns on
        /// just before calling this.
        /// </summary>
        async void UpdatePlcStatusDetailsFromServer()
        {
            _PlcParameterStatusRaw.Clear();
            _PlcAlarmRaw.Clear();
            _ScheduledActivity.Clear();

            // Real time visualization
            if (IsRealTimeVisualizationMode)
            {
                // Start
                this.StartPolling();
            }
        }

        private void StartPolling()
        {
            // Reset before queuing, so a later stop waits for this worker's acknowledgement.
            pollingStopped = false;
            // A new token source is made per start. Its token is passed to the worker as the state
            // object and cast back there.
            ctsPolling = new System.Threading.CancellationTokenSource();
            System.Threading.ThreadPool.QueueUserWorkItem(o => RefreshingPolling(o), ctsPolling.Token);
        }

        /// <summary>
        /// Background loop, one pass per second: fetch the selected tab's data, keep it if a
        /// different list came back, then post RefreshUI. shouldUpdateUI starts true, so the first
        /// pass always refreshes, even when every fetch fails.
        /// </summary>
        private async void RefreshingPolling(object o)
        {
            bool shouldUpdateUI = true;
            // Declared outside the loop, so after a failed fetch these still hold the previous
            // pass's list.
            List<PlcParameterStatusRawForUI> plcParameterStatusRaw = null;
            List<PlcAlarmRawForUI> plcAlarmRaw = null;
            while (true)
            {
                System.Threading.CancellationToken ct = (System.Threading.CancellationToken)o;
                // Cancellation is checked before each fetch and before posting to the UI, but not
                // during the sleep. A stop can therefore take up to a second plus one fetch to be
                // acknowledged.
                if (ct.IsCancellationRequested)
                {
                    this.pollingStopped = true;
                    return;
                }
                if (_TabButton.Button1IsClick)
                {
                    try
                    {
                        // .Result blocks this worker thread until the repository task ends. A
                        // failed task throws here, wrapped in AggregateException, and the catch
                        // keeps the previous list.
                        plcParameterStatusRaw = RepoManager.RideRepository.GetRidePlcParameterStatusListForUI(selectedPlcID).Result;
                    }
                    catch (Exception)
                    {
                        // No Internet Connection
                    }
                    if (plcParameterStatusRaw != null)
                    {
                        // List<T> does not override Equals, so this compares references. Any new
                        // list instance counts as a change, while a failed fetch leaves the same
                        // instance and triggers no refresh.
                        if (!plcParameterStatusRaw.Equals(_PlcParameterStatusRaw))
                        {
                            _PlcParameterStatusRaw = plcParameterStatusRaw;
                            shouldUpdateUI = true;
                        }
                    }
                }


                if (ct.IsCancellationRequested)
                {
                    this.pollingStopped = true;
                    return;
                }
                if (_TabButton.Button2IsClick)
                {
                    try
                    {
                        // Same blocking fetch for alarms, run only while the alarms tab is
                        // selected.
                        plcAlarmRaw = RepoManager.RideRepository.GetRidePlcAlarmsForUI(selectedPlcID).Result;
                    }
                    catch (Exception)
                    {
                        // No Internet Connection
                    }
                    if (plcAlarmRaw != null)
                    {
                        // Same reference comparison as for parameters, written the other way
                        // round.
                        if (!_PlcAlarmRaw.Equals(plcAlarmRaw))
                        {
                            _PlcAlarmRaw = plcAlarmRaw;
                            shouldUpdateUI = true;
                        }
                    }
                }


                if (ct.IsCancellationRequested)
                {
                    this.pollingStopped = true;
                    return;
                }
                else if (shouldUpdateUI)
                {
                    // The worker never touches views itself; RefreshUI is sent to the UI thread.
                    this.RunOnUiThread(RefreshUI);
                }
                // Reset after posting, so the next pass refreshes only if new data arrives.
                shouldUpdateUI = false;
                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Called on the UI thread from OnBack and OnDestroy. It cancels the token and spins until
        /// the worker sets pollingStopped, so it blocks until the worker's next cancellation check.
        /// Because of the IsCancellationRequested test, a second call returns at once instead of
        /// waiting again.
        /// </summary>
        public void StopPollingAndWaitForCompletion()
        {
            if (ctsPolling != null)
            {
                if (!ctsPolling.IsCancellationRequested)
                {
                    // Send a request to stop
                    ctsPolling.Cancel();
                    ctsPolling.Dispose();
                    // Wait for acknowledge
                    while (!pollingStopped) System.Threading.Thread.Yield();
                }
            }
        }
        #endregion

        #region BaseActivity Methods
        public override void Activity_OnBusy(Object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Reacts only to IsBusy changes: it shows the wait dialog while busy and hides it
            // otherwise.
            if (args.PropertyName == Briteria.DataBuffer.Common.GetPropertyName(() => UILockManager.IsBusy))
            {
                // Busy
                if (UILockManager.IsBusy)
                {
                    PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_retrieving);
                }
                else
                {
                    PresentationManager.HideWaitDialog();
                }

                // Error Message
                string errorMessage = UILockManager.ErrorMessage;
                // Any non-empty error message is shown as a toast on each IsBusy change, whether
                // the flag turned on or off.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    Toast.MakeText(this, errorMessage, ToastLength.Long).Show();
                }
            }
        }
        #endregion

        /// <summary>
        /// Written by the worker and read in the UI thread's spin loop, hence volatile.
        /// StartPolling sets it to false, and the worker sets it back to true when it exits.
        /// </summary>
        private volatile bool pollingStopped = true;
        /// <summary>
        /// Null until the first StartPolling; StopPollingAndWaitForCompletion cancels and disposes
        /// it.
        /// </summary>
        private System.Threading.CancellationTokenSource ctsPolling = null;
        int selectedPlcID;

        /// <summary>
        /// Controls whether UpdatePlcStatusDetailsFromServer starts the worker; OnBack clears it.
        /// </summary>
        private bool IsRealTimeVisualizationMode;
        #region Inner Classes
        /// <summary>
        /// PLC Status Details Adapter
        /// </summary>
        class PlcStatusDetailsSection : BaseAdapter
        {
            Context _Context;
            bool? IsDateSortingDesc;
            bool? IsPrioritySortingDesc;
            bool? IsGroupSortingDesc;

            /// <summary>
            /// After a constructor or ChangeData call, at most one of these lists is non-null, and
            /// that list decides which row type Count, GetItem and GetView produce. The parameter
            /// list is checked first.
            /// </summary>
            List<PlcParameterStatusRawForUI> _plcParameterStatusRaw;
            List<PlcAlarmRawForUI> _plcAlarmRaw;

            #region Constructor
            /// <summary>
            /// The list is held by reference, not copied, so the adapter shows the activity's list
            /// instance until ChangeData swaps it.
            /// </summary>
            public PlcStatusDetailsSection(Context context, List<PlcParameterStatusRawForUI> plcParameterStatusRaw)
            {
                this._Context = context;
                this._plcParameterStatusRaw = plcParameterStatusRaw;
                this.IsDateSortingDesc = null;
                this.IsPrioritySortingDesc = null;
                this.IsGroupSortingDesc = null;
            }
            public PlcStatusDetailsSection(Context context, List<PlcAlarmRawForUI> plcAlarmRaw)
            {
                this._Context = context;
                this._plcAlarmRaw = plcAlarmRaw;
            }
            #endregion
            /// <summary>
            /// ChangeData nulls the other list so the adapter switches row type. The caller must
            /// then call NotifyDataSetChanged, as RefreshUI does.
            /// </summary>
            public void ChangeData(List<PlcParameterStatusRawForUI> plcParameterStatusRaw)
            {
                _plcParameterStatusRaw = plcParameterStatusRaw;
                _plcAlarmRaw = null;
            }

            public void ChangeData(List<PlcAlarmRawForUI> plcAlarmRaw)
            {
                _plcParameterStatusRaw = null;
                _plcAlarmRaw = plcAlarmRaw;
            }

            #region Overrides
            public override int Count
            {
                get
                {
                    // Zero rows when neither list is set.
                    if (_plcParameterStatusRaw != null)
                    {
                        return _plcParameterStatusRaw.Count;
                    }
                    else if (_plcAlarmRaw != null)
                    {
                        return _plcAlarmRaw.Count;
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Returns the row's parameter or alarm id rather than the row entry, or null when no
            /// list is set.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                if (_plcParameterStatusRaw != null)
                {
                    return _plcParameterStatusRaw[position].PlcParameterStatusRaw.PlcParameterId;
                }
                else if (_plcAlarmRaw != null)
                {
                    return _plcAlarmRaw[position].PlcAlarmRaw.PlcAlarmId;
                }
                return null;
            }

            /// <summary>
            /// The row position also serves as the item id.
            /// </summary>
            public override long GetItemId(int position)
            {
                return position;
            }

            /// <summary>
            /// Builds one row. convertView is reused only if it holds the root view of the current
            /// tab's layout; a recycled row from the other tab is disposed and a fresh layout
            /// inflated.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view;
                if (_plcParameterStatusRaw != null)
                {
                    if (convertView?.FindViewById<RelativeLayout>(Resource.Id.TYTO_TytoView) == null)
                    {
                        if (convertView != null && convertView.FindViewById<RelativeLayout>(Resource.Id.TYTO_TytoView) == null) convertView.Dispose();
                        // Inflate the XML layout
                        LayoutInflater inflater = (LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService);
                        // attachToRoot is false so the ListView adds the row itself.
                        view = inflater.Inflate(Resource.Layout.PlcStatusDetail_Parameter, parent, false);
                    }
                    else
                    {
                        view = convertView;
                    }
                    // Each entry pairs the parameter's definition (description, unit, thresholds)
                    // with its latest reading.
                    var plcParameter = _plcParameterStatusRaw[position].PlcParameterStatusForUI;
                    var plcParameterStatusRaw = _plcParameterStatusRaw[position].PlcParameterStatusRaw;

                    // Update
                    view.FindViewById<RelativeLayout>(Resource.Id.TYTO_TytoView).Tag = position;

                    // Description
                    view.FindViewById<TextView>(Resource.Id.Machine_Description).Text = plcParameter.Description;

                    // Measure unit
                    if (string.IsNullOrEmpty(plcParameter.MeasureUnit))
                    {
                        view.FindViewById<TextView>(Resource.Id.Machine_Unit).Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        view.FindViewById<TextView>(Resource.Id.Machine_Unit).Visibility = ViewStates.Visible;
                        view.FindViewById<TextView>(Resource.Id.Machine_Unit).Text = "[" + plcParameter.MeasureUnit + "]";
                    }

                    // Value
                    if (plcParameterStatusRaw.Value != null)
                    {
                        view.FindViewById<RelativeLayout>(Resource.Id.TYTO_TytoView).Tag = position;

                        // Set Thresholds
                        view.FindViewById<TextView>(Resource.Id.Machine_MinThreshold).Text = string.Format(AppResources.CommonRange_min_parametrized, plcParameter.ThresholdMin);
                        view.FindViewById<TextView>(Resource.Id.Machine_MaxThreshold).Text = string.Format(AppResources.CommonRange_max_parametrized, plcParameter.ThresholdMax);

                        int colourId;
                        // Valore regolare
                        if (plcParameter.ThresholdMin != null && plcParameter.ThresholdMax == null)
                        {
                            view.FindViewById<LinearLayout>(Resource.Id.Machine_ThresholdsRootLayout).Visibility = ViewStates.Visible;
                            view.FindViewById<TextView>(Resource.Id.Machine_MinThreshold).Visibility = ViewStates.Visible;
                            view.FindViewById<TextView>(Resource.Id.Machine_MaxThreshold).Visibility = ViewStates.Gone;
                            // sopra soglia di attenzione
                            if (plcParameterStatusRaw.Value > attentionMinThreshold * plcParameter.ThresholdMin)
                            {
                                colourId = Resource.Style.Parameter_LargeRed;
                            }
                            // sotto
                            else if (plcParameterStatusRaw.Value < plcParameter.ThresholdMin)
                            {
                                colourId = Resource.Style.Parameter_LargeYellow;
                            }
                            // altrimenti
                            else
                            {
                                colourId = Resource.Style.Parameter_LargeWhite;
                            }
                        }
                        // Valore troppo alto
                        else if (plcParameter.ThresholdMin == null && plcParameter.ThresholdMax != null)
                        {
                            view.FindViewById<LinearLayout>(Resource.Id.Machine_ThresholdsRootLayout).Visibility = ViewStates.Visible;
                            view.FindViewById<TextView>(Resource.Id.Machine_MinThreshold).Visibility = ViewStates.Gone;
                            view.FindViewById<TextView>(Resource.Id.Machine_MaxThreshold).Visibility = ViewStates.Visible;
                            // sopra soglia di attenzione
                            if (plcParameterStatusRaw.Value < attentionMaxThreshold * plcParameter.ThresholdMax)
                            {
                                colourId = Resource.Style.Parameter_LargeRed;
                            }
                            // sotto
                            else if (plcParameterStatusRaw.Value > plcParameter.ThresholdMax)
                            {
                                colourId = Resource.Style.Parameter_LargeYellow;
                            }
                            // altrimenti
                            else
                            {
                                colourId = Resource.Style.Parameter_LargeWhite;
                            }
                        }
                        // Valore ad isteresi
                        else if (plcParameter.ThresholdMin != null && plcParameter.ThresholdMax != null)
                        {
                            view.FindViewById<LinearLayout>(Resource.Id.Machine_ThresholdsRootLayout).Visibility = ViewStates.Visible;
                            view.FindViewById<TextView>(Resource.Id.Machine_MinThreshold).Visibility = ViewStates.Visible;
                            view.FindViewById<TextView>(Resource.Id.Machine_MaxThreshold).Visibility = ViewStates.Visible;
                            // sopra soglia di attenzione
                            if (plcParameterStatusRaw.Value > attentionMinThreshold * plcParameter.ThresholdMin
                                && plcParameterStatusRaw.Value < attentionMaxThreshold * plcParameter.ThresholdMax)
                            {
                                colourId = Resource.Style.Parameter_LargeRed;
                            }
                            // sotto
                            else if (plcParameterStatusRaw.Value < plcParameter.ThresholdMin
                                || plcParameterStatusRaw.Value > plcParameter.ThresholdMax)
                            {
                                colourId = Resource.Style.Parameter_LargeYellow;
                            }
                            // altrimenti
                            else
                            {
                                colourId = Resource.Style.Parameter_LargeWhite;
                            }
                        }
                        else
                        {
                            // With no thresholds, the range row is hidden and the value is drawn
                            // gray.
                            view.FindViewById<LinearLayout>(Resource.Id.Machine_ThresholdsRootLayout).Visibility = ViewStates.Gone;
                            colourId = Resource.Style.Parameter_LargeGray;
                        }
                        view.FindViewById<TextView>(Resource.Id.Machine_CurrentValue).SetTextAppearance(_Context, colourId);

                        // Two decimal places, e.g. 12.5 shows as 12.50.
                        view.FindViewById<TextView>(Resource.Id.Machine_CurrentValue).Text = plcParameterStatusRaw.Value.Value.ToString("F2");
                    }
                    else
                    {
                        // Non-numeric readings show the string value first, then the timestamp,
                        // then the no-signal text. The threshold row is hidden because it applies
                        // only to numbers.
                        var valueTextView = view.FindViewById<TextView>(Resource.Id.Machine_CurrentValue);
                        valueTextView.Gravity = GravityFlags.CenterVertical;
                        view.FindViewById<LinearLayout>(Resource.Id.Machine_ThresholdsRootLayout).Visibility = ViewStates.Gone;
                        if (plcParameterStatusRaw.StringValue != null)
                        {
                            valueTextView.Text = plcParameterStatusRaw.StringValue;
                        }
                        else if (plcParameterStatusRaw.TimeValue != null)
                        {
                            valueTextView.Text = String.Format(AppResources.PlcStatus_date_param_format, plcParameterStatusRaw.TimeValue.Value);
                        }
                        else
                        {
                            valueTextView.Text = AppResources.PlcStatusDetail_no_signal;
                        }
                    }
                }
                else if (_plcAlarmRaw != null)
                {
                    // Same recycling rule as for parameters, keyed on the alarm row's root view.
                    if (convertView?.FindViewById<RelativeLayout>(Resource.Id.RideError_View) == null)
                    {
                        if (convertView != null && convertView.FindViewById<RelativeLayout>(Resource.Id.RideError_View) == null) convertView.Dispose();
                        // Inflate the XML layout
                        LayoutInflater inflater = (LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService);
                        view = inflater.Inflate(Resource.Layout.BadgeDetails_Rides_RideErrors_RideError, parent, false);
                    }
                    else
                    {
                        view = convertView;
                    }
                    var plcAlarm = _plcAlarmRaw[position].PlcAlarm;
                    var plcAlarmRaw = _plcAlarmRaw[position].PlcAlarmRaw;

                    // Update
                    view.FindViewById<RelativeLayout>(Resource.Id.RideError_View).Tag = position;

                    // Date
                    var culture = AppResources.Culture ?? System.Globalization.CultureInfo.InvariantCulture;
                    // Reading date formatted with the app culture, falling back to the invariant
                    // culture when none is set.
                    view.FindViewById<TextView>(Resource.Id.RideError_Date).Text = plcAlarmRaw.ReadingDate.ToString(AppResources.PlcStatus_date_alarm_format, culture);

                    // Name/Description
                    string name;
                    // The description is preferred; the alarm name is shown when the description
                    // is null or empty.
                    if (!string.IsNullOrEmpty(plcAlarm.AlarmDescription))
                    {
                        name = plcAlarm.AlarmDescription;
                    }
                    else
                    {
                        name = plcAlarm.AlarmName;
                    }
                    view.FindViewById<TextView>(Resource.Id.RideError_Code).Text = name;
                }
                else
                {
                    // Reached only when neither list is set, which Count normally avoids by
                    // reporting zero rows.
                    throw new NotImplementedException("Activity type not implemented");
                }
                return view;
            }
            #endregion
        }
        #endregion
    }
}
