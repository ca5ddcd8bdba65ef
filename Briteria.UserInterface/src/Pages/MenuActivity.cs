/*
 * Shows a menu screen with three tappable rows that each open a child screen (new activity,
 * pending activities, activity history) for a result, passing it a one-item path list and
 * "MenuActivity" as the previous page. On creation it registers itself as the application's
 * current activity and reads its own path from the launching intent. If a non-empty code is held,
 * it swaps the row icons to an NFC or QR image. When a child returns data, the transition the
 * child asks for is played, and a "MainMenu" previous page makes this screen close as well, so a
 * return to the main menu passes back through it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using Briteria.Common;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.Utils;
using Briteria.Storage;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Activity Menu", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class MenuActivity : UActivity
    {
        #region OVERRIDES

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.topLayout;
        }

        /// <summary>
        /// Closes the screen with Result.Canceled and hands the parent a previous page and a
        /// left-to-right transition, so the parent's result handler can animate the return. The
        /// previous page is the argument if given, otherwise the one this screen was launched with.
        /// </summary>
        public override void OnBack(String previousPage = null)
        {
            Intent backIntent = new Android.Content.Intent();
            backIntent.PutExtra("PreviousPage", previousPage ?? this.Intent.GetStringExtra("PreviousPage"));
            backIntent.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
            this.SetResult(Result.Canceled, backIntent);
            this.Finish();
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_menu);

            // The launching intent is expected to carry the "MenuActivityPath" string list, which
            // Init receives as this page's path.
            this.Init(this.Intent.GetStringArrayListExtra("MenuActivityPath").ToList<String>());

            // Keeps the soft keyboard hidden and locks the screen to portrait.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;

            LinearLayout activitiesPending = FindViewById<LinearLayout>(Resource.Id.activities_pending);
            activitiesPending.Click += (sender, arg) =>
            {
                // Each row sends its child a one-item path list under its own extra key. All three
                // rows use request code 0, so OnActivityResult cannot tell which child returned.
                List<String> ActivitiesPendingPath = new List<String>(new String[] { AppResources.MenuActivity_path_activities });
                Intent intent1 = new Intent(this, typeof(ActivitiesPending));
                intent1.PutStringArrayListExtra("ActivitiesPendingPath", ActivitiesPendingPath);
                intent1.PutExtra("PreviousPage", "MenuActivity");
                StartActivityForResult(intent1, 0);

                // Starts the slide-in animation right after the child is launched.
                this.OverridePendingTransition(Briteria.UserInterface.Resource.Animation.page_anim_in_right_left, Briteria.UserInterface.Resource.Animation.page_anim_out_right_left);
            };

            LinearLayout newActivity = FindViewById<LinearLayout>(Resource.Id.new_activity);
            newActivity.Click += (sender, arg) =>
            {
                List<String> ActivityNewPath = new List<string>();
                // Guests get the new-ticket path label instead of the new-activity one. The child
                // screen is ActivityNew in both cases.
                if (Briteria.Common.AppSettings.CurrentUser.IsGuest)
                {
                    ActivityNewPath.Add(AppResources.MenuActivity_path_new_ticket_activity);
                }
                else
                {
                    ActivityNewPath.Add(AppResources.MenuActivity_path_new_activity);
                }

                Intent intent1 = new Intent(this, typeof(ActivityNew));
                intent1.PutStringArrayListExtra("ActivityNewPath", ActivityNewPath);
                intent1.PutExtra("PreviousPage", "MenuActivity");
                StartActivityForResult(intent1, 0);

                this.OverridePendingTransition(Briteria.UserInterface.Resource.Animation.page_anim_in_right_left, Briteria.UserInterface.Resource.Animation.page_anim_out_right_left);
            };

            LinearLayout activitiesHistory = FindViewById<LinearLayout>(Resource.Id.activities_history);
            activitiesHistory.Click += (sender, arg) =>
            {
                List<String> HistoryActivitiesPath = new List<String>(new String[] { AppResources.MenuActivity_path_activity_history });
                Intent intent1 = new Intent(this, typeof(HistoryActivities));
                intent1.PutStringArrayListExtra("HistoryActivitiesPath", HistoryActivitiesPath);
                intent1.PutExtra("PreviousPage", "MenuActivity");
                StartActivityForResult(intent1, 0);

                this.OverridePendingTransition(Briteria.UserInterface.Resource.Animation.page_anim_in_right_left, Briteria.UserInterface.Resource.Animation.page_anim_out_right_left);
            };

            // The icons change only when a code is held and its type is not Empty. Otherwise the
            // layout's own images stay.
            if (QrCodeHelper.CurrentQrCode != null && QrCodeHelper.CurrentQrCode.EntityCodeType != QrCodeEntityType.Empty)
            {
                // Result blocks this thread until the default tag type is known. NFC puts the NFC
                // tag image on all three rows, and any other type puts the inverted QR image on
                // them.
                if (EntityFilterCodeData.Instance.GetDefaultTagType().Result == TagTypes.NFC)
                {
                    ImageView newActivityQR = FindViewById<ImageView>(Resource.Id.new_activity_QR);
                    ImageView activitiesPendingQR = FindViewById<ImageView>(Resource.Id.activities_pending_QR);
                    ImageView activitiesHistoryQR = FindViewById<ImageView>(Resource.Id.activities_history_QR);

                    newActivityQR.SetImageResource(Resource.Drawable.nfc_tag);
                    activitiesPendingQR.SetImageResource(Resource.Drawable.nfc_tag);
                    activitiesHistoryQR.SetImageResource(Resource.Drawable.nfc_tag);
                }
                else
                {
                    ImageView newActivityQR = FindViewById<ImageView>(Resource.Id.new_activity_QR);
                    ImageView activitiesPendingQR = FindViewById<ImageView>(Resource.Id.activities_pending_QR);
                    ImageView activitiesHistoryQR = FindViewById<ImageView>(Resource.Id.activities_history_QR);

                    newActivityQR.SetImageResource(Resource.Drawable.ic_qr_code_inverted);
                    activitiesPendingQR.SetImageResource(Resource.Drawable.ic_qr_code_inverted);
                    activitiesHistoryQR.SetImageResource(Resource.Drawable.ic_qr_code_inverted);
                }
            }

            LocalizeResources();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Points the broadcast receiver at this screen each time it comes to the foreground,
            // then refreshes the network status display.
            AppServices.Broadcast.UpdateReceiverContext(this);

            this.RefreshNetworkStatus();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Null data means the child finished without an intent, so no transition plays and
            // this screen stays open.
            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                // The match ignores case. For example, a child that calls OnBack("MainMenu")
                // returns that value, and this page then calls OnBack("MainMenu") itself, passing
                // it up to its own parent.
                if (string.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.OnBack("MainMenu");
                }
            }
        }

        #endregion

        /// <summary>
        /// Sets the three row captions from localized resources. It runs last in OnCreate, after
        /// the views exist.
        /// </summary>
        private void LocalizeResources()
        {
            TextView new_activity = FindViewById<TextView>(Resource.Id.new_activity_text);
            new_activity.Text = AppResources.MenuActivity_new_activity;

            TextView activities_pending = FindViewById<TextView>(Resource.Id.activities_pending_text);
            activities_pending.Text = AppResources.MenuActivity_pending_activity;

            TextView activities_hist = FindViewById<TextView>(Resource.Id.activities_history_text);
            activities_hist.Text = AppResources.MenuActivity_hist_activity;
        }
    }
}
