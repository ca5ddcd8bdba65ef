/*
 * Messages section menu. It shows a messages entry that opens MessagesInOut, and it passes a
 * PreviousPage marker back through activity results, so a jump back to the main menu unwinds every
 * activity in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using Briteria.Common;
using static Briteria.Common.App;
using Briteria.UserInterface.Receivers;
using Briteria.UserInterface.Utils;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Menu Messages", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class MenuMessages : UActivity
    {
        protected override int TopLayoutResourceId()
        {
            return Resource.Id.main_content;
        }

        /// <summary>
        /// Returns Canceled with a left-to-right transition and a PreviousPage value, taken from
        /// the argument or, when none is given, from the intent that opened this menu.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            var result = new Intent();
            result.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
            result.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
            SetResult(Result.Canceled, result);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Rebinds broadcast handling to this activity and refreshes the network indicator each
            // time the menu comes back to the foreground.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;

            base.OnCreate(bundle);
            // Create your application here
            SetContentView(Resource.Layout.menu_messages);

            // Expects the caller to pass a MenuMessagesPath string list extra.
            Init(Intent.GetStringArrayListExtra("MenuMessagesPath").ToList());

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            
            var messages = FindViewById<LinearLayout>(Resource.Id.menu_messages_messages);
            // Opens the message list with a one-item path and PreviousPage "MainMenu", so a back
            // from there that reports MainMenu also returns through this menu.
            messages.Click += (s, arg) =>
            {
                Intent intent = new Intent(this, typeof(MessagesInOut));
                var path = new List<String>();
                path.Add(AppResources.MainMenu_Category_path_messages);
                intent.PutStringArrayListExtra("MessagesInOutPath", path);
                intent.PutExtra("PreviousPage", "MainMenu");
                StartActivityForResult(intent, (int)RequestCodes.Default);
                OverridePendingTransition(Resource.Animation.anim_slide_in_left , Resource.Animation.anim_slide_out_left);
            };

            var emptyArea = FindViewById<LinearLayout>(Resource.Id.menu_messages_empty_area);
            // Attaching a handler makes the empty area clickable, so taps on it are absorbed and
            // do nothing.
            emptyArea.Click += (s, arg) =>
            {
                return;
            };
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A null data intent means the child closed without extras; then no transition runs
            // and this menu stays open.
            if (null != data)
            {
                GuiHelper.ExecuteTransition(this, data);
                // Passing "MainMenu" on keeps the marker in this menu's own result, so each menu
                // above it in the chain also closes.
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                    OnBack("MainMenu");
            }
        }
    }
}
