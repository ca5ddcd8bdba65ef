/*
 * Shows each ride of the park as a row in one of two lists, split by whether the ride has a PLC,
 * and keeps the PLC rows current by polling on a background thread. OnCreate builds the tab header
 * and status row, then UpdatePlcAlarmFromServer loads the rides, fills PlcList and NoPlcList,
 * binds the adapter and starts polling if PlcList has entries. The polling worker writes changed
 * states into PlcList items and posts RefreshUI to the UI thread. Leaving the page, destroying it,
 * changing an enable status or creating an alarm stops polling first, through a cancellation token
 * plus the volatile pollingStopped flag. OnActivityResult restarts polling on return.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using Android.OS;
using System;
using Android.Graphics.Drawables;
using Android.Views.Animations;
using Android.Views;
using Android.Animation;
using System.Collections.Generic;
using System.ComponentModel;
using Logger;
using System.Linq.Expressions;
using Briteria.Resources.UserControls;
using Briteria.Utils;
using Briteria.DataBuffer;
using System.Linq;
using Briteria.BusinessLogic;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.Resources.pages;
using rides.protocol;
using System.Threading;
using System.Threading.Tasks;

namespace Briteria.Resources.Pages
{
		/// <summary>
		/// Activity page with the alarm list; it also implements the gesture listener, whose
		/// callbacks all consume their events without acting.
		/// </summary>
		[Activity(Label = "Alarm", Icon="@drawable/BriteriaLogo", Theme="@style/Theme.NoTitle")]
		internal class PlcAlarm : UActivity, GestureDetector.IOnGestureListener
		{

				
				UGen_TabButton _TabButton;
				/// <summary>
				/// True while the PLC tab is selected; RefreshUI reads it to pick PlcList or
				/// NoPlcList.
				/// </summary>
				bool ShowPLC;

				UGen_ListItemButton _StatusView;

				
				/// <summary>
				/// List view that shows whichever list the selected tab asks for, through
				/// _PlcFoundSectionAdapter.
				/// </summary>
				ListView _PlcFoundSection;
				PlcFoundSectionAdapter _PlcFoundSectionAdapter;

				/// <summary>
				/// Written by the polling thread just before it exits on cancellation and read by
				/// the UI thread in StopPollingAndWaitForCompletion, hence volatile.
				/// </summary>
				volatile bool pollingStopped = false;
				/// <summary>
				/// A new source is made by each StartPolling call; its token is the only stop
				/// signal the polling worker checks.
				/// </summary>
				CancellationTokenSource ctsPolling;

				/// <summary>
				/// Entries for rides that have a PLC, keyed by the PLC's id; the only list the
				/// polling worker updates.
				/// </summary>
				List<PlcForUI> PlcList;
				/// <summary>
				/// Entries for rides without a PLC, keyed by the ride id; filled once per load and
				/// never polled.
				/// </summary>
				List<PlcForUI> NoPlcList;
				
				
				/// <summary>
				/// Gives the base activity the id of this page's top layout.
				/// </summary>
				protected override int TopLayoutResourceId()
				{
						return Resource.Id.TopLayout;
				}

				/// <summary>
				/// Closes the page and hands the caller a result. When no previousPage is given,
				/// the value this page was started with is passed back.
				/// </summary>
				public override void OnBack(string previousPage = null)
				{
                    // Polling must be stopped before finishing, or the worker would keep calling
                    // the repository and posting RefreshUI for a finished activity.
                    StopPollingAndWaitForCompletion();

                    Intent i = new Intent();
                    if (previousPage != null)
                    {
                        i.PutExtra("PreviousPage", previousPage);
                    }
                    else
                    {
                        i.PutExtra("PreviousPage", this.Intent.GetStringExtra("PreviousPage"));
                    }
                    // The calling page receives the slide direction along with the previous page
                    // name; this page's OnActivityResult reads the same two extras.
                    i.PutExtra("Translation", "LeftToRight");
                    SetResult(Result.Canceled, i);
                    Finish();
				}

                /// <summary>
                /// On every return to the foreground, the shared receiver is pointed at this
                /// activity and the network status display is refreshed.
                /// </summary>
                protected override void OnResume()
                {
                    base.OnResume();

                    Briteria.UserInterface.Resources.Receivers.Receivers.BR.updateReceiverContext(this);
                    refreshNetworkStatus();
                }

                /// <summary>
                /// Stops and waits for the polling thread before the base teardown, so the worker
                /// does not touch the views after destruction.
                /// </summary>
                protected override void OnDestroy()
                {
                    StopPollingAndWaitForCompletion();
                    base.OnDestroy();
                }


				/// <summary>
				/// Builds the page. The steps run in this order: register as current activity, base
				/// setup, layout, header tabs, status row, list view, then the asynchronous load
				/// that fills the lists.
				/// </summary>
				protected override void OnCreate (Bundle bundle)
				{

						// Records this page as the application's current activity before anything
						// else runs.
						var app = (UnhandledExceptionApplication)this.Application;
						app.CurrentActivity = this;
						// --> Obbligatorio per gestire travaso pagine
						base.OnCreate(bundle);
						SetContentView (Resource.Layout.PlcAlarm_Page);

						// Passes the breadcrumb path supplied by the caller to the base Init;
						// ToList copies the Java string list into a .NET list.
						Init(Intent.GetStringArrayListExtra("PlcAlarmPath").ToList());
						/*
						 * Estraggo i parametri passati
						 */
						Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

						// Locks the page to portrait.
						RequestedOrientation = ScreenOrientation.Portrait;

                        // Both lists are created before the load, so RefreshUI and the adapter
                        // never see null lists.
                        PlcList = new List<PlcForUI>();
                        NoPlcList = new List<PlcForUI>();

                        // The PLC list is shown first.
                        ShowPLC = true;
                        
                        /*
                         * Istanzio controlli grafici e gli aggancio all'oggetto java corrispondente
                         * poi imposto proprieta e metodi => Sempre effettuare qualche operazione sul controllo 
                         * grafico altrimenti porta ad errore!!!
                         */

                        /* ************************* HEADER ***************************** */
                        _TabButton = new UGen_TabButton(this);
                        // Header tabs: the PLC tab shows PlcList and the NO PLC tab shows
                        // NoPlcList, with only one tab checked at a time.
                        _TabButton.Init(FindViewById<LinearLayout>(Resource.Id.BodyLayout), true);

                        _TabButton.SetButton1(Resource.Drawable.PlcPersonal, "PLC");
                        _TabButton.SetButton2(Resource.Drawable.PlcWhite, "NO PLC");

                        _TabButton.ShowButton3 = false;
                        _TabButton.MutualExclusionChecked = true;
                        // This click is performed before the two handlers below are attached, so
                        // it does not run them and ShowPLC stays true.
                        _TabButton._View.FindViewById<LinearLayout>(Resource.Id.Button2).PerformClick();

                        // Acts only when the tab control reports button 1 as checked, then
                        // switches to PlcList and rebinds.
                        _TabButton._View.FindViewById<LinearLayout>(Resource.Id.Button1).Click += delegate (object s, EventArgs arg)
                        {
                            if (_TabButton._Button1IsClick)
                            {
                                ShowPLC = true;
                                RefreshUI();
                            }
                        };
                        // Same as above for the second tab, which switches to NoPlcList.
                        _TabButton._View.FindViewById<LinearLayout>(Resource.Id.Button2).Click += delegate (object s, EventArgs arg)
                        {
                            if (_TabButton._Button2IsClick)
                            {
                                ShowPLC = false;
                                RefreshUI();
                            }
                        };

                        
                        
						/* ********* BACK and STATUS ***********/			
                        _StatusView = new UGen_ListItemButton(this);
                        // Status row under the tabs: it shows the park name, and tapping its body
                        // goes back through OnBack.
                        _StatusView.Init(FindViewById<LinearLayout>(Resource.Id.BodyLayout), true);

                        _StatusView.SetTextStyleBody(Resource.Style.Text_Style_Blue_Normal);
                        _StatusView.SetBody(RRConstants.ParkName, null);
                        _StatusView.SetImageArrow(2130837530);
                        _StatusView.ShowBorder(false);
                        _StatusView.SetSeparatorColor(2131034119);

                        //// Click sulla freccia
                        _StatusView._View.FindViewById<LinearLayout>(Resource.Id.Body).Click += new EventHandler((s, arg) =>
                        {
                            OnBack();
                        });

                        // The list view that receives the adapter in RefreshUI.
                        _PlcFoundSection = FindViewById<ListView>(Resource.Id.PlcFoundSection);
                        _PlcFoundSection.SetBackgroundResource(2131034113);

						// Update Plc alarm list of connection
                        UpdatePlcAlarmFromServer();
				}

                /// <summary>
                /// Binds the list that ShowPLC selects. The first call creates the adapter. Later
                /// calls swap the list reference and notify, so rows are rebuilt from the current
                /// item values. It must run on the UI thread; the polling worker reaches it only
                /// through RunOnUiThread.
                /// </summary>
                void RefreshUI()
                {
                    if (_PlcFoundSectionAdapter == null)
                    {
                        if (ShowPLC == true)
                        {
                            _PlcFoundSectionAdapter = new PlcFoundSectionAdapter(this, PlcList);
                        }
                        else
                        {
                            _PlcFoundSectionAdapter = new PlcFoundSectionAdapter(this, NoPlcList);
                        }
                                
                         // The adapter is created and attached once; the else branch reuses it for
                         // every later refresh.
                         _PlcFoundSection.Adapter = _PlcFoundSectionAdapter;
                    }
                    else
                    {
                        if (ShowPLC)
                        {
                            _PlcFoundSectionAdapter.ChangeData(PlcList);
                        }
                        else
                        {
                            _PlcFoundSectionAdapter.ChangeData(NoPlcList);
                        }

                        // ChangeData only swaps the reference, so this notify is what makes the
                        // list view call Count and GetView again.
                        _PlcFoundSectionAdapter.NotifyDataSetChanged();
                    }
                }

				/// <summary>
				/// Runs when a child page closes. It plays the slide animation the child asked for,
				/// goes on back when the child asks for the main menu, and otherwise restarts
				/// polling.
				/// </summary>
				protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
				{
						base.OnActivityResult (requestCode, resultCode, data);

						// Reads the Translation extra set by the child page; LeftToRight is the
						// value this page's own OnBack sets.
						if (data != null) {
								//Intent translation
								if (data.GetStringExtra ("Translation").CompareTo ("TopToBottom") == 0) {
										OverridePendingTransition (Resource.Animation.slide_in_top, Resource.Animation.slide_out_bottom);
								} else if (data.GetStringExtra ("Translation").CompareTo ("LeftToRight") == 0) {
										OverridePendingTransition (Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
								}

								//Go to main menu
								if (data.GetStringExtra ("PreviousPage") == "MainMenu") {
										OnBack ("MainMenu");
										return;
								}
						}
						// Polling is stopped before ActivityNew is opened from a row's YES button,
						// so it is restarted here once the child returns. It is restarted only if
						// the worker has actually exited and there are PLC rows to poll.
						if (pollingStopped && PlcList.Count > 0)
								StartPolling();
				}	
				
                /// <summary>
                /// The hardware Back key goes through OnBack, so polling is stopped and the result
                /// extras are set before the event reaches the base.
                /// </summary>
                public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
                {      
                    if (keyCode == Keycode.Back)
                    {                  
                        OnBack ();
                    }

                    return base.OnKeyDown(keyCode, e);
                }
                /// <summary>
                /// Consumes every touch that reaches the activity itself, without acting on it.
                /// </summary>
                public override bool OnTouchEvent(MotionEvent e)
                {          
                    return true;
                }
                /// <summary>
                /// The gesture listener callbacks below report each event as handled and do nothing
                /// else.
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
					
				//Retrieve the latest plc alarm for all the plcs list
				async void UpdatePlcAlarmFromServer()
				{
						// Both lists are emptied first, so a reload replaces the entries instead
						// of adding duplicates.
						PlcList.Clear(); NoPlcList.Clear(); // clear the plc list

                        //Retrieve list of all the rides in a park
						await UILockManager.Execute(UpdatePlcAlarmFromServerTask());
                        // Runs after the load task has completed, so the adapter is built from the
                        // filled lists.
                        RefreshUI();

                        //After filling the plc and no plc lists -> if there are plcs in the plc list start polling
                        if (PlcList.Count > 0)
                        {
                            // Polling starts only when at least one ride has a PLC; with only
                            // NoPlcList entries there is nothing to update.
                            StartPolling();
                        }
                      
				}
                /// <summary>
                /// Starts one polling pass loop on a thread pool thread. A fresh token source is
                /// made each time, and the flag is cleared before queuing, so a later stop waits
                /// for this new worker.
                /// </summary>
                void StartPolling()
                {
                    pollingStopped = false;
                    ctsPolling = new CancellationTokenSource();
                    // The token is passed as the work item's state object; RefreshingPolling
                    // unboxes it from there.
                    System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback((o) => { RefreshingPolling(o); }), ctsPolling.Token);
                
                }
                /// <summary>
                /// Loads the park's rides into RideList, then builds one UI entry per ride with its
                /// current connection status. Each entry goes into PlcList or NoPlcList depending
                /// on whether the ride has a PLC.
                /// </summary>
                async Task<bool> UpdatePlcAlarmFromServerTask()
				{
                        // RideList is kept for the polling worker, which iterates over all of it.
                        IEnumerable<Ride> rideListAsIEnumerable = await RepoManager.RideRepository.GetRideList();
                        RideList = rideListAsIEnumerable.ToList();

						for (int i = 0; i < RideList.Count; i++)
						{
								// Rides with a PLC are keyed by the PLC id. The others are keyed
								// by their ride id, which is where polling looks for a match.
								if (RideList[i].Plc != null)
								{
										// The nested initializer sets PlcId and Description on the
										// existing _Plc object. The states start at not connected
										// and no activity until the repository answers.
										PlcForUI plc = new PlcForUI { _Plc = { PlcId = RideList[i].Plc.PlcId, Description = RideList[i].Name }, ConnectionState_Value = (int)PlcConnectionStatus.PLC_Not_Connected, ActivityState_Value = (int)RideActivityEnum.NO_ACTIVITY };
										// Status is awaited ride by ride, so the load takes one
										// repository round trip per ride, in list order.
										plc.ConnectionState_Value = await RepoManager.RideRepository.GetRideStatusForUI(RideList[i], false);

										PlcList.Add(plc);
								}
								else
								{
										// No-PLC rides get the same defaults, but the ride id is
										// used as the key.
										PlcForUI plc = new PlcForUI { _Plc = { PlcId = RideList[i].RideId, Description = RideList[i].Name }, ConnectionState_Value = (int)PlcConnectionStatus.PLC_Not_Connected, ActivityState_Value = (int)RideActivityEnum.NO_ACTIVITY };
										plc.ConnectionState_Value = await RepoManager.RideRepository.GetRideStatusForUI(RideList[i], false);

										NoPlcList.Add(plc);
								}
						}

                        return true;
				}

                /// <summary>
                /// Polling worker on a pool thread; o is the boxed CancellationToken from
                /// StartPolling. Each pass blocks on the repository for every ride's activity and
                /// connection state, collecting (ride id, value) pairs. It then writes the values
                /// that differ into PlcList. If any changed, it posts RefreshUI to the UI thread.
                /// The next pass starts right after.
                /// </summary>
                public void RefreshingPolling(Object o)
                {
                    // Reused each pass, holding (ride id, connection state) pairs gathered before
                    // any PlcList item is changed.
                    List<KeyValuePair<int, int>> plcConnections = new List<KeyValuePair<int, int>>();
                    List<KeyValuePair<int, int>> plcActivities = new List<KeyValuePair<int, int>>();
                    // Set when any PlcList value differs from the polled one, so an unchanged pass
                    // costs no UI refresh.
                    bool AnyModificationApplied = false;
                    if (RideList != null)
                    {
                        // Runs until cancelled. Every exit through cancellation sets
                        // pollingStopped first, which is what StopPollingAndWaitForCompletion
                        // spins on.
                        while (true)
                        {
                            // The token is checked at the top of each pass, before each ride's
                            // first call and before each ride's second call.
                            var token = (CancellationToken)o;
                            if (token.IsCancellationRequested)
                            {
                                pollingStopped = true;
                                return;
                            }
                            plcConnections.Clear();
                            plcActivities.Clear();
                            // Covers every ride, including rides without a PLC. Their pairs find a
                            // match only if their ride id equals some PLC entry's PlcId.
                            for (int i = 0; i < RideList.Count; i++)
                            {
                                if (token.IsCancellationRequested)
                                {
                                    pollingStopped = true;
                                    return;
                                }
                                // Starts at -1 and is overwritten by each successful call.
                                int status_inside = -1;
                                try
                                {
                                    // Blocks this pool thread on the task. If either call throws,
                                    // the rest of this pass's rides are skipped, and the pairs
                                    // gathered so far are still applied below.
                                    status_inside = (int)RepoManager.RideRepository.GetRideActivityStatusForUI(RideList[i]).Result;
                                }
                                catch (Exception) { break; }
                                KeyValuePair<int, int> plcActivity = new KeyValuePair<int, int>(RideList[i].RideId, status_inside);
                                plcActivities.Add(plcActivity);

                                if (token.IsCancellationRequested)
                                {
                                    pollingStopped = true;
                                    return;
                                }
                                try
                                {
                                    status_inside = (int)RepoManager.RideRepository.GetRideStatusForUI(RideList[i], true).Result;
                                }
                                catch (Exception) { break; }
                                KeyValuePair<int, int> plcStatus = new KeyValuePair<int, int>(RideList[i].RideId, status_inside);
                                plcConnections.Add(plcStatus);
                            }
                            // A return inside a ForEach delegate only ends that one element. The
                            // while loop's top check then makes the worker exit.
                            plcActivities.ForEach(delegate (KeyValuePair<int, int> kvp) {
                                if (token.IsCancellationRequested)
                                {
                                    pollingStopped = true;
                                    return;
                                }
                                // Finds the PlcList entry whose PlcId equals the ride id. For
                                // example, a pair (7, ACTIVITY_RUNNING) updates the entry with
                                // PlcId 7 if it showed NO_ACTIVITY, and sets the flag. When
                                // nothing matches, FindIndex gives -1 and the pair is skipped.
                                int idx = PlcList.FindIndex(delegate (PlcForUI UIplc) {
                                    return UIplc._Plc.PlcId == kvp.Key;
                                }); //restituisce l'indice se esiste
                                if (idx >= 0 && PlcList[idx].ActivityState_Value != kvp.Value)
                                {
                                    PlcList[idx].ActivityState_Value = kvp.Value;
                                    AnyModificationApplied = true;
                                }
                             });
                            plcConnections.ForEach(delegate (KeyValuePair<int, int> kvp)
                            {
                                if (token.IsCancellationRequested)
                                {
                                    pollingStopped = true;
                                    return;
                                }
                                int idx = PlcList.FindIndex(delegate (PlcForUI UIplc)
                                {
                                    return UIplc._Plc.PlcId == kvp.Key;
                                }); //restituisce l'indice se esiste
                                // Same rule for connection states: only a differing value is
                                // written and marks the pass as changed.
                                if (idx >= 0 && PlcList[idx].ConnectionState_Value != kvp.Value)
                                {
                                    PlcList[idx].ConnectionState_Value = kvp.Value;
                                    AnyModificationApplied = true;
                                }
                            });

                            // Views may only be touched on the UI thread, so the rebind is posted
                            // there instead of run here.
                            if (AnyModificationApplied)
                            {
                                RunOnUiThread(() =>
                                {
                                    RefreshUI();
                                });
                            }

                            // Reset so the next pass refreshes only if that pass changes
                            // something.
                            AnyModificationApplied = false;
                        }
                    }

                }

                /// <summary>
                /// Changes a ride's enable status while polling is paused, so the worker's
                /// repository calls do not overlap the update.
                /// </summary>
                public async void SetEnableStatus(int _PlcId, bool EnableStatus)
                {
                    StopPollingAndWaitForCompletion();
                    await UILockManager.Execute(RepoManager.RideRepository.SetRideEnableStatus(_PlcId, EnableStatus));
                    // Polling restarts after the update finishes, even if PlcList is empty.
                    StartPolling();
                }

                /// <summary>
                /// Cancels the current worker and blocks the calling thread until it reports that
                /// it has stopped. It does nothing when there is no token source or it was already
                /// cancelled, so repeated calls between StartPolling calls return at once.
                /// </summary>
                public void StopPollingAndWaitForCompletion()
                {
                    // Request to stop the polling if necessary
		            if (ctsPolling != null && !ctsPolling.IsCancellationRequested)
		            {
			            // After cancelling, the loop below spins until the worker sets
			            // pollingStopped, at its next token check.
			            ctsPolling.Cancel();
                        ctsPolling.Dispose();
			            // Wait for the polling to actually stop
			            while(!pollingStopped);
		            }
                }

                /// <summary>
                /// Shows a modal busy message while a UILockManager reports IsBusy and hides it
                /// otherwise. Any error message the sender carries is shown as a toast.
                /// </summary>
                public override void Activity_OnBusy(Object sender, PropertyChangedEventArgs args)
                {

                    // The null stub only appears inside the lambda passed to GetPropertyName,
                    // which yields the name of IsBusy to compare with the changed property.
                    UILockManager stub = null;
                    if (args.PropertyName == Common.GetPropertyName(() => stub.IsBusy))
                    { // ok
                        UILockManager sender_stub = sender as UILockManager;
                        // A sender of another type, or one no longer busy, hides the dialog.
                        if (sender_stub != null && sender_stub.IsBusy)
                            PresentationManager.ShowMessageDialog(this, "Busy", "Retrieving ....", false /* no buttons*/);
                        else
                            PresentationManager.HideMessageDialog(); // close the dialog

                        if (sender_stub != null)
                        { // the sender is a service
                            String errorMessageUi = sender_stub.ErrorMessage;
                            if (!String.IsNullOrEmpty(errorMessageUi))
                            {
                                Toast.MakeText(this, errorMessageUi, ToastLength.Long).Show();
                            }
                        }
                    }
                    return;
                }

                

                        
				#region EXTRA_CONTENT
						/// <summary>
						/// All rides of the park from the last load. UpdatePlcAlarmFromServerTask
						/// replaces it, and the polling worker reads it.
						/// </summary>
						List<Ride> RideList = new List<Ride>();                
						
						/// <summary>
						/// Adapter over whichever list is current. Each row shows the ride's
						/// description, an activity icon and a PLC state icon. Tapping a row shows
						/// its description, and the set button offers to open a new activity for
						/// that ride.
						/// </summary>
						class PlcFoundSectionAdapter : BaseAdapter {

								Context _Context;

								/// <summary>
								/// Held by reference, so state changes made to the items show up on
								/// the next GetView without copying.
								/// </summary>
								List<PlcForUI> _PlcList;

								public PlcFoundSectionAdapter (Context context, List<PlcForUI> plcList) : base() {
										_Context = context;
										_PlcList = plcList;
								}

                                /// <summary>
                                /// Swaps the list without notifying; the caller must call
                                /// NotifyDataSetChanged afterwards.
                                /// </summary>
                                public void ChangeData(List<PlcForUI> plcList)
                                {
                                    _PlcList = plcList;
                                }

                                public override int Count {
										get { return _PlcList.Count; }
								}

								/// <summary>
								/// Returns the description string, which converts implicitly to a
								/// Java object for the list view.
								/// </summary>
								public override Java.Lang.Object GetItem (int position) {
										return _PlcList [position]._Plc.Description;
								}

								public override long GetItemId (int position) {
										return position;
								}

							
                        /// <summary>
                        /// Recycles convertView when given one. Click handlers are attached only
                        /// when a row is inflated, so they read the row's position from the layout
                        /// Tag at click time. The Tag and both icons are rewritten on every bind.
                        /// </summary>
                        public override View GetView (int position, View convertView, ViewGroup parent) {
										View view;
										if (convertView == null) {
												view = LayoutInflater.From (_Context).Inflate (Resource.Layout.PlcAlarm_RowGrid, parent, false);

												// Tapping the row opens an alert with the
												// description of the entry the row currently shows.
												view.FindViewById<RelativeLayout>(Resource.Id.PlcAlarmRowGrid_Layout).Click += delegate(object s, EventArgs arg)
												{																								
                                                    new UAlertDialog(_Context, _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.PlcAlarmRowGrid_Layout).Tag]._Plc.Description, true);
												};

												// The set button asks for confirmation. YES stops
												// polling and opens ActivityNew for this row; NO
												// just closes the dialog.
												view.FindViewById<TextView>(Resource.Id.GridAlarmSetButtonText).Click += delegate(object s, EventArgs arg)
                                                {
                                                    Button yesButton = new Button(_Context);
                                                    yesButton.Text = "YES";
                                                    // Polling is stopped before leaving;
                                                    // OnActivityResult restarts it when ActivityNew
                                                    // returns.
                                                    yesButton.Click += delegate (object s2, EventArgs arg2)
                                                    {
                                                        ((PlcAlarm)_Context).StopPollingAndWaitForCompletion();
                                                        CreateAlarm(view);
                                                    };
                                                     
                                                    Button noButton = new Button(_Context);
                                                    noButton.Text = "NO";

                                                    new UAlertDialog(_Context, Resource.Drawable.PlcAlarm, _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.PlcAlarmRowGrid_Layout).Tag]._Plc.Description, "Do you want create a straordinary activity on "+_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.PlcAlarmRowGrid_Layout).Tag]._Plc.Description + "?", yesButton, noButton, false);
                                                };
										} else {
												// A recycled row keeps the handlers from its first
												// inflation; only the Tag and the contents change.
												view = convertView;
										}

										//salvo la posizione dell'oggetto dentro il button per risolvere bug di associazione
										view.FindViewById<RelativeLayout>(Resource.Id.PlcAlarmRowGrid_Layout).Tag = position;       
                                        // The Tag is written above before this text and the icons
                                        // are bound, so clicks use the position this row now
                                        // shows.
                                        view.FindViewById<TextView>(Resource.Id.GridAlarmTextView).Text = _PlcList[position]._Plc.Description;								
                                        // Running and paused both show the running image; any
                                        // other activity state hides the icon.
                                        switch (_PlcList[position].ActivityState_Value)
                                        {                                            
                                            case (int)RideActivityEnum.ACTIVITY_RUNNING:
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmActiveButtonBackground).SetImageResource(Resource.Drawable.ActivityStatusRunning);
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmActiveButtonBackground).Visibility = ViewStates.Visible;
                                                break;
                                            case (int)RideActivityEnum.ACTIVITY_PAUSE:
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmActiveButtonBackground).SetImageResource(Resource.Drawable.ActivityStatusRunning);
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmActiveButtonBackground).Visibility = ViewStates.Visible;
                                                break;
                                            default:                                                
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmActiveButtonBackground).Visibility = ViewStates.Invisible;
                                                break;
                                        }                                                                            
                                        // Picks the PLC icon for the connection state, and blinks
                                        // it only for the offline-enabled state. The other listed
                                        // states clear any blink left on a recycled row. A value
                                        // not listed leaves the icon and animation as they were.
                                        switch (_PlcList[position].ConnectionState_Value)
                                        {
                                            case (int)PlcConnectionStatus.PLC_Enabled:
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmPlcButtonBackground).ClearAnimation();
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmPlcButtonBackground).SetImageResource(Resource.Drawable.PlcYellow);
                                                break;
                                            case (int)PlcConnectionStatus.PLC_Offline_En:
                                                // Fades from transparent to opaque and back without
                                                // end, starting 50 ms after each cycle begins.
                                                Animation anim = new AlphaAnimation(0.0f, 1.0f); 
                                                anim.Duration = 250; //You can manage the time of the blink with this parameter
                                                anim.StartOffset = 50; 
                                                anim.RepeatMode = RepeatMode.Reverse; 
                                                anim.RepeatCount = Animation.Infinite; 
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmPlcButtonBackground).StartAnimation(anim);                                                
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmPlcButtonBackground).SetImageResource(Resource.Drawable.PlcYellowEn);
                                                break;
                                            case (int)PlcConnectionStatus.PLC_Connected:
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmPlcButtonBackground).ClearAnimation();
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmPlcButtonBackground).SetImageResource(Resource.Drawable.PlcGreen);
                                                break;
                                            case (int)PlcConnectionStatus.PLC_Not_Connected:
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmPlcButtonBackground).ClearAnimation();
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmPlcButtonBackground).SetImageResource(Resource.Drawable.PlcPersonal);
                                                break;                                            
                                            case (int)PlcConnectionStatus.PLC_Alarm:
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmPlcButtonBackground).ClearAnimation();
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmPlcButtonBackground).SetImageResource(Resource.Drawable.PlcAlarm);
                                                break;                                            
                                            case (int)PlcConnectionStatus.PLC_Disabled:
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmPlcButtonBackground).ClearAnimation();
                                                view.FindViewById<ImageView>(Resource.Id.GridAlarmPlcButtonBackground).SetImageResource(Resource.Drawable.PlcWhite);
                                                break;                                            
                                            
                                        }
										return view;
								}								               
                                /// <summary>
                                /// Prepares shared Storage for one alarm activity and opens
                                /// ActivityNew for the ride shown in the given row. The result
                                /// returns to PlcAlarm.OnActivityResult under the reservation
                                /// request code.
                                /// </summary>
                                public void CreateAlarm(View view)
                                {                                   
                                    // Earlier selections are cleared, so ActivityNew starts only
                                    // from the values set here.
                                    Storage.CurrentScheduledActivity = null;
                                    Storage.CurrentRunningActivityAdditionalInformation = null;
                                    Storage.SetSelectedCategoryRide(new List<CategoryRide>());
                                    List<KeyValuePair<int, int>> SelectedScheduledActivity = new List<KeyValuePair<int, int>>();
                                    // A single pair with key 0 and the in-alarm scheduled activity
                                    // constant is the whole scheduled activity list.
                                    SelectedScheduledActivity.Add(new KeyValuePair<int, int>(0, (int)RRConstants.ScheduledActivityInAlarm));
                                    Storage.ScheduledActivityList = SelectedScheduledActivity;

                                    // ActivityNew receives its breadcrumb, this page's name as
                                    // PreviousPage, and the ride key below.
                                    Intent intent = new Intent(this._Context, typeof(ActivityNew));
                                    List<String> ActivityNewPath = new List<String>();
                                    ActivityNewPath.Add("New activity");
                                    intent.PutStringArrayListExtra("ActivityNewPath", ActivityNewPath);
                                    intent.PutExtra("PreviousPage", "PlcAlarm");

                                    Storage.CurrentScheduledActivity = null;
                                    // The row's Tag gives the entry's position. For a PLC entry,
                                    // its PlcId is sent as RideId.
                                    intent.PutExtra("RideId", _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.PlcAlarmRowGrid_Layout).Tag]._Plc.PlcId);
                                    ((Activity)_Context).StartActivityForResult(intent, (int)VirtualRequestsEnum.RESERVATION_REQUEST);
                                        
                                    ((Activity)_Context).OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
                                }
						}
						
				#endregion

		}
}
