/*
 * Shows the status menu page, with buttons that each open a child page: PLC status, ride wake-up,
 * PLC test and warning report. OnCreate wires every button to start its child for a result. Each
 * child gets a one-entry breadcrumb path list under its own extra key, plus a PreviousPage extra
 * set to "MenuStatus". When a child returns, OnActivityResult plays the transition the child asked
 * for. If the child reports MainMenu as PreviousPage, this page also finishes through OnBack, so a
 * return to the main menu passes up the whole chain.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using System;


using R = Briteria.UserInterface.Resource.Layout;
using ID = Briteria.UserInterface.Resource.Id;

namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// Menù Status page
    /// </summary>
    [Activity(Label = "Status Menu", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class MenuStatus : UActivity
    {
        #region Overrides
        /// <summary>
        /// The base activity gets the header view id from this override, and this page uses the
        /// shared LayoutHeader.
        /// </summary>
        protected override int TopLayoutResourceId()
        {
            return ID.LayoutHeader;
        }
        #endregion

        #region Ovverride Actions

        public override void OnBack(string previousPage = null)
        {
            var intent = new Android.Content.Intent();
            // With no explicit argument, the PreviousPage extra this page was started with is
            // passed back unchanged. OnActivityResult passes "MainMenu" explicitly so that the
            // parent also sees MainMenu and closes in turn.
            intent.PutExtra("PreviousPage", (previousPage == null) ? Intent.GetStringExtra("PreviousPage") : previousPage);
            // The parent reads this value back through GuiHelper.ExecuteTransition in its own
            // OnActivityResult to pick the closing animation.
            intent.PutExtra("Transition", (int)Common.RRConstants.Transition.LeftToRight); // Previous activity is inserted to left
            SetResult(Android.App.Result.Ok, intent);
            Finish();
        }

        protected override void OnResume()
        {
           
            base.OnResume();
            // Runs on every return to the foreground, not just on creation, so broadcasts are
            // bound to this activity while it is visible.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }
        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;

            // CurrentActivity is assigned just before this call, so a crash inside base.OnCreate
            // is already logged under this page's name.
            base.OnCreate(bundle);
            // The layout must be inflated before the FindViewById calls below; without it they
            // return null and the Click subscriptions throw.
            SetContentView(R.Pg_MenuStatus);

            // Get intent parameters
            Init(Intent.GetStringArrayListExtra("MenuStatusPath")?.ToList());

            // StateHidden keeps the keyboard closed on entry, and AdjustResize shrinks the layout
            // instead of covering it if a keyboard opens.
            Window.SetSoftInputMode(SoftInput.StateHidden | SoftInput.AdjustResize);
            // FullScreen Screen and Layout style
            RequestedOrientation = ScreenOrientation.SensorPortrait; // unavailablePortrait

            // On click Status PLC
            FindViewById<LinearLayout>(ID.MenuStatus_plc_status_button).Click += (sender, arg) =>
            {
                var intent = new Android.Content.Intent(this, typeof(PlcStatus));
                // The breadcrumb list holds only this menu entry's label, which is the same string
                // LocalizeResources puts on the button.
                var stringList = new List<string> { AppResources.MenuStatus_path_plc_status };
                intent.PutStringArrayListExtra("PlcStatusPath", stringList);
                intent.PutExtra("PreviousPage", nameof(MenuStatus));

                // Every child uses request code 0, and OnActivityResult reacts only to the
                // returned intent, not to the code.
                StartActivityForResult(intent, 0);
                // This overrides the default activity animation for the forward navigation; the
                // reverse animation is chosen from the child's Transition extra on return.
                OverridePendingTransition(Resource.Animation.nav_default_enter_anim, Resource.Animation.activity_close_exit);
            };

            // On click rides wake up
            FindViewById<LinearLayout>(ID.MenuStatus_wakeup_button).Click += (sender, arg) =>
            {
                var intent = new Android.Content.Intent(this, typeof(PlcWakeUp));
                intent.PutStringArrayListExtra("PlcWakeUpPath", new List<string> { AppResources.MenuStatus_path_rides_wakeup });
                intent.PutExtra("PreviousPage", nameof(MenuStatus));

                StartActivityForResult(intent, 0);
                OverridePendingTransition(Resource.Animation.nav_default_enter_anim, Resource.Animation.activity_close_exit);
            };

            // Remove test from briteria
            FindViewById<LinearLayout>(ID.MenuStatus_plc_test_button).Visibility = ViewStates.Gone;

            // On click Status PLC Test
            FindViewById<LinearLayout>(ID.MenuStatus_plc_test_button).Click += (sender, arg) =>
            {
                // This handler stays attached, but a view with visibility Gone receives no taps,
                // so it does not fire while the button is hidden.
                var intent = new Android.Content.Intent(this, typeof(PlcTest));
                var stringList = new List<string> { AppResources.MenuStatus_path_plc_test };
                intent.PutStringArrayListExtra("PlcTestPath", stringList);
                intent.PutExtra("PreviousPage", nameof(MenuStatus));

                StartActivityForResult(intent, 0);
                OverridePendingTransition(Resource.Animation.nav_default_enter_anim, Resource.Animation.activity_close_exit);
            };

            // On click report warning
            FindViewById<LinearLayout>(ID.MenuStatus_notify_button).Click += (sender, arg) =>
            {
                var intent = new Android.Content.Intent(this, typeof(PlcAlarm));
                var stringList = new List<string> { AppResources.MenuStatus_path_create_warning };
                intent.PutStringArrayListExtra("PlcAlarmPath", stringList);
                intent.PutExtra("PreviousPage", nameof(MenuStatus));

                StartActivityForResult(intent, 0);
                OverridePendingTransition(Resource.Animation.nav_default_enter_anim, Resource.Animation.activity_close_exit);
            };

            // Labels are set after the handlers are wired. They come straight from AppResources,
            // so this page shows localized text without depending on the other pages.
            LocalizeResources();
        }

        /// <summary>
        /// Activity result handler
        /// </summary>
        /// <param name="requestCode">request code</param>
        /// <param name="resultCode">result code</param>
        /// <param name="data">data of the intent</param>
        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            // The base handler runs first so UActivity's own result processing happens before this
            // page may finish itself.
            base.OnActivityResult(requestCode, resultCode, data);
            // Android delivers null data when the child finished without calling SetResult with an
            // intent, so then neither the transition nor the MainMenu check applies.
            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                // The match ignores case, so "mainmenu" and "MainMenu" both trigger the cascade
                // back to the main menu.
                if (string.Equals(data.GetStringExtra("PreviousPage"), nameof(MainMenu), StringComparison.OrdinalIgnoreCase))
                {
                    OnBack(nameof(MainMenu));
                }
            }
        }

        /// <summary>
        /// Localize resources without wait translate all pages
        /// </summary>
        protected void LocalizeResources()
        {
            // Each label uses the same resource as the path passed to its child page, so the
            // button text and the child's breadcrumb stay identical.
            FindViewById<TextView>(ID.MenuStatus_plc_status_l).Text = AppResources.MenuStatus_path_plc_status;
            FindViewById<TextView>(ID.MenuStatus_plc_test_l).Text = AppResources.MenuStatus_path_plc_test;
            FindViewById<TextView>(ID.MenuStatus_notify_l).Text = AppResources.MenuStatus_path_create_warning;
            FindViewById<TextView>(ID.MenuStatus_wakeup_l).Text = AppResources.MenuStatus_path_rides_wakeup;
        }
        #endregion
    }
}
