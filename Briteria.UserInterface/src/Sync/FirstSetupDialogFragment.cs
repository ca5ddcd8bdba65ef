/*
 * Shows a full-screen, non-cancelable dialog that reports the progress of the database sync.
 * OnCreateView builds the layout, fills it once from AppServices.Sync.CurrDbSyncInfo and
 * subscribes UpdateGuiSyncInfo to the sync started, progress and completed events; OnDestroy
 * removes those subscriptions. Each update maps the current DbSyncPhase to a localized label
 * through PhaseToString and to an approximate percentage through PhaseToPerc. A link lets the user
 * toggle a details section open or closed.
 */
using AndroidX.Fragment.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using AndroidX.Core.Content;
using Briteria.BusinessLogic;
using Briteria.Common;
using System;
using Android.Graphics;

namespace Briteria.UserInterface.Sync
{    
    public class FirstSetupDialogFragment : DialogFragment
    {

        /// <summary>
        /// These views are looked up in OnCreateView and written by UpdateGuiSyncInfo, so they are
        /// null until the view has been created.
        /// </summary>
        private TextView _operationView;
        private TextView _percentageView;
        private TextView _errorView;

        /// <summary>
        /// The bundle becomes the fragment's Arguments, which the framework keeps when it recreates
        /// the fragment.
        /// </summary>
        public static FirstSetupDialogFragment NewInstance(Bundle bundle)
        {
            var frag = new FirstSetupDialogFragment
            {
                Arguments = bundle
            };
            return frag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Display dialog full screen
            SetStyle(DialogFragment.StyleNoTitle, Resource.Style.FullScreenDialog);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.dialog_custom_title_with_image, container, false);
            TextView titleTxt = v.FindViewById<TextView>(Resource.Id.custom_title);
            titleTxt.Text = AppResources.FirstInitialization_title;
            TextView txtMessage = v.FindViewById<TextView>(Resource.Id.custom_message);
            txtMessage.Text = AppResources.FirstInitialization_message;

            // The sync-progress layout is inflated separately and placed into the custom frame of
            // the titled dialog layout.
            View lastSyncView = inflater.Inflate(Resource.Layout.still_syncing_resume, container, false);
            ViewGroup frame = (ViewGroup)v.FindViewById<FrameLayout>(Android.Resource.Id.Custom);
            frame.AddView(lastSyncView);

            RelativeLayout detailsLayout = lastSyncView.FindViewById<RelativeLayout>(Resource.Id.still_syncing_details);
            // Details start hidden; the click handler below switches the link text and the
            // visibility together, so the label always matches the state.
            detailsLayout.Visibility = ViewStates.Gone;

            _operationView = lastSyncView.FindViewById<TextView>(Resource.Id.still_syncing_operation);
            _percentageView = lastSyncView.FindViewById<TextView>(Resource.Id.still_syncing_percentage);
            _errorView = lastSyncView.FindViewById<TextView>(Resource.Id.still_syncing_error);
            // The error line is drawn in the app's red colour resource, converted through
            // PlatformHelper.
            _errorView.SetTextColor(PlatformHelper.GetColorFromInt(ContextCompat.GetColor(Activity, Resource.Color.rr_red)));

            TextView detailsView = lastSyncView.FindViewById<TextView>(Resource.Id.still_syncing_details_txt);
            detailsView.Text = AppResources.FirstInitialization_show_details;
            detailsView.PaintFlags |= PaintFlags.UnderlineText;
            detailsView.Click += delegate
            {
                if (detailsLayout.Visibility == ViewStates.Gone)
                {
                    detailsView.Text = AppResources.FirstInitialization_hide_details;
                    detailsLayout.Visibility = ViewStates.Visible;
                }
                else
                {
                    detailsView.Text = AppResources.FirstInitialization_show_details;
                    detailsLayout.Visibility = ViewStates.Gone;
                }
            };

            // Calling the handler once fills the views before any sync event arrives, so the
            // dialog does not open blank while a sync is already under way.
            UpdateGuiSyncInfo(this, EventArgs.Empty);
            AppServices.Sync.DbSyncStarted += UpdateGuiSyncInfo;
            AppServices.Sync.DbSyncCompleted += UpdateGuiSyncInfo;
            AppServices.Sync.DbSyncProgress += UpdateGuiSyncInfo;

            // With Cancelable false, back presses and outside taps do not dismiss the dialog, so
            // it stays until it is dismissed from code.
            Cancelable = false;
            return v;
        }

        public override void OnDestroy()
        {
            // Removing the same handlers ties the subscriptions to the fragment's lifetime;
            // without this, later sync events would reach a destroyed fragment and its Activity.
            AppServices.Sync.DbSyncStarted -= UpdateGuiSyncInfo;
            AppServices.Sync.DbSyncCompleted -= UpdateGuiSyncInfo;
            AppServices.Sync.DbSyncProgress -= UpdateGuiSyncInfo;
            base.OnDestroy();
        }

