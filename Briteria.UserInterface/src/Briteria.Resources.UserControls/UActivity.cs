/*
 * Base activity for the app's screens. It keeps the shared top bar up to date: a connection icon,
 * a progress indicator that opens a popup listing file transfers, a brand logo, and a breadcrumb
 * title built from a list of page names. OnCreate registers the activity with the application
 * object and subscribes to the lazily created UILockManager. Init records the screen size and
 * builds the top menu and title when a subclass gives a top layout id. It also handles the Back
 * key and the time, start-date and end-date picker dialogs, which read and write the shared
 * _StartDateTime and _EndDateTime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views.Animations;

using Briteria.BusinessLogic;
using Briteria.UIEntities;
using Briteria.Utils;
using Briteria.DataBuffer;
using Briteria.DataBuffer.Helper;
using Briteria.UserInterface;
using Briteria.UserInterface.Resources.pages;

namespace Briteria.Resources.UserControls
{
    /// <summary>
    /// Init looks up the top layout with FindViewById, which only searches the activity's current
    /// content view.
    /// </summary>
    abstract class UActivity : Activity
    {
        /// <summary>
        /// True while no transfer popup is open. It is set to false when a popup is built and back
        /// to true when an item is chosen or the popup is dismissed.
        /// </summary>
        bool menuDismissed = true;

        // Define date/time dialog ids
        const int TIME_DIALOG_ID = 0;
        const int START_DATE = 1;
        const int END_DATE = 2;

        protected UGen_Menu _Menu;

        /// <summary>
        /// Pixel size of the default display, filled in by Init. Both stay 0 until Init has run.
        /// </summary>
        private int widthScreen;
        private int heightScreen;

        private PopupMenu _SettingsPopupMenu;
        private RotateAnimation rotate;

        /// <summary>
        /// Picker state shared with subclasses: the dialogs open at these values and the
        /// set-callbacks overwrite them before calling UpdateDateTimeDisplay.
        /// </summary>
        protected DateTime _StartDateTime;
        protected DateTime _EndDateTime;

        public int _WidthScreen
        {
            get
            {
                return widthScreen;
            }
        }
        public int _HeightScreen
        {
            get
            {
                return heightScreen;
            }
        }

        /// <summary>
        /// Id of the layout that hosts the top menu. Returning 0 makes Init skip both the menu and
        /// the page title.
        /// </summary>
        protected abstract int TopLayoutResourceId();

        /// <summary>
        /// Called with no argument when the Back key is pressed.
        /// </summary>
        public abstract void OnBack(string previousPage = null);

        private UILockManager _uiLockManager;
        /// <summary>
        /// Created on first access, so OnCreate's subscription and any later caller share one
        /// instance.
        /// </summary>
        public UILockManager UILockManager
        {
            get
            {
                if (_uiLockManager == null)
                {
                    _uiLockManager = new UILockManager();
                }
                return _uiLockManager;
            }
        }

        /// <summary>
        /// The icon is hidden when connected and shown when the connection is lost. Screens without
        /// the icon are skipped.
        /// </summary>
        public void UpdateConnectionStatus(bool connected)
        {
            if (FindViewById<ImageView>(Resource.Id.Gen_ImageConnectionStatus) != null)
            {
                FindViewById<ImageView>(Resource.Id.Gen_ImageConnectionStatus).Visibility = connected ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set this Activity in the UnhandledExceptionApplication class
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;

            // Registration happens before base.OnCreate, so the application object already refers
            // to this activity while the platform's creation steps run.
            base.OnCreate(savedInstanceState);

            // Add the PropertyChanged handler
            UILockManager.PropertyChanged += new PropertyChangedEventHandler(Activity_OnBusy);
        }

        /// <summary>
        /// Add your application flow when the current activity is busy (e.g show modal progress control)
        /// </summary>
        public virtual void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Each call subscribes another Click handler to the progress bar. Through the shared
        /// menuDismissed flag, only the first handler that runs while no popup is open builds and
        /// shows one.
        /// </summary>
        public void UpdateLoadingStatus()
        {

            if (FindViewById<ProgressBar>(Resource.Id.Gen_ImageRefreshStatus) != null)
            {

                FindViewById<ProgressBar>(Resource.Id.Gen_ImageRefreshStatus).Click += (s, arg) =>
                 {
                     // Setting the flag at once makes any further handlers on this same click skip
                     // their work.
                     if (menuDismissed)
                     {
                         menuDismissed = false;

                         _SettingsPopupMenu = new PopupMenu(this, FindViewById<ProgressBar>(Resource.Id.Gen_ImageRefreshStatus));

                         // Show uploading, downloading and downloaded files
                         if (Storage.UploadingFileList != null && Storage.UploadingFileList.Count > 0)
                         {
                             // Names go in a fixed order: uploads, downloads, document downloads,
                             // then the current download as a submenu entry. Lists that are null
                             // or empty add nothing.
                             foreach (string item in Storage.UploadingFileList)
                                 _SettingsPopupMenu.Menu.Add(item);
                         }
                         if (Storage.DownloadingFileList != null && Storage.DownloadingFileList.Count > 0)
                         {
                             foreach (string item in Storage.DownloadingFileList)
                                 _SettingsPopupMenu.Menu.Add(item);
                         }

                         if (Storage.DownloadingDocFileList != null && Storage.DownloadingDocFileList.Count > 0)
                         {
                             foreach (string item in Storage.DownloadingDocFileList)
                                 _SettingsPopupMenu.Menu.Add(item);
                         }

                         if (Storage.NowInDownloading != null)
                             _SettingsPopupMenu.Menu.AddSubMenu(Storage.NowInDownloading);

                         // The fixed settings items are inflated after the transfer names, so they
                         // appear below them.
                         _SettingsPopupMenu.MenuInflater.Inflate(Resource.Layout.settings_menu, _SettingsPopupMenu.Menu);

                         // Both choosing an item and dismissing the popup clear the flag; without
                         // this, the indicator would never open a popup again.
                         _SettingsPopupMenu.MenuItemClick += (s1, arg1) =>
                         {
                             menuDismissed = true;
                         };
                         _SettingsPopupMenu.DismissEvent += (s2, arg2) =>
                         {
                             menuDismissed = true;
                         };

                         _SettingsPopupMenu.Show();
                     }
                 };
            }

            // The indicator is visible only while the loading service runs, so the popup can only
            // be opened during loading.
            if (FindViewById<ProgressBar>(Resource.Id.Gen_ImageRefreshStatus) != null)
            {
                FindViewById<ProgressBar>(Resource.Id.Gen_ImageRefreshStatus).Visibility = Storage.ServiceLoadingRunning ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Refreshes the connection icon from the stored connection state, then re-runs the loading
        /// update, which also subscribes another click handler.
        /// </summary>
        public void refreshNetworkStatus()
        {
            if (FindViewById<ImageView>(Resource.Id.Gen_ImageConnectionStatus) != null)
            {
                FindViewById<ImageView>(Resource.Id.Gen_ImageConnectionStatus).Visibility = Storage.ConnectionPresent ? ViewStates.Gone : ViewStates.Visible;
            }
            UpdateLoadingStatus();
        }
        
        /// <summary>
        /// Builds a single-row breadcrumb. For ["Home", "Tasks", "Edit"] the row holds Home, arrow,
        /// Tasks, arrow, Edit: five views with 2-pixel side margins. An empty list adds an empty
        /// row.
        /// </summary>
        public void SetPageTitle(List<string> path)
        {
            FindViewById<ImageView>(Resource.Id.Gen_ImageConnectionStatus).Visibility = Storage.ConnectionPresent ? ViewStates.Gone : ViewStates.Visible;
            if (!String.IsNullOrEmpty(RRConstants.BrandIcon))
            {
                FindViewById<ImageView>(Resource.Id.Gen_LogoImage).SetImageURI(global::Android.Net.Uri.Parse(RRConstants.BrandIcon));
            }
            else
            {
                FindViewById<ImageView>(Resource.Id.Gen_LogoImage).SetImageResource(Resource.Drawable.logo);
            }

            TableLayout Navi = FindViewById<TableLayout>(Resource.Id.Gen_PageTitle_Container);

            // Clearing first lets repeated calls replace the title rather than stack rows.
            Navi.RemoveAllViews();
            TableRow r = new TableRow(this);

            TableRow.LayoutParams _Params = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            _Params.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
            ((ViewGroup.MarginLayoutParams)_Params).LeftMargin = 2;
            ((ViewGroup.MarginLayoutParams)_Params).RightMargin = 2;

            // The row fills the table and takes weight 1, while each child is only as wide as its
            // content.
            TableLayout.LayoutParams _ParamsFullWidth = new TableLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);
            _ParamsFullWidth.Gravity = GravityFlags.CenterVertical;
            _ParamsFullWidth.Weight = 1;

            for (int i = 0; i < path.Count; i++)
            {
                {
                    // Arrows go only between entries, never before the first one.
                    if (i != 0)
                    {
                        ImageView _Down = new ImageView(this);
                        _Down.SetImageResource(Resource.Drawable.Gen_MenuArrow);
                        r.AddView(_Down, _Params);
                    }

                    TextView _Text = new TextView(this);
                    _Text.SetTextAppearance(ApplicationContext, Resource.Style.Gen_MenuText);
                    _Text.Text = path[i];
                    r.AddView(_Text, _Params);
                }
            }

            Navi.AddView(r, _ParamsFullWidth);
        }

        /// <summary>
        /// The screen size is read even when there is no top layout, so _WidthScreen and
        /// _HeightScreen are valid after any Init call.
        /// </summary>
        public void Init(List<string> path)
        {
            Display display = WindowManager.DefaultDisplay;
            Android.Graphics.Point size = new Android.Graphics.Point();
            display.GetSize(size);
            widthScreen = size.X;
            heightScreen = size.Y;

            if (TopLayoutResourceId() != 0)
            {
                _Menu = new UGen_Menu(this);
                _Menu.Init(FindViewById<LinearLayout>(TopLayoutResourceId()));

				SetPageTitle(path);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// The key is still passed to the base handler, so OnBack runs in addition to the
        /// platform's own handling rather than replacing it.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

        protected virtual void UpdateDateTimeDisplay()
        {
        }

        /// <summary>
        /// The start value is rebuilt on today's date, dropping any earlier date part. Choosing
        /// 14:30 gives today at 14:30.
        /// </summary>
        protected virtual void OnTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            _StartDateTime = DateTime.Today;
            _StartDateTime = _StartDateTime.AddHours(e.HourOfDay);
            _StartDateTime = _StartDateTime.AddMinutes(e.Minute);
            UpdateDateTimeDisplay();
        }

        protected virtual void OnStartDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            _StartDateTime = e.Date;
            UpdateDateTimeDisplay();
        }

        protected virtual void OnEndDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            _EndDateTime = e.Date;
            UpdateDateTimeDisplay();
        }

        /// <summary>
        /// Each id selects one picker, seeded from the current start or end value. The time picker
        /// uses the 24-hour format.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            switch (id)
            {
                case TIME_DIALOG_ID:
                    TimePickerDialog _TimePicker = new TimePickerDialog(this, OnTimeSet, _StartDateTime.Hour, _StartDateTime.Minute, true);
                    _TimePicker.SetTitle("Time spent to activity");
                    return _TimePicker;
                case START_DATE:
                    // The Android date picker counts months from zero, so March (3) is passed as
                    // 2.
                    DatePickerDialog _StartDatePicker = new DatePickerDialog(this, OnStartDateSet, _StartDateTime.Year, _StartDateTime.Month - 1, _StartDateTime.Day);
                    _StartDatePicker.SetTitle("Start date");
                    return _StartDatePicker;
                case END_DATE:
                    DatePickerDialog _EndDatePicker = new DatePickerDialog(this, OnEndDateSet, _EndDateTime.Year, _EndDateTime.Month - 1, _EndDateTime.Day);
                    _EndDatePicker.SetTitle("End date");
                    return _EndDatePicker;
                default:
                    break;
            }
            // Ids other than the three handled ones produce no dialog.
            return null;
        }

        /// <summary>
        /// The result is truncated: 10 dp at density 1.5 gives 15 pixels, and 3 dp gives 4.5, which
        /// becomes 4.
        /// </summary>
        protected int ConvertDpToPixels(double dpValue)
        {
            return (int)(dpValue * this.Resources.DisplayMetrics.Density);
        }
    }
}
