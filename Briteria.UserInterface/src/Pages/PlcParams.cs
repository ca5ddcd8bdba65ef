/*
 * Shows the parameter status page for one PLC. The name passed in PlcParams_PlcName appears as a
 * white header row above a section meant for parameter rows. OnCreate sets up the layout, the
 * portrait lock and an empty plcParams list, then calls UpdatePlcParamsFromServer. Leaving returns
 * a canceled result with a LeftToRight transition, and a MainMenu reply from a child closes this
 * page as well. Truncate cuts a value to a fixed number of decimals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using rides.protocol;
using Briteria.BusinessLogic;
using static Briteria.BusinessLogic.RepoManager;
using Briteria.DataBuffer;
using Briteria.UserInterface.UserControls;
using Briteria.UIEntities.Entities;
using Briteria.Utils;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Status", Icon="@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class PlcParams : UActivity, GestureDetector.IOnGestureListener
    {
        private const float attentionMinThreshold = 0.1f;
        private const float attentionMaxThreshold = 0.9f;
        /// <summary>
        /// Parameter rows for the PLC; created empty in OnCreate.
        /// </summary>
        List<PlcParameterStatusRawForUI> plcParams;
        UGen_ListItemButton _PlcName;
        LinearLayout _PlcParams_PlcFoundSection;
        protected override int TopLayoutResourceId()
        {
            return Resource.Id.PagesTopLayout_PlcParams;
        }

        /// <summary>
        /// Sends back the PreviousPage this page was started with unless one is given, together
        /// with LeftToRight for the caller's animation.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            Intent data = new Intent();
            if (previousPage != null)
                data.PutExtra("PreviousPage", previousPage);
            else
                data.PutExtra("PreviousPage", this.Intent.GetStringExtra("PreviousPage"));

            data.PutExtra("Translation", "LeftToRight");
            SetResult(Result.Canceled, data);
            Finish();
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.PagePlcParams);

            // Get the pages path.
            Init(Intent.GetStringArrayListExtra("PlcParamsPath").ToList());

            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            plcParams = new List<PlcParameterStatusRawForUI>();

            _PlcName = new UGen_ListItemButton(this);
            _PlcName.Init(FindViewById<LinearLayout>(Resource.Id.UGenLVPlcParamsResult_PlcName));
            _PlcName.SetTextStyleBody(Resource.Style.Body1_White);
            _PlcName.SetBody(Intent.GetStringExtra("PlcParams_PlcName"));
            _PlcName.ShowBorder(false);
            _PlcName.SetSeparatorColor(Resource.Color.SeparatorColor);

            _PlcParams_PlcFoundSection = FindViewById<LinearLayout>(Resource.Id.PlcParams_PlcFoundSection);

            UpdatePlcParamsFromServer();
        }

        private void PopulatePlcParamsWithDataFromServer()
        {
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (data != null)
            {
                // The child's Translation value picks the animation used as this page reappears.
                if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                    OverridePendingTransition(Resource.Animation.SlideInTop, Resource.Animation.SlideOutBottom);

                else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                    OverridePendingTransition(Resource.Animation.SlideInLeft, Resource.Animation.SlideOutRight);

                // A MainMenu reply from a child closes this page too, so the stack unwinds to the
                // main menu.
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                    OnBack("MainMenu");
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back finishes the page through OnBack before the base handler sees the key.
            if (keyCode == Keycode.Back)
            {
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

       public override bool OnTouchEvent(MotionEvent e)
        {
            // Consumes every touch on the page.
            return true;
        }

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

        private async void UpdatePlcParamsFromServer()
        {
        }

        /// <summary>
        /// Cuts rather than rounds to the given number of decimals: 3.14159 with 2 digits gives
        /// 314.159, then 314, then 3.14. Math.Truncate goes toward zero, so -2.567 with 1 digit
        /// gives -2.5, and 0 digits keeps the whole part. The result is the nearest float, so it
        /// may print with extra digits.
        /// </summary>
        private float Truncate(float value, int digits)
        {
            double mult = Math.Pow(10.0, digits);
            return (float)(Math.Truncate(mult * value) / mult);
        }

    }
}
