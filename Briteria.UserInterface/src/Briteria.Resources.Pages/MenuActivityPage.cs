/*
 * Shows a menu with three buttons that each open a page for a result: pending activities, a new
 * activity setup, or the activity history. Each launch passes a one-item path list and
 * PreviousPage "MenuActivity", then plays a slide animation. When a child page returns,
 * OnActivityResult plays the transition the child named in its result. If the child reports
 * "MainMenu" as its previous page, OnBack closes this page too. The new-activity button first
 * resets the scheduling state held in Storage, so the next page starts from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.UIEntities.Message;
using Briteria.UserInterface.Resources.common;
using Briteria.DataBuffer;
using Briteria.Resources.UserControls;
using Briteria.UserInterface.Resources.Controllers.Base;
using Briteria.UserInterface.Resources.pages;

namespace Briteria.Resources.Pages
{
    /// <summary>
    /// This class represents the briteria menu activity application. 
    /// </summary>
    [Activity(Label = "Menu Activity", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class MenuActivity : UActivity
    {
        protected override int TopLayoutResourceId()
        {
            // Identifies the top layout of the MenuActivity layout that OnCreate inflates.
            return Resource.Id.menuActivity_topLayout;
        }

        public override void OnBack(string previousPage)
        {
            var resultIntent = new Intent();
            // An explicit previousPage, such as "MainMenu" from OnActivityResult, is passed on. A
            // null one falls back to the PreviousPage value that started this page, so the caller
            // gets back its own page name.
            if (previousPage != null)
                resultIntent.PutExtra("PreviousPage", previousPage);
            else 
                resultIntent.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            // The caller reads Translation to pick its return animation, the same way
            // OnActivityResult in this class does.
            resultIntent.PutExtra("Translation", "LeftToRight");

            // The result is Canceled, not Ok, so the extras are what tell the caller what
            // happened.
            SetResult(Result.Canceled, resultIntent);
            Finish();
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;

            base.OnCreate(bundle);
            // The layout must be set before Init and the FindViewById calls, because those views
            // only exist after inflation.
            SetContentView(Resource.Layout.MenuActivity);
            Init(Intent.GetStringArrayListExtra("MenuActivityPath").ToList());
            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            RequestedOrientation = ScreenOrientation.Portrait;

            // The Activities pending page gets request code 0, like the other two buttons, so its
            // result returns through OnActivityResult.
            FindViewById<LinearLayout>(Resource.Id.menu_back_button).Click += (s, arg) =>
            {
                var pendingActivitiesIntent = new Intent(this, typeof(ActivitiesPending));
                var ActivitiesPendingPath = new List<string> { "Activities" };
                pendingActivitiesIntent.PutStringArrayListExtra("ActivitiesPendingPath", ActivitiesPendingPath);
                pendingActivitiesIntent.PutExtra("PreviousPage", "MenuActivity");
                StartActivityForResult(pendingActivitiesIntent, 0);
                OverridePendingTransition(Resource.Animation.lefttoRight, Resource.Animation.RightezToLeftez);
            };

            FindViewById<LinearLayout>(Resource.Id.menu_configuration_button).Click += (s, arg) =>
            {
                //retreive previous configuration by setting currentScheduledActivity = null, 
                //if the user go back without scheduling a new activity previous configuration is used
                Storage.CurrentScheduledActivity = null;
                Storage.CurrentRunningActivityAdditionalInformation = null;

                // An empty list clears any category rides picked for an earlier activity.
                Storage.SetSelectedCategoryRide(new List<UIEntities.Entities.CategoryRide>());

                // The schedule list is seeded with a single pair, (0, 4), before the new activity
                // page opens.
                List<KeyValuePair<int, int>> tmpScheduledActivityList = new List<KeyValuePair<int, int>> { 
                    new KeyValuePair<int, int>(0, 4)
                };
                Storage.ScheduledActivityList = tmpScheduledActivityList;

                var newActivityIntent = new Intent(this, typeof(ActivityNew));
                var NewActivityPath = new List<string> { "New activity" };
                newActivityIntent.PutStringArrayListExtra("ActivityNewPath", NewActivityPath);
                newActivityIntent.PutExtra("PreviousPage", "MenuActivity");
                StartActivityForResult(newActivityIntent, 0);
                OverridePendingTransition(Resource.Animation.lefttoRight, Resource.Animation.RightezToLeftez);
                
            };

            FindViewById<LinearLayout>(Resource.Id.menu_Historical_button).Click += (s, arg) =>
            {
                var HistoricalActivityIntent = new Intent(this, typeof(HistoryActivities));
                var HistoricalActivitiesPath = new List<string> { "Activity history" };
                HistoricalActivityIntent.PutStringArrayListExtra("HistoryActivitiesPath", HistoricalActivitiesPath);
                HistoricalActivityIntent.PutExtra("PreviousPage", "MenuActivity");
                StartActivityForResult(HistoricalActivityIntent, 0);
                OverridePendingTransition(Resource.Animation.lefttoRight, Resource.Animation.RightezToLeftez);
            };
        }

        protected override void OnResume()
        {
            base.OnResume();
            //reset the controller to the current activity
            Briteria.UserInterface.Resources.Receivers.Receivers.BR.updateReceiverContext(this);
            // The network status is re-read on every resume, because the connection may have
            // changed while a child page was in front.
            refreshNetworkStatus();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
              base.OnActivityResult(requestCode, resultCode, data);
              if (data != null)
              {
                  // "TopToBottom" and "LeftToRight" each select a matching animation pair. Any
                  // other value keeps the default transition.
                  if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                      OverridePendingTransition(Resource.Animation.TopToBottom, Resource.Animation.BottomToTop);
                  else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                      OverridePendingTransition(Resource.Animation.LeftToRight, Resource.Animation.RightToLeft);

                  // A child that answers "MainMenu" is returning to the main menu. Calling OnBack
                  // with "MainMenu" finishes this page and passes the same value up, so each page
                  // in the stack closes in turn.
                  if (data.GetStringExtra("PreviousPage") == "MainMenu")
                      OnBack("MainMenu");
              }
        }
    }
}
