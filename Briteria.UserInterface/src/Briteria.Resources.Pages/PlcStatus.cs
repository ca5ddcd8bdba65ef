/*
 * Shows the rides that have a PLC as a list, with an activity icon and a connection icon on each
 * row. On create, and again whenever a child page returns, it loads every ride from
 * RepoManager.RideRepository under UILockManager, builds PlcList and binds it through the nested
 * adapter. If any rows exist, it starts a thread-pool loop that re-reads each ride's statuses once
 * a second and asks the UI thread to redraw when a value changed. The UI thread and that worker
 * share ctsPolling and pollingStopped. StopPollingAndWaitForCompletion cancels the worker and
 * waits for it before the page goes back, is destroyed or opens a row's details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.BusinessLogic;
using Briteria.DataBuffer;
using Briteria.DataLogic;
using Briteria.Resources.UserControls;
using Briteria.UIEntities.Entities;
using rides.protocol;
using Briteria.Utils;

namespace Briteria.Resources.Pages
{
	[Activity(Label = "Status", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
	class PlcStatus : UActivity, GestureDetector.IOnGestureListener
	{
		#region Private Fields

		/// <summary>
		/// Header row showing the park name and a back arrow; tapping it acts like Back.
		/// </summary>
		private UGen_ListItemButton _StatusView;
		private ListView _PlcFoundSection;


		/// <summary>
		/// Created on the first RefreshUI and reused afterwards.
		/// </summary>
		private PlcFoundSectionAdapter _PlcFoundSectionAdapter;
		private LinearLayout.LayoutParams listStatusLP;

		/// <summary>
		/// Holds every ride from the last load, including rides without a PLC. Polling walks all of
		/// them, but a ride without a PLC finds no PlcList entry and its values are dropped.
		/// </summary>
		private List<Ride> RideList = new List<Ride>();
		
		/// <summary>
		/// Volatile because the polling worker writes it and the UI thread reads it in a spin loop;
		/// the worker sets it to true right before returning on cancellation.
		/// </summary>
		private volatile bool pollingStopped;
		/// <summary>
		/// Replaced by each StartPolling call.
		/// </summary>
		private CancellationTokenSource ctsPolling;

		/// <summary>
		/// Replaced by a new list on every load; the adapter is handed the new reference in
		/// RefreshUI.
		/// </summary>
		List<PlcForUI> PlcList;
		#endregion


		#region BaseActivity Abstracts

		protected override int TopLayoutResourceId()
		{
			return Resource.Id.activitybodystatusmaintop;
		}
		/// <summary>
		/// Polling is stopped first so the worker no longer touches PlcList once the page finishes.
		/// The given previousPage is forwarded, otherwise the one this page received is passed
		/// back, together with a LeftToRight transition hint.
		/// </summary>
		public override void OnBack(string previousPage = null)
		{
			StopPollingAndWaitForCompletion();
			Intent resultIntent = new Intent();
			if (previousPage != null)
			{
				resultIntent.PutExtra("PreviousPage", previousPage);
			}
			else
			{
				resultIntent.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
			}
			resultIntent.PutExtra("Translation", "LeftToRight");
			SetResult(Result.Canceled, resultIntent);
			Finish();
		}
		protected override void OnResume()
		{
			base.OnResume();
			// Points the shared receiver at this activity before the network status is refreshed.
			Briteria.UserInterface.Resources.Receivers.Receivers.BR.updateReceiverContext(this);
			refreshNetworkStatus();
		}
		protected override void OnDestroy()
		{
			StopPollingAndWaitForCompletion();
			base.OnDestroy();
		}
		protected override void OnCreate(Bundle bundle)
		{
			((Briteria.UserInterface.Resources.pages.UnhandledExceptionApplication)this.Application).CurrentActivity = this;
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.pagePlcStatusMain);

			// Expects the caller to supply the "PlcStatusPath" breadcrumb list; when the extra is
			// absent GetStringArrayListExtra returns null and ToList throws.
			Init(Intent.GetStringArrayListExtra("PlcStatusPath").ToList());

			Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
			RequestedOrientation = ScreenOrientation.Portrait; //PORTRAIT

			PlcList = new List<PlcForUI>();
			_StatusView = new UGen_ListItemButton(this);
			_StatusView.Init(FindViewById<LinearLayout>(Resource.Id.StatusView),true);
			_StatusView.SetTextStyleBody(Resource.Style.Body3_Link);
			_StatusView.SetBody(RRConstants.ParkName, null);
			_StatusView.SetImageArrow(Resource.Drawable.Back_Arrow_Radio_Button);
			_StatusView.ShowBorder(false);
			_StatusView.SetSeparatorColor(Resource.Color.C06_WhiteRemo);

			_StatusView._View.FindViewById<LinearLayout>(Resource.Id.Layout1).Click += delegate
			{
				OnBack();
			};


			_PlcFoundSection = FindViewById<ListView>(Resource.Id.PlcFoundSection);
			_PlcFoundSection.SetBackgroundResource(Resource.Color.PanelItem_Back);

			// async void, so OnCreate returns before the rides arrive; the list is bound when the
			// load completes.
			UpdatePlcStatusFromServer();
			
		   }





		#endregion

		#region RC events

		/// <summary>
		/// Must run on the UI thread, which is why the polling loop posts it with RunOnUiThread.
		/// The first call creates the adapter on the current PlcList; later calls swap in the
		/// current list reference and notify so the rows rebind.
		/// </summary>
		void RefreshUI()
		{
			if (_PlcFoundSectionAdapter == null)
			{
				_PlcFoundSectionAdapter = new PlcFoundSectionAdapter(this,  PlcList);
				_PlcFoundSection.Adapter = _PlcFoundSectionAdapter;
				listStatusLP = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			}
			else
			{
				_PlcFoundSectionAdapter.ChangeData(PlcList);
				_PlcFoundSectionAdapter.NotifyDataSetChanged();
			}
		}
		#endregion

		#region activity results
		/// <summary>
		/// Any returning child page triggers a full reload and a new polling run. When data is
		/// non-null it is expected to carry a "Translation" extra, which selects the closing
		/// animation.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			UpdatePlcStatusFromServer();

			if (data != null)
			{
				if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
				{
					OverridePendingTransition(Resource.Animation.activity_slide_in_top, Resource.Animation.activity_slide_out_bottom);
				}
				else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
				{
					OverridePendingTransition(Resource.Animation.activity_slide_in_left, Resource.Animation.activity_slide_out_right);
				}

				string pp = data.GetStringExtra("PreviousPage");

				// A child heading back to the main menu makes this page close as well, passing
				// "MainMenu" on so the chain keeps unwinding.
				if (pp == "MainMenu")
				{
					OnBack("MainMenu");
				}
			}
		}
		#endregion

		#region Key events
		/// <summary>
		/// OnBack finishes the activity, then the base key handling still runs.
		/// </summary>
		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				OnBack();
			}
			return base.OnKeyDown(keyCode, e);
		}
		#endregion

		#region Touch events
		/// <summary>
		/// Consumes every touch event on the activity.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			return true;
		}

		#endregion

		#region gesture callback
		/// <summary>
		/// Gesture callbacks accept the events but take no action.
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


		#region Collection screen manager

		/// <summary>
		/// PlcList gets a new list before the load so the adapter keeps drawing the old one until
		/// RefreshUI swaps it. Polling starts only when at least one ride has a PLC and the page is
		/// not finishing. For example, three rides with one PLC give Count 1, so polling starts.
		/// </summary>
		async void UpdatePlcStatusFromServer()
		{
			PlcList = new List<PlcForUI>();
			await UILockManager.Execute(UpdatePlcStatusFromServerTask());
			RefreshUI();
			if (PlcList.Count > 0 && !IsFinishing)
			{
				StartPolling();
			}
		}

		/// <summary>
		/// Each ride with a non-null Plc becomes a row, with RideId as PlcId and Name as
		/// Description. The Unconnected value set first is overwritten by GetRideStatusForUI called
		/// with false, whereas the poll passes true. Always returns true.
		/// </summary>
		async Task<bool> UpdatePlcStatusFromServerTask()
		{
			PlcList.Clear();
			RideList = (await RepoManager.RideRepository.GetRideList()).ToList();
			for (int i = 0; i < RideList.Count; i++)
			{
				if (RideList[i].Plc != null)
				{
					PlcForUI plc = new PlcForUI();
					plc._Plc.PlcId = RideList[i].RideId;
					plc._Plc.Description = RideList[i].Name;
					plc.ConnectionState_Value = (int)UIEntities.Entities.PlcStatus.Unconnected;
					plc.ActivityState_Value = await RepoManager.RideRepository.GetRideActivityStatusForUI(RideList[i]);
					plc.ConnectionState_Value = await RepoManager.RideRepository.GetRideStatusForUI(RideList[i], false);
					PlcList.Add(plc);
				}
			}
			return true;
		}

		/// <summary>
		/// The flag is reset before queuing so the next stop waits for this worker; the token is
		/// passed as the work item state and cast back inside the loop.
		/// </summary>
		private void StartPolling()
		{
			pollingStopped = false;
			ctsPolling = new CancellationTokenSource();
			ThreadPool.QueueUserWorkItem(o => RefreshingPolling(o), ctsPolling.Token);
		}

		/// <summary>
		/// Runs until cancelled. Each cycle sleeps one second, collects (RideId, value) pairs for
		/// all rides by blocking on the repository tasks, then applies them to PlcList by matching
		/// PlcId. Cancellation is checked between steps, and every exit sets pollingStopped.
		/// Example: if row 7 holds activity 1 and the poll yields (7, 2), the row becomes 2, the
		/// flag turns true and a redraw is queued.
		/// </summary>
		public void RefreshingPolling(object o)
		{
			List<KeyValuePair<int, int>> ConnectionStatus = new List<KeyValuePair<int, int>>();
			List<KeyValuePair<int, int>> ActivityStatus = new List<KeyValuePair<int, int>>();
			bool AnyModificationApplied = false;

			if (RideList != null)
			{
				while (true)
				{
					Thread.Sleep(1000);
					CancellationToken token = (CancellationToken)o;
					if (token.IsCancellationRequested)
					{
						pollingStopped = true;
						return;
					}

					ConnectionStatus.Clear();
					ActivityStatus.Clear();

					//Retrieving new statuses
					for (int i = 0; i < RideList.Count; i++)
					{
						if (token.IsCancellationRequested)
						{
							pollingStopped = true;
							return;
						}

						int updatedActivityValue = RepoManager.RideRepository.GetRideActivityStatusForUI(RideList[i]).Result;
						if (token.IsCancellationRequested)
						{
							pollingStopped = true;
							return;
						}
						KeyValuePair<int, int> analyzerActivity = new KeyValuePair<int, int>(RideList[i].RideId, updatedActivityValue);
						ActivityStatus.Add(analyzerActivity);

						if (token.IsCancellationRequested)
						{
							pollingStopped = true;
							return;
						}

						int updatedConnectionValue = RepoManager.RideRepository.GetRideStatusForUI(RideList[i],true).Result;
						KeyValuePair<int, int> analyzerConnection = new KeyValuePair<int, int>(RideList[i].RideId, updatedConnectionValue);
						ConnectionStatus.Add(analyzerConnection);

					}
					if (token.IsCancellationRequested)
					{
						pollingStopped = true;
						return;
					}

					//Apply the new statuses
					ActivityStatus.ForEach(delegate (KeyValuePair<int, int> kvp)
					{
						// This return only skips the current pair; the check after ForEach ends
						// the worker.
						if (token.IsCancellationRequested)
						{
							pollingStopped = true;
							return;
						}

						int index = PlcList.FindIndex(UIplc => UIplc._Plc.PlcId == kvp.Key);
						if (index >= 0 && PlcList[index].ActivityState_Value != kvp.Value)
						{
							PlcList[index].ActivityState_Value = kvp.Value;
							AnyModificationApplied = true;
						}
					});
					if (token.IsCancellationRequested)
					{
						pollingStopped = true;
						return;
					}

					ConnectionStatus.ForEach(delegate (KeyValuePair<int, int> kvp)
					{
						if (token.IsCancellationRequested)
						{
							pollingStopped = true;
							return;
						}
						int index = PlcList.FindIndex(UIplc => UIplc._Plc.PlcId == kvp.Key);
						if (index >= 0 && PlcList[index].ConnectionState_Value != kvp.Value)
						{
							PlcList[index].ConnectionState_Value = kvp.Value;
							AnyModificationApplied = true;
						}
					});

					// A redraw is posted only when something changed; the flag is cleared for the
					// next cycle.
					if (AnyModificationApplied)
					{
						this.RunOnUiThread(() => RefreshUI());
					}
					AnyModificationApplied = false;
				}
			}
		}

		/// <summary>
		/// Acts only when a source exists and is not yet cancelled, so a second call does nothing.
		/// The spin can last about one second plus a repository call, because the worker notices
		/// cancellation only after Sleep or between its steps.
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

		
		#endregion


		#region Adapters

		/// <summary>
		/// The row view's Tag stores its current position, so the click handler reads the right
		/// entry even after the view is recycled for another row.
		/// </summary>
		private class PlcFoundSectionAdapter : BaseAdapter
		{
			Android.Content.Context _Context;
			List<PlcForUI> _PlcList;
			public PlcFoundSectionAdapter(Android.Content.Context context, List<PlcForUI> plcList)
			{
				_Context = context;
				_PlcList = plcList;
			}
			public void ChangeData(List<PlcForUI> plcList)
			{
				_PlcList = plcList;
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
				return _PlcList[position]._Plc.Description;
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				View View;
				if (convertView == null)
				{
					View = ((LayoutInflater)_Context.GetSystemService(Android.Content.Context.LayoutInflaterService)).Inflate(Resource.Layout.panelplcstatusrow, parent, false);
					// The handler is attached once, when the view is inflated. It stops polling,
					// then opens PlcStatusDetails for a result, so returning reloads this page.
					View.FindViewById<RelativeLayout>(Resource.Id.PanelRow).Click += delegate
					{
						((PlcStatus)_Context).StopPollingAndWaitForCompletion();
						Intent intentObject = new Intent(_Context, typeof(PlcStatusDetails));
						List<string> Breadcrumbs = new List<string> { "Status" };
						intentObject.PutStringArrayListExtra("PlcStatusDetailsPath", Breadcrumbs);

						intentObject.PutExtra("PreviousPage", "MenuStatus");
						intentObject.PutExtra("PlcStatusDetails_PlcName", _PlcList[(int)(View.FindViewById<RelativeLayout>(Resource.Id.PanelRow).Tag)]._Plc.Description);
						intentObject.PutExtra("PlcStatusDetails_PlcID", _PlcList[(int)(View.FindViewById<RelativeLayout>(Resource.Id.PanelRow).Tag)]._Plc.PlcId);
						((Activity)_Context).StartActivityForResult(intentObject, 0);
						((Activity)_Context).OverridePendingTransition(Resource.Animation.activity_slide_in_right, Resource.Animation.activity_slide_out_left);
					};
				}
				else
				{
					View = convertView;
				}

				View.FindViewById<RelativeLayout>(Resource.Id.PanelRow).Tag = position;
				View.FindViewById<TextView>(Resource.Id.PlcName).Text = _PlcList[position]._Plc.Description;

				// Functioning and ManuallyStopped show the same drawable. Any other value hides
				// the icon but keeps its space.
				switch (_PlcList[position].ActivityState_Value)
				{
					case (int)DataLogic.Enumerations.ActivityStatusForUI.Functioning:
						View.FindViewById<ImageView>(Resource.Id.StateImageView).Visibility = ViewStates.Visible;
						View.FindViewById<ImageView>(Resource.Id.StateImageView).SetImageResource(Resource.Drawable.plc_high_security);
						break;
					case (int)DataLogic.Enumerations.ActivityStatusForUI.ManuallyStopped:
						View.FindViewById<ImageView>(Resource.Id.StateImageView).Visibility = ViewStates.Visible;
						View.FindViewById<ImageView>(Resource.Id.StateImageView).SetImageResource(Resource.Drawable.plc_high_security);
						break;
					default:
						View.FindViewById<ImageView>(Resource.Id.StateImageView).Visibility = ViewStates.Invisible;
						break;
				}


				// Recycled views may still carry the flashing animation from another row, so every
				// case except Searching clears it. A value that matches no case leaves the icon
				// from the previous binding.
				switch (_PlcList[position].ConnectionState_Value)
				{

					case (int)UIEntities.Entities.PlcStatus.Error: //Yellow with exclamation point
						View.FindViewById<ImageView>(Resource.Id.ConnectionImageView).ClearAnimation();
						View.FindViewById<ImageView>(Resource.Id.ConnectionImageView).SetImageResource(Resource.Drawable.Headset_Icon_Yellow);
						break;
					case (int)UIEntities.Entities.PlcStatus.Searching: // Blue dots flashing
						// Fades 0 to 1 over 250 ms, reversing forever after a 50 ms start offset.
						Android.Views.Animations.Animation anim = new Android.Views.Animations.AlphaAnimation(0.0f, 1.0f);

						anim.Duration = 250;
						anim.StartOffset = 50;

						anim.RepeatMode = Android.Views.Animations.RepeatMode.Reverse;
						anim.RepeatCount = Android.Views.Animations.Animation.Infinite;

						View.FindViewById<ImageView>(Resource.Id.ConnectionImageView).StartAnimation(anim);
						View.FindViewById<ImageView>(Resource.Id.ConnectionImageView).SetImageResource(Resource.Drawable.Headset_Icon_Connecting);
						break;
					case (int)UIEntities.Entities.PlcStatus.Connected: // Green wifi icon
						View.FindViewById<ImageView>(Resource.Id.ConnectionImageView).ClearAnimation();
						View.FindViewById<ImageView>(Resource.Id.ConnectionImageView).SetImageResource(Resource.Drawable.Headset_Icon_Green);
						break;
					case (int)UIEntities.Entities.PlcStatus.Unconnected://Unconnected
						View.FindViewById<ImageView>(Resource.Id.ConnectionImageView).ClearAnimation();
						View.FindViewById<ImageView>(Resource.Id.ConnectionImageView).SetImageResource(Resource.Drawable.Headset_Icon_Blue);
						break;
					case (int)UIEntities.Entities.PlcStatus.NoSignal: //Red wifi icon with x - fail to connect
						View.FindViewById<ImageView>(Resource.Id.ConnectionImageView).ClearAnimation();
						View.FindViewById<ImageView>(Resource.Id.ConnectionImageView).SetImageResource(Resource.Drawable.Headset_Icon_Red);
						break;
					case (int)UIEntities.Entities.PlcStatus.Unknown: //Unknown icon
						View.FindViewById<ImageView>(Resource.Id.ConnectionImageView).ClearAnimation();
						View.FindViewById<ImageView>(Resource.Id.ConnectionImageView).SetImageResource(Resource.Drawable.Headset_Icon_Unknown);
						break;
				}


				return View;
			}
		}

		#endregion


		#region UILockerListener
		/// <summary>
		/// Reacts only to IsBusy changes; the null stub is used only to build the property name
		/// from the expression. The dialog shows while busy and hides otherwise, and any non-empty
		/// ErrorMessage is shown as a long toast.
		/// </summary>
		public override void Activity_OnBusy(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			UILockManager stub = null;
			if (args.PropertyName == Common.GetPropertyName(() => stub.IsBusy))
			{
				var s = sender as UILockManager;

				if ((s != null) && s.IsBusy)
				{
					PresentationManager.ShowMessageDialog(this, "Busy", "Retrieving ....");
				}
				else
				{
					PresentationManager.HideMessageDialog();
				}

				if (s != null)
				{
					var error = s.ErrorMessage;
					if (!String.IsNullOrEmpty(error))
					{
						Toast.MakeText(this, error, ToastLength.Long).Show();

					}
				}

			}
		}
		#endregion

	}
}
