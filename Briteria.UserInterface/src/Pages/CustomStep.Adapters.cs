/*
 * Binds in-memory data to Android list rows and hosts a small file-picking activity. Each of the
 * three adapters puts one string per item into the TextView with id Android.Resource.Id.Text1 of a
 * caller-chosen row layout, reusing recycled rows when the ListView supplies them. FilePicker
 * reads its path list, folder name and position from the launching intent, shows the folder name
 * in a header, and fills its list with FilePickerListAdapter. When a child activity returns Ok for
 * RequestFile, FilePicker copies that result's extras into its own Ok result and finishes; Back
 * instead ends with a Canceled result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Util;

using Plugin.NFC;

using Briteria.BusinessLogic;
using Briteria.DataLogic;
using Briteria.Logger;
using Briteria.Storage.Entities;
using static Briteria.Storage.Extensions;
using Briteria.Storage.Repositories;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;

using rides.protocol;
using rides.step.def;


using D = System.Diagnostics;
using Activity = Android.App.Activity;
using IO = System.IO;


namespace Briteria.UserInterface.Pages
{
    public partial class CustomStep : UActivity, View.IOnTouchListener
    {
    }


    /// <summary>
    /// Shows a fixed string array; the array is held by reference and there is no update method, so
    /// changing the list means building a new adapter.
    /// </summary>
    public class HomeScreenAdapter : BaseAdapter<string>
    {
        string[] items;
        Activity context;
        int choice;
        public HomeScreenAdapter(Activity context, int choice, string[] items) : base()
        {
            this.context = context;
            this.items = items;
            this.choice = choice;
        }
        public override long GetItemId(int position)
        {
            // The id is just the position, so ids are not stable if the backing data is replaced.
            return position;
        }
        public override string this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get { return items.Length; }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView; // re-use an existing view, if one is available
            if (view == null) // otherwise create a new one
                view = context.LayoutInflater.Inflate(choice, null);
            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = items[position];
            return view;
        }
    }

    /// <summary>
    /// Rows show each state's Description, while GetFinalStepByPosition gives callers, such as
    /// click handlers, the whole CustomFinalStepState behind a row.
    /// </summary>
    public class FinalStepScreenAdapter : BaseAdapter<string>
    {
        CustomFinalStepState[] items;
        Activity context;
        int choice;
        public FinalStepScreenAdapter(Activity context, int choice, CustomFinalStepState[] items) : base()
        {
            this.context = context;
            this.items = items;
            this.choice = choice;
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        public override string this[int position]
        {
            // Out-of-range positions throw IndexOutOfRangeException from the array access.
            get { return items[position].Description; }
        }
        public override int Count
        {
            get { return items.Length; }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView; // re-use an existing view, if one is available
            if (view == null) // otherwise create a new one
                view = context.LayoutInflater.Inflate(choice, null);
            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = items[position].Description;
            return view;
        }
        public CustomFinalStepState GetFinalStepByPosition(int position)
        {
            return items[position];
        }
    }

    public class LinkedStepReferenceAdapter : BaseAdapter<string>
    {
        private IList<LinkedStepReference> _data;
        private Activity _context;
        private int _choice;
        public LinkedStepReferenceAdapter(IList<LinkedStepReference> data, Activity activity, int layoutId)
            : base()
        {
            _data = data;
            _context = activity;
            _choice = layoutId;
        }
        /// <summary>
        /// Unlike the indexer and GetView, this returns null instead of throwing when position is
        /// at or past the end, e.g. position 3 on a three-item list.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            if (position < _data.Count)
            {
                return _data[position];
            }
            return null;
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        public override string this[int position]
        {
            get { return _data[position].StepTitle; }
        }
        public override int Count
        {
            get { return _data.Count; }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView; // re-use an existing view, if one is available
            if (view == null) // otherwise create a new one
                view = _context.LayoutInflater.Inflate(_choice, null);
            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = _data[position].StepTitle;
            return view;
        }
        /// <summary>
        /// Swaps in the new list reference and notifies the ListView so it queries Count and
        /// GetView again; later changes to the passed list are seen without a copy.
        /// </summary>
        public void UpdateData(IList<LinkedStepReference> data)
        {
            _data = data;
            NotifyDataSetChanged();
        }
    }

    [Activity(Label = "File Picker", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    internal class FilePicker : UActivity
    {
        /// <summary>
        /// These extra keys are shared by the launching page, this activity and the child result;
        /// the file name and position extras are only copied through from the child result.
        /// </summary>
        public const string PathIntentName = "FilePicker_Path";
        public const string PositionIntentName = "FilePicker_Position";
        public const string FolderNameIntentName = "FilePicker_FolderName";
        public const string FileNameIntentName = "FilePicker_FileName";

        private ListView _listView;

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.Act_FilePicker_Top;
        }

        public override void OnBack(string previousPage = null)
        {
            var returnIntent = new Intent();
            // An explicit previousPage wins; otherwise the PreviousPage extra received when this
            // activity was launched is handed back.
            returnIntent.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
            returnIntent.PutExtra("Transition", (int)Common.RRConstants.Transition.LeftToRight);

            SetResult(Result.Canceled, returnIntent);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Points the shared broadcast receiver at this activity each time it returns to the
            // foreground, before refreshing the network status.
            AppServices.Broadcast.UpdateReceiverContext(this);

            RefreshNetworkStatus();
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;

            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Act_FilePicker);

            // The path extra must be present, because ToList on a null list throws
            // ArgumentNullException.
            Init(Intent.GetStringArrayListExtra(PathIntentName).ToList());
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;

            var uGen_ViewText = new UGen_ViewText(ApplicationContext);
            uGen_ViewText.Init(FindViewById<LinearLayout>(Resource.Id.Act_FilePicker_LinearLayout_Main), true);
            uGen_ViewText.SetSeparatorColor(Resource.Drawable.Separator_Greyish);
            // The header is set up as a single cell, and element 0,0 receives the folder name
            // extra on the next line.
            uGen_ViewText.SetTableSize(1, 1);
            uGen_ViewText.SetElement(0, 0, Intent.GetStringExtra(FolderNameIntentName), null);

            _listView = FindViewById<ListView>(Resource.Id.Act_FilePicker_Listview);
            // The position extra is handed straight to the adapter, which is used here only as the
            // list's row source.
            _listView.Adapter = new FilePickerListAdapter(this, Intent.GetStringExtra(PositionIntentName));
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only an Ok result for the RequestFile request is relayed; any other result leaves
            // the picker open.
            if (resultCode == Result.Ok && requestCode == (int)RequestCodes.RequestFile)
            {
                var returnIntent = new Intent();

                returnIntent.PutStringArrayListExtra(PathIntentName, data.GetStringArrayListExtra(PathIntentName));
                returnIntent.PutExtra("PreviousPage", data.GetStringExtra("PreviousPage"));
                returnIntent.PutExtra("Transition", (int)Common.RRConstants.Transition.LeftToRight);

                returnIntent.PutExtra(FileNameIntentName, data.GetStringExtra(FileNameIntentName));
                returnIntent.PutExtra(PositionIntentName, data.GetStringExtra(PositionIntentName));

                SetResult(Result.Ok, returnIntent);
                Finish();
            }

            // This check runs after the relay branch too, so the transition is applied to any
            // returned data, and a PreviousPage of MainMenu (compared case-insensitively) then
            // ends this picker through OnBack with a Canceled result.
            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);

                if (string.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.InvariantCultureIgnoreCase))
                {
                    OnBack("MainMenu");
                }
            }
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Back first sets a Canceled result with the previous page and finishes; the base
            // handler below is still called afterwards.
            if (keyCode == Keycode.Back)
            {
                OnBack();
            }

            return base.OnKeyDown(keyCode, e);
        }
    }
}