        void UpdateGuiSyncInfo(object sender, EventArgs e)
        {
            // View updates are posted to the UI thread because the handler runs on whichever
            // thread raised the event. When there is no sync info, the views keep their current
            // text.
            Activity.RunOnUiThread(() => {
                DbSyncInfo info = AppServices.Sync.CurrDbSyncInfo;
                if (info != null)
                {
                    var currPhase = info.CurrPhase;
                    var phaseString = PhaseToString(currPhase);
                    var phasePerc = PhaseToPerc(currPhase);

                    // None and CommitScheduledActivity show only the phase label; every other
                    // phase uses a format with the label and the number of items processed in that
                    // phase.
                    _operationView.Text = (currPhase == DbSyncPhase.None) || (currPhase == DbSyncPhase.CommitScheduledActivity) ?
                        phaseString : String.Format(AppResources.FirstInitialization_current_phase, phaseString, info.CurrPhaseNumProcessedItems);

                    _percentageView.Text = String.Format(AppResources.FirstInitialization_approx_completed, phasePerc);
                }
            });
        }

        private int PhaseToPerc(DbSyncPhase phase)
        {
            if (phase == DbSyncPhase.None)
            {
                return 0;
            }

            // Each enum value counts as an equal step: the phase's integer value plus one is taken
            // over the count of values. Integer division rounds down, and the last value is pinned
            // to 100. For example, with 20 values a phase whose value is 4 gives (5 * 100) / 20 =
            // 25.
            var numPhases = Enum.GetValues(typeof(DbSyncPhase)).Length;
            if ((int)phase + 1 == numPhases)
            {
                return 100;
            }
            return (((int)phase + 1) * 100) / numPhases;

        }

        private string PhaseToString(DbSyncPhase phase)
        {
            // The three commit phases share the finalizing label, and any value not listed falls
            // back to the completed label.
            switch (phase)
            {
                case DbSyncPhase.None:
                    return AppResources.FirstInitialization_phase_none;
                case DbSyncPhase.UpdateUsers:
                    return AppResources.FirstInitialization_phase_update_users;
                case DbSyncPhase.UpdateUrgencyCodes:
                    return AppResources.FirstInitialization_phase_update_urgency_code;
                case DbSyncPhase.UpdateAttachments:
                    return AppResources.FirstInitialization_phase_update_attachments;
                case DbSyncPhase.UpdateCategories:
                    return AppResources.FirstInitialization_phase_update_categories;
                case DbSyncPhase.UpdateTools:
                    return AppResources.FirstInitialization_phase_update_tools;
                case DbSyncPhase.UpdateSpareParts:
                    return AppResources.FirstInitialization_phase_update_spare_parts;
                case DbSyncPhase.UpdateRides:
                    return AppResources.FirstInitialization_phase_update_rides;
                case DbSyncPhase.UpdateWarehouses:
                    return AppResources.FirstInitialization_phase_update_warehouses;
                case DbSyncPhase.UpdateActivityLinkedTo:
                    return AppResources.FirstInitialization_phase_linked_to;
                case DbSyncPhase.UpdateQrCodeFilter:
                    return AppResources.FirstInitialization_phase_qr_code_filter;
                case DbSyncPhase.UpdatePendingActivities:
                    return AppResources.FirstInitialization_phase_update_pendig_activities;
                case DbSyncPhase.UpdateCompletedActivities:
                    return AppResources.FirstInitialization_phase_update_completed_activities;
                case DbSyncPhase.CleanupAttachments:
                    return AppResources.FirstInitialization_phase_update_cleanup_attachments;
                case DbSyncPhase.RemovePhisicalFiles:
                    return AppResources.FirstInitialization_phase_update_remove_phisical_files;
                case DbSyncPhase.UpdatePendingActivitiesVisibility:
                    return AppResources.Phase_update_pending_activity_visibility;
                case DbSyncPhase.UpdateCompletedActivitiesVisibility:
                    return AppResources.Phase_update_completed_activity_visibility;
                case DbSyncPhase.UpdateAttachmentsVisibility:
                    return AppResources.Phase_update_attachment_visibility;
                case DbSyncPhase.UpdateRemovedSpareParts:
                    return AppResources.SyncStatus_phase_remove_spare_parts;
                case DbSyncPhase.CommitScheduledActivity:
                case DbSyncPhase.CommitTicket:
                case DbSyncPhase.CommitFinalize:
                    return AppResources.FirstInitialization_phase_update_finalizing;
                default:      
                    return AppResources.FirstInitialization_phase_completed;
            }
        }
    }
}
