/*
 * Lists every ride that has a PLC, with icons for connection state and activity. OnCreate loads
 * the list under UILockManager and binds it through the nested adapter. If at least one ride has a
 * PLC, a thread-pool worker re-queries both states about once per second. The worker writes
 * changes into the shared _plcList and posts RefreshUI to the UI thread only when a value changed.
 * Polling is cancelled through _ctsPolling on back, on destroy and when a row is tapped to open
 * PlcStatusDetails. OnActivityResult reloads the list and starts polling again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Views.Animations;
using Briteria.Common;
using Briteria.DataBuffer;
using Briteria.UIEntities.Entities;
using System.ComponentModel;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using R = Briteria.UserInterface.Resource.Layout;
using D = Briteria.UserInterface.Resource.Drawable;
using ID = Briteria.UserInterface.Resource.Id;
using System.Threading.Tasks;
using Briteria.BusinessLogic;
using rides.protocol;
using Activity = Android.App.Activity;
using rides.step.def;

namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// PLC Status Page 
    /// </summary>
    [Activity(Label = "Status", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class PlcStatus : UActivity, GestureDetector.IOnGestureListener
    {
        #region Private fields

        /// <summary>
        /// List of ride rreated from RideRepository
        /// </summary>
        private List<Ride> _rideList = new List<Ride>();

        /// <summary>
        /// List view of the PLCs found
        /// </summary>
        private ListView _plcFoundSection;

        /// <summary>
        /// Adapter of the PLCs list views
        /// </summary>
        private PlcFoundSectionAdapter _plcFoundSectionAdapter;

        /// <summary>
        /// Set to true by the worker right before it exits after seeing cancellation.
        /// </summary>
        private bool _pollingStopped;
        /// <summary>
        /// A new source is created by each StartPolling call. StopPollingAndWaitForCompletion
        /// cancels it, and the running worker holds its token.
        /// </summary>
        private CancellationTokenSource _ctsPolling;
        /// <summary>
        /// Shared between the UI thread (load, adapter) and the polling worker, which changes item
        /// states in place. Each PlcId in it holds a ride's RideId.
        /// </summary>
        private List<PlcForUI> _plcList;
        #endregion

        #region Overrides

        protected override int TopLayoutResourceId()
        {
            return ID.LayoutHeader;
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back is routed through OnBack so polling is cancelled and a result is set before
            // finishing. The base handler still runs afterwards.
            if (keyCode == Keycode.Back)
            {
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Every touch on the activity surface is reported as consumed.
            return true;
        }
        #endregion

        #region Ovverride Actions

        public override void OnBack(string previousPage = null)
        {
            // Polling is cancelled before Finish, so no RefreshUI is queued for an activity that
            // is going away.
            StopPollingAndWaitForCompletion();
            var intent = new Android.Content.Intent();
            intent.PutExtra("PreviousPage", (previousPage == null) ? Intent.GetStringExtra("PreviousPage") : previousPage);
            intent.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight); // Previous activity is inserted to left
            SetResult(Android.App.Result.Ok, intent);
            Finish();
        }

        protected override void OnResume()
        {
           
            base.OnResume();
            // Rebinds broadcasts to this activity and refreshes the network indicator each time
            // the page returns to the foreground.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }

        protected override void OnDestroy()
        {
            // Also covers destruction that does not go through OnBack. A second call does nothing
            // once the token is already cancelled.
            StopPollingAndWaitForCompletion();
            base.OnDestroy();
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;

            base.OnCreate(bundle);
            // Reuses the generic Pg_Menu layout. Its "not found" section is hidden below, and only
            // the found-list is used.
            SetContentView(R.Pg_Menu);

            // Get Intent parameters
            Init(Intent.GetStringArrayListExtra("PlcStatusPath")?.ToList());

            Window.SetSoftInputMode(SoftInput.StateHidden | SoftInput.AdjustResize);
            // FullScreen Screen and Layout style
            RequestedOrientation = ScreenOrientation.SensorPortrait; // unavailablePortrait

            // Gives the field a value before the asynchronous load replaces it.
            _plcList = new List<PlcForUI>();

            // PLCs not Found section
            FindViewById<LinearLayout>(ID.plcNotFoundLayout).Visibility = ViewStates.Gone;
            _plcFoundSection = FindViewById<ListView>(ID.plcFoundList);
            // Background is applied to the list view itself, not to its rows.
            _plcFoundSection.SetBackgroundResource(D.borders_info);

            // Update section
            UpdatePlcStatusFromServer();
        }

        void RefreshUI()
        {
            // The first call creates the adapter over the current list. Later calls hand it the
            // new list reference, because UpdatePlcStatusFromServer replaces _plcList with a new
            // instance.
            if (_plcFoundSectionAdapter == null)
            {
                _plcFoundSectionAdapter = new PlcFoundSectionAdapter(this, _plcList);
                _plcFoundSection.Adapter = _plcFoundSectionAdapter;
                return;
            }
            _plcFoundSectionAdapter.ChangeData(_plcList);
            _plcFoundSectionAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Activity result handler
        /// </summary>
        /// <param name="requestCode">request code</param>
        /// <param name="resultCode">result code</param>
        /// <param name="data">data of the intent</param>
        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Runs on every return, whatever the result. The row tap stopped polling, and this
            // reload is what restarts it when rides with a PLC exist.
            UpdatePlcStatusFromServer();

            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);

                // Unlike MenuStatus, this comparison is case-sensitive.
                if (data.GetStringExtra("PreviousPage") == nameof(MainMenu))
                {
                    OnBack(nameof(MainMenu));
                }
            }
        }

        /// <summary>
        /// The GestureDetector listener callbacks only report gestures as handled or do nothing; no
        /// gesture changes the page.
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
        #endregion

        #region Private method
        /// <summary>
        /// Update Plc status for all plc saved on the rideRepository
        /// </summary>
        async void UpdatePlcStatusFromServer()
        {
            // A fresh list is assigned before loading, so the adapter's old reference is not
            // cleared while the load fills the new one.
            _plcList = new List<PlcForUI>();
            // UILockManager.Execute wraps the load; its busy state drives the wait dialog shown by
            // Activity_OnBusy.
            await UILockManager.Execute(UpdatePlcStatusFromServerTask());
            // Continues on the UI thread after the await, so the adapter may be touched directly
            // here.
            RefreshUI();


            // With no PLC rides there is nothing to poll, so no worker is started.
            if (_plcList.Count > 0)
            {
                StartPolling();
            }
        }

        async Task<bool> UpdatePlcStatusFromServerTask()
        {
            // Rides without a PLC are skipped. For example, with three rides where the second has
            // Plc null, the list ends with two items keyed by the first and third RideId.
            _plcList.Clear();

            // Read Rides_Repository from DB
            _rideList = (await RepoManager.RideRepository.GetRideList()).ToList();

            // Check PLC status for all detected PLC
            for (int i = 0; i < _rideList.Count; i++)
            {
                if (_rideList[i].Plc != null)
                {
                    // The PLC id field is filled with RideId, not the ride's PLC id. Every later
                    // lookup, in the worker and in the row click, matches on RideId.
                    PlcForUI item = new PlcForUI()
                    {
                        Plc =
                        {
                            PlcId = _rideList[i].RideId,
                            Description = _rideList[i].Name
                        },
                        ConnectionState_Value = (int)ActionResult.Unknown,
                        ActivityState_Value = await RepoManager.RideRepository.GetRideActivityStatusForUI(_rideList[i])
                    };

                    // The initial connection state is fetched with false as the second argument,
                    // while the worker passes true.
                    item.ConnectionState_Value = await RepoManager.RideRepository.GetRideStatusForUI(_rideList[i], false);
                    _plcList.Add(item);
                }
            }
            return true;
        }

        private void StartPolling()
        {
            // Avoids starting a worker after the activity has begun finishing, for example when
            // OnActivityResult leads to OnBack.
            if (IsFinishing)
            {
                return;
            }
            _pollingStopped = false;
            _ctsPolling = new CancellationTokenSource();
            // The token is passed as the work-item state, and the worker casts it back from
            // object.
            ThreadPool.QueueUserWorkItem(RefreshingPolling, _ctsPolling.Token);
        }

        /// <summary>
        /// Polling send init/test command to load data and refresh plc status.
        /// </summary>
        /// <param name="o"></param>
        public void RefreshingPolling(object o)
        {
            var states = new List<KeyValuePair<int, int>>();
            var activities = new List<KeyValuePair<int, int>>();
            var AnyModificationApplied = false;

            // With no ride list the worker exits at once. Otherwise it loops until cancellation is
            // seen.
            if (_rideList != null)
                while (true)
                {
                    // The wait comes before each pass, so the first polled update arrives at least
                    // one second after start.
                    Thread.Sleep(1000);
                    // Stop polling when arrive request of chancellation
                    CancellationToken token = (CancellationToken)o;
                    // Cancellation is checked between each blocking step, since the .Result calls
                    // below cannot be interrupted. A stop is noticed after the current repository
                    // call at most.
                    if (token.IsCancellationRequested)
                    {
                        _pollingStopped = true;
                        return;
                    }

                    // Create list of Hash( < ride.RideId, status > )
                    states.Clear();
                    activities.Clear();
                    // Queries every ride, including those without a PLC. Their results are dropped
                    // later because FindIndex finds no item with that RideId.
                    for (int i = 0; i < _rideList.Count; i++)
                    {
                        if (token.IsCancellationRequested)
                        {
                            _pollingStopped = true;
                            return;
                        }

                        // Recupero status dell'attivita
                        var activity = RepoManager.RideRepository.GetRideActivityStatusForUI(_rideList[i]).Result;

                        if (token.IsCancellationRequested)
                        {
                            _pollingStopped = true;
                            return;
                        }

                        var activityStatus = new KeyValuePair<int, int>(_rideList[i].RideId, activity);
                        activities.Add(activityStatus);

                        if (token.IsCancellationRequested)
                        {
                            _pollingStopped = true;
                            return;
                        }

                        // Recupero status
                        var status = RepoManager.RideRepository.GetRideStatusForUI(_rideList[i], true).Result;

                        var connectionState = new KeyValuePair<int, int>(_rideList[i].RideId, status);
                        states.Add(connectionState);
                    }

                    if (token.IsCancellationRequested)
                    {
                        _pollingStopped = true;
                        return;
                    }
                    // Update _plcList. Select item by Id, accordin to _plcList (CurrentRideList) and setup connection state
                    activities.ForEach(kvp =>
                    {
                        if (token.IsCancellationRequested)
                        {
                            _pollingStopped = true;
                            return;
                        }

                        int index = _plcList.FindIndex(uIplc => uIplc.Plc.PlcId == kvp.Key);
                        if (index < 0)
                        {
                            return;
                        }

                        // Only real changes set the flag. For example, activity 2 read again as 2
                        // leaves it false, so no redraw is posted.
                        if (_plcList[index].ActivityState_Value != kvp.Value)
                        {
                            _plcList[index].ActivityState_Value = kvp.Value;
                            AnyModificationApplied = true;
                        }
                    });

                    if (token.IsCancellationRequested)
                    {
                        _pollingStopped = true;
                        return;
                    }

                    // Update _plcList. Select item by Id, accordin to _plcList (CurrentRideList) and setup connection state
                    states.ForEach(kvp =>
                    {
                        if (token.IsCancellationRequested)
                        {
                            _pollingStopped = true;
                            return;
                        }

                        int index = _plcList.FindIndex(uIplc => uIplc.Plc.PlcId == kvp.Key);
                        if (index < 0)
                        {
                            return;
                        }

                        if (_plcList[index].ConnectionState_Value != kvp.Value)
                        {
                            _plcList[index].ConnectionState_Value = kvp.Value;
                            AnyModificationApplied = true;
                        }
                    });

                    // Redraws are posted only after a pass that changed a value, so a steady state
                    // causes no UI work.
                    if (AnyModificationApplied)
                    {
                        RunOnUiThread(RefreshUI);
                    }

                    // Reset so each pass decides independently whether to post a redraw.
                    AnyModificationApplied = false;
                }
        }

        public void StopPollingAndWaitForCompletion()
        {
            // Skips a source that was never created or is already cancelled, so repeated calls
            // from OnBack, OnDestroy and the row click are harmless. The method does not block on
            // the worker.
            if (_ctsPolling != null && !_ctsPolling.IsCancellationRequested)
            {
                _ctsPolling.Cancel();
                _ctsPolling.Dispose();
            }
        }



        /// <summary>
        /// Handle busy status of activity
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            // Handles only IsBusy changes: busy shows the wait dialog, anything else hides it.
            if (args.PropertyName == DataBuffer.Common.GetPropertyName(() => UILockManager.IsBusy))
            {
                var activity = sender as UILockManager;
                if (activity != null && activity.IsBusy)
                {
                    // Activity is busy, show busy message
                    PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_retrieving);
                }
                else
                {
                    // There is not a task
                    PresentationManager.HideWaitDialog();
                }
            }

            // Runs for every property change from a UILockManager, and shows a short toast
            // whenever it holds a non-empty error message.
            if (sender is UILockManager)
            {
                // NOTE: Manage display of error messages here
                var result = ((UILockManager)sender).ErrorMessage;

                if (!string.IsNullOrEmpty(result))
                {
                    Toast.MakeText(this, result, ToastLength.Short).Show();
                }
            }
        }
        #endregion

        #region Classes
        /// <summary>
        /// Plc found section adpater
        /// </summary>
        private class PlcFoundSectionAdapter : BaseAdapter
        {
            /// <summary>
            /// The context is the owning PlcStatus; the row click handler casts it back to reach
            /// polling and the ride list.
            /// </summary>
            private Context _context;
            private List<PlcForUI> _plcList;

            public PlcFoundSectionAdapter(Context context, List<PlcForUI> plcList)
            {
                this._context = context;
                this._plcList = plcList;
            }

            public void ChangeData(List<PlcForUI> plcList)
            {
                // Only swaps the reference; the caller must call NotifyDataSetChanged afterwards.
                this._plcList = plcList;
            }

            public override int Count => _plcList.Count;

            public override Java.Lang.Object GetItem(int position)
            {
                // The returned item is the PLC description string, and the item id is just the
                // position.
                return _plcList[position].Plc.Description;
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View v = null;

                // The click handler is attached only when a row is inflated. Recycled rows keep
                // it, so no duplicate handlers build up.
                if (convertView == null)
                {
                    // Inflate layout for each item in the list
                    v = ((LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService)).Inflate(R.Li_StatusGrid, parent, false);

                    v.FindViewById<RelativeLayout>(ID.grid_background).Click += delegate (object sender, EventArgs arg)
                    {
                        var ctx = ((PlcStatus)_context);
                        // Polling stops before navigating away. PlcStatus restarts it through
                        // OnActivityResult on return.
                        ctx.StopPollingAndWaitForCompletion();

                        var bkg = (RelativeLayout)sender;

                        // The row position is read from the tag at click time, not captured at
                        // inflation. A recycled row therefore opens the ride it currently shows.
                        var index = (int)bkg.Tag;

                        var currentPLC = _plcList[index];

                        // Show activity to connect to selected Plc
                        var intent = new Android.Content.Intent(_context, typeof(PlcStatusDetails));
                        var stringList = new List<string> { AppResources.MenuStatus_path_plc_status, currentPLC.Plc.Description };
                        intent.PutStringArrayListExtra("PlcStatusDetailsPath", stringList);
                        intent.PutExtra("PreviousPage", nameof(MenuStatus));
                        intent.PutExtra("PlcStatusDetails_PlcName", currentPLC.Plc.Description);
                        // Looks up the ride whose RideId equals the item's PLC id field, then
                        // sends that ride's own Plc.PlcId to the details page.
                        intent.PutExtra("PlcStatusDetails_PlcID", ctx._rideList.First(r => r.RideId == currentPLC.Plc.PlcId).Plc.PlcId); // the list keys rides by RideId
                        ((Activity)_context).StartActivityForResult(intent, 0);
                        ((Activity)_context).OverridePendingTransition(Resource.Animation.nav_default_enter_anim, Resource.Animation.activity_close_exit);
                    };
                }
                else
                {
                    v = convertView;
                }
                // Re-tagged on every bind because recycled views carry the position of their
                // previous row.
                v.FindViewById<RelativeLayout>(ID.grid_background).Tag = position;

                v.FindViewById<TextView>(ID.rideName).Text = _plcList[position].Plc.Description;

                // A state with no matching case keeps whatever image and animation a recycled view
                // already had.
                switch (_plcList[position].ConnectionState_Value)
                {
                    case (int)ActionResult.Lost:
                        v.FindViewById<ImageView>(ID.blink).ClearAnimation();
                        v.FindViewById<ImageView>(ID.blink).SetImageResource(D.status_unknown);
                        break;

                    case (int)ActionResult.Ok:
                        // Only the Ok state blinks: alpha runs from 0 to 1 in 250 ms after a 50 ms
                        // offset, reversing forever. All other cases clear the animation first.
                        Animation anim = new AlphaAnimation(0.0f, 1.0f);
                        anim.Duration = 250; //You can manage the blinking time with this parameter
                        anim.StartOffset = 50;
                        anim.RepeatMode = RepeatMode.Reverse;
                        anim.RepeatCount = Animation.Infinite;
                        v.FindViewById<ImageView>(ID.blink).StartAnimation(anim);
                        v.FindViewById<ImageView>(ID.blink).SetImageResource(D.status_idle);
                        break;

                    case (int)ActionResult.Err:
                        v.FindViewById<ImageView>(ID.blink).ClearAnimation();
                        v.FindViewById<ImageView>(ID.blink).SetImageResource(D.status_error);
                        break;

                    case (int)ActionResult.Unknown:
                        v.FindViewById<ImageView>(ID.blink).ClearAnimation();
                        v.FindViewById<ImageView>(ID.blink).SetImageResource(D.status_ride_status_unknown);
                        break;

                    case (int)ActionResult.IncorrectTime:
                        v.FindViewById<ImageView>(ID.blink).ClearAnimation();
                        v.FindViewById<ImageView>(ID.blink).SetImageResource(D.ic_red_stop_icon);
                        break;

                    case (int)ActionResult.IncorrectTimeMarquee:
                        v.FindViewById<ImageView>(ID.blink).ClearAnimation();
                        v.FindViewById<ImageView>(ID.blink).SetImageResource(D.ic_green_stop_icon);
                        break;
                }

                return v;
            }
        } 
        #endregion
    }
}
