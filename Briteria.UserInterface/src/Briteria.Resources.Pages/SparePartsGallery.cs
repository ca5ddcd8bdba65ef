/*
 * Shows a two-column grid of spare-parts drawing thumbnails under a breadcrumb built from a folder
 * path. OnCreate strips the storage root from the path passed in the intent. For each attachment
 * path found in the spare-part cache, it then awaits that file's attachment info through
 * UILockManager and adds a thumbnail to the grid. The directory list is hidden, and back presses
 * and child results return to the caller with a slide direction, unwinding further when the main
 * menu is requested. Touch and gesture callbacks consume events without acting on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.Utils;
using Briteria.DataBuffer.DatabaseDataLogic.DataAccessObject;
using Briteria.DataLogic.BusinessDataLogic;
using Briteria.BusinessLogic;
using Briteria.BusinessLogic.RepoManager;
using Briteria.DataBuffer;
using Briteria.UserInterface.Resources.Receivers;
using Briteria.UserInterface.Resources.pages;
using Briteria.Resources.UserControls;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content.PM;
using Briteria.BusinessLogic.RepoManager.FileServerManager_WebServiceBKGround;
using Android.Locations;
using Java.Lang;
using Java.IO;
using Android.Content;
using Logger;
using Android.Views.InputMethods;
using System.Runtime.ConstrainedExecution;
using Android.Media;
using Android.Runtime;
using rides.protocol;
using Briteria.DataLogic.BusinessDataLogic.FileServerManager;

namespace Briteria.Resources.Pages
{
    [Activity(Label = "Gallery Spare Parts", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class SparePartsGallery : UActivity, GestureDetector.IOnGestureListener
    {
        private UGen_ViewText _Position;

        private UGen_GridImages _Images;
        private LinearLayout _DirectoryGrid;
        private ListView _DirectoryList;

        private IList<string> _AttachmentImages;
        private IList<Java.Lang.Integer> _AttachmId;

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.SparePartsGallery_LayoutActivity;
        }

        public override void OnBack(string previousPage = null)
        {
            Intent result = new Intent();
            if (previousPage != null)
                result.PutExtra("PreviousPage", previousPage);
            else
                result.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            result.PutExtra("Translation", "LeftToRight");
            SetResult(Result.Canceled, result);

            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();

            Receivers.BR.updateReceiverContext(this);

            refreshNetworkStatus();

        }

        protected async override void OnCreate(Bundle bundle)
        {
            (Application as UnhandledExceptionApplication).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.SparePartsGallery_Layout);

            Init(Intent.GetStringArrayListExtra("SparePartsGalleryPath").ToList());

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;

            _Position = new UGen_ViewText(this.ApplicationContext);
            _Position.Init((LinearLayout)FindViewById(Resource.Id.SparePartsGallery_Position), true);
            _Position.SetSeparatorColor(Resource.Drawable.rr_table_cell);
            _Position.SetTableSize(1, 1);
            // Root that the position path must start with: the rides documents folder when online,
            // otherwise the BRITERIA folder on external storage.
            string Button2 = null;
            if (RRConstants.OnLineMode)
            {
                Button2 = System.IO.Path.Combine(RRConstants.DocumentsRootFolderPath, RRConstants.RideFolderName);
            }
            else
            {
                Button2 = Android.OS.Environment.ExternalStorageDirectory.ToString() + "/" + "BRITERIA";
            }
            // Turns the path into a breadcrumb. E.g. with root "/r/Rides" and path
            // "/r/Rides/Ride1/Spare Parts", Substring drops the root and one separator to give
            // "Ride1/Spare Parts". Slashes then become " > ", and removing " > Spare Parts" leaves
            // "Ride1".
            _Position.SetElement(0, 0,
                Intent.GetStringExtra("SparePartsGallery_Position")
                .Substring(Button2.Length + 1)
                .Replace("/", " > ")
                .Replace(" > Spare Parts", string.Empty),
                null);

            _DirectoryGrid = (LinearLayout)FindViewById(Resource.Id.SparePartsGallery_ImageGrid);
            _DirectoryList = (ListView)FindViewById(Resource.Id.SparePartsGallery_List);

            _Images = new UGen_GridImages(this);
            _Images.Init(_DirectoryGrid, true);
            _Images.SetNumberCols(2, false);

            _AttachmentImages = new List<string>();

            _AttachmentImages = Intent.GetStringArrayListExtra("ListAttachments");
            _AttachmId = Intent.GetIntegerArrayListExtra("ListAttachmentIds");

            // Only paths with a matching cached filePath get a thumbnail; each lookup is awaited
            // in turn, so thumbnails keep the order of ListAttachments.
            if (_AttachmentImages != null)
                for (var i = 0; i < _AttachmentImages.Count; i++)
                {
                    var fileDataCache = Storage.sparePartList.Find(ssl => ssl.filePath.Equals(_AttachmentImages[i].ToString()));
                    if (fileDataCache != null)
                    {
                        var attachemtnFilesInfo = await UILockManager.Execute(ActivityAttachmentRepository.GetAttachmentInfo(fileDataCache.fileId));


                        _Images.AddImage(Android.Net.Uri.Parse(_AttachmentImages[i]), attachemtnFilesInfo, Resource.Drawable.rr_ic_launcher);
                    }
                }

            // Set after all thumbnails are added, switching the grid control into its drawings
            // mode.
            _Images.IsSparePartsDrawings = true;
            _DirectoryList.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Same result handling as the drawing page: it plays the requested return animation and
        /// also closes this page when MainMenu was asked for.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (data != null)
            {
                if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                    OverridePendingTransition(Resource.Animation.current_activity_from_top_to_bottom, Resource.Animation.new_activity_from_top_to_bottom);
                else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                    OverridePendingTransition(Resource.Animation.current_activity_from_left_to_right, Resource.Animation.new_activity_from_left_to_right);

                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                    OnBack("MainMenu");
            }
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // OnBack already finishes the page, and base handling then runs as well.
            if (keyCode == Keycode.Back)
                OnBack();

            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Claims every touch on the activity, so none reaches the default handling.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// The gesture callbacks take no action; those that return bool report the event as
        /// handled.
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
    }
}
