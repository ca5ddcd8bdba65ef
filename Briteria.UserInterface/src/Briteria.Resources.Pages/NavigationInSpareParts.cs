/*
 * Shows one level of a folder tree: a header with the item name from NavigationInSpareParts_Item
 * and a list of folders under NavigationInSpareParts_Position built by SparePartsListAdapter.
 * Tapping a row starts either another instance of this activity one level deeper or the
 * spare-parts gallery, so a stack of these activities mirrors the folder path. Closing goes
 * through OnBack, which returns Canceled with PreviousPage and LeftToRight hints. A MainMenu
 * result from any child is forwarded up so the whole stack unwinds.
 */
using System;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Content.PM;

using Briteria.Resources.UserControls;
using Briteria.UserInterface.Resources.Receivers;
using Briteria.UserInterface.Resources.pages;
using Briteria.Resources.Pages;

namespace Briteria.Resources.Pages
{
    [Activity(Label = "Navigate In Briteria Folders", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class NavigationInSpareParts : UActivity
    {
        private UGen_ViewText _Position;
        private ListView _Directory;

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.SidesNavigationInSpareParts;
        }
        /// <summary>
        /// An explicit previousPage overrides the PreviousPage extra received from the caller; the
        /// result is always Canceled with a LeftToRight hint.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            Intent resultData = new Intent();
            if (previousPage != null)
            {
                resultData.PutExtra("PreviousPage", previousPage);
            }
            else
            {
                resultData.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            }

            resultData.PutExtra("Translation", "LeftToRight");
            SetResult(Result.Canceled, resultData);
            Finish();
        }
        protected override void OnResume()
        {
            base.OnResume();
            
            Briteria.UserInterface.Resources.Receivers.Receivers.BR.updateReceiverContext(this);
            this.refreshNetworkStatus();
        }
        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.NavigationInParts);

            // NavigationInSparePartsPath must be present; the adapter passes the same list on to
            // every page it opens.
            this.Init(Intent.GetStringArrayListExtra("NavigationInSparePartsPath").ToList<string>());

            // Pans the window instead of resizing it when the soft keyboard opens.
            this.Window.SetSoftInputMode(SoftInput.AdjustPan);
            RequestedOrientation = ScreenOrientation.Portrait;

            this._Position = new UGen_ViewText(this.ApplicationContext);
            this._Position.Init(FindViewById<LinearLayout>(Resource.Id.TPosition), true);
            this._Position.SetSeparatorColor(Resource.Drawable.grey_999999);
            this._Position.SetTableSize(1, 1);
            this._Position.SetElement(0, 0, this.Intent.GetStringExtra("NavigationInSpareParts_Item"));

            this._Directory = this.FindViewById<ListView>(Resource.Id.DirectoryNavigationInSpareParts);
            // The adapter scans the file system synchronously in its constructor, walking the
            // whole subtree under the position before the list is shown.
            SparePartsListAdapter fLAdapter = new SparePartsListAdapter(this, this.Intent.GetStringExtra("NavigationInSpareParts_Position"));
            this._Directory.Adapter = fLAdapter;
        }
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (data != null) //caso in cui si ritorna dalla activity precedente (tasti avanti e indietro evo)
            {
                // Same transition choice as in EditTextPage: TopToBottom and LeftToRight each map
                // to an animation pair, and other values keep the default.
                if(data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                {
                    OverridePendingTransition(Resource.Animation.AnimationBottom, Resource.Animation.AnimationTop);
                }
                else if(data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                {
                    OverridePendingTransition(Resource.Animation.AnimationLeft, Resource.Animation.AnimationRight);
                }
                
                // Forwarding MainMenu explicitly makes the caller receive it too, so nested folder
                // pages close one after another.
                if(data.GetStringExtra("PreviousPage") == "MainMenu")
                {
                    this.OnBack("MainMenu");
                }
            }
        }
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                // Back closes this level only, returning Canceled with the caller's original
                // PreviousPage.
                this.OnBack(null);
            }
            return base.OnKeyDown(keyCode, e);
        }
    }
}
