/*
 * Lists every ride that has a PLC with its activity and connection state, and lets the user switch
 * each PLC between TEST and RUN modes. OnCreate builds the header and list view, then
 * UpdatePlcTestFromServer fills PlcList from the ride repository under UILockManager. If at least
 * one entry was found, StartPolling queues RefreshingPolling on a pool thread, which re-reads both
 * states for every ride, writes changes into the shared PlcList entries and posts RefreshUI to the
 * UI thread. PlcTestSection binds PlcList to the list view, and its buttons call SetTestStatus,
 * which stops polling, sends the mode change and restarts polling. OnBack and OnDestroy cancel
 * polling and wait for the worker to end before the activity goes away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Logger;
using Briteria.BusinessLogic;
using Briteria.DataBuffer;
using Briteria.DataLogic;
using Briteria.Resources.UserControls;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.Resources.pages;
using Briteria.UserInterface.Resources.Receivers;
using rides.protocol;

using System.ComponentModel;

namespace Briteria.Resources.Pages
{
    [Activity(Label = "Status", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class PlcTest : UActivity
    {
        /// <summary>
        /// Every ride from the repository. Polling walks this list rather than PlcList, so rides
        /// without a PLC are still queried and reported under key -1.
        /// </summary>
        List<Ride> RideList = new List<Ride>();
        // UI
        ListView _PlcFoundSection;  
        /// <summary>
        /// Created on the first RefreshUI call and reused by every later call.
        /// </summary>
        private PlcTestSection _PlcTestSection;

        /// <summary>
        /// One entry per ride with a non-null Plc, in RideList order. The UI thread and the polling
        /// thread both read and write these entries, and the adapter holds a reference to this same
        /// list.
        /// </summary>
        List<PlcForUI> PlcList;
        /// <summary>
        /// Set to true by the polling thread when it sees cancellation. It is volatile so the wait
        /// loop in StopPollingAndWaitForCompletion, running on another thread, observes the write.
        /// </summary>
        volatile bool pollingStopped;
        /// <summary>
        /// Replaced on each StartPolling call. Its token is passed to the work item as the state
        /// object.
        /// </summary>
        CancellationTokenSource ctsPolling;

        #region UActivity virtual methods

        /// <summary>
        /// Gives the base class the id of this page's top-level view.
        /// </summary>
        protected override int TopLayoutResourceId()
        {
            return Resource.Id.Page_PlcTest;
        }
        /// <summary>
        /// Polling is stopped first so that no background pass is still running when Finish is
        /// called. When previousPage is null, the PreviousPage extra this activity was started with
        /// is passed back unchanged. The result is always Canceled, and the Translation extra tells
        /// the caller which transition to play.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            StopPollingAndWaitForCompletion();

            Intent intent = new Intent();
            if (previousPage != null)
            {
                intent.PutExtra("PreviousPage", previousPage);
            }
            else
            {
                intent.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            }

            intent.PutExtra("Translation", "LeftToRight");
            SetResult(Result.Canceled, intent);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Update receiver context
            Receivers.BR.updateReceiverContext(this);
            // Runs on every resume, including the first one after OnCreate, after the receiver
            // context has been switched to this activity.
            refreshNetworkStatus();
        }

        protected override void OnDestroy()
        {
            // Cancels the worker and waits for it to finish before the base class tears the
            // activity down.
            StopPollingAndWaitForCompletion();
            base.OnDestroy();
        }

        #endregion

        #region activity methods & events

        /// <summary>
        /// The order of steps matters. The content view must be set before any FindViewById call,
        /// and PlcList must exist before UpdatePlcTestFromServer clears and fills it.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            // Unhandled Exception management
            (Application as UnhandledExceptionApplication).CurrentActivity = this;
            // --------------
            // Init page
            // --------------
            base.OnCreate(bundle);

            // explore UI
            this.SetContentView(Resource.Layout._PlcTest);
            // Init is given the PlcTestPath string-list extra from the starting intent, converted
            // to a List.
            Init(Intent.GetStringArrayListExtra("PlcTestPath").ToList());

            // keep the keyboard hidden
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            // force portrait mode
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            // Starts empty. UpdatePlcTestFromServer fills it asynchronously after OnCreate
            // returns.
            PlcList = new List<PlcForUI>();

            // ----------------
            // Discovery Header
            // ----------------

            LinearLayout _Page_DiscoveryStandbyHeader = this.FindViewById<LinearLayout>(Resource.Id.Page_DiscoveryStandbyHeader);
            // With attachToRoot set to true, Inflate returns the container rather than the
            // inflated child. The title and arrow are then found by searching inside that
            // container.
            LayoutInflater DiscoveryHeader = (LayoutInflater)ApplicationContext.GetSystemService(Context.LayoutInflaterService);
            View inflatedViewHeader = DiscoveryHeader.Inflate(Resource.Layout._DiscoveryStandbyHeader, _Page_DiscoveryStandbyHeader, true);
            TextView header = inflatedViewHeader.FindViewById<TextView>(Resource.Id.Section_DiscoveryStandby_ItemDescription);
            header.SetTextAppearance(this.ApplicationContext, Resource.Style.VelridexUI_StatusPage_Title);
            header.Text = "Great Fun Park";
            ImageView arrow = inflatedViewHeader.FindViewById<ImageView>(Resource.Id.Section_DiscoveryStandby_ItemArrow);
            // The arrow is removed from layout entirely instead of being hidden, so it takes no
            // space.
            arrow.Visibility = ViewStates.Gone;

            // Init plc Found Section
            _PlcFoundSection = this.FindViewById<ListView>(Resource.Id.Page_PlcTest_List);
            // The background is set once here. Rows are supplied later by the adapter.
            _PlcFoundSection.SetBackgroundResource(Resource.Color.VelridexUI_PercentageSection_Background);
            // This is async void, so OnCreate returns before any data has arrived. The list
            // remains without an adapter until the load finishes and RefreshUI runs.
            UpdatePlcTestFromServer();
        }

        /// <summary>
        /// Must run on the UI thread, because the polling thread reaches it only through
        /// RunOnUiThread. The first call creates and attaches the adapter. Later calls re-point the
        /// adapter at PlcList and notify it, so visible rows are rebound through GetView.
        /// </summary>
        void RefreshUI()
        {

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

        /// <summary>
        /// A child page's result decides the transition animation. When the child reports
        /// PreviousPage "MainMenu", this page also closes and forwards "MainMenu", so a chain of
        /// pages unwinds back to the menu.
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
            // OnBack finishes the activity, and the base handler still runs afterwards with the
            // same key.
            if (keyCode == Keycode.Back)
            {
                OnBack(null);
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// The list is cleared, then refilled by the awaited task while UILockManager is executing
        /// it. Activity_OnBusy shows the "Retrieving" dialog while the lock manager reports busy.
        /// The adapter is built after the data is in place, and polling starts only when at least
        /// one PLC entry exists.
        /// </summary>
        private async void UpdatePlcTestFromServer()
        {
            PlcList.Clear();

            await UILockManager.Execute(UpdatePlcTestFromServerTask());
          
            RefreshUI();
            if (PlcList.Count > 0)
            {
                StartPolling();
            }
        }

        /// <summary>
        /// pollingStopped is reset before the work item is queued, so a later stop call waits for
        /// this new worker. The token is passed as the state object and cast back inside
        /// RefreshingPolling.
        /// </summary>
        private void StartPolling()
        {
            pollingStopped = false;
            ctsPolling = new CancellationTokenSource();
            ThreadPool.QueueUserWorkItem(o => RefreshingPolling(o), ctsPolling.Token);
        }

        /// <summary>
        /// Awaits the ride list, then builds one PlcForUI for each ride whose Plc is set, while
        /// rides without a Plc are skipped. Each new entry starts as Disconnected and is then
        /// overwritten by two awaited repository queries. The result is always true.
        /// </summary>
        private async Task<bool> UpdatePlcTestFromServerTask()
        {
            RideList = (await RepoManager.RideRepository.GetRideList()).ToList();

            for (int i= 0; i < RideList.Count; i++)
            {
                if (RideList != null && RideList[i].Plc != null)
                {
                    // The nested _Plc initializer has no "new", so it sets PlcId and Description
                    // on the _Plc instance that PlcForUI already holds.
                    var plc = new PlcForUI {
                        _Plc =
                        {
                            PlcId = RideList[i].Plc.PlcId,
                            Description = RideList[i].Name
                        },
                        ConnectionState_Value = (int)RideState.Disconnected,
                        ActivityState_Value = (int)RideActivityState.Disconnected
                    };

                    // This query passes false as its second argument, whereas the polling loop
                    // passes true.
                    plc.ConnectionState_Value = (int)await RepoManager.RideRepository.GetRideStatusForUI(RideList[i], false);
                    plc.ActivityState_Value = (int)await RepoManager.RideRepository.GetRideActivityStatusForUI(RideList[i]);

                    PlcList.Add(plc);
                }
            }
            return true;
        }

        /// <summary>
        /// Runs on a pool thread in an endless loop until the token passed as o is cancelled. Each
        /// pass queries, for every ride, the activity state and then the connection state, blocking
        /// on .Result. It collects the results as (PlcId, value) pairs and only afterwards applies
        /// them to PlcList. Cancellation is checked at the top of each pass and before each query.
        /// On cancellation the method sets pollingStopped and returns.
        /// </summary>
        public void RefreshingPolling(object o)
        {
            List<KeyValuePair<int, int>> _connected = new List<KeyValuePair<int, int>>();
            List<KeyValuePair<int, int>> _active = new List<KeyValuePair<int, int>>();

            bool AnyModificationApplied = false;
            if(RideList != null)
            {
                while (true)
                {
                    CancellationToken token = (CancellationToken)o;
                    if (token.IsCancellationRequested)
                    {
                        pollingStopped = true;
                        return;
                    }

                    _connected.Clear();
                    _active.Clear();

                    for (int i = 0; i < RideList.Count; i++)
                    {
                        if (token.IsCancellationRequested)
                        {
                            pollingStopped = true;
                            return;
                        }

                        // Stays -1 if the activity query throws. Exceptions from both queries are
                        // swallowed so that one failing ride does not end polling.
                        int status = -1;
                        try
                        {
                            status = RepoManager.RideRepository.GetRideActivityStatusForUI(RideList[i]).Result;
                        }
                        catch (Exception)
                        {

                        }

                        // Rides without a Plc are keyed -1. When matched later, FindIndex returns
                        // -1 for any key that has no PlcList entry, and that pair is skipped.
                        KeyValuePair<int, int> kvp = new KeyValuePair<int, int>(RideList[i].Plc != null ? RideList[i].Plc.PlcId : -1, status);
                        _active.Add(kvp);

                        if (token.IsCancellationRequested)
                        {
                            pollingStopped = true;
                            return;
                        }

                        try
                        {
                            status = RepoManager.RideRepository.GetRideStatusForUI(RideList[i], true).Result;
                        }
                        catch (Exception)
                        {
                        }

                        KeyValuePair<int, int> kvp1 = new KeyValuePair<int, int>(RideList[i].Plc != null ? RideList[i].Plc.PlcId : -1, status);
                        _connected.Add(kvp1);
                    }
                    // A pair is applied only when it matches an entry and its value differs. For
                    // example, if PLC 7 shows activity 2 and the query returned 3, the entry
                    // becomes 3 and a redraw is flagged. A return inside this lambda ends only the
                    // current callback, and the check at the top of the next pass ends the thread.
                    _active.ForEach(kvp =>
                    {
                        if (token.IsCancellationRequested)
                        {
                            pollingStopped = true;
                            return;
                        }
                        int ind = PlcList.FindIndex(UIplc => UIplc._Plc.PlcId == kvp.Key);
                        if (ind >= 0 && PlcList[ind].ActivityState_Value != kvp.Value)
                        {
                            PlcList[ind].ActivityState_Value = kvp.Value;
                            AnyModificationApplied = true;
                        }
                    });
                    _connected.ForEach(kvp =>
                    {
                        if (token.IsCancellationRequested)
                        {
                            pollingStopped = true;
                            return;
                        }
                        int ind = PlcList.FindIndex(UIplc => UIplc._Plc.PlcId == kvp.Key);
                        if (ind >= 0 && PlcList[ind].ConnectionState_Value != kvp.Value)
                        {
                            PlcList[ind].ConnectionState_Value = kvp.Value;
                            AnyModificationApplied = true;
                        }
                    });
                    // The redraw is posted to the UI thread because the adapter and its views may
                    // be touched only there. Passes with no change cause no redraw, and the flag
                    // is cleared after each pass.
                    if (AnyModificationApplied) // Update Ui with new items
                    {
                        RunOnUiThread(() => {
                            RefreshUI();
                        });
                    }
                    AnyModificationApplied = false;
                }
            }
           
        }

        /// <summary>
        /// Called from the adapter's confirmation dialogs. Polling is stopped synchronously, so
        /// status reads do not run while the mode change is sent. The caller's code after this call
        /// runs as soon as the first await yields. Polling restarts after the repository call
        /// completes.
        /// </summary>
        public async void SetTestStatus(int _PlcId, bool RunStatus)
        {
            StopPollingAndWaitForCompletion();
            await UILockManager.Execute(RepoManager.RideRepository.SetTestStatus(_PlcId, RunStatus));
            StartPolling();
        }

        /// <summary>
        /// Does nothing when polling never started or its source is already cancelled, so repeated
        /// calls, such as OnBack followed by OnDestroy, skip the block. Otherwise it cancels the
        /// source, disposes it, and blocks the calling thread until the worker reports that it has
        /// stopped.
        /// </summary>
        public void StopPollingAndWaitForCompletion()
        {
            if (ctsPolling != null && !ctsPolling.IsCancellationRequested)
            {
                ctsPolling.Cancel();
                ctsPolling.Dispose();
                while (!pollingStopped)
                {
                }
            }
        }

        /// <summary>
        /// Shows the busy dialog while the lock manager reports IsBusy and hides it otherwise. Any
        /// non-empty ErrorMessage from the lock manager is shown as a long toast.
        /// </summary>
        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            UILockManager stub = null;
            if (args.PropertyName == Common.GetPropertyName(() => stub.IsBusy))
            {
                UILockManager uilm = sender as UILockManager;
                if (uilm != null && uilm.IsBusy)
                {
                    PresentationManager.ShowMessageDialog(this, "Busy", "Retrieving ....");
                }
                else
                {
                    PresentationManager.HideMessageDialog();
                }
                if (uilm != null)
                {
                    string errorMessage = uilm.ErrorMessage;
                    if (!string.IsNullOrEmpty(errorMessage))
                    {            
                        Toast.MakeText(this, errorMessage, ToastLength.Long).Show();
                    }
                }

            }
        }
        #endregion

        #region public classes

        /// <summary>
        /// Binds PlcList to the list view. The TEST control is the layout's "NO" button and the RUN
        /// control is its "YES" button, labelled in GetView.
        /// </summary>
        private class PlcTestSection : BaseAdapter
        {
            Context _Context;
            List<PlcForUI> _PlcList;

            public PlcTestSection(Context context, List<PlcForUI> plcList)
            {
                _Context = context;
                this._PlcList = plcList;
            }

            /// <summary>
            /// Only swaps the list reference. The caller must call NotifyDataSetChanged for the
            /// rows to redraw.
            /// </summary>
            public void ChangeData(List<PlcForUI> plcList)
            {
                this._PlcList = plcList;
            }

            public override int Count
            {
                get
                {
                    return _PlcList.Count;
                }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                // Returns the PLC description as the item rather than the PlcForUI entry itself.
                return _PlcList[position]._Plc.Description;
            }

            public override long GetItemId(int position)
            {
                // The position doubles as the id, so ids are not stable when the list changes.
                return position;
            }

            /// <summary>
            /// Click handlers are attached only when a row is first inflated. They read the row
            /// index from the item's Tag at click time, and because the Tag is reset on every bind,
            /// a recycled row acts on whichever position it currently shows.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view;
                if (convertView == null)  // if it's not recycled, inflate it from xml
                {
                    view = ((LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout._DiscoveryTestItem, parent, false);
                    RelativeLayout Section_DiscoveryTest_Item = view.FindViewById<RelativeLayout>(Resource.Id.Section_DiscoveryTest_Item);
                    // Tapping the row opens a dialog titled with the PLC description.
                    Section_DiscoveryTest_Item.Click += (object s, EventArgs arg) =>
                    {
                        new UAlertDialog(_Context, _PlcList[(int)Section_DiscoveryTest_Item.Tag]._Plc.Description, true);
                    };
                    LinearLayout mSectionTest_ButtonNO = view.FindViewById<LinearLayout>(Resource.Id.Section_DiscoveryStandby_ButtonNO);
                    mSectionTest_ButtonNO.Click += (object s, EventArgs arg) =>
                    {
                        // TEST asks for confirmation only when the state is Run,
                        // RemoteTestReadytoRun or Testing, and does nothing in any other state.
                        // Confirming sends test status true and immediately redraws this row as
                        // TestReadytoRun.
                        if (_PlcList[(int)Section_DiscoveryTest_Item.Tag].ConnectionState_Value == (int)RideState.Run || _PlcList[(int)Section_DiscoveryTest_Item.Tag].ConnectionState_Value == (int)RideState.RemoteTestReadytoRun || _PlcList[(int)Section_DiscoveryTest_Item.Tag].ConnectionState_Value == (int)RideState.Testing)
                        {
                            Button ButtonOK = new Button(_Context);
                            ButtonOK.Text = "YES";
                            ButtonOK.Click += (object s2, EventArgs arg2) =>
                            {
                                ((PlcTest)_Context).SetTestStatus(_PlcList[(int)Section_DiscoveryTest_Item.Tag]._Plc.PlcId, true);
                                GoInTestMode(view);
                            };
                            Button ButtonNO = new Button(_Context);
                            ButtonNO.Text = "NO";
                            new UAlertDialog(_Context, Resource.Drawable.BriteriaLogo, _PlcList[(int)Section_DiscoveryTest_Item.Tag]._Plc.Description, "Do you want put " + _PlcList[(int)Section_DiscoveryTest_Item.Tag]._Plc.Description + " in TEST mode ?", ButtonOK, ButtonNO, false);
                        }

                    };
                    LinearLayout mSectionTest_ButtonYES = view.FindViewById<LinearLayout>(Resource.Id.Section_DiscoveryStandby_ButtonYES);
                    mSectionTest_ButtonYES.Click += (object s, EventArgs arg) =>
                    {
                        // RUN asks for confirmation only when the state is TestReadytoRun.
                        // Confirming sends test status false and immediately redraws this row as
                        // Run.
                        if (_PlcList[(int)Section_DiscoveryTest_Item.Tag].ConnectionState_Value == (int)RideState.TestReadytoRun)
                        {
                            Button ButtonOK = new Button(_Context);
                            ButtonOK.Text = "YES";
                            ButtonOK.Click += (object s2, EventArgs arg2) =>
                            {
                                ((PlcTest)_Context).SetTestStatus(_PlcList[(int)Section_DiscoveryTest_Item.Tag]._Plc.PlcId, false);
                                GoInRunMode(view);
                            };
                            Button ButtonNO = new Button(_Context);
                            ButtonNO.Text = "NO";
                            new UAlertDialog(_Context, Resource.Drawable.BriteriaLogo, _PlcList[(int)Section_DiscoveryTest_Item.Tag]._Plc.Description, "Do you want put " + _PlcList[(int)Section_DiscoveryTest_Item.Tag]._Plc.Description + " in RUN mode ?", ButtonOK, ButtonNO, false);
                        }
                    };
                }
                else
                {
                    view = convertView;
                }

                RelativeLayout Section_DiscoveryTest_Item1 = view.FindViewById<RelativeLayout>(Resource.Id.Section_DiscoveryTest_Item);
                // Rebinding updates the position stored in the Tag that the click handlers read.
                Section_DiscoveryTest_Item1.Tag = position;

                TextView desc = view.FindViewById<TextView>(Resource.Id.Section_DiscoveryStandby_Buttons_ItemDescription);
                desc.Text = _PlcList[position]._Plc.Description;

                // The icon is made visible first, then hidden again for any activity state other
                // than Connected or Busy.
                view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemIcon).Visibility = ViewStates.Visible;
                switch (_PlcList[position].ActivityState_Value)
                {
                    case (int)RideActivityState.Connected:
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemIcon).SetImageResource(Resource.Drawable.VelridexUI_StatusVelridexIcon_Connected);
                        break;
                    case (int)RideActivityState.Busy:
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemIcon).SetImageResource(Resource.Drawable.VelridexUI_StatusVelridexIcon_Available);
                        break;
                    default:
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemIcon).Visibility = ViewStates.Invisible;
                        break;
                }
                
                // Each connection state sets the warning image and the TEST/RUN button look. A
                // state not listed here leaves these views as the recycled row last had them.
                switch (_PlcList[position].ConnectionState_Value)
                {
                    case (int)RideState.Disconnected:
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).SetImageResource(Resource.Drawable.WarningBlank);
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).ClearAnimation();
                        ButtonDisablePush(view);
                        break;
                    case (int)RideState.SynchronizingTime:
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).SetImageResource(Resource.Drawable.Alarm_Clock);
                        // Makes the clock blink: a 250 ms fade-in that reverses, repeats forever,
                        // and starts after a 50 ms offset. ClearAnimation in the other cases stops
                        // it when the row is reused.
                        Animation anim = new AlphaAnimation(0.0f, 1.0f);
                        anim.Duration = 250;
                        anim.StartOffset = 50;
                        anim.RepeatMode = RepeatMode.Reverse;
                        anim.RepeatCount = Animation.Infinite;
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).StartAnimation(anim);
                        ButtonDisablePush(view);
                        break;
                    case (int)RideState.TestReadytoRun:
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).SetImageResource(Resource.Drawable.Key_Blu);
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).ClearAnimation();
                        Button1Pushed(view);
                        break;
                    case (int)RideState.Run:
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).SetImageResource(Resource.Drawable.Key_Green);
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).ClearAnimation();
                        Button2Pushed(view);
                        break;
                    case (int)RideState.RemoteTestReadytoRun:
                        // For these two states the activity icon is forced to Connected,
                        // overriding the result of the activity switch above.
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemIcon).SetImageResource(Resource.Drawable.VelridexUI_StatusVelridexIcon_Connected);
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).ClearAnimation();
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).SetImageResource(Resource.Drawable.BriteriaLogo);
                        Button2Pushed(view);
                        break;
                    case (int)RideState.Testing:
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemIcon).SetImageResource(Resource.Drawable.VelridexUI_StatusVelridexIcon_Connected);
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).ClearAnimation();
                        view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).SetImageResource(Resource.Drawable.Key_Blue);
                        Button2Pushed(view);
                        break;
                }

                TextView no = view.FindViewById<TextView>(Resource.Id.Section_DiscoveryStandby_ButtonNO_val);
                no.Text = "TEST";
                TextView yes = view.FindViewById<TextView>(Resource.Id.Section_DiscoveryStandby_ButtonYES_val);
                yes.Text = "RUN";

                return view;
            }

            /// <summary>
            /// Hides only RUN. TEST keeps its visibility and background.
            /// </summary>
            void ButtonDisablePush(View view)
            {
                LinearLayout mSectionTest_ButtonYES = view.FindViewById<LinearLayout>(Resource.Id.Section_DiscoveryStandby_ButtonYES);
                mSectionTest_ButtonYES.Visibility = ViewStates.Gone;
            }

            /// <summary>
            /// The TestReadytoRun look: TEST is drawn as selected, and RUN is shown with its normal
            /// background.
            /// </summary>
            void Button1Pushed(View view)
            {
                LinearLayout mSectionTest_ButtonNO = view.FindViewById<LinearLayout>(Resource.Id.Section_DiscoveryStandby_ButtonNO);
                LinearLayout mSectionTest_ButtonYES = view.FindViewById<LinearLayout>(Resource.Id.Section_DiscoveryStandby_ButtonYES);
                mSectionTest_ButtonNO.SetBackgroundResource(Resource.Drawable.DiscoveryTestButtonSelected);
                mSectionTest_ButtonYES.Visibility = ViewStates.Visible;
                mSectionTest_ButtonYES.SetBackgroundResource(Resource.Drawable.DiscoveryRunButton);
            }

            /// <summary>
            /// The reverse look, used for Run, RemoteTestReadytoRun and Testing: TEST has the run
            /// background and RUN is drawn as selected.
            /// </summary>
            void Button2Pushed(View view)
            {
                LinearLayout mSectionTest_ButtonNO = view.FindViewById<LinearLayout>(Resource.Id.Section_DiscoveryStandby_ButtonNO);
                LinearLayout mSectionTest_ButtonYES = view.FindViewById<LinearLayout>(Resource.Id.Section_DiscoveryStandby_ButtonYES);
                mSectionTest_ButtonNO.SetBackgroundResource(Resource.Drawable.DiscoveryRunButton);
                mSectionTest_ButtonYES.Visibility = ViewStates.Visible;
                mSectionTest_ButtonYES.SetBackgroundResource(Resource.Drawable.DiscoveryTestButtonSelected);
            }

            /// <summary>
            /// Updates the entry and row at once, before the repository confirms. The next polling
            /// pass replaces the value with whatever state the repository reports.
            /// </summary>
            public void GoInRunMode(View view)
            {
                _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.Section_DiscoveryTest_Item).Tag].ConnectionState_Value = (int)RideState.Run;
                view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).SetImageResource(Resource.Drawable.Key_Green);
                view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).ClearAnimation();
                Button2Pushed(view);
            }

            /// <summary>
            /// Mirrors GoInRunMode for test mode, setting TestReadytoRun locally until the next
            /// polling pass reports the repository's state.
            /// </summary>
            public void GoInTestMode(View view)
            {
                _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.Section_DiscoveryTest_Item).Tag].ConnectionState_Value = (int)RideState.TestReadytoRun;
                view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).SetImageResource(Resource.Drawable.Key_Blu);
                view.FindViewById<ImageView>(Resource.Id.Section_DiscoveryTest_ItemWarning).ClearAnimation();
                Button1Pushed(view);
            }
        }
        #endregion
    }
}
