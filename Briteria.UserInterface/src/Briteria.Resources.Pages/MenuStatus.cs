/*
 * Shows a status menu whose four rows each open a child screen: PLC status, wakeup, test or alarm.
 * Each child gets a one-item breadcrumb list under its own key, "PreviousPage" set to
 * "MenuStatus", and a right-to-left slide, and is started with request code 0. When a child
 * returns, OnActivityResult plays the slide named by its "Translation" extra. If the child reports
 * "MainMenu", OnBack relays that value so each screen in the chain finishes in turn. OnBack hands
 * Result.Canceled and a left-to-right hint to whoever started this screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.Resources.UserControls;
using System.Collections.Generic;
using Briteria.BusinessLogic;
using rides.protocol;
using System.Linq;

namespace Briteria.Resources.Pages
{
	[Activity(Label = "Menu Activity", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
	class MenuStatus : UActivity
	{

		/// <summary>
		/// Gives the UActivity base the id of this page's top view inside the menu layout.
		/// </summary>
		protected override int TopLayoutResourceId()
		{
			return Resource.Id.activitybodymenugeneric;
		}

		/// <summary>
		/// A non-null previousPage replaces the value this screen was started with. Null passes the
		/// starter's own "PreviousPage" back unchanged.
		/// </summary>
		public override void OnBack(string previousPage)
		{
			Intent resultIntent = new Intent();
			if (previousPage != null)
			{
				resultIntent.PutExtra("PreviousPage", previousPage);
			}
			else
			{
				resultIntent.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
			}
			// The starter reads this key in its OnActivityResult to pick the reverse slide, so the
			// screen appears to leave to the right.
			resultIntent.PutExtra("Translation", "LeftToRight");
			SetResult(Result.Canceled, resultIntent);
			Finish();
		}

		protected override void OnResume()
		{
			base.OnResume();

			// The shared receiver is pointed at this activity each time it comes to the front,
			// before the network indicator is refreshed.
			Briteria.UserInterface.Resources.Receivers.Receivers.BR.updateReceiverContext(this);
			refreshNetworkStatus();
		}
		protected override void OnCreate(Bundle bundle)
		{
			((Briteria.UserInterface.Resources.pages.UnhandledExceptionApplication)this.Application).CurrentActivity = this;
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.pageMenuStatus);

			// The breadcrumb list sent by the starter under "MenuStatusPath" feeds the base Init.
			Init(Intent.GetStringArrayListExtra("MenuStatusPath").ToList());

			Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
			RequestedOrientation = ScreenOrientation.Portrait;	//PORTRAIT


			// All four row handlers follow one pattern: the child reads its breadcrumb under its
			// own "...Path" key and is told it came from "MenuStatus".
			FindViewById<LinearLayout>(Resource.Id.RowHead).Click += delegate
			{

				Intent _intent = new Intent(this, typeof(PlcStatus));
				List<string> Breadcrumbs = new List<string> { "PLC Status" };
				_intent.PutStringArrayListExtra("PlcStatusPath", Breadcrumbs);

				_intent.PutExtra("PreviousPage", "MenuStatus");
				StartActivityForResult(_intent, 0);
				OverridePendingTransition(Resource.Animation.activity_slide_in_right, Resource.Animation.activity_slide_out_left);
			};

			FindViewById<LinearLayout>(Resource.Id.WakeUp).Click += delegate
			{
				Intent _intent = new Intent(this, typeof(PlcWakeUp));
				List<string> Breadcrumbs = new List<string> { "Rides Wakeup" };
				_intent.PutStringArrayListExtra("PlcWakeUpPath", Breadcrumbs);

				_intent.PutExtra("PreviousPage", "MenuStatus");
				StartActivityForResult(_intent, 0);
				OverridePendingTransition(Resource.Animation.activity_slide_in_right, Resource.Animation.activity_slide_out_left);
			};

			FindViewById<LinearLayout>(Resource.Id.Test).Click += delegate
			{
				Intent _intent = new Intent(this, typeof(PlcTest));
				List<string> Breadcrumbs = new List<string> { "PLC Test" };
				_intent.PutStringArrayListExtra("PlcTestPath", Breadcrumbs);

				_intent.PutExtra("PreviousPage", "MenuStatus");
				StartActivityForResult(_intent, 0);
				OverridePendingTransition(Resource.Animation.activity_slide_in_right, Resource.Animation.activity_slide_out_left);
			};

			FindViewById<LinearLayout>(Resource.Id.Alarm).Click += delegate
			{
				Intent _intent = new Intent(this, typeof(PlcAlarm));
				List<string> Breadcrumbs = new List<string> { "Create Warning" };
				_intent.PutStringArrayListExtra("PlcAlarmPath", Breadcrumbs);

				_intent.PutExtra("PreviousPage", "MenuStatus");
				StartActivityForResult(_intent, 0);
				OverridePendingTransition(Resource.Animation.activity_slide_in_right, Resource.Animation.activity_slide_out_left);
			};

		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (data != null)
			{
				// Checked in order: "TopToBottom" slides in from the top, "LeftToRight" slides in
				// from the left, and any other value plays no override.
				if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
				{
					OverridePendingTransition(Resource.Animation.activity_slide_in_top, Resource.Animation.activity_slide_out_bottom);
				}
				else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
				{
					OverridePendingTransition(Resource.Animation.activity_slide_in_left, Resource.Animation.activity_slide_out_right);
				}

				string pp = data.GetStringExtra("PreviousPage");

				// A child asked to go back to the main menu, so this screen finishes too and
				// passes "MainMenu" further up.
				if (pp == "MainMenu")
				{
					OnBack("MainMenu");
				}
			}
		}


	}
}
