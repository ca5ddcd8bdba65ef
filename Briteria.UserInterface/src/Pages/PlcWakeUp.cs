/*
 * Shows every ride from RideRepository as a row with a connection state and an activity state, on
 * two tabs: rides that have a PLC and rides that do not. OnCreate binds the tab bar and list, then
 * fetches the rides and sorts them into PlcList or NoPlcList before the nested adapter is bound.
 * If any ride has a PLC, a thread-pool loop keeps re-reading each ride's status, writes changes
 * into PlcList and asks the UI thread to redraw. Row dialogs call back into the activity, which
 * cancels polling and waits for the loop to report it stopped. It then sends the request and
 * restarts polling; the ShowPLC flag picks both the visible list and what a confirmed dialog does.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using System.Threading.Tasks;
using Android.Widget;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Telephony;
using Android.OS;
using Briteria.UserInterface.Utils;
using Briteria.BusinessLogic;
using Briteria.UIEntities.Entities;
using Briteria.DataBuffer;
using Briteria.UserInterface.UserControls;
using rides.protocol;
using static Briteria.BusinessLogic.RepoManager;

namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// Registers the page with its label, icon and a theme without a title bar; the portrait lock
    /// and hidden keyboard are applied in OnCreate.
    /// </summary>
    [Activity(Label = "Status", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class PlcWakeUp : UActivity
    {
        #region Variables

        /// <summary>
        /// Tab bar: Button1 selects the list of rides with a PLC, Button2 the list of rides without
        /// one; the third button is hidden.
        /// </summary>
        private UGen_TabButton _TabButton;

        /// <summary>
        /// True while the PLC tab is selected. RefreshUI copies it into the adapter, where it
        /// chooses between a server request and a purely local state change when a dialog is
        /// confirmed.
        /// </summary>
        private Boolean ShowPLC;

        /// <summary>
        /// ListView taken from the generic layout; its Adapter is assigned once, on the first
        /// RefreshUI call.
        /// </summary>
        private ListView _PlcFoundSection;
        /// <summary>
        /// Created lazily by RefreshUI and afterwards reused through ChangeData, so the ListView
        /// keeps a single adapter instance.
        /// </summary>
        private PlcWakeUpSection _PlcWakeUpSection;

        /// <summary>
        /// Rides from the last fetch. The polling thread iterates it, and
        /// UpdatePlcWakeUpFromServerTask replaces the whole reference instead of editing it.
        /// </summary>
        private List<Ride> RideList = new List<Ride>();

        /// <summary>
        /// One entry per ride that has a Plc, keyed by Plc.PlcId. It is written both by the polling
        /// thread and by the adapter's GoIn methods, and the adapter holds this same instance
        /// rather than a copy.
        /// </summary>
        List<PlcForUI> PlcList;
        /// <summary>
        /// One entry per ride without a Plc, with the RideId stored in Plc.PlcId. The polling loop
        /// only looks up PlcList, so entries here change only through the adapter.
        /// </summary>
        List<PlcForUI> NoPlcList;

        /// <summary>
        /// Set to true by the polling thread whenever it sees cancellation. Declared volatile so
        /// the spin loop in StopPollingAndWaitForCompletion reads the thread's write rather than a
        /// cached value. StartPolling resets it to false.
        /// </summary>
        private volatile bool pollingStopped = false;
        /// <summary>
        /// One source per polling run. StartPolling creates it and StopPollingAndWaitForCompletion
        /// cancels and disposes it; null until polling first starts.
        /// </summary>
        private CancellationTokenSource ctsPolling;
        #endregion Variables


        #region .Ctor

        /// <summary>
        /// Gives the base class the id of the top layout inside GenericActivityWithListView.
        /// </summary>
        protected override int TopLayoutResourceId()
        {
            return Resource.Id.GenericActivityWithListView_TopLayout__XMLTAG;
        }

        /// <summary>
        /// Polling is stopped before anything else, so the loop no longer touches the lists once
        /// the page finishes. Any pending service-info request is cancelled too.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            StopPollingAndWaitForCompletion();
            ServiceInfoFromServerRepository.CancelRequest();

            var intent = new Intent();
            // Forwards the explicit previousPage if one was given, otherwise the value this
            // activity was started with. For example, OnActivityResult passes "MainMenu" so that
            // value reaches the caller.
            intent.PutExtra("PreviousPage", previousPage == null ? Intent.GetStringExtra("PreviousPage") : previousPage);

            // Definisce la direzione dell'animazione dell'attivita' precedente
            intent.PutExtra("Transition", (int)GuiHelper.TransitionTypeFlag.FromLeftToRight_Hide);

            // Always reports Canceled; the caller gets its information only from the extras.
            SetResult(Android.App.Result.Canceled, intent);
            Finish();
        }

        /// <summary>
        /// Runs on every return to the foreground, not only after OnCreate.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // Points the broadcast helper at this activity before the network status is redrawn.
            AppServices.Broadcast.UpdateReceiverContext(this);
            this.RefreshNetworkStatus();
        }

        /// <summary>
        /// Stops polling before base teardown. If OnBack has already stopped it, the call returns
        /// at once because the source already reports cancellation.
        /// </summary>
        protected override void OnDestroy()
        {
            StopPollingAndWaitForCompletion();
            base.OnDestroy();
        }
        #endregion .Ctor
        #region Activity Methods

        /// <summary>
        /// Sets up the view, then starts the asynchronous fetch. OnCreate returns before the rides
        /// arrive, so the list stays empty until UpdatePlcWakeUpFromServer calls RefreshUI.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            // *** BEGIN -  WORKAROUND I385 WORKAROUND ***
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;
            // *** END -  WORKAROUND I385 ***

            // ***** BEGIN Inizialization Block ***** 

            // Chiama il metodo OnCreate sulla base class,
            base.OnCreate(bundle);
            // Imposta il layout corrente
            SetContentView(Resource.Layout.GenericActivityWithListView);

            //Inizializza gli elementi di base (Header,Top menu, footers,default event handlers)
            Init(Intent.GetStringArrayListExtra("PlcWakeUpPath").ToList());

            // Tiene sempre nascosta la keyboard
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            // vincola l'orientamento dell'App in Portrait mode
            RequestedOrientation = ScreenOrientation.Portrait;
            // ****** END Inizialization Block ***** 

            // ****** BEGIN BeginCreate ***** 
            PlcList = new List<PlcForUI>();
            // Both lists exist before the fetch starts, because UpdatePlcWakeUpFromServer clears
            // them and the adapter will hold these exact instances.
            NoPlcList = new List<PlcForUI>();

            // Starts on the PLC list; only the Button1/Button2 click handlers change it
            // afterwards.
            ShowPLC = true;

            // Builds the tab bar inside the button container, giving Button1 the connected icon
            // and PLC label and Button2 the disconnected icon and no-PLC label.
            _TabButton = new UGen_TabButton(this);
            _TabButton.Init(FindViewById<LinearLayout>(Resource.Id.GenericActivityWithListView_Buttons__XMLTAG), true);
            _TabButton.SetButton1(Resource.Drawable.Connection_connected_48x48x32, AppResources.PlcAlarm_plc);
            _TabButton.SetButton2(Resource.Drawable.Connection_disconnected_48x48x32, AppResources.PlcAlarm_no_plc);
            _TabButton.ShowButton3 = false;

            // Makes the two buttons exclusive, so selecting one deselects the other.
            _TabButton.MutualExclusionChecked = true;

            // The handlers are attached only on the following lines, so this click runs just the
            // ones already attached. ShowPLC therefore keeps the true set above.
            _TabButton.View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2).PerformClick();
            // Each handler acts only when its own button ends up selected. It then flips ShowPLC
            // and calls RefreshUI, which swaps the adapter's list.
            _TabButton.View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button1).Click += (s, arg) => { if (_TabButton.Button1IsClick) { ShowPLC = true; RefreshUI(); } };
            _TabButton.View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2).Click += (s, arg) => { if (_TabButton.Button2IsClick) { ShowPLC = false; RefreshUI(); } };


            // Inflates the cover sub-header into the same button container (attachToRoot true), so
            // it appears below the tab bar.
            var inflater = (LayoutInflater)this.ApplicationContext.GetSystemService(Context.LayoutInflaterService);
            // Inizializza la view per l'inserimento dei parametri di filtro per la creazione della cover
            View view = inflater.Inflate(Resource.Layout.SubHeader_Cover, FindViewById<LinearLayout>(Resource.Id.GenericActivityWithListView_Buttons__XMLTAG), true);
            // Only the sub-header's frame is used here; its operations icon and description are
            // removed from the layout.
            view.FindViewById<ImageView>(Resource.Id.SubHeader_Cover_Operations__XMLTAG).Visibility = ViewStates.Gone;
            view.FindViewById<TextView>(Resource.Id.SubHeader_Cover_Description__XMLTAG).Visibility = ViewStates.Gone;


            // The list that shows the rides; its background colour shows between the rows.
            _PlcFoundSection = FindViewById<ListView>(Resource.Id.GenericActivityWithListView_List__XMLTAG);
            _PlcFoundSection.SetBackgroundResource(Resource.Color.cf_horizontal_rule);

            //Update PLC Wake Up  before onResume            
            UpdatePlcWakeUpFromServer();
        }
        /// <summary>
        /// Must run on the UI thread: the polling thread reaches it only through RunOnUiThread. The
        /// adapter stores a reference to PlcList or NoPlcList, so changes the polling loop made in
        /// place show up after the notify.
        /// </summary>
        private void RefreshUI()
        {
            // First call, made when the fetch completes: builds the adapter with the list chosen
            // by ShowPLC and binds it to the ListView.
            if (_PlcWakeUpSection == null)
            {
                if (ShowPLC)
                    _PlcWakeUpSection = new PlcWakeUpSection(this, PlcList, ShowPLC);
                else
                    _PlcWakeUpSection = new PlcWakeUpSection(this, NoPlcList, ShowPLC);

                // From here on the ListView owns this adapter; later calls reach it through the
                // else branch.
                _PlcFoundSection.Adapter = _PlcWakeUpSection;
            }
            else
            {
                // Tab switches and polling updates reuse the adapter: ChangeData swaps the list
                // and flag, and the notify redraws the visible rows.
                if (ShowPLC)
                    _PlcWakeUpSection.ChangeData(PlcList, ShowPLC);
                else
                    _PlcWakeUpSection.ChangeData(NoPlcList, ShowPLC);

                // ChangeData does not notify by itself, so this call is what makes the ListView
                // rebind its rows.
                _PlcWakeUpSection.NotifyDataSetChanged();
            }
        }
        /// <summary>
        /// Handles the result of a child page started from here, applying the transition it asks
        /// for.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (data != null)
            {
                // Without returned data no transition is run and nothing is forwarded.
                GuiHelper.ExecuteTransition(this, data);

                // Conservation of the feature of promagation of the already present comma 
                // sContinued because some activity calls the OnBack but the feature is not yet fully implemented
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                    this.OnBack("MainMenu");
            }
        }

        #endregion Activity Methods

        /// <summary>
        /// Back runs OnBack, which stops polling, sets the result and finishes the page.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBack();
            }
            // The key event is still passed to the base implementation after OnBack.
            return base.OnKeyDown(keyCode, e);
        }
        /// <summary>
        /// async void: OnCreate starts it without waiting. Both lists are emptied, filled while
        /// UILockManager shows the busy dialog, bound, and polling starts only if at least one ride
        /// has a PLC. Example: 3 rides, one with a PLC, give PlcList 1 entry, NoPlcList 2, and
        /// polling starts; 0 PLC rides give no polling.
        /// </summary>
        private async void UpdatePlcWakeUpFromServer()
        {
            // Clearing keeps the list instances the adapter may already hold.
            PlcList.Clear();
            NoPlcList.Clear();

            // Wrapping the task in UILockManager makes Activity_OnBusy show the wait dialog until
            // the fetch ends.
            await UILockManager.Execute(UpdatePlcWakeUpFromServerTask());
           
            // The first call after creation, so this is where the adapter is built and bound.
            RefreshUI();

            // Polling reads only PlcList, so it starts only when there is at least one PLC ride.
            if (PlcList.Count > 0)
            {
                StartPolling();
            }
        }
        /// <summary>
        /// The flag is reset before the new run so the next stop waits for this run's thread. The
        /// token is passed as the work-item state, and RefreshingPolling casts it back.
        /// </summary>
        private void StartPolling()
        {
            // Must come before the thread starts: otherwise a true left over from the previous run
            // would let the next stop return at once.
            pollingStopped = false;
            ctsPolling = new CancellationTokenSource();

            // The loop runs on a thread-pool thread because it blocks on each repository call.
            ThreadPool.QueueUserWorkItem(o => RefreshingPolling(o), ctsPolling.Token);
        }

        /// <summary>
        /// Walks the fresh ride list in order and awaits each status call in turn, so N rides take
        /// N sequential requests. Each ride goes to PlcList or NoPlcList depending on whether it
        /// has a Plc. Returns true whenever it completes.
        /// </summary>
        async Task<bool> UpdatePlcWakeUpFromServerTask()
        {
            //Richiede il ws la lista che forma il menu della WakeupPlc....
            RideList = (await RideRepository.GetRideList()).ToList();

            // Each PlcForUI is built and filled before it is added, so the lists only ever hold
            // fully initialised entries.
            for (var i = 0; i < RideList.Count; i++)
            {
                // Rides with a Plc are keyed by that PlcId, the same key the polling loop uses to
                // find them in PlcList.
                if (RideList[i].Plc != null)
                {
                    PlcForUI plc = new PlcForUI();
                    plc.Plc.PlcId = RideList[i].Plc.PlcId;
                    plc.Plc.Description = RideList[i].Name;
                    // Off and Unknown are defaults. The connection state is replaced right after
                    // by the repository value, while the activity state stays Unknown until a
                    // polling pass supplies one.
                    plc.ConnectionState_Value = (int)ConnectionStates_Enum.Off;
                    plc.ActivityState_Value = (int)ActivityStates_Enum.Unknown;

                    // Passes false where the polling loop passes true to the same call.
                    plc.ConnectionState_Value = await RideRepository.GetRideStatusForUI(RideList[i], false);

                    PlcList.Add(plc);
                }
                else
                {
                    // Rides without a Plc keep ActivityState Unknown, since polling never updates
                    // NoPlcList, so their engine image stays hidden.
                    PlcForUI plc = new PlcForUI();
                    plc.Plc.PlcId = RideList[i].RideId;                                 // Non ci sono plcs associate, creo un plc fittizzio che mi identifichi la ride
                    plc.Plc.Description = RideList[i].Name;
                    plc.ConnectionState_Value = (int)ConnectionStates_Enum.Off;
                    plc.ActivityState_Value = (int)ActivityStates_Enum.Unknown;

                    plc.ConnectionState_Value = await RideRepository.GetRideStatusForUI(RideList[i], false);

                    NoPlcList.Add(plc);
                }
            }

            // Results are delivered through the two lists; the bool is only the awaited value.
            return true;
        }

        /// <summary>
        /// Thread-pool loop with no delay between passes; the blocking repository calls set its
        /// pace. Each pass asks every ride for its activity status and then its connection status,
        /// and writes changed values into PlcList. A UI refresh is posted only when something
        /// changed. It exits, setting pollingStopped, when the token is cancelled.
        /// </summary>
        public void RefreshingPolling(object o)
        {
            // Per-pass buffers of (PlcId, value) pairs; all values are collected first and applied
            // to PlcList afterwards.
            List<KeyValuePair<int, int>> runModelPlcUpdate = new List<KeyValuePair<int, int>>();
            List<KeyValuePair<int, int>> enableModePlcUpdate = new List<KeyValuePair<int, int>>();

            // True when the current pass changed at least one PlcList entry; reset after every
            // pass.
            var AnyModificationApplied = false;

            // Checked once on entry; if RideList is null the method returns without ever setting
            // pollingStopped.
            if (RideList != null)
            {
                // Ends only through one of the cancellation checks.
                while (true)
                {
                    // o is the CancellationToken from StartPolling; unboxing gives a copy that
                    // still reflects its source's cancellation.
                    var token1 = (CancellationToken)o;
                    if (token1.IsCancellationRequested)
                    {
                        //dobiamo uscire subito dal polling e segnalare che non stiamo piu' facendo polling
                        pollingStopped = true;
                        return;
                    }
                    // Buffers are reused, so they are emptied at the start of each pass.
                    runModelPlcUpdate.Clear();
                    enableModePlcUpdate.Clear();

                    // Cancellation is checked before each ride and again between its two queries,
                    // so a stop never waits for a whole pass.
                    for (var i = 0; i < RideList.Count; i++)
                    {
                        var token2 = (CancellationToken)o;
                        if (token2.IsCancellationRequested)
                        {
                            pollingStopped = true;
                            return;
                        }

                        // Stays -1 when the activity query throws, and -1 is then stored as that
                        // ride's activity state.
                        int rst = -1;
                        try
                        {
                            // .Result blocks this pool thread until the repository answers;
                            // exceptions are swallowed so one failing ride does not end polling.
                            rst = RideRepository.GetRideActivityStatusForUI(RideList[i]).Result;
                        }
                        catch(Exception)
                        {

                        }
                        // Rides without a Plc are keyed -1.
                        var value2 = new KeyValuePair<int, int>(RideList[i].Plc != null ? RideList[i].Plc.PlcId : -1, rst);
                        enableModePlcUpdate.Add(value2);

                        var token3 = (CancellationToken)o;
                        if (token3.IsCancellationRequested)
                        {
                            pollingStopped = true;
                            return;
                        }

                        try
                        {
                            // Passes true, unlike the initial fetch, which passes false.
                            rst = RideRepository.GetRideStatusForUI(RideList[i], true).Result;
                        }
                        catch (Exception)
                        {

                        }
                        var value = new KeyValuePair<int, int>(RideList[i].Plc != null ? RideList[i].Plc.PlcId : -1, rst);
                        runModelPlcUpdate.Add(value);
                    }

                    // A return inside these ForEach lambdas ends only that element's callback; the
                    // loop continues with the next element, and the method itself ends at the next
                    // outer check.
                    enableModePlcUpdate.ForEach(kvp =>
                    {
                        var token4 = (CancellationToken)o;
                        if (token4.IsCancellationRequested)
                        {
                            pollingStopped = true;
                            return;
                        }

                        // FindIndex returns -1 when no PlcList entry has this PlcId, and such keys
                        // are skipped.
                        var index = PlcList.FindIndex(UIplc => UIplc.Plc.PlcId == kvp.Key);

                        // Only real changes count. Example: entry 7 holds Unknown and the poll
                        // returns the Run value, so it is written and a refresh follows; the same
                        // value on the next pass writes nothing.
                        if (index >= 0 && PlcList[index].ActivityState_Value != kvp.Value)
                        {
                            PlcList[index].ActivityState_Value = kvp.Value;
                            AnyModificationApplied = true;
                        }
                    });

                    // Applied after the activity values, using the same lookup and change test but
                    // on ConnectionState_Value.
                    runModelPlcUpdate.ForEach(kvp =>
                    {
                        var token5 = (CancellationToken)o;
                        if (token5.IsCancellationRequested)
                        {
                            pollingStopped = true;
                            return;
                        }
                        var index = PlcList.FindIndex(UIplc => UIplc.Plc.PlcId == kvp.Key);

                        // A value set locally by GoInConnecting stays until the poll reports a
                        // different one, then it is overwritten here.
                        if (index >= 0 && PlcList[index].ConnectionState_Value != kvp.Value)
                        {
                            PlcList[index].ConnectionState_Value = kvp.Value;
                            AnyModificationApplied = true;
                        }
                    });

                    // Faccio gli aggiornamenti della UI
                    if (AnyModificationApplied == true)
                    {
                        // The ListView may only be touched on the UI thread, so RefreshUI is
                        // posted there; this thread does not wait for it.
                        RunOnUiThread(() =>
                        {
                            RefreshUI();
                        });
                    }
                    // Reset after every pass, so a refresh is posted only for passes that changed
                    // something.
                    AnyModificationApplied = false;        // Flag ripristinato e pronto per nuovo giro
                }
            }
        }

        /// <summary>
        /// Settare lo stato di abilitazione del plc interrompendo il polling prima della richiesta
        /// </summary>
        /// <param name="_PlcId">Id del plc da settare</param>
        /// <param name="EnableStatus">Stato di abilitazione da settare</param>
        public async void SetEnableStatus(int _PlcId, bool EnableStatus)
        {
            // Stop del polling di plc per eviatare scostamenti ds parte del polling
            StopPollingAndWaitForCompletion();

            // Polling is already stopped, so the loop cannot overwrite values while the request
            // runs.
            await UILockManager.Execute(RideRepository.SetRideEnableStatus(_PlcId, EnableStatus));

            // If the page closed during the await, polling is not restarted, so no loop keeps
            // running after the page has gone.
            if (IsFinishing)
                return;

            // Restart del polling di plc
            StartPolling();
        }

        /// <summary>
        /// Called on the UI thread, so the UI is blocked until the polling thread reaches its next
        /// cancellation check. That can take as long as a repository call in progress. Returns at
        /// once when polling never started or was already cancelled.
        /// </summary>
        public void StopPollingAndWaitForCompletion()
        {
            // After the first stop the source reports cancellation, so repeated calls (OnBack then
            // OnDestroy) do nothing.
            if (ctsPolling != null && !ctsPolling.IsCancellationRequested)
            {
                ctsPolling.Cancel();
                // The polling thread keeps its own copy of the token; the spin that follows waits
                // on pollingStopped, not on the source.
                ctsPolling.Dispose();
                while (!pollingStopped) ;
            }
        }

        /// <summary>
        /// Settare lo stato modello del plc a run ed interropendo il polling prima della richiesta
        /// </summary>
        /// <param name="_PlcId">Id del plc da settare</param>
        /// <param name="RunStatus">RunStatus da settare, se false sara' test e viceversa</param>
        public async void SetTestStatus(int _PlcId, bool RunStatus)
        {
            // Stop del polling di plc per eviatare scostamenti ds parte del polling
            StopPollingAndWaitForCompletion();

            // Polling is restarted whenever the request completes.
            await UILockManager.Execute(RideRepository.SetTestStatus(_PlcId, RunStatus));

            // Restart del polling di plc
            StartPolling();
        }

        /// <summary>
        /// Settare lo stato modello del plc a run ed interropendo il polling prima della richiesta
        /// </summary>
        /// <param name="RunStatus">RunStatus da settare, se false sara' test e viceversa</param>
        public async void SetTestStatusAndEnableStatus(int _PlcId, bool RunStatus, bool EnableStatus)
        {
            // Stop del polling di plc per eviatare scostamenti ds parte del polling
            StopPollingAndWaitForCompletion();
            
            // The two requests go one after the other, each under its own busy lock: test status
            // first, then enable status. If the first throws, the second is not sent.
            await UILockManager.Execute(RideRepository.SetTestStatus(_PlcId, RunStatus));
            await UILockManager.Execute(RideRepository.SetRideEnableStatus(_PlcId, EnableStatus));

            // Restart del polling di plc
            StartPolling();
        }

        /// <summary>
        /// Reacts only to changes of IsBusy. It shows the wait dialog while the sender is a busy
        /// UILockManager and hides it otherwise, including when the sender is some other type.
        /// </summary>
        public override void Activity_OnBusy(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Verifica che la proprietà che è cambiata sia il [IsBusy]
            if (args.PropertyName == DataBuffer.Common.GetPropertyName(() => UILockManager.Instance.IsBusy))
            {
                // A sender of another type gives null here, which leads to the dialog being hidden
                // and no toast.
                var lockManager = sender as UILockManager;
                if (lockManager != null && lockManager.IsBusy)
                {
                    // The wait dialog shows a fixed "Retrieving ...." text under the generic busy
                    // message.
                    PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, "Retrieving ....");
                }
                else
                    PresentationManager.HideWaitDialog();

                // Verifica se ci sono problemi da visualizzare
                if (lockManager != null && !String.IsNullOrEmpty(lockManager.ErrorMessage))
                {
                    // Any non-empty ErrorMessage is shown as a short toast on each IsBusy change,
                    // whether the lock is busy or not.
                    Toast.MakeText(this, (string)lockManager.ErrorMessage, ToastLength.Short).Show();
                }
            }
        }
        #region .Adapters

        #region PlcWakeUp Section

        /// <summary>
        /// Adapter over one of the activity's lists, held by reference and swapped by ChangeData. A
        /// row's click handlers are attached once, when the row is inflated. At click time they
        /// read the row's current position from its Tag, so recycled rows act on the item they now
        /// show.
        /// </summary>
        class PlcWakeUpSection : BaseAdapter
        {
            /// <summary>
            /// Always the PlcWakeUp activity; the handlers cast it to call SetEnableStatus,
            /// SetTestStatus and SetTestStatusAndEnableStatus.
            /// </summary>
            private Context _Context;

            /// <summary>
            /// The same list instance the activity holds, so the activity's in-place writes are
            /// seen on the next bind.
            /// </summary>
            List<PlcForUI> _PlcList;

            /// <summary>
            /// Copy of the activity's flag, refreshed by ChangeData; handlers read it when a dialog
            /// is confirmed.
            /// </summary>
            Boolean ShowPLC;


            /// <summary>
            /// Called only once by RefreshUI, on its first run.
            /// </summary>
            public PlcWakeUpSection(Context context, List<PlcForUI> plcList, Boolean showPLC)
            {
                _Context = context;
                _PlcList = plcList;
                ShowPLC = showPLC;
            }

            /// <summary>
            /// Only swaps references; the caller has to call NotifyDataSetChanged for the rows to
            /// redraw.
            /// </summary>
            public void ChangeData(List<PlcForUI> plcList, Boolean showPLC)
            {
                _PlcList = plcList;
                ShowPLC = showPLC;
            }

            public override int Count
            {
                // Read on each layout pass, so items the activity adds to or removes from the
                // current list change the row count.
                get { return _PlcList.Count; }
            }

            /// <summary>
            /// The item is the description string, converted to a Java object implicitly.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return _PlcList[position].Plc.Description;
            }

            /// <summary>
            /// Uses the connection state value as the id, so rows in the same state share an id.
            /// </summary>
            public override long GetItemId(int position)
            {
                return _PlcList[position].ConnectionState_Value;
            }

            /// <summary>
            /// Inflates a row and wires its handlers only when no recycled view is supplied. Every
            /// call then rewrites the Tag, description, engine image and connection visuals from
            /// the current list entry.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view = null;
                // Nel caso non esista ancora create la row (ovvero la convertview e' nulla)
                if (convertView == null)
                {
                    // Inflated with attachToRoot false because the ListView adds the row itself.
                    view = ((LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.SubSection_MachineWakeup, parent, false);
                    view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Click += (s, arg) =>
                    {
                        // Usato solo per selezionare la singola rows (disnseguenti azioni)
                    };

                    /*
                     * Gestione dei possibili eventi di uno stato di una ride (foto presenti in assets\StatePlcMode)
                    
                                     
                      Stati di un plc :    STATO1 -> DISCONNESO:                                       GRIGIO:     false
                                           STATO2 -> CONNESSO IN ATTESA DI CONFERMA DEL MODELLO RUN i: GRIGIO:     true
                                           STATO3 -> CONNESSO:                                         VERDE:      true
                                           STATO4 -> CONNESSO TEST IN CORSO:                           FUCSIA:     true                 
                     */
                    #region Gestione stato 1 - 2 - 3

                    view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).Click += (s, arg) =>
                    {
                        //Azioni disponibili nello stato uno o due o tre
                        switch (_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag].ConnectionState_Value)
                        {
                            //-------------------------------------------------------------------------------------------------
                            //------------------------------------------ STATO 1 --------------------------------------------
                            //-------------------------------------------------------------------------------------------------
                            case (int)ConnectionStates_Enum.Off:
                                #region STATO 1 (DISCONNESO):
                                // In the PLC tab confirming sends the enable request; in the
                                // no-PLC tab it only changes the row locally.
                                if (ShowPLC)
                                {
                                    var btnOk = new Button(_Context);
                                    btnOk.Text = AppResources.ButtonGeneric_yes;
                                    // Sends enable = true for the row's PlcId, then shows
                                    // Connecting at once without waiting for the server. Polling
                                    // later replaces that state with the reported one.
                                    btnOk.Click += async (s2, arg2) =>
                                    {
                                        ((PlcWakeUp)_Context).SetEnableStatus(_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag].Plc.PlcId, true);
                                        // GoInConnecting writes Connecting into the list as well,
                                        // so a rebind before the next poll still shows the
                                        // blinking state.
                                        this.GoInConnecting(view);
                                    };

                                    var btnCancel = new Button(_Context);
                                    btnCancel.Text = AppResources.ButtonGeneric_no;

                                    // The Tag is read here for the dialog text; the yes handler
                                    // reads it again when pressed.
                                    var tag = (int)view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag;
                                    var title = string.Format(AppResources.Msg_PlcWakeUp_connect_plc, _PlcList[tag].Plc.Description);
                                    new UAlertDialog(_Context, Resource.Drawable.Power_48x48x32, _PlcList[tag].Plc.Description, title, btnOk, btnCancel, false);

                                }
                                else
                                {
                                    var btnOk = new Button(_Context);
                                    btnOk.Text = AppResources.ButtonGeneric_yes;
                                    // No request is sent for rides without a Plc; the row is
                                    // simply marked Connected in NoPlcList.
                                    btnOk.Click += async (s2, arg2) =>
                                    {
                                        // NoPlcList is not polled, so this value stays until the
                                        // page fetches again.
                                        this.GoInRun(view);
                                    };

                                    var btnCancel = new Button(_Context);
                                    btnCancel.Text = AppResources.ButtonGeneric_no;

                                    var tag = (int)view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag;
                                    var title = string.Format(AppResources.Msg_PlcWakeUp_connect_plc, _PlcList[tag].Plc.Description);
                                    new UAlertDialog(_Context, Resource.Drawable.Power_48x48x32, _PlcList[tag].Plc.Description, title, btnOk, btnCancel, false);

                                }
                                #endregion STATO 1 (DISCONNESO):
                                break;

                            //-------------------------------------------------------------------------------------------------
                            //------------------------------------------ STATO 2 - 3 - 4 ------------------------------------
                            //-------------------------------------------------------------------------------------------------
                            case (int)ConnectionStates_Enum.Connecting:
                            case (int)ConnectionStates_Enum.TestOn:
                            case (int)ConnectionStates_Enum.Connected:
                            case (int)ConnectionStates_Enum.Alarm:
                            case (int)ConnectionStates_Enum.Warning:
                                #region STATO 2 - 3 - 4 (CONNESSO):
                                {
                                    // Every connected-like state offers the same disconnect
                                    // dialog.
                                    var btnOk = new Button(_Context);
                                    btnOk.Text = AppResources.ButtonGeneric_yes;
                                    // Sends RunStatus true and EnableStatus false for the row's
                                    // id; for no-PLC rows that id is the RideId.
                                    btnOk.Click += (s2, arg2) =>
                                    {
                                        ((PlcWakeUp)_Context).SetTestStatusAndEnableStatus(_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag].Plc.PlcId, true, false);

                                        // Only no-PLC rows are set to Off locally; PLC rows wait
                                        // for polling to report the new state.
                                        if (!ShowPLC)
                                        {
                                            GoInDisconnected(view);
                                        }
                                    };

                                    var btnCancel = new Button(_Context);
                                    btnCancel.Text = AppResources.ButtonGeneric_no;

                                    var tag = (int)view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag;
                                    var title = string.Format(AppResources.Msg_PlcWakeUp_disconnect_plc, _PlcList[tag].Plc.Description);
                                    new UAlertDialog(_Context, Resource.Drawable.Power_48x48x32, _PlcList[tag].Plc.Description, title, btnOk, btnCancel, false);

                                }
                                #endregion STATO 2 - 3 - 4 (CONNESSO):
                                break;

                            //-------------------------------------------------------------------------------------------------
                            //------------------------------------------ STATO DEFAULT --------------------------------------
                            //-------------------------------------------------------------------------------------------------
                            default:
                                break;
                        }
                    };

                    // Only a TestOn row acts on this button; every other state breaks out without
                    // doing anything.
                    view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonModelStatus__XMLTAG).Click += (s, arg) =>
                    {
                        //Azioni disponibili nello stato quattro
                        switch (_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag].ConnectionState_Value)
                        {
                            //-------------------------------------------------------------------------------------------------
                            //------------------------------------------ STATO 1 --------------------------------------------
                            //-------------------------------------------------------------------------------------------------
                            case (int)ConnectionStates_Enum.Off:
                                break;

                            //-------------------------------------------------------------------------------------------------
                            //------------------------------------------ STATO 2 --------------------------------------------
                            //-------------------------------------------------------------------------------------------------
                            case (int)ConnectionStates_Enum.Connecting:
                                break;

                            //-------------------------------------------------------------------------------------------------
                            //------------------------------------------ STATO 3 --------------------------------------------
                            //-------------------------------------------------------------------------------------------------
                            case (int)ConnectionStates_Enum.Connected:
                                break;

                            //-------------------------------------------------------------------------------------------------
                            //------------------------------------------ STATO 4 ----------==--------------------------------
                            //-------------------------------------------------------------------------------------------------
                            case (int)ConnectionStates_Enum.TestOn:
                                {
                                    // Offers a switch to run mode; the dialog title uses the
                                    // run-mode label.
                                    var btnOk = new Button(_Context);
                                    btnOk.Text = AppResources.ButtonGeneric_yes;
                                    // Passes RunStatus false for the row's id. In the no-PLC tab
                                    // the row is also marked Connected locally.
                                    btnOk.Click += (s2, arg2) =>
                                    {
                                        ((PlcWakeUp)_Context).SetTestStatus(_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag].Plc.PlcId, false);

                                        // PLC rows get their new state from the next poll instead.
                                        if (!ShowPLC)
                                        {
                                            GoInRun(view);
                                        }
                                    };

                                    var btnCancel = new Button(_Context);
                                    btnCancel.Text = AppResources.ButtonGeneric_no;

                                    var tag = (int)view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag;
                                    var title = string.Format(AppResources.Msg_PlcWakeUp_run_plc, _PlcList[tag].Plc.Description, AppResources.PlcTest_run_mode);
                                    new UAlertDialog(_Context, Resource.Drawable.Power_48x48x32, _PlcList[tag].Plc.Description, title, btnOk, btnCancel, false);

                                }
                                break;

                            //-------------------------------------------------------------------------------------------------
                            //------------------------------------------ STATO DEFAULT --------------------------------------
                            //-------------------------------------------------------------------------------------------------
                            default:
                                break;
                        }
                    };
                    #endregion Gestione stato 1 - 2 - 3
                }
                else
                    view = convertView;

                // Always true: the view is either freshly inflated or the recycled one.
                if (view != null)
                {

                    // Needs rewriting on every bind, since a recycled view keeps the position of
                    // its previous item. The int becomes a Java object through implicit conversion
                    // and is read back with an (int) cast.
                    view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag = (Java.Lang.Object)position;
                    view.FindViewById<TextView>(Resource.Id.SubSection_MachineWakeup_Description__XMLTAG).Text = _PlcList[position].Plc.Description;

                    //Stato della seconda azione di connessione allo stopped
                    switch (_PlcList[position].ActivityState_Value)
                    {
                        // Run shows the engine-on image and Stop the plain engine image.
                        case (int)ActivityStates_Enum.Run:
                            view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ModelStatus_RunImage__XMLTAG).SetImageResource(Resource.Drawable.Engine_on_64x32);
                            view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ModelStatus_RunImage__XMLTAG).Visibility = ViewStates.Visible;
                            break;
                        case (int)ActivityStates_Enum.Stop:
                            view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ModelStatus_RunImage__XMLTAG).SetImageResource(Resource.Drawable.Engine_48x48x32);
                            view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ModelStatus_RunImage__XMLTAG).Visibility = ViewStates.Visible;
                            break;
                        // Unknown, -1 from a failed poll and any other value hide the image but
                        // keep its space, since Invisible does not remove it from the layout.
                        default:
                            view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ModelStatus_RunImage__XMLTAG).Visibility = ViewStates.Invisible;
                            break;
                    }

                    //Stato della prima azione di connessione menu' allo stopped
                    switch (_PlcList[position].ConnectionState_Value)
                    {
                        //  STATO1 -> DISCONNESO:                                       GRIGIO:     false
                        case (int)ConnectionStates_Enum.Off:
                            // Maps the connection state to one of the row presets; TestOn uses
                            // State3_TestMode and Connected uses State4_Run.
                            State1_Off(view);
                            break;

                        //  STATO2 -> CONNESSO IN ATTESA DI CONFERMA DEL MODELLO RUN i: GRIGIO:     true
                        case (int)ConnectionStates_Enum.Connecting:
                            State2_Connecting(view);
                            break;
                        
                        //  STATO4 -> CONNESSO TEST IN CORSO:                           VERDE:      true
                        case (int)ConnectionStates_Enum.TestOn:
                            State3_TestMode(view);
                            break;

                        //  STATO3 -> CONNESSO:                                         VERDE:      true
                        case (int)ConnectionStates_Enum.Connected:
                            State4_Run(view);
                            break;

                        case (int)ConnectionStates_Enum.Alarm:
                            State4_Alarm(view);
                            break;

                        case (int)ConnectionStates_Enum.Warning:
                            State4_Warning(view);
                            break;
                        // Values outside these cases leave the row's button and icon as they were.
                        default:
                            break;

                    }
                }
                return view;
            }

            /// <summary>
            /// Grey stopped background, model button hidden, off icon. The animation is cleared
            /// because a recycled row may still be blinking from a Connecting bind.
            /// </summary>
            void State1_Off(View view)
            {
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).SetBackgroundResource(Resource.Drawable.WakeUpPlcStopped);
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonModelStatus__XMLTAG).Visibility = ViewStates.Invisible;
                view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ConnectionStatus__XMLTAG).SetImageResource(Resource.Drawable.Connection_Status_Off_32x32x16);
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).ClearAnimation();
                view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ConnectionStatus__XMLTAG).ClearAnimation();
            }

            /// <summary>
            /// Starts the blink on both the connection button and the status icon. It keeps running
            /// until another preset clears it.
            /// </summary>
            void State2_Connecting(View view)
            {
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).SetBackgroundResource(Resource.Drawable.WakeUpPlcWaitingConfirm);
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonModelStatus__XMLTAG).Visibility = ViewStates.Invisible;
                view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ConnectionStatus__XMLTAG).SetImageResource(Resource.Drawable.Connection_0);

                // Fades from transparent to opaque over 250 ms after a 50 ms offset, then
                // reverses. One cycle is about 500 ms, and the shared Animation keeps the two
                // views blinking in step.
                Animation animation = new AlphaAnimation(0.0f, 1.0f);
                animation.Duration = 250;
                animation.StartOffset = 50;
                animation.RepeatMode = RepeatMode.Reverse;
                // Runs until a later bind calls ClearAnimation on both views.
                animation.RepeatCount = Animation.Infinite; //repeating indefinitely
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).StartAnimation(animation);
                view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ConnectionStatus__XMLTAG).StartAnimation(animation);
            }

            /// <summary>
            /// The only preset that shows the model-status button, so only a test-mode row offers
            /// the switch to run.
            /// </summary>
            void State3_TestMode(View view)
            {
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).SetBackgroundResource(Resource.Drawable.WakeUpPlcTestOn);
                // Visible rather than Invisible: every other preset hides this button.
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonModelStatus__XMLTAG).Visibility = ViewStates.Visible;
                view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ConnectionStatus__XMLTAG).SetImageResource(Resource.Drawable.Connection_Status_TestOn_32x32x16);

                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).ClearAnimation();
                view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ConnectionStatus__XMLTAG).ClearAnimation();


            }

            /// <summary>
            /// Connected: run background, model button hidden, connected icon, animation cleared.
            /// </summary>
            void State4_Run(View view)
            {
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).SetBackgroundResource(Resource.Drawable.WakeUpPlcRun);
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonModelStatus__XMLTAG).Visibility = ViewStates.Invisible;
                view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ConnectionStatus__XMLTAG).SetImageResource(Resource.Drawable.Connection_Status_Connected_32x32x16);

                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).ClearAnimation();
                view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ConnectionStatus__XMLTAG).ClearAnimation();
            }
            /// <summary>
            /// Alarm and Warning share the alarm background and differ only in the status icon.
            /// </summary>
            void State4_Alarm(View view)
            {
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).SetBackgroundResource(Resource.Drawable.WakeUpPlcAlarm);
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonModelStatus__XMLTAG).Visibility = ViewStates.Invisible;
                view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ConnectionStatus__XMLTAG).SetImageResource(Resource.Drawable.Power_48x48x32);

                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).ClearAnimation();
                view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ConnectionStatus__XMLTAG).ClearAnimation();
            }
            /// <summary>
            /// Same background as alarm, with the warning icon.
            /// </summary>
            void State4_Warning(View view)
            {
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).SetBackgroundResource(Resource.Drawable.WakeUpPlcAlarm);
                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonModelStatus__XMLTAG).Visibility = ViewStates.Invisible;
                view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ConnectionStatus__XMLTAG).SetImageResource(Resource.Drawable.Warning64);

                view.FindViewById<LinearLayout>(Resource.Id.Plc_WakeUp_ButtonConnection__XMLTAG).ClearAnimation();
                view.FindViewById<ImageView>(Resource.Id.SubSection_MachineWakeup_ConnectionStatus__XMLTAG).ClearAnimation();
            }

            /// <summary>
            /// Writes Connecting into the entry at the row's Tag and redraws the row at once. No
            /// notify is sent, so other rows are not rebound.
            /// </summary>
            public void GoInConnecting(View view)
            {
                _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag].ConnectionState_Value = (int)ConnectionStates_Enum.Connecting;
                State2_Connecting(view);
            }
            /// <summary>
            /// Writes Off into the row's entry and applies the stopped visuals straight away.
            /// </summary>
            public void GoInDisconnected(View view)
            {
                _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag].ConnectionState_Value = (int)ConnectionStates_Enum.Off;
                State1_Off(view);
            }
            /// <summary>
            /// Writes Connected into the row's entry and applies the run visuals straight away.
            /// </summary>
            public void GoInRun(View view)
            {
                _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.SubSection_MachineWakeup__XMLTAG).Tag].ConnectionState_Value = (int)ConnectionStates_Enum.Connected;
                State4_Run(view);
            }
        }

        #endregion
        #endregion .Adapters
    }
}
