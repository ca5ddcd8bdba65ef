/*
 * Shows an Android screen that lists every ride that has a PLC, with its connection and activity
 * state, and lets the user switch a PLC between test and run mode. OnCreate starts an async load
 * that builds PlcList from the ride repository under UILockManager, binds it through the nested
 * adapter, and then queues a thread-pool polling loop. That loop re-reads each ride's status,
 * writes changed values into the shared PlcList and posts RefreshUI back to the UI thread.
 * PlcList, RideList, ctsPolling and the pollingStopped flag are shared between the UI thread and
 * the worker. StopPollingAndWaitForCompletion must run before the activity leaves and before a
 * mode change is sent; StartPolling resumes polling afterwards.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RAP = Briteria.BusinessLogic;
using rides.protocol;
using Activity = Android.App.Activity;
using Android.Content;

namespace Briteria.UserInterface.Pages
{
	[Activity(Label = "Status",
        Icon = "@drawable/BriteriaLogo_ind",
        Theme = "@style/Theme.NoTitle")]
	class PlcTest : UActivity
    {
        //* GUI ********************************************************
        private List<Ride> RideList = new List<Ride>();
        private ListView _PlcFoundSection;
        /// <summary>
        /// Adapter created on the first RefreshUI call and reused after that.
        /// </summary>
        private PlcTestSection _PlcTestSection;
        /// <summary>
        /// Shared by the UI thread and the polling thread; holds one entry per ride whose Plc is
        /// not null.
        /// </summary>
        private List<PlcForUI> PlcList;
        /// <summary>
        /// Volatile so the UI thread's wait loop sees the worker's write; the worker sets it to
        /// true on each cancellation exit.
        /// </summary>
        volatile bool pollingStopped;
        /// <summary>
        /// Replaced with a new source on every StartPolling; its token is the state object passed
        /// to RefreshingPolling.
        /// </summary>
        CancellationTokenSource ctsPolling;
        //**************************************************************

        //**************************************************************
        protected override int TopLayoutResourceId()
        {
            // Layout id handed to the UActivity base class; OnCreate separately sets
            // TActivity_Plc_Test as the content view.
            return Resource.Layout.ULayout_Activity_Plc_Test;
        }

        //**************************************************************
        public override void OnBack(string previousPage = null)
        {
			// Stops polling first, so no worker keeps querying the repository or posting RefreshUI
			// once the activity finishes.
			StopPollingAndWaitForCompletion();
			Intent i = new Intent();
            // An explicit previousPage wins, for example "MainMenu" from OnActivityResult;
            // otherwise the PreviousPage extra this activity was started with is passed back.
            i.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
            i.PutExtra("Transition", (int)GuiHelper.Transition.Slide_UP);
            SetResult(Result.Canceled, i);
            Finish();
        }

        //**************************************************************
        protected override void OnResume()
        {
            base.OnResume();
            // Points the broadcast receiver at this instance whenever the activity returns to the
            // foreground, then refreshes the network status display.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }

        //**************************************************************
        protected override void OnDestroy()
        {
            // If polling never started, ctsPolling is null and this call does nothing.
            StopPollingAndWaitForCompletion();
            base.OnDestroy();
        }

        //**************************************************************
        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.TActivity_Plc_Test); // Create your application here
            // The PlcTestPath string-list extra is passed to Init, which is inherited from the
            // base activity.
            Init(Intent.GetStringArrayListExtra("PlcTestPath").ToList<string>());
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            
            // PlcList must exist before UpdatePlcTestFromServer, which clears it and then fills
            // it.
            PlcList = new List<PlcForUI>();

            FindViewById<LinearLayout>(Resource.Id.PlcTest_LayoutSelPeriod).Visibility = ViewStates.Gone;

            _PlcFoundSection = FindViewById<ListView>(Resource.Id.PlcTest_PlcFoundListSection);
            _PlcFoundSection.SetBackgroundResource(Resource.Color.ColorWhite);

            // Async void, so OnCreate returns before the data arrives; the list appears when
            // RefreshUI runs after the await.
            UpdatePlcTestFromServer();
        }

        //**************************************************************
        private void RefreshUI()
        {
            // The first call creates the adapter and attaches it to the ListView. Later calls hand
            // the list back to the adapter and notify it, so visible rows are rebound with the new
            // state values.
            if (_PlcTestSection == null)
            {
                _PlcTestSection = new PlcTestSection(this, PlcList);
               _PlcFoundSection.Adapter = _PlcTestSection;
            }
            else
            {
                _PlcTestSection.ChangeData(PlcList);
                _PlcTestSection.NotifyDataSetChanged();
            }
        }

        //**************************************************************
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (data != null)
            {
                // Plays the transition described in the returned intent. If the child screen
                // reports MainMenu as its target, this screen also backs out, which chains the
                // return up to the main menu.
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
                // Leaves the screen on the back key; the key event still goes on to the base
                // handler.
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

        //**************************************************************
        async void UpdatePlcTestFromServer()
        {
            // Clearing first keeps a reload from duplicating entries.
            PlcList.Clear();
            // While UILockManager reports busy, Activity_OnBusy shows the wait dialog; the await
            // resumes on the UI thread, so RefreshUI can touch views.
            await UILockManager.Execute(UpdatePlcTestFromServerTask());
            RefreshUI();

            //after updating the page, check the status of the connection and start polling
            if(PlcList.Count>0)
                StartPolling();
        }

        //**************************************************************
        void StartPolling()
        {
            // The flag is reset before the worker is queued, so a later stop waits for this new
            // worker rather than seeing a stale true.
            pollingStopped = false;
            // A fresh source is needed because a stop cancels and disposes the previous one.
            ctsPolling = new CancellationTokenSource();
            // The token is boxed as the work item's state and unboxed in RefreshingPolling.
            ThreadPool.QueueUserWorkItem(RefreshingPolling, ctsPolling.Token);
        }

        //**************************************************************
        async Task<bool> UpdatePlcTestFromServerTask()
        {
            RideList = (await RAP.RepoManager.RideRepository.GetRideList()).ToList();
            if (RideList == null)
                return false;

            // Only rides with a Plc get a row, so RideList can hold ids that have no PlcList
            // entry.
            for (int r = 0; r < RideList.Count; r++)
            {
                if (RideList[r].Plc != null)
                {
                    var plc = new PlcForUI();
                    plc.Plc.PlcId = RideList[r].RideId;
                    plc.Plc.Description = RideList[r].Name;
                    plc.ConnectionState_Value = 0;
                    plc.ActivityState_Value = 0;
                    // The initial load passes false here, while the polling loop passes true.
                    plc.ConnectionState_Value = await RAP.RepoManager.RideRepository.GetRideStatusForUI(RideList[r], false);
                    plc.ActivityState_Value = await RAP.RepoManager.RideRepository.GetRideActivityStatusForUI(RideList[r]);
                    PlcList.Add(plc);
                }
            }


            return true;
        }

        //**************************************************************
        void RefreshingPolling(Object o)
        {
            // Results are first collected as (RideId, value) pairs and only applied afterwards, so
            // all repository calls of a round finish before PlcList is changed.
            var noBlockingOperationOnBus_ActList = new List<KeyValuePair<int, int>>();
            var noBlockingOperationOnBus_ConnList = new List<KeyValuePair<int, int>>();
            // Set when any stored value changes; RefreshUI is posted only in that case.
            var AnyModificationApplied = false;

            if (RideList == null)
            {
                return;
            }

            // Runs round after round until the token is cancelled.
            while (true)
            {
                //close polling thread
                var token = (CancellationToken)o;
                // Every exit path sets pollingStopped before returning, because
                // StopPollingAndWaitForCompletion spins until it sees that flag.
                if (token.IsCancellationRequested)
                {
                    pollingStopped = true;
                    return;
                }

                noBlockingOperationOnBus_ActList.Clear();
                noBlockingOperationOnBus_ConnList.Clear();
                //get Value from PLCs status
                for (int r = 0; r < RideList.Count; r++)
                {
                    // Checks between the blocking calls let a stop request end the thread before
                    // the next repository call.
                    if (token.IsCancellationRequested)
                    {
                        pollingStopped = true;
                        return;
                    }
                    // Stays at -1 if the call throws. If a ride stored 3 and the call fails, the
                    // pair (id, -1) differs, so -1 is written to its ActivityState_Value and a
                    // refresh is posted.
                    int RideActivityStatus = -1;
                    try
                    {
                        // .Result blocks this worker thread until the task completes; a task
                        // failure surfaces as an exception that the catch below absorbs.
                        RideActivityStatus = RAP.RepoManager.RideRepository.GetRideActivityStatusForUI(RideList[r]).Result;
                    }
                    catch (Exception)
                    {

                    }
                  
                    var pair = new KeyValuePair<int, int>(RideList[r].RideId, RideActivityStatus);
                    noBlockingOperationOnBus_ActList.Add(pair);

                    if (token.IsCancellationRequested)
                    {
                        pollingStopped = true;
                        return;
                    }
                    int RideStatus = -1;
                    try
                    {
                        // Connection state is read with true here, unlike the initial load, which
                        // passes false.
                        RideStatus = RAP.RepoManager.RideRepository.GetRideStatusForUI(RideList[r], true).Result;
                    }
                    catch (Exception)
                    {

                    }
                    var pair1 = new KeyValuePair<int, int>(RideList[r].RideId, RideStatus);
                    noBlockingOperationOnBus_ConnList.Add(pair1);
                }
                //start riading for PLC status
                noBlockingOperationOnBus_ActList.ForEach(kvp =>
                {
                    // A return inside the lambda only skips this element; the check at the top of
                    // the while loop then ends the thread.
                    if (token.IsCancellationRequested)
                    {
                        pollingStopped = true;
                        return;
                    }
                    var resIdx = PlcList.FindIndex(uIplc => uIplc.Plc.PlcId == kvp.Key);
                    if (resIdx < 0)
                        return;
                    // Only a value that differs from the stored one counts as a modification.
                    if (PlcList[resIdx].ActivityState_Value != kvp.Value)
                    {
                        PlcList[resIdx].ActivityState_Value = kvp.Value;
                        AnyModificationApplied = true;
                    }
                });

                // Same pass for the connection states collected in this round.
                noBlockingOperationOnBus_ConnList.ForEach(kvp =>
                {
                    if (token.IsCancellationRequested)
                    {
                        pollingStopped = true;
                        return;
                    }
                    var resIdx = PlcList.FindIndex(UIplc => UIplc.Plc.PlcId == kvp.Key);
                    if (resIdx < 0)
                        return;
                    if (PlcList[resIdx].ConnectionState_Value != kvp.Value)
                    {
                        PlcList[resIdx].ConnectionState_Value = kvp.Value;
                        AnyModificationApplied = true;
                    }
                });

                if (AnyModificationApplied)
                {
                    // RefreshUI changes the adapter and views, so it is marshalled to the UI
                    // thread.
                    RunOnUiThread(RefreshUI);
                }
                // Reset so the next round only refreshes on its own changes.
                AnyModificationApplied = false;
            }
        }

        //**************************************************************
        public async void SetTestStatus(int plcId, bool runStatus)
        {
			// Called from the adapter's yes buttons. Polling is stopped so the worker is not
			// querying while the mode change is sent under the UI lock, then it is started again.
			StopPollingAndWaitForCompletion();
			await UILockManager.Execute(RAP.RepoManager.RideRepository.SetTestStatus(plcId, runStatus));
            StartPolling();
        }

        //**************************************************************
        public void StopPollingAndWaitForCompletion()
        {
            // Skips the stop when polling never started or its source was already cancelled.
            if(ctsPolling != null) { 
                if (!ctsPolling.IsCancellationRequested)
                {
                    // Cancel trips the worker's token checks; the loop that follows spins until
                    // the worker sets pollingStopped.
                    ctsPolling.Cancel(); // will close polling Thread
                    ctsPolling.Dispose();
					while (!pollingStopped) ;
				}
            }
        }

        //**************************************************************
        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            // Reacts only to changes of UILockManager's IsBusy property.
            if (args.PropertyName == DataBuffer.Common.GetPropertyName(() => UILockManager.Instance.IsBusy))
            {
                UILockManager uiLockManager = sender as UILockManager;

                if (uiLockManager != null && uiLockManager.IsBusy)
                {
                    // Shown while busy; any other state, or a sender that is not a UILockManager,
                    // hides it.
                    PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_retrieving);
                }
                else
                {
                    PresentationManager.HideWaitDialog();
                }

                if (uiLockManager != null)
                {
                    // After an IsBusy change, a non-empty error message from the lock manager is
                    // shown as a long toast.
                    var error = uiLockManager.ErrorMessage;
                    if (!string.IsNullOrEmpty(error))
                    {
                        Toast.MakeText(this, error, ToastLength.Long).Show();
                    }
                }
            }
        }

        //**************************************************************
        private class PlcTestSection : BaseAdapter
        {
            readonly Context _context;
            /// <summary>
            /// Replaced by ChangeData; it is the same list instance the activity and polling thread
            /// modify.
            /// </summary>
            List<PlcForUI> _plcList;

            public PlcTestSection(Context context, List<PlcForUI> plcList)
            {
                this._context = context;
                _plcList = plcList;
            }

            //**************************************************************
            public void ChangeData(List<PlcForUI> plcList)
            {
                _plcList = plcList;
            }

            //**************************************************************
            public override int Count
            {
                get { return _plcList.Count; }
            }

            //**************************************************************
            public override Java.Lang.Object GetItem(int position)
            {
                // The item is the PLC's description text.
                return _plcList[position].Plc.Description;
            }

            //**************************************************************
            public override long GetItemId(int position)
            {
                // Position doubles as the row id.
                return position;
            }

            //**************************************************************
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view;

                // Handlers are attached only when a view is inflated, not on reuse, so they read
                // the index from Tag at click time instead of capturing position.
                if (convertView == null)
                {
                    view = ((LayoutInflater)_context.GetSystemService(Activity.LayoutInflaterService)).Inflate(Resource.Layout.ULayout_Plc_List_Section, parent, false);

                    //view holder event handling
                    view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Click += (s, arg) =>
                    {
                        // A row click builds a UAlertDialog titled with the PLC description.
                        var dialog = new UAlertDialog(_context, _plcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Tag].Plc.Description, true);
                    };

                    //  Setting the "modify to Test mode button" event handling ***
                    view.FindViewById<LinearLayout>(Resource.Id.PlcList_LayoutButton1).Click += (s, arg) =>
                    {
                        // The test-mode button acts only for connection states 3, 4 or 5; in any
                        // other state the click does nothing.
                        if (_plcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Tag].ConnectionState_Value == 3 ||  //case InRun
                        _plcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Tag].ConnectionState_Value == 4 ||  //case InRun Exception
                         _plcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Tag].ConnectionState_Value == 5)
                        {
                            // Yes sends the mode change through the owning PlcTest, then
                            // GoInTestMode updates the row and model right away without waiting
                            // for the next poll.
                            Button yes = new Button(_context);
                            yes.Text = AppResources.ButtonGeneric_yes;
                            yes.Click += (s2, arg2) =>
                            {
                                ((PlcTest)_context).SetTestStatus(_plcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Tag].Plc.PlcId, true);
                                GoInTestMode(view);
                            };

                            // No gets no handler here.
                            Button no = new Button(_context);
                            no.Text = AppResources.ButtonGeneric_no;

                            // The index is read from Tag again to fill the confirmation message
                            // with this PLC's description.
                            int index = (int)view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Tag;
                            string message = string.Format(AppResources.Msg_PlcTest_want_punt_in_mode, _plcList[index].Plc.Description, AppResources.PlcTest_test_mode);
                            var dialog = new UAlertDialog(_context, Resource.Drawable.BriteriaIcon_Alert, _plcList[index].Plc.Description, message, yes, no);
                        }
                    };

                    //  Setting the "modify to Run mode button" event handling ***
                    view.FindViewById<LinearLayout>(Resource.Id.PlcList_LayoutButton2).Click += (s, arg) =>
                    {
                        // The run-mode button acts only when the connection state is 2.
                        if (_plcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Tag].ConnectionState_Value == 2) //case InTest
                        {
                            Button yes = new Button(_context);
                            yes.Text = AppResources.ButtonGeneric_yes;
                            yes.Click += (s2, arg2) =>
                            {
                                ((PlcTest)_context).SetTestStatus(_plcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Tag].Plc.PlcId, false);
                                // Marks the row as running in the model and view straight after
                                // SetTestStatus is called.
                                GoInRunMode(view);
                            };

                            Button no = new Button(_context);
                            no.Text = AppResources.ButtonGeneric_no;

                            int index = (int)view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Tag;
                            string message = string.Format(AppResources.Msg_PlcTest_want_punt_in_mode, _plcList[index].Plc.Description, AppResources.PlcTest_run_mode);
                            var dialog = new UAlertDialog(_context, Resource.Drawable.BriteriaIcon_Alert, _plcList[index].Plc.Description, message, yes, no);
                        }
                    };
                }
                else
                {
                    view = convertView;
                }

                // Re-tagged on every bind, including recycled views, so the handlers follow the
                // current position.
                view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Tag = position;
                view.FindViewById<TextView>(Resource.Id.Plc_State_Description).Text = _plcList[position].Plc.Description;
                // Clears the alarm icon; only the InRun_Error and InRun_Warn branches set it
                // again, so a recycled row does not keep it.
                view.FindViewById<ImageView>(Resource.Id.Plc_State_Icon).SetImageResource(0);

                switch ((short)_plcList[position].ConnectionState_Value)
                {
                    case (short)PlcForUI.ConnectionstatusEnum.NotConnected:
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).SetImageResource(Resource.Drawable.IconDefault_DotGray);
                        // Each non-searching branch clears the animation so a recycled view stops
                        // blinking.
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).ClearAnimation();
                        ButtonDisablePush(view);
                        break;

                    case (short)PlcForUI.ConnectionstatusEnum.Searching:
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).SetImageResource(Resource.Drawable.Process_Loading);
                        // Blinks the loading image: it fades from 0 to 1 over 250 ms after a 50 ms
                        // offset, reverses, and repeats indefinitely.
                        Animation anim = new AlphaAnimation(0.0f, 1.0f);
                        anim.Duration = 250; 
                        anim.StartOffset = 50;
                        anim.RepeatMode = RepeatMode.Reverse;
                        anim.RepeatCount = Animation.Infinite; 
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).StartAnimation(anim);
                        ButtonDisablePush(view);
                        break;

                    case (short)PlcForUI.ConnectionstatusEnum.InTest: //Test
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).SetImageResource(Resource.Drawable.IconDefault_DotBlue);
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).ClearAnimation();
                        Button1Pushed(view);
                        break;

                    case (short)PlcForUI.ConnectionstatusEnum.InRun: //Run
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).SetImageResource(Resource.Drawable.IconDefault_DotGreen);
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).ClearAnimation();
                        Button2Pushed(view);
                        break;

                    case (short)PlcForUI.ConnectionstatusEnum.InRun_Error: //Run Error
                        // Error and warning states add the alarm icon, swap the state image, and
                        // show the buttons as in run mode.
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Icon).SetImageResource(Resource.Drawable.Icon_PlcState_Alarm);
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).ClearAnimation();
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).SetImageResource(Resource.Drawable.BriteriaIcon_Alert);
                        Button2Pushed(view);
                        break;

                    case (short)PlcForUI.ConnectionstatusEnum.InRun_Warn: //Run Warn
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Icon).SetImageResource(Resource.Drawable.Icon_PlcState_Alarm);
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).ClearAnimation();
                        view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).SetImageResource(Resource.Drawable.BriteriaIcon_Warn);
                        Button2Pushed(view);
                        break;
                }


                // Labels are set on every bind.
                view.FindViewById<TextView>(Resource.Id.PlcList_LabelButton1).Text = AppResources.PlcTest_test_mode;
                view.FindViewById<TextView>(Resource.Id.PlcList_LabelButton2).Text = AppResources.PlcTest_run_mode;

                return view;
            }

            //**************************************************************
            void ButtonDisablePush(View view)
            {
                // While not connected or searching, both mode buttons and the link view are
                // hidden, so no mode change can be started.
                view.FindViewById<LinearLayout>(Resource.Id.PlcList_LayoutButton1).Visibility = ViewStates.Invisible;
                view.FindViewById<View>(Resource.Id.Plc_List_Link).Visibility = ViewStates.Invisible;
                view.FindViewById<LinearLayout>(Resource.Id.PlcList_LayoutButton2).Visibility = ViewStates.Invisible;
            }

            //**************************************************************
            void Button1Pushed(View view)
            {
                // Used for the test state: the test-mode button gets the transparent background
                // and the run-mode button the pressed one; Button2Pushed swaps them.
                var Button1 = view.FindViewById<LinearLayout>(Resource.Id.PlcList_LayoutButton1);
                var Button2 = view.FindViewById<LinearLayout>(Resource.Id.PlcList_LayoutButton2);
                Button1.SetBackgroundResource(Resource.Drawable.CustomTransperentButton_1);
                Button1.Visibility = ViewStates.Visible;
                view.FindViewById<View>(Resource.Id.Plc_List_Link).Visibility = ViewStates.Visible;
                Button2.Visibility = ViewStates.Visible;
                Button2.SetBackgroundResource(Resource.Drawable.CustomPressButton_1);
            }

            //**************************************************************
            void Button2Pushed(View view)
            {
                var Button1 = view.FindViewById<LinearLayout>(Resource.Id.PlcList_LayoutButton1);
                var Button2 = view.FindViewById<LinearLayout>(Resource.Id.PlcList_LayoutButton2);
                Button1.SetBackgroundResource(Resource.Drawable.CustomPressButton_1);
                Button1.Visibility = ViewStates.Visible;
                view.FindViewById<View>(Resource.Id.Plc_List_Link).Visibility = ViewStates.Visible;
                Button2.Visibility = ViewStates.Visible;
                Button2.SetBackgroundResource(Resource.Drawable.CustomTransperentButton_1);
            }

            //**************************************************************
            public void GoInRunMode(View view)
            {
                // Writes 3 into the model and draws the same green dot and buttons as the InRun
                // branch; the restarted polling overwrites the value if the repository reports
                // otherwise.
                _plcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Tag].ConnectionState_Value = 3;
                view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).SetImageResource(Resource.Drawable.IconDefault_DotGreen);
                view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).ClearAnimation();
                Button2Pushed(view);
            }

            //**************************************************************
            public void GoInTestMode(View view)
            {
                // Writes 2 into the model and draws the same blue dot and buttons as the InTest
                // branch.
                _plcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.Plc_List_Section).Tag].ConnectionState_Value = 2;
                view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).SetImageResource(Resource.Drawable.IconDefault_DotBlue);
                view.FindViewById<ImageView>(Resource.Id.Plc_State_Image).ClearAnimation();
                Button1Pushed(view);
            }
        }

    }
}
