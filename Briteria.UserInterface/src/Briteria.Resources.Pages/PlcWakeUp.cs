/*
 * Shows the site's rides as a list of tiles split across two tabs, rides with a PLC and rides
 * without one, and lets the user send enable, disable and test/run commands to them. OnCreate
 * wires the tabs and starts UpdatePlcWakeUpFromServer, which loads every ride once into PlcList or
 * NoPlcList and then, if PlcList has entries, starts a thread-pool loop that keeps querying each
 * ride's activity and connection state and pushes changes to the UI thread. The nested adapter
 * renders whichever list the active tab selects and turns tile taps into confirmation dialogs
 * whose YES buttons call back into the activity. Each command method stops the polling loop and
 * waits for it to exit, runs the command under UILockManager, then starts a new loop; leaving or
 * destroying the activity also stops it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using Briteria.BusinessLogic;
using Briteria.BusinessLogic.RepoManager;
using Briteria.DataBuffer;
using Briteria.UserInterface.Resources.pages;
using Briteria.Resources.UserControls;
using Briteria.UIEntities.Entities;
using rides.protocol;

namespace Briteria.Resources.Pages
{

	[Android.App.Activity(Label = "Status", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
	class PlcWakeUp : UActivity
	{
		private UGen_TabButton _TabButton;
		/// <summary>
		/// Every ride from the last server load, including rides without a PLC; the polling thread
		/// iterates this list while the UI thread may read it.
		/// </summary>
		private List<Ride> RideList = new List<Ride>();
		/// <summary>
		/// True while the "PLC" tab is selected; decides which of the two lists RefreshUI hands to
		/// the adapter.
		/// </summary>
		private bool ShowPLC;

		private ListView _PlcFoundSection;
		private PlcWakeUpSection _PlcWakeUpSection;

		/// <summary>
		/// Tiles for rides that have a PLC, keyed by PlcId; the only list the polling loop updates.
		/// </summary>
		private List<PlcForUI> PlcList;
		/// <summary>
		/// Tiles for rides without a PLC; their PlcId slot holds the RideId.
		/// </summary>
		private List<PlcForUI> NoPlcList;

		/// <summary>
		/// Set to true by the worker thread just before it returns and spun on by
		/// StopPollingAndWaitForCompletion on the calling thread, hence volatile.
		/// </summary>
		private volatile bool pollingStopped;
		/// <summary>
		/// Source whose token is handed to the worker as its state object; a new one is created on
		/// each StartPolling.
		/// </summary>
		private CancellationTokenSource ctsPolling;

		protected override int TopLayoutResourceId()
		{
			return Resource.Id.LayTopSection;
		}

		protected override void OnResume()
		{
			base.OnResume();

			Briteria.UserInterface.Resources.Receivers.Receivers.BR.updateReceiverContext(this);

			refreshNetworkStatus();
		}

		/// <summary>
		/// Stops the worker before the base teardown so the loop cannot post RefreshUI to an
		/// activity that is being destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			StopPollingAndWaitForCompletion();
			base.OnDestroy();
		}

		protected override void OnCreate(Bundle bundle)
		{
			((UnhandledExceptionApplication)Application).CurrentActivity = this;

			base.OnCreate(bundle);

			SetContentView(Resource.Layout.main);

			// Passes the string list stored in the launching intent under "PlcWakeUpPath" to the
			// base class initialisation.
			Init(Intent.GetStringArrayListExtra("PlcWakeUpPath").ToList());

			this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

			RequestedOrientation = ScreenOrientation.Portrait;

			PlcList = new List<PlcForUI>();
			NoPlcList = new List<PlcForUI>();
			// Starts on the PLC tab, matching button 1 being set to its "on" drawable below.
			ShowPLC = true;

			_TabButton = new UGen_TabButton(this);
			_TabButton.Init(FindViewById<LinearLayout>(Resource.Id.LayButtonSection), true);

			_TabButton.SetButton1(Resource.Drawable.Tab_Button_1_on, "PLC");
			_TabButton.SetButton2(Resource.Drawable.Tab_Button_1_off, "NO PLC");
			_TabButton.ShowButton3 = false;

			// With mutual exclusion, selecting one tab deselects the other, so only one of the two
			// click handlers below acts per click.
			_TabButton.MutualExclusionChecked = true;

			// This click runs before the handlers below are attached, so it does not change
			// ShowPLC or call RefreshUI.
			var clickedTab = _TabButton._View.FindViewById<LinearLayout>(Resource.Id.LayButton2);
			clickedTab.PerformClick();

			_TabButton._View.FindViewById<LinearLayout>(Resource.Id.LayButton1).Click += (s, arg) =>
			{
				// The handler acts only when the tab control reports button 1 as the selected one,
				// so a click that leaves it unselected does nothing.
				if (_TabButton._Button1IsClick)
				{
					ShowPLC = true;
					RefreshUI();
				}
			};

			_TabButton._View.FindViewById<LinearLayout>(Resource.Id.LayButton2).Click += (s, arg) =>
			{
				if (_TabButton._Button2IsClick)
				{
					ShowPLC = false;
					RefreshUI();
				}
			};

			// Inflates the title block and attaches it directly to the tab button container
			// (attachToRoot is true), so the returned view is that container.
			View SectionTabBox = ((LayoutInflater)ApplicationContext.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.sezione_titolo_e_sottotitolo_e_foto, FindViewById<LinearLayout>(Resource.Id.LayButtonSection), true);

			// Setta Title
			TextView _Title = SectionTabBox.FindViewById<TextView>(Resource.Id.sezioneTitoloESottotitolo_Title);
			_Title.SetTextAppearance(this.ApplicationContext, Resource.Style.GenSectionTitle);
			_Title.Text = "Great Fun Park";

			SectionTabBox.FindViewById<ImageView>(Resource.Id.sezioneTitoloESottotitolo_Img).Visibility = ViewStates.Gone;

			_PlcFoundSection = FindViewById<ListView>(Resource.Id.LayPlcFoundSection);
			_PlcFoundSection.SetBackgroundResource(Resource.Drawable.Border_Button_Off);
			// Fire-and-forget: OnCreate returns before the rides are loaded; the list is first
			// filled when this call's await completes.
			UpdatePlcWakeUpFromServer();
		}


		/// <summary>
		/// Builds the adapter on the first call and afterwards only swaps its list and mode, so the
		/// ListView keeps the same adapter. The adapter holds the list object itself, so item
		/// changes made by polling show up on the next notify.
		/// </summary>
		private void RefreshUI()
		{
			if (_PlcWakeUpSection == null)
			{
				if (ShowPLC) _PlcWakeUpSection = new PlcWakeUpSection(this, PlcList, ShowPLC);
				else _PlcWakeUpSection = new PlcWakeUpSection(this, NoPlcList, ShowPLC);
				_PlcFoundSection.Adapter = _PlcWakeUpSection;
			}

			else
			{
				if (ShowPLC)
				{
					_PlcWakeUpSection.ChangeData(PlcList, ShowPLC);
				}
				else
				{
					_PlcWakeUpSection.ChangeData(NoPlcList, ShowPLC);
				}
				_PlcWakeUpSection.NotifyDataSetChanged();
			}
		}


		/// <summary>
		/// Replays the slide animation the closing child requested, and if that child says it is
		/// returning to the main menu, closes this page too so the main menu receives the same
		/// hint.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			if (data != null)
			{
				if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
					OverridePendingTransition(Resource.Animation.Enter_Bottom_To_Top, Resource.Animation.Exit_Bottom_To_Top);
				else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
					OverridePendingTransition(Resource.Animation.stay, Resource.Animation.enter_from_right);
				if (data.GetStringExtra("PreviousPage") == "MainMenu")
				{
					OnBack("MainMenu");
				}

			}
		}
		/// <summary>
		/// Stops polling and cancels any pending server request before finishing, then reports
		/// Canceled with the previous page forwarded: the explicit argument if given, otherwise the
		/// value this activity was started with.
		/// </summary>
		public override void OnBack(string previousPage = null)
		{
			StopPollingAndWaitForCompletion();
			Briteria.BusinessLogic.RepoManager.ServiceInfoFromServerRepository.CancelRequest();

			Intent intent = new Intent();
			if (previousPage != null)
				intent.PutExtra("PreviousPage", previousPage);
			else
				intent.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
			intent.PutExtra("Translation", "LeftToRight");
			SetResult(Result.Canceled, intent);
			this.Finish();
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			// OnBack finishes the activity, then the key is still passed to the base handler.
			if (keyCode == Keycode.Back)
				OnBack();
			return base.OnKeyDown(keyCode, e);
		}

		#region PlcWakeUp

		/// <summary>
		/// Clears both lists before reloading so repeated calls do not duplicate tiles. Polling
		/// only starts when at least one ride has a PLC, since the loop only updates PlcList.
		/// </summary>
		private async void UpdatePlcWakeUpFromServer()
		{
			PlcList.Clear();
			NoPlcList.Clear();

			await UILockManager.Execute<bool>(UpdatePlcWakeUpFromServerTask());

			RefreshUI();

			if (PlcList.Count > 0)
			{
				StartPolling();
			}
		}

		/// <summary>
		/// Resets the stop flag before queuing so a later stop waits for this new worker rather
		/// than seeing the old worker's true value.
		/// </summary>
		private void StartPolling()
		{
			pollingStopped = false;
			ctsPolling = new CancellationTokenSource();

			// The token is passed as the work item's state object; RefreshingPolling casts it back
			// from object.
			ThreadPool.QueueUserWorkItem(new WaitCallback(o =>
			{
				RefreshingPolling(o);

			}), ctsPolling.Token);

		}

		/// <summary>
		/// Recuper les Machine lier au site et enregistre le normal status initial
		/// </summary>
		private async Task<bool> UpdatePlcWakeUpFromServerTask()
		{
			// Replaces the cached ride list that the polling loop later walks.
			RideList = (await Briteria.BusinessLogic.RepoManager.RideRepository.GetRideList()).ToList();

			// Rides are processed one at a time, awaiting each status call before the next ride.
			for (int i = 0; i < RideList.Count; i++)
			{
				if (RideList[i].Plc != null)
				{
					// The nested "_Plc = { ... }" initializer sets properties on the _Plc instance
					// the PlcForUI constructor already holds; it does not create a new one.
					PlcForUI plc = new PlcForUI
					{
						_Plc =
						{
							PlcId = RideList[i].Plc.PlcId,
							Description = RideList[i].Name,
						},
						ConnectionState_Value = 0,
						ActivityState_Value = 0
					};
					// Initial connection state comes from GetRideStatusForUI with false as its
					// second argument; the polling loop passes true.
					plc.ConnectionState_Value = await Briteria.BusinessLogic.RepoManager.RideRepository.GetRideStatusForUI(RideList[i], false);
					PlcList.Add(plc);
				}
				else
				{
					// Rides without a PLC reuse the PlcId field for their RideId, so that field's
					// meaning depends on the list.
					PlcForUI plc = new PlcForUI
					{
						_Plc =
						{
							PlcId = RideList[i].RideId,
							Description = RideList[i].Name,
						},
						ConnectionState_Value = 0,
						ActivityState_Value = 0
					};
					plc.ConnectionState_Value = await Briteria.BusinessLogic.RepoManager.RideRepository.GetRideStatusForUI(RideList[i], false);
					NoPlcList.Add(plc);
				}
			}

			return true;
		}

		/// <summary>
		/// Runs on a thread-pool thread until the token is cancelled. Each pass blocks on two
		/// status calls per ride, collects (key, status) pairs, applies changed values to PlcList,
		/// and posts one RefreshUI to the UI thread if anything changed. Each pass starts right
		/// after the previous one.
		/// </summary>
		public void RefreshingPolling(object o)
		{
			var activityStatusDict = new List<KeyValuePair<int, int>>();
			var connectionStatusDict = new List<KeyValuePair<int, int>>();

			var AnyModificationApplied = false;

			if (RideList != null)
			{
				while (true)
				{
					var token = (CancellationToken)o;
					// Every exit path sets pollingStopped before returning, which is what releases
					// StopPollingAndWaitForCompletion.
					if (token.IsCancellationRequested)
					{
						pollingStopped = true;
						return;
					}

					activityStatusDict.Clear();
					connectionStatusDict.Clear();

					for (int i = 0; i < RideList.Count; i++)
					{
						if (token.IsCancellationRequested)
						{
							pollingStopped = true;
							return;
						}

						// Stays -1 if the activity status call throws, so a failed query is stored
						// as -1.
						var status = -1;
						try
						{
							status = RideRepository.GetRideActivityStatusForUI(RideList[i]).Result;
						}
						catch (Exception)
						{
						}
						
						// Rides without a PLC are keyed -1; the lookups below search only PlcList
						// by PlcId.
						var newValue = new KeyValuePair<int, int>(RideList[i].Plc != null ? RideList[i].Plc.PlcId : -1, status);
						activityStatusDict.Add(newValue);

						if (token.IsCancellationRequested)
						{
							pollingStopped = true;
							return;
						}
						try
						{
							status = RideRepository.GetRideStatusForUI(RideList[i], true).Result;
						}
						catch (Exception)
						{

						}
						var konnectionNewValue = new KeyValuePair<int, int>(RideList[i].Plc != null ? RideList[i].Plc.PlcId : -1, status);
						connectionStatusDict.Add(konnectionNewValue);
					}

					// A return inside this lambda ends only the current entry; the while loop then
					// exits at its next token check.
					activityStatusDict.ForEach(kvp =>
					{
						if (token.IsCancellationRequested)
						{
							pollingStopped = true;
							return;
						}

						// For example, a pair (7, 2) updates the PlcList entry whose PlcId is 7
						// only if its activity value is not already 2; keys with no match give
						// index -1 and are skipped.
						var index = PlcList.FindIndex(UIplc => UIplc._Plc.PlcId == kvp.Key);
						if (index >= 0 && PlcList[index].ActivityState_Value != kvp.Value)
						{
							PlcList[index].ActivityState_Value = kvp.Value;

							AnyModificationApplied = true;
						}

					});

					connectionStatusDict.ForEach(kvp =>
					{
						if (token.IsCancellationRequested)
						{
							pollingStopped = true;
							return;
						}

						var index = PlcList.FindIndex(UIplc => UIplc._Plc.PlcId == kvp.Key);
						if (index >= 0 && PlcList[index].ConnectionState_Value != kvp.Value)
						{
							PlcList[index].ConnectionState_Value = kvp.Value;

							AnyModificationApplied = true;
						}

					});

					// Only one UI refresh is posted per pass, however many entries changed.
					if (AnyModificationApplied)
					{
						RunOnUiThread(() =>
						{
							RefreshUI();
						});
					}
					AnyModificationApplied = false;
				}
			}
		}

		/// <summary>
		/// The stop call runs synchronously before the first await, so the worker has exited before
		/// this method returns to its caller; polling restarts after the command completes.
		/// </summary>
		public async void SetEnableStatus(int _PlcId, bool EnableStatus)
		{
			StopPollingAndWaitForCompletion();

			await UILockManager.Execute<bool>(RideRepository.SetRideEnableStatus(_PlcId, EnableStatus));

			StartPolling();
		}

		/// <summary>
		/// Cancels and waits by sleeping in 10 ms steps until the worker sets pollingStopped.
		/// Returns at once if polling was never started or its source was already cancelled, as
		/// after an earlier stop.
		/// </summary>
		public void StopPollingAndWaitForCompletion()
		{
			if (ctsPolling != null && !ctsPolling.IsCancellationRequested)
			{
				ctsPolling.Cancel();

				ctsPolling.Dispose();

				while (true)
				{
					if (pollingStopped)
						break;
					Thread.Sleep(10);
				}
			}
		}

		public async void SetTestStatus(int _PlcId, bool RunStatus)
		{
			StopPollingAndWaitForCompletion();

			await UILockManager.Execute<bool>(RideRepository.SetTestStatus(_PlcId, RunStatus));

			StartPolling();
		}

		public async void SetTestStatusAndEnableStatus(int _PlcId, bool RunStatus, bool EnableStatus)
		{
			StopPollingAndWaitForCompletion();

			// The test-status command completes before the enable-status command is sent.
			await UILockManager.Execute<bool>(RideRepository.SetTestStatus(_PlcId, RunStatus));
			await UILockManager.Execute<bool>(RideRepository.SetRideEnableStatus(_PlcId, EnableStatus));

			StartPolling();
		}

		/// <summary>
		/// Reacts only to IsBusy changes: shows the "Busy" dialog while a UILockManager is busy and
		/// hides it otherwise. Any non-empty ErrorMessage is shown as a toast on each such change.
		/// </summary>
		public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == Briteria.DataBuffer.Common.GetPropertyName(() => UILockManager.IsBusy))
			{
				UILockManager modelView = sender as UILockManager;

				if (modelView != null && modelView.IsBusy)
				{
					PresentationManager.ShowMessageDialog(this, "Busy", "Retrieving ....");
				}
				else
				{
					PresentationManager.HideMessageDialog();
				}

				if (modelView != null)
				{
					var msg = modelView.ErrorMessage;
					if (!string.IsNullOrEmpty(msg))
						Toast.MakeText(this, msg, ToastLength.Long).Show();
				}
			}
		}

#endregion PlcWakeUp

		#region Adapter
		/// <summary>
		/// Adapter over a list of tiles. Each recycled row finds its item through the position
		/// stored in the LayPlc tag, and tap dialogs call back into the hosting PlcWakeUp, so the
		/// context must be that activity.
		/// </summary>
		private class PlcWakeUpSection : BaseAdapter
		{
			Context _Context;
			/// <summary>
			/// The same list object the activity owns, not a copy.
			/// </summary>
			List<PlcForUI> _PlcList;
			bool ShowPLC;

			public PlcWakeUpSection(Context context, List<PlcForUI> plcList, bool showPLC)
			{
				this._Context = context;
				this._PlcList = plcList;
				this.ShowPLC = showPLC;
			}

			//We are notified of data changes
			public void ChangeData(List<PlcForUI> plcList, bool showPLC)
			{
				this._PlcList = plcList;
				this.ShowPLC = showPLC;
			}

			//Number of elements in the data set
			public override int Count
			{
				get
				{
					return _PlcList.Count;
				}
			}

			//Get the object by its "position" in our list
			public override Java.Lang.Object GetItem(int position)
			{
				// Returns the description string, which Xamarin converts implicitly to a Java
				// object.
				return _PlcList[position]._Plc.Description;
			}

			//Get the id by its "position" in our list
			public override long GetItemId(int position)
			{
				// The id is the row's connection state code, not its position.
				return _PlcList[position].ConnectionState_Value;
			}

			//Display the information
			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				View view = null;

				if (convertView == null)
				{
					// Click handlers are attached only when a row view is first inflated; recycled
					// views keep them, and the handlers read the current row from the LayPlc tag
					// rather than capturing the position.
					view = ((LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.PlcInfoPreview, parent, false);

					view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Click += (s, arg) =>
					{
					};

					view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).Click += (s, arg) =>
					{

						// Chooses the dialog from the tapped row's connection state; codes other
						// than 0–5 match no case and the tap does nothing.
						switch (_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag].ConnectionState_Value)
						{
							case 0://Off
								{
									// On the PLC tab, YES sends an enable command; on the other
									// tab, YES only marks the tile as running locally.
									if (ShowPLC)
									{
										Button yesButton = new Button(_Context);
										yesButton.Text = "YES";
										yesButton.Click += async (s2, arg2) =>
										{
											((PlcWakeUp)_Context).SetEnableStatus(_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag]._Plc.PlcId, true);

											// SetEnableStatus is not awaited: it stops polling and
											// starts the command, then this line shows Connecting
											// at once. The restarted polling loop may later
											// replace that value.
											GoInConnecting(view);
										};

										Button notButton = new Button(_Context);
										notButton.Text = "NO";

										new UAlertDialog(_Context, Resource.Drawable.plc_file_warning, _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag]._Plc.Description, "Do you want connect " + _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag]._Plc.Description + "?", yesButton, notButton, false);
									}
									else
									{
										Button yesButton = new Button(_Context);
										yesButton.Text = "YES";
										yesButton.Click += async (s2, arg2) =>
										{
											GoInRun(view);
										};

										Button notButton = new Button(_Context);
										notButton.Text = "NO";

										new UAlertDialog(_Context, Resource.Drawable.plc_file_warning, _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag]._Plc.Description, "Do you want connect " + _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag]._Plc.Description + "?", yesButton, notButton, false);

									}
								}
								break;
							case 1://Connecting
							case 2://Test Mode
							case 3://Run
							case 4:// Alarm
							case 5://Warning
								{
									Button yesButton = new Button(_Context);
									yesButton.Text = "YES";
									yesButton.Click += (s2, arg2) =>
									{
										((PlcWakeUp)_Context).SetTestStatusAndEnableStatus(_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag]._Plc.PlcId, true, false);

										if (!ShowPLC)
											GoInDisconnected(view);
									};

									Button notButton = new Button(_Context);
									notButton.Text = "NO";

									new UAlertDialog(_Context, Resource.Drawable.plc_file_warning, _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag]._Plc.Description, "Do you want disconnect " + _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag]._Plc.Description + "?", yesButton, notButton, false);
								}
								break;
						}
					};

					view.FindViewById<LinearLayout>(Resource.Id.LayPlcImg_Container).Click += (s, arg) =>
					{
						// The image container is visible only in test mode (State3_TestMode), and
						// this check also limits the prompt to state 2.
						if (_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag].ConnectionState_Value == 2)//Test mode
						{
							Button yesButton = new Button(_Context);
							yesButton.Text = "YES";
							yesButton.Click += (s2, arg2) =>
							{
								((PlcWakeUp)_Context).SetTestStatus(_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag]._Plc.PlcId, false);

								if (!ShowPLC)
									GoInRun(view);
							};

							Button notButton = new Button(_Context);
							notButton.Text = "NO";

							new UAlertDialog(_Context, Resource.Drawable.plc_file_warning, _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag]._Plc.Description, "Do you want put " + _PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag]._Plc.Description + " in RUN?", yesButton, notButton, false);
						}
					};
				}
				else
				{
					view = convertView;
				}

				if (view != null)
				{
					// Rebinding updates the tag to the current position, which keeps the click
					// handlers above pointed at the right item after recycling.
					view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag = position;
					view.FindViewById<TextView>(Resource.Id.PlcText).Text = _PlcList[position]._Plc.Description;

					view.FindViewById<ImageView>(Resource.Id.ImgPlcIcon).Visibility = ViewStates.Visible;
					// Activity code 1 shows the rotating arrow, 2 the gear; any other value,
					// including -1 from a failed query, hides the icon.
					switch (_PlcList[position].ActivityState_Value)
					{
						case 1://Run
							view.FindViewById<ImageView>(Resource.Id.ImgPlcIcon).SetImageResource(Resource.Drawable.rotating_arrow_icon);
							break;
						case 2://Working
							view.FindViewById<ImageView>(Resource.Id.ImgPlcIcon).SetImageResource(Resource.Drawable.gear_icon);
							break;
						default:
							view.FindViewById<ImageView>(Resource.Id.ImgPlcIcon).Visibility = ViewStates.Invisible;
							break;
					}

					// A code outside 0–5 matches no case, so no styling method runs for that row.
					switch (_PlcList[position].ConnectionState_Value)
					{
						case 0://Off
							State1_Off(view);
							break;
						case 1://Connecting
							State2_Connecting(view);
							break;
						case 2://Test Mode
							State3_TestMode(view);
							break;
						case 3://Run
							State4_Run(view);
							break;
						case 4: // Allarme
							State4_Alarm(view);
							break;
						case 5://Warning
							State4_Warning(view);
							break;

					}
				}

				return view;
			}


			/// <summary>
			/// Each state method sets the tile background, the image container visibility and the
			/// image, and all except Connecting clear any running blink animation.
			/// </summary>
			private void State1_Off(View view)
			{
				view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).SetBackgroundResource(Resource.Drawable.plc_tile_poweroff);
				view.FindViewById<LinearLayout>(Resource.Id.LayPlcImg_Container).Visibility = ViewStates.Invisible;
				view.FindViewById<ImageView>(Resource.Id.ImgPlc).SetImageResource(Resource.Drawable.plc_file_poweroff);

				view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).ClearAnimation();
				view.FindViewById<ImageView>(Resource.Id.ImgPlc).ClearAnimation();
			}

			private void State2_Connecting(View view)
			{
				view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).SetBackgroundResource(Resource.Drawable.plc_tile_connecting);
				view.FindViewById<LinearLayout>(Resource.Id.LayPlcImg_Container).Visibility = ViewStates.Invisible;
				view.FindViewById<ImageView>(Resource.Id.ImgPlc).SetImageResource(Resource.Drawable.plc_file_connecting);

				// Blinks by fading from transparent to opaque over 250 ms after a 50 ms start
				// offset, then reversing, repeating forever; the same animation object runs on
				// both the tile and the image.
				Animation anim = new AlphaAnimation(0.0f, 1.0f);
				anim.Duration = 250; //You can manage the blinking time with this parameter
				anim.StartOffset = 50;
				anim.RepeatMode = Android.Views.Animations.RepeatMode.Reverse;
				anim.RepeatCount = Animation.Infinite;
				view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).StartAnimation(anim);
				view.FindViewById<ImageView>(Resource.Id.ImgPlc).StartAnimation(anim);
			}

			private void State3_TestMode(View view)
			{
				view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).SetBackgroundResource(Resource.Drawable.plc_tile_poweronnoprocess);
				// The only state that shows the image container, which makes the test-to-run tap
				// target reachable.
				view.FindViewById<LinearLayout>(Resource.Id.LayPlcImg_Container).Visibility = ViewStates.Visible;
				view.FindViewById<ImageView>(Resource.Id.ImgPlc).SetImageResource(Resource.Drawable.plc_file_poweronnoprocess);

				view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).ClearAnimation();
				view.FindViewById<ImageView>(Resource.Id.ImgPlc).ClearAnimation();
			}

			private void State4_Run(View view)
			{
				view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).SetBackgroundResource(Resource.Drawable.plc_tile_poweronprocess);
				view.FindViewById<LinearLayout>(Resource.Id.LayPlcImg_Container).Visibility = ViewStates.Invisible;
				view.FindViewById<ImageView>(Resource.Id.ImgPlc).SetImageResource(Resource.Drawable.plc_file_poweronprocess);

				view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).ClearAnimation();
				view.FindViewById<ImageView>(Resource.Id.ImgPlc).ClearAnimation();
			}

			/// <summary>
			/// Alarm and Warning share the error tile and differ only in the image.
			/// </summary>
			private void State4_Alarm(View view)
			{
				view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).SetBackgroundResource(Resource.Drawable.plc_tile_error);
				view.FindViewById<LinearLayout>(Resource.Id.LayPlcImg_Container).Visibility = ViewStates.Invisible;
				view.FindViewById<ImageView>(Resource.Id.ImgPlc).SetImageResource(Resource.Drawable.plc_file_warning);

				view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).ClearAnimation();
				view.FindViewById<ImageView>(Resource.Id.ImgPlc).ClearAnimation();
			}
			private void State4_Warning(View view)
			{
				view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).SetBackgroundResource(Resource.Drawable.plc_tile_error);
				view.FindViewById<LinearLayout>(Resource.Id.LayPlcImg_Container).Visibility = ViewStates.Invisible;
				view.FindViewById<ImageView>(Resource.Id.ImgPlc).SetImageResource(Resource.Drawable.plc_file_error);

				view.FindViewById<LinearLayout>(Resource.Id.LayMainMenu_Container).ClearAnimation();
				view.FindViewById<ImageView>(Resource.Id.ImgPlc).ClearAnimation();
			}

			/// <summary>
			/// Sets the state on the tagged item and restyles this one view directly, without
			/// notifying the adapter.
			/// </summary>
			public void GoInConnecting(View view)
			{
				_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag].ConnectionState_Value = 1;
				State2_Connecting(view);
			}

			public void GoInDisconnected(View view)
			{
				_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag].ConnectionState_Value = 0;
				State1_Off(view);
			}

			public void GoInRun(View view)
			{
				_PlcList[(int)view.FindViewById<RelativeLayout>(Resource.Id.LayPlc).Tag].ConnectionState_Value = 3;
				State4_Run(view);
			}

			
		}
	}

	#endregion Adapter
}
