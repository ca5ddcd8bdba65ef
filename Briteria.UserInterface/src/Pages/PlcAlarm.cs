/*
 * Shows the app's rides in two tabbed lists, those with a PLC and those without, and lets the user
 * start a PLC alarm activity for a ride. OnCreate builds the tabs and the list, then
 * UpdatePlcAlarmFromServer loads every ride, sorts each into _plcList or _noPlcList with an
 * initial connection state, and shows the selected list. If any ride has a PLC, a thread-pool loop
 * keeps reading activity and connection states for the rides and writes changes into the matching
 * _plcList entries, redrawing on the UI thread only when a value changed. Polling is stopped
 * through _ctsPolling and the _pollingStopped flag before leaving the page or opening a new
 * activity, and restarted when that activity returns.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using System;
using System.Collections.Generic;
using Plugin.Fingerprint;
using Briteria.UserInterface.UserControls;
using Briteria.BusinessLogic;
using Briteria.UserInterface.Utils;
using Briteria.DataBuffer;
using Briteria.UIEntities;
using Briteria.UIEntities.Entities;
using Briteria.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

namespace Briteria.UserInterface.Pages
{
    using Storage = Briteria.DataBuffer.Storage;

	/// <summary>
	/// The gesture listener callbacks below only report events as handled, and OnTouchEvent
	/// consumes touches on the activity itself.
	/// </summary>
	[Activity(Label = "Alarm", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
	class PlcAlarm : UActivity, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Rides as last fetched; the polling loop walks this list by index, and it is assigned
        /// only by the load step, which completes before polling starts.
        /// </summary>
        private List<rides.protocol.Ride> _rideList = new List<rides.protocol.Ride>();
        private UGen_TabButton _tabButton;
		private ListView _plcFoundSection;
		private PlcFoundSectionAdapter _plcFoundSectionAdapter;
        /// <summary>
        /// True shows _plcList, false shows _noPlcList; read by RefreshUI.
        /// </summary>
        private Boolean _showPlc;
        /// <summary>
        /// Set to true by the polling thread on every cancellation exit and read on the UI thread
        /// by StopPollingAndWaitForCompletion and OnActivityResult; volatile so the spinning read
        /// sees the write made on the other thread.
        /// </summary>
        private volatile bool _pollingStopped;
        /// <summary>
        /// Replaced on each StartPolling; its token is the one the running loop watches.
        /// </summary>
        private CancellationTokenSource _ctsPolling;
        /// <summary>
        /// Rides that have a PLC; these entries are the only ones the polling loop updates.
        /// </summary>
        private List<PlcForUI> _plcList;
        private List<PlcForUI> _noPlcList;

        protected override int TopLayoutResourceId() => Resource.Id.network_status_bar;

        public override void OnBack(string previousPage = null)
        {
            // Polling is stopped before finishing so the loop no longer changes the lists or posts
            // redraws.
            StopPollingAndWaitForCompletion();
            Intent intent = new Intent();
            // PreviousPage falls back to the value this page was started with, so the caller can
            // keep navigating back; OnActivityResult passes "MainMenu" here to unwind further.
            intent.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
            intent.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
            SetResult(Result.Canceled, intent);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Points the broadcast receiver at this activity each time it returns to the
            // foreground, then refreshes the network status bar.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }

        protected override void OnDestroy()
        {
            // Stops the loop before teardown so no further redraws are posted to this activity.
            StopPollingAndWaitForCompletion();
            base.OnDestroy();
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.layout_plc_alarm);
            // Passes the navigation path the caller put under PlcAlarmPath to Init.
            Init(Intent.GetStringArrayListExtra("PlcAlarmPath").ToList());
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;
            _plcList = new List<PlcForUI>();
            _noPlcList = new List<PlcForUI>();
            _showPlc = true;
            _tabButton = new UGen_TabButton(this);
            _tabButton.Init(FindViewById<LinearLayout>(Resource.Id.linearLayoutImageTitle), true);
            _tabButton.SetButton1(Resource.Drawable.plc_white, AppResources.PlcAlarm_plc);
            _tabButton.SetButton2( Resource.Drawable.no_plc_white, AppResources.PlcAlarm_no_plc);
            _tabButton.ShowButton3 = false;
            _tabButton.MutualExclusionChecked = true;
            // This simulated click happens before the Click handlers below are attached, so it
            // does not run them and _showPlc keeps its initial true.
            _tabButton.View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2).PerformClick();
            // The list is switched to the PLC rides only when Button1IsClick reports true after
            // the click.
            _tabButton.View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button1).Click += (s, arg) =>
            {
                if(_tabButton.Button1IsClick)
                {
                    _showPlc = true;
                    RefreshUI();
                }
            };
            _tabButton.View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2).Click += (s, arg) =>
            {
                if (_tabButton.Button2IsClick)
                {
                    _showPlc = false;
                    RefreshUI();
                }
            };
            _plcFoundSection = FindViewById<ListView>(Resource.Id.list_plc_found_section);
            _plcFoundSection.SetBackgroundResource(Resource.Color.color_action_bar);
            // Loading starts last, after the lists and the ListView exist, because it fills the
            // lists and then calls RefreshUI.
            UpdatePlcAlarmFromServer();
        }

        /// <summary>
        /// async void: the code after the await runs once loading ends, so the first redraw and
        /// polling see complete lists. Both lists are cleared first so a repeated load does not
        /// append duplicates. Polling is skipped when no ride has a PLC, since it only updates
        /// _plcList entries.
        /// </summary>
        private async void UpdatePlcAlarmFromServer()
        {
            _plcList.Clear();
            _noPlcList.Clear();
            // Execute is given the loading task; Activity_OnBusy shows a wait dialog while
            // UILockManager reports busy.
            await UILockManager.Execute(UpdatePlcAlarmFromServerTask());
            RefreshUI();
            if (_plcList.Count > 0)
                StartPolling();
        }

        private void StartPolling()
        {
            // Reset before queuing so a later stop waits for this run rather than treating an
            // earlier exit as done.
            _pollingStopped = false;
            _ctsPolling = new CancellationTokenSource();
            // The token is passed as the work item state and unboxed in RefreshingPolling.
            ThreadPool.QueueUserWorkItem((o)=> RefreshingPolling(o),_ctsPolling.Token);
        }

        /// <summary>
        /// Each ride goes into exactly one list: _plcList when Plc is set, otherwise _noPlcList.
        /// Each entry starts with Undefined states, then its connection state is replaced by
        /// GetRideStatusForUI with false; the activity state stays Undefined until polling sets it.
        /// Statuses are awaited one ride after another, so load time grows with the number of
        /// rides.
        /// </summary>
        private async Task<bool> UpdatePlcAlarmFromServerTask()
        {
            _rideList = (await RepoManager.RideRepository.GetRideList()).ToList();
            if (_rideList == null)
            {
                return false;
            }
            for (int i = 0; i < _rideList.Count; i++)
            {
                if (_rideList[i].Plc != null)
                {
                    PlcForUI plc = new PlcForUI
                    {
                        Plc =
                        {
                            PlcId = _rideList[i].RideId,
                            Description = _rideList[i].Name
                        },
                        HasPlc = true,
                        ConnectionState_Value = (int)Enumerations.ConnectionState.Undefined,
                        ActivityState_Value = (int)Enumerations.ActivityState.Undefined
                    };
                    plc.ConnectionState_Value = await RepoManager.RideRepository.GetRideStatusForUI(_rideList[i], false);
                    _plcList.Add(plc);
                }
                else
                {
                    PlcForUI plc = new PlcForUI
                    {
                        Plc =
                        {
                            PlcId = _rideList[i].RideId,
                            Description = _rideList[i].Name
                        },
                        HasPlc = false,
                        ConnectionState_Value = (int)Enumerations.ConnectionState.Undefined,
                        ActivityState_Value = (int)Enumerations.ActivityState.Undefined
                    };
                    plc.ConnectionState_Value = await RepoManager.RideRepository.GetRideStatusForUI(_rideList[i], false);
                    _noPlcList.Add(plc);
                }
            }
            return true;
        }

        /// <summary>
        /// Runs on a pool thread until cancelled, starting each pass right after the previous one.
        /// A pass collects (RideId, status) pairs: activity status into onlineRideStatus and
        /// GetRideStatusForUI with true into offlineRideStatus. If either call throws, collecting
        /// stops for that pass and the pairs gathered so far are still applied. Changed values are
        /// written to matching _plcList entries and RefreshUI is posted only when something
        /// changed.
        /// </summary>
        private void RefreshingPolling(Object o)
        {
            List<KeyValuePair<int, int>> offlineRideStatus = new List<KeyValuePair<int, int>>();
            List<KeyValuePair<int, int>> onlineRideStatus = new List<KeyValuePair<int, int>>();
            bool AnyModificationApplied = false;
            if (_rideList != null)
            {
                while (true)
                {
                    // Cancellation is checked at the top of each pass, before each ride and
                    // between the two status calls; every exit sets _pollingStopped so
                    // StopPollingAndWaitForCompletion can return.
                    CancellationToken token = (CancellationToken)o;
                    if (token.IsCancellationRequested)
                    {
                        _pollingStopped = true;
                        return;
                    }
                    offlineRideStatus.Clear();
                    onlineRideStatus.Clear();
                    for (int i = 0; i < _rideList.Count; i++)
                    {
                        if (token.IsCancellationRequested)
                        {
                            _pollingStopped = true;
                            return;
                        }

                        int status = -1;
                        try
                        {
                            // .Result blocks this pool thread until the status task completes; an
                            // exception ends the collection for this pass.
                            status = RepoManager.RideRepository.GetRideActivityStatusForUI(_rideList[i]).Result;
                        }
                        catch (Exception)
                        {
                            break;
                        }

                        // For example, ride 12 with activity status 3 becomes the pair (12, 3).
                        KeyValuePair<int, int> kvp = new KeyValuePair<int, int>(_rideList[i].RideId, (int)status);
                        onlineRideStatus.Add(kvp);

                        if (token.IsCancellationRequested)
                        {
                            _pollingStopped = true;
                            return;
                        }
                        try
                        {
                            status = RepoManager.RideRepository.GetRideStatusForUI(_rideList[i], true).Result;
                        }
                        catch (Exception)
                        {
                            break;
                        }
                        kvp = new KeyValuePair<int, int>(_rideList[i].RideId, (int)status);
                        offlineRideStatus.Add(kvp);
                    }

                    // A return inside these lambdas only skips the current pair; after
                    // cancellation the remaining pairs are skipped one by one and the loop exits
                    // at the check at the top of the next pass. Rides without a PLC have no
                    // _plcList entry, so FindIndex gives -1 and they are ignored.
                    onlineRideStatus.ForEach(kvp =>
                    {
                        if (token.IsCancellationRequested) { _pollingStopped = true; return; }
                        int index = _plcList.FindIndex(uIplc => uIplc.Plc.PlcId == kvp.Key);
                        if (index < 0) return;
                        // Only a differing value counts as a change, so a pass with no changes
                        // causes no redraw.
                        if (_plcList[index].ActivityState_Value != kvp.Value)
                        {
                            _plcList[index].ActivityState_Value = kvp.Value;
                            AnyModificationApplied = true;
                        }
                    });
                    offlineRideStatus.ForEach(kvp =>
                    {
                        if (token.IsCancellationRequested) { _pollingStopped = true; return; }
                        int index = _plcList.FindIndex(uIplc => uIplc.Plc.PlcId == kvp.Key);
                        if (index < 0) return;
                        // Example: if entry 12 holds ConnectionState_Value 1 and the poll returns
                        // 1, nothing happens; a returned 2 is stored and flags a redraw.
                        if (_plcList[index].ConnectionState_Value != kvp.Value)
                        {
                            _plcList[index].ConnectionState_Value = kvp.Value;
                            AnyModificationApplied = true;
                        }
                    });

                    if (AnyModificationApplied)
                    {
                        // Adapter updates must run on the UI thread, so the redraw is posted
                        // there.
                        RunOnUiThread(RefreshUI);
                    }
                    // Cleared so the next pass reports only its own changes.
                    AnyModificationApplied = false;
                }
            }
        }

        /// <summary>
        /// The adapter is created once, over whichever list _showPlc selects; later calls point it
        /// at the selected list and notify the ListView. Because the adapter holds the same list
        /// objects the polling loop updates, a redraw shows the latest states.
        /// </summary>
        private void RefreshUI()
        {
            if (_plcFoundSectionAdapter == null)
            {
                _plcFoundSectionAdapter = _showPlc ? new PlcFoundSectionAdapter(this, _plcList) : new PlcFoundSectionAdapter(this, _noPlcList);
                _plcFoundSection.Adapter = _plcFoundSectionAdapter;
            }
            else
            {
                _plcFoundSectionAdapter.ChangeData(_showPlc ? _plcList : _noPlcList);
                _plcFoundSectionAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Called when ActivityNew, started by CreateAlarm, returns. A PreviousPage of MainMenu
        /// closes this page as well, passing MainMenu on; otherwise polling, stopped before the
        /// child opened, restarts if it has stopped and there are PLC rides.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                {
                    OnBack("MainMenu");
                    return;
                }
            }
            if (_pollingStopped && _plcList.Count > 0)
                StartPolling();
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Back closes the page through OnBack, and the key event is still passed to the base
            // class.
            if (keyCode == Keycode.Back)
            {
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Reports every touch on the activity as handled.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// Cancels the token, then spins on the calling thread until the polling loop sets
        /// _pollingStopped. The check skips all of this when polling never started or its source
        /// was already cancelled.
        /// </summary>
        public void StopPollingAndWaitForCompletion()
        {
            if (_ctsPolling != null && !_ctsPolling.IsCancellationRequested)
            {
                _ctsPolling.Cancel();
                _ctsPolling.Dispose();
                while (!_pollingStopped) ;
            }
        }

        /// <summary>
        /// Reacts only to changes of UILockManager.IsBusy: shows the wait dialog while busy, hides
        /// it otherwise, and shows any error message from the lock manager as a long toast.
        /// </summary>
        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == DataBuffer.Common.GetPropertyName(() => UILockManager.IsBusy))
            {
                UILockManager data = sender as UILockManager;
                if (data != null && data.IsBusy)
                {
                    PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_retrieving, false, null);
                }
                else
                {
                    PresentationManager.HideWaitDialog();
                }
                if (data != null)
                {
                    string ErrorMessage = data.ErrorMessage;
                    if (!string.IsNullOrEmpty(ErrorMessage))
                    {
                        Toast.MakeText(this, ErrorMessage, ToastLength.Long).Show();
                    }
                }
            }
        }

        /// <summary>
        /// The gesture callbacks report events as handled and take no other action.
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
        /// Adapter over one list of PlcForUI; ChangeData swaps the list reference without copying,
        /// so the caller must call NotifyDataSetChanged afterwards.
        /// </summary>
        private class PlcFoundSectionAdapter : BaseAdapter
        {
            private Context _context;
            private List<PlcForUI> _plcList;
            public PlcFoundSectionAdapter(Context context, List<PlcForUI> plcList)
            {
                _context = context;
                _plcList = plcList;
            }

            public void ChangeData(List<PlcForUI> plcList)
            {
                _plcList = plcList;
            }
            public override int Count
            {
                get { return _plcList.Count; }
            }

            /// <summary>
            /// Returns the ride description rather than the PlcForUI entry; GetItemId is simply the
            /// position.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return _plcList[position].Plc.Description;
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            /// <summary>
            /// Inflates a row and attaches its click handlers only when no recycled view is given.
            /// The handlers read the row's Tag, which is reset to the current position on every
            /// call, so a recycled row acts on the item it now shows: a row built for position 0
            /// and reused for position 7 gets Tag 7.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view;

                if (convertView == null)
                {
                    view = ((LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.list_category_ride, parent, false);
                    // Tapping the row shows an alert with the ride description.
                    view.FindViewById<RelativeLayout>(Resource.Id.ride_row).Click += (s, arg) =>
                    {
                        new UAlertDialog(_context, _plcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.ride_row).Tag].Plc.Description, true);
                    };
                    view.FindViewById<ImageView>(Resource.Id.plc_added_image).SetImageResource(Resource.Drawable.create_plc_white);
                    // Tapping the image asks for confirmation; Yes stops polling first so the loop
                    // is idle while ActivityNew runs, then opens it for this row's ride.
                    view.FindViewById<ImageView>(Resource.Id.plc_added_image).Click += (s, arg) =>
                    {
                        Button btnOk = new Button(_context)
                        {
                            Text = AppResources.ButtonGeneric_yes
                        };
                        // The context is cast to PlcAlarm, so this handler works only when the
                        // adapter lives in that activity.
                        btnOk.Click += (s2, arg2) =>
                        {
                            ((PlcAlarm)_context).StopPollingAndWaitForCompletion();
                            CreateAlarm(view);
                        };
                        Button btnCancel = new Button(_context)
                        {
                            Text = AppResources.ButtonGeneric_no
                        };
                        int tag = (int)view.FindViewById<RelativeLayout>(Resource.Id.ride_row).Tag;
                        string msg = string.Format(AppResources.Msg_PlcAlarm_create_straordinary_activity,_plcList[tag].Plc.Description);
                        new UAlertDialog(_context, Resource.Drawable.plc_white, _plcList[tag].Plc.Description, msg, btnOk, btnCancel, false);
                    };
                }
                else
                {
                    view = convertView;
                }
                view.FindViewById<RelativeLayout>(Resource.Id.ride_row).Tag = position;
                view.FindViewById<TextView>(Resource.Id.rideName).Text = _plcList[position].Plc.Description;
                ImageView connectionState = view.FindViewById<ImageView>(Resource.Id.ridePendingImage);
                // Rides without a PLC hide the state image and drop any blinking left over from a
                // recycled row.
                if (_plcList[position].HasPlc == true)
                {
                    view.FindViewById<ImageView>(Resource.Id.ridePendingImage).Visibility = ViewStates.Visible;
                    // Each known connection state picks an image; any other value leaves the
                    // previous image and animation in place.
                    switch (_plcList[position].ConnectionState_Value)
                    {
                        case (int)Enumerations.ConnectionState.Offline:
                            connectionState.ClearAnimation();
                            connectionState.SetImageResource(Resource.Drawable.ride_pending_offline);
                            break;
                        case (int)Enumerations.ConnectionState.WaitingServer:
                            // WaitingServer blinks: alpha rises from 0 to 1 in 250 ms after a 50
                            // ms offset, then reverses, repeating until a later state clears the
                            // animation.
                            Animation anim = new AlphaAnimation(0.0f, 1.0f);
                            anim.Duration = 250; //You can manage the blinking time with this parameter
                            anim.StartOffset = 50;
                            anim.RepeatMode = Android.Views.Animations.RepeatMode.Reverse;
                            anim.RepeatCount = Animation.Infinite;
                            connectionState.StartAnimation(anim);
                            connectionState.SetImageResource(Resource.Drawable.ride_pending_online);
                            break;
                        case (int)Enumerations.ConnectionState.Online:
                            connectionState.ClearAnimation();
                            connectionState.SetImageResource(Resource.Drawable.ride_online);
                            break;
                        case (int)Enumerations.ConnectionState.NoCommunication:
                            connectionState.ClearAnimation();
                            connectionState.SetImageResource(Resource.Drawable.created_activity);
                            break;
                        case (int)Enumerations.ConnectionState.ActivityActive:
                            connectionState.ClearAnimation();
                            connectionState.SetImageResource(Resource.Drawable.create_plc_white);
                            break;
                        case (int)Enumerations.ConnectionState.ActivityNotPending:
                            connectionState.ClearAnimation();
                            connectionState.SetImageResource(Resource.Drawable.plc_white);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    view.FindViewById<ImageView>(Resource.Id.ridePendingImage).Visibility = ViewStates.Gone;
                    view.FindViewById<ImageView>(Resource.Id.ridePendingImage).ClearAnimation();
                }
                return view;
            }

            /// <summary>
            /// Resets the shared Storage selection, queues a single scheduled entry of type
            /// PLCAlarm under key 0, and starts ActivityNew for the row's ride with request code 0;
            /// its result comes back to OnActivityResult of the hosting PlcAlarm.
            /// </summary>
            public void CreateAlarm(View view)
            {
                Storage.CurrentScheduledActivity = null;
                Storage.CurrentRunningActivityAdditionalInformation = null;
                Storage.SetSelectedCategoryRide(new List<CategoryRide>());
                var listOfActivities = new List<KeyValuePair<int, int>>();
                listOfActivities.Add(new KeyValuePair<int, int>(0, (int)Enumerations.ActivityRequestType.PLCAlarm));
                Storage.ScheduledActivityList = listOfActivities;
                Intent trasfer = new Intent(_context, typeof(ActivityNew));
                List<string> pos = new List<string>();
                pos.Add(AppResources.MenuActivity_path_new_activity);
                trasfer.PutStringArrayListExtra("ActivityNewPath", pos);
                trasfer.PutExtra("PreviousPage", "PlcAlarm");
                Storage.CurrentScheduledActivity = null;
                // The ride id comes from the row Tag set in GetView.
                trasfer.PutExtra("RideId", _plcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.ride_row).Tag].Plc.PlcId);
                ((Activity)_context).StartActivityForResult(trasfer, 0);
                ((Activity)_context).OverridePendingTransition(Resource.Animation.page_in_right, Resource.Animation.page_out_left);
            }
            
        }
    }
}
