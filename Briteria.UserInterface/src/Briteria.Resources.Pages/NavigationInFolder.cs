using System;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briteria.DataBuffer;
using Briteria.Resources.Communications;
using Briteria.Resources.UserControls;
using Briteria.UserInterface.Resources;
using Briteria.UserInterface.Resources.pages;
using Briteria.UserInterface.Resources.Utils;
using Briteria.Utils;
using Java.IO;
using Briteria.BusinessLogic;
using Android.Webkit;

namespace Briteria.Resources.Pages
{
    [Activity(Label = "Documents", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class NavigationInFolder : UActivity
    {

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.relativeLayoutNavigationInFolder_TopLayout;
        }
        
        /// <summary>
        /// With no argument, this forwards the PreviousPage this page was started with, so callers
        /// further up see the same target.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            Intent intent = new Intent();
            if (previousPage != null)
            {
                intent.PutExtra("PreviousPage", previousPage);
            }
            else
                intent.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            intent.PutExtra("Translation", "LeftToRight");
            SetResult(Result.Canceled, intent);
            Finish();

        }
        public string tempPath;
        public string fullFileUri;
        protected override void OnResume()
        {
            base.OnResume();

            Receivers.BR.updateReceiverContext(this);

            refreshNetworkStatus();

            // Delete the file first, because Directory.Delete without the recursive flag throws if
            // the folder still holds anything. File.Exists returns false for a null path, so
            // nothing is removed until fullFileUri has been set.
            if (System.IO.File.Exists(fullFileUri))
            {
                System.IO.File.Delete(fullFileUri);
                Directory.Delete(tempPath);
            }

        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.NavigationInFolder);

            // All extras read by this page use keys prefixed with the class name, such as
            // "NavigationInFolderPath".
            Init(Intent.GetStringArrayListExtra(typeof(NavigationInFolder).Name + "Path").ToList());

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            UGen_ViewText _genViewTable = new UGen_ViewText(ApplicationContext);
            _genViewTable.Init(FindViewById<LinearLayout>(Resource.Id.relativeLayoutNavigationInFolder_TableLayout), true);
            _genViewTable.SetSeparatorColor(Resource.Drawable.line_thin_shape);
            _genViewTable.SetTableSize(1, 1);
            _genViewTable.SetElement(0, 0, Intent.GetStringExtra(typeof(NavigationInFolder).Name + "_Label"), null);

            ListView _directoryListView = FindViewById<ListView>(Resource.Id.listViewNavigationInFolder_MessageList);

            DirectoryListAdapter _directoryListAdapter = new DirectoryListAdapter(
                this,
                Intent.GetStringExtra(typeof(NavigationInFolder).Name + "_Position"),
                Intent.GetStringExtra(typeof(NavigationInFolder).Name + "_Label"));

            _directoryListView.Adapter = _directoryListAdapter;
            _directoryListAdapter.callingObject = this;
        }



        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (data != null)
            {
                if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                    OverridePendingTransition(Resource.Animation.open_popup_from_bottom_entry, Resource.Animation.open_popup_from_top_exit);
                else
                    if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                    OverridePendingTransition(Resource.Animation.open_popup_from_left_entry, Resource.Animation.open_popup_from_right_exit);

                // When a child page returns with PreviousPage "MainMenu", this page closes as
                // well, passing the value on so the whole chain unwinds to the main menu.
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                    OnBack("MainMenu");

            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
                OnBack();
            return base.OnKeyDown(keyCode, e);
        }

        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            UILockManager stub = null;

            UILockManager lockManager = sender as UILockManager;
            // The stub is never dereferenced. The lambda is only read as an expression tree to get
            // the name "IsBusy" without a string literal.
            if (args.PropertyName == Common.GetPropertyName(() => stub.IsBusy))
            {

                if ((lockManager != null) && lockManager.IsBusy)
                    PresentationManager.ShowMessageDialog(this, "Please wait", "Decrypting file ....", false, null);
                else
                    PresentationManager.HideMessageDialog();

                // The error message is read after every IsBusy change, so a failure shows as a
                // toast even after the dialog has been hidden.
                if (lockManager != null)
                {
                    string ErrMessage = lockManager.ErrorMessage;
                    if (!String.IsNullOrEmpty(ErrMessage))
                    {
                        Toast.MakeText(this, ErrMessage, ToastLength.Long).Show();
                    }
                }


            }
        }
    }
}
