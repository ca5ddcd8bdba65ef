/*
 * Shows a folder-style list for browsing spare parts, and either lists folders or hands off to
 * SparePartsGallery. The folder type in the intent picks the content. With no type, the page shows
 * a single "Rides" folder. With RideList, it loads the rides that have spare parts and shows one
 * folder per ride. If the current QR code is for a ride or a spare part, it also opens the gallery
 * for that ride at once. The path list and the position string come in with the intent and are
 * passed on to each child page. A child that returns with PreviousPage "MainMenu" makes this page
 * close as well, so the chain of pages unwinds back to the main menu.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.Common;
using Briteria.DataLogic;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using AppServices = Briteria.UserInterface.AppServices;
using System.IO;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Navigate In Briteria Folders", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class NavigationInSpareParts : UActivity
    {
        /// <summary>
        /// Intent extra keys: the path list is passed to Init and forwarded unchanged to child
        /// pages, the position is the location text shown at the top, and the folder type holds a
        /// SparePartsListAdapter.FolderType stored as an int.
        /// </summary>
        public const string PathIntentName = "NavigationInSpareParts_Path";
        public const string PositionIntentName = "NavigationInSpareParts_Position";
        public const string FolderTypeIntentName = "NavigationInSpareParts_FolderType";

        UGen_ViewText _positionView;
        ListView _directoryListView;

        protected override int TopLayoutResourceId() => Resource.Id.NRemDes_Gallery;

        public override void OnBack(string previousPage = null)
        {
            Intent i = new Intent();

            // An explicit previousPage wins; otherwise the value this page was started with is
            // handed back, so the caller can decide where navigation goes next.
            i.PutExtra("PreviousPage", previousPage != null ? previousPage : Intent.GetStringExtra("PreviousPage"));
            i.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);

            // The result is always Canceled, because nothing on this page changes data.
            SetResult(Result.Canceled, i);
            Finish();
        }
        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.NRemDesInSparePartGallery);
            // The intent must carry the path list, because ToList is called on whatever
            // GetStringArrayListExtra returns.
            Init(Intent.GetStringArrayListExtra(PathIntentName).ToList());
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            //Position
            _positionView = new UGen_ViewText(ApplicationContext);
            _positionView.Init(FindViewById<LinearLayout>(Resource.Id.DirectoryPath), true);
            _positionView.SetSeparatorColor(Resource.Color.SeparatorClassicGray);
            _positionView.SetTableSize(1, 1);
            // The position text fills a one-cell table.
            _positionView.SetElement(0, 0, Intent.GetStringExtra(PositionIntentName));

            //Content
            _directoryListView = FindViewById<ListView>(Resource.Id.ListContents);

            // When the extra is missing, the type defaults to None, which is the first page.
            SparePartsListAdapter.FolderType type = (SparePartsListAdapter.FolderType)Intent.GetIntExtra(FolderTypeIntentName, (int)SparePartsListAdapter.FolderType.None);

            if (type == SparePartsListAdapter.FolderType.None)
            {
                // The first page has no position to show and lists only the "Rides" entry.
                _positionView.Hide();
                _directoryListView.Adapter = SparePartsListAdapter.AdapterForFirstPage(this);
            }
            else if (type == SparePartsListAdapter.FolderType.RideList)
            {
                var rideRepo = new RideDbRepoAsync(App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId));
                var utilRepo = new UtilDbRepo(App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId));
                // The ride query is waited on through Result, so the adapter is built from the
                // complete list before OnCreate continues.
                var rides = rideRepo.GetRidesWithSpareParts().Result;
                _directoryListView.Adapter = SparePartsListAdapter.AdapterForRideList(this, rides);

                //Supports ride from qr
                if (Briteria.Storage.QrCodeHelper.CurrentQrCode.EntityCodeType == Briteria.Storage.QrCodeEntityType.Ride)
                {
                    // With no rides, the page shows a toast and stays on the empty list that was
                    // already set above.
                    if (!rides.Any())
                    {
                        Toast.MakeText(this, AppResources.Msg_NavigationInSparePart_empty_by_qrcode, ToastLength.Short).Show();
                        return;
                    }

                    //Chose rideId
                    int rideId = Briteria.Storage.QrCodeHelper.CurrentQrCode.EntityId;
                    // The loaded list is searched first, then the repository by id, so a ride
                    // missing from the list can still be opened.
                    DB_Ride ride = rides.FirstOrDefault(r => r.RideId == rideId) ?? rideRepo.Get(rideId).Result;
                    if (ride == null)
                    {
                        Toast.MakeText(this, AppResources.Msg_Generic_invalid_id, ToastLength.Short).Show();
                        return;
                    }

                    //Go to Gallery spare part for this spare part
                    Intent intent = null;
                    intent = new Intent(this, typeof(SparePartsGallery));
                    intent.PutStringArrayListExtra(SparePartsGallery.PathIntentName, Intent.GetStringArrayListExtra(PathIntentName));
                    // "MainMenu" is used here so that when the gallery returns, this page's
                    // OnActivityResult closes it as well and goes straight back to the menu.
                    intent.PutExtra("PreviousPage", "MainMenu");
                    // For example, position "/Rides" and ride name "Pump" give "/Rides/Pump" with
                    // a "/" directory separator.
                    intent.PutExtra(SparePartsGallery.PositionIntentName, Path.Combine(Intent.GetStringExtra(PositionIntentName), ride.Name));
                    intent.PutExtra(SparePartsGallery.RideIdIntentName, ride.RideId);
                    StartActivityForResult(intent, 0);
                }

                //Supports checklist
                if (Briteria.Storage.QrCodeHelper.CurrentQrCode.EntityCodeType == Briteria.Storage.QrCodeEntityType.SparePart)
                {
                    // A spare-part QR code opens the first ride from GetRideWithSpareParts(false);
                    // if there is none, the page just shows the list.
                    DB_Ride ride = utilRepo.GetRideWithSpareParts(false).FirstOrDefault();
                    if (ride != null)
                    {
                        //Go to Gallery spare part for this spare part
                        Intent intent = null;
                        intent = new Intent(this, typeof(SparePartsGallery));
                        intent.PutStringArrayListExtra(SparePartsGallery.PathIntentName, Intent.GetStringArrayListExtra(PathIntentName));
                        // Unlike the ride-QR case, returning from the gallery leaves the user on
                        // this list.
                        intent.PutExtra("PreviousPage", "NavigationInSpareParts");
                        intent.PutExtra(SparePartsGallery.PositionIntentName, Path.Combine(Intent.GetStringExtra(PositionIntentName), ride.Name));
                        intent.PutExtra(SparePartsGallery.RideIdIntentName, ride.RideId);
                        StartActivityForResult(intent, 0);
                    }
                }
            }
            else
            {
                // RideDetail and any other type are rejected here, because ride-detail rows open
                // the gallery directly from the adapter.
                throw new InvalidOperationException("Invalid intent values");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Points the broadcast receiver at this activity each time it comes to the foreground.
            AppServices.Broadcast.UpdateReceiverContext(this);
            
            RefreshNetworkStatus();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (data != null)
            {
                // Applies the transition carried in the returned intent.
                GuiHelper.ExecuteTransition(this, data);
                // The match ignores case; a child that asks for the main menu makes this page pass
                // the same request up.
                if (string.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.OrdinalIgnoreCase))
                {
                    OnBack("MainMenu");
                }
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                // OnBack finishes the activity with a result, and the key is still handed to the
                // base handler.
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }
    }
}
