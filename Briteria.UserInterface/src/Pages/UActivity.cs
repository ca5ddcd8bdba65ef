/*
 * Abstract base for the app's screens. OnCreate registers the screen as the application's current
 * activity and subscribes Activity_OnBusy to the lazily created UILockManager; subclasses then
 * call Init to measure the display and, if they supply a top layout id, build the menu and the
 * breadcrumb title. It also shows network and background transfer status from shared Storage
 * flags, opens time and date pickers that fill _startTime and _endTime, routes the Back key to the
 * abstract OnBack, and logs each lifecycle step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Android.Content;
using Android.App;
using Android.Views;
using Android.OS;
using Color = Android.Graphics.Color;
using Android.Views.Animations;
using Briteria.Common;
using Briteria.DataBuffer;
using Briteria.BusinessLogic;
using Briteria.UserInterface.UserControls;
using System.ComponentModel;
using AndroidX.AppCompat.App;
using Briteria.Logger;

namespace Briteria.UserInterface.Pages
{
    using Storage = Briteria.DataBuffer.Storage;

    public abstract class UActivity : AppCompatActivity
    {
        /// <summary>
        /// Dialog ids handled by OnCreateDialog; any other id yields null.
        /// </summary>
        const int TIME_DIALOG_ID = 0;
        const int START_DATE = 1;
        const int END_DATE = 2;

        /// <summary>
        /// Display size in pixels, filled by Init.
        /// </summary>
        public int WidthScreen { get; private set; }
        public int HeightScreen { get; private set; }

        protected UGen_Menu _Menu;
        private Android.Widget.PopupMenu _SettingsPopupMenu;

        private RotateAnimation rotate;

        /// <summary>
        /// Shared by the time picker and the start date picker; whichever fires last decides the
        /// value.
        /// </summary>
        protected DateTime _startTime;
        protected DateTime _endTime;

        private UILockManager _uiLockManager;
        public UILockManager UILockManager
        {
            get
            {
                // Created on first access, so the read in OnCreate and every later read see the
                // same instance.
                return _uiLockManager ?? (_uiLockManager = new UILockManager());
            }
        }

        public void UpdateConnectionStatus(bool connected)
        {
            // Looked up each time; screens whose layout lacks the image are skipped.
            if (FindViewById<ImageView>(Resource.Id.dashboard_NoNetworkConnection_Image) != null)
                FindViewById<ImageView>(Resource.Id.dashboard_NoNetworkConnection_Image).Visibility = connected ? ViewStates.Gone : ViewStates.Visible;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
           
            Logger.Logger.Default.Log($"", LogType.Info);

            (this.Application as UnhandledExceptionApplication).CurrentActivity = this;

            // CurrentActivity is set just before this call, so the application already points at
            // this screen during base setup.
            base.OnCreate(savedInstanceState);

            // Subscribed once per instance; overriding Activity_OnBusy is how a screen reacts to
            // lock changes.
            UILockManager.PropertyChanged += Activity_OnBusy;
        }

        /// <summary>
        /// Empty by default; runs on every UILockManager property change.
        /// </summary>
        public virtual void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// True while no popup from the loading icon is showing; the Click handler opens a new
        /// popup only then, and a menu click or dismissal sets it back.
        /// </summary>
        bool menuDismissed = true;

        public void UpdateLoadingStatus()
        {
            if (FindViewById<ProgressBar>(Resource.Id.iconOnStack) != null)
            {
                // Tapping the loading icon lists the files being uploaded, downloaded and
                // document-downloaded, each list deduplicated, then the item now downloading as a
                // submenu, then the MainMenu items.
                FindViewById<ProgressBar>(Resource.Id.iconOnStack).Click += delegate (object sender, EventArgs arg)
                {
                    if (menuDismissed)
                    {
                        // Cleared before the popup is built so a second tap cannot open another
                        // one.
                        menuDismissed = false;
                        _SettingsPopupMenu = new Android.Widget.PopupMenu(this, FindViewById<ProgressBar>(Resource.Id.iconOnStack));

                        if (Storage.UploadingFileList != null && Storage.UploadingFileList.Count > 0)
                        {
                            // Distinct keeps a file queued twice from showing twice.
                            foreach (string uploadingFile in Storage.UploadingFileList.Distinct())
                            {
                                _SettingsPopupMenu.Menu.Add(uploadingFile);
                            }
                        }

                        if (Storage.DownloadingFileList != null && Storage.DownloadingFileList.Count > 0)
                        {
                            foreach (string downloadingFile in Storage.DownloadingFileList.Distinct())
                            {
                                _SettingsPopupMenu.Menu.Add(downloadingFile);
                            }
                        }

                        if (Storage.DownloadingDocFileList != null && Storage.DownloadingDocFileList.Count > 0)
                        {
                            foreach (string downloadingFile in Storage.DownloadingDocFileList.Distinct())
                            {
                                _SettingsPopupMenu.Menu.Add(downloadingFile);
                            }
                        }

                        if (Storage.NowInDownloading != null)
                        {
                            _SettingsPopupMenu.Menu.AddSubMenu(Storage.NowInDownloading);
                        }

                        _SettingsPopupMenu.MenuInflater.Inflate(Resource.Menu.MainMenu, _SettingsPopupMenu.Menu);

                        _SettingsPopupMenu.MenuItemClick += delegate (object s, Android.Widget.PopupMenu.MenuItemClickEventArgs arg2)
                        {
                            menuDismissed = true;
                        };

                        // Dismissal also resets the flag, so closing the popup without choosing
                        // still lets the next tap open it.
                        _SettingsPopupMenu.DismissEvent += delegate (object s, PopupMenu.DismissEventArgs arg2)
                        {
                            menuDismissed = true;
                        };

                        _SettingsPopupMenu.Show();
                    }
                };
            }


            // The icon is visible only while Storage reports loading in progress.
            if (FindViewById<ProgressBar>(Resource.Id.iconOnStack) != null)
                FindViewById<ProgressBar>(Resource.Id.iconOnStack).Visibility = Storage.ServiceLoadingRunning ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Same as UpdateConnectionStatus but reads the connection state from Storage, then
        /// refreshes the loading icon too.
        /// </summary>
        protected void RefreshNetworkStatus()
        {
            if (FindViewById<ImageView>(Resource.Id.dashboard_NoNetworkConnection_Image) != null)
                FindViewById<ImageView>(Resource.Id.dashboard_NoNetworkConnection_Image).Visibility = Storage.ConnectionPresent ? ViewStates.Gone : ViewStates.Visible;

            UpdateLoadingStatus();
        }

        public void SetPageTitle(List<string> path)
        {
            // Unlike the methods above, this assumes the current layout contains the network
            // image, the brand image and the path table.
            FindViewById<ImageView>(Resource.Id.dashboard_NoNetworkConnection_Image).Visibility = Storage.ConnectionPresent ? ViewStates.Gone : ViewStates.Visible;

            // A configured brand icon URI replaces the launcher icon.
            if (!string.IsNullOrEmpty(AppSettings.BrandIcon))
            {
                FindViewById<ImageView>(Resource.Id.topLayout_brack_image).SetImageURI(Android.Net.Uri.Parse(AppSettings.BrandIcon));
            }
            else
            {
                int resourceId = Resource.Mipmap.ic_launcher;
                FindViewById<ImageView>(Resource.Id.topLayout_brack_image).SetImageResource(resourceId);
            }

            TableLayout tableLayout = FindViewById<TableLayout>(Resource.Id.topLayout_path_tableLayout);
            // Cleared first so repeated calls replace the breadcrumb instead of appending to it.
            tableLayout.RemoveAllViews();
            var tableRow = new TableRow(this);

            // try to workarounnd that
            //  - https://forums.creativecow.net/readpost/5/832838
            //  - http://stackoverflow.com/questions/41153525/android-tablelayout-width-match-parent-not-working

            var lp = new TableRow.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            // Center the views vertically and align them to the left
            lp.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
            // Set Margin left and right of ImageView Layout
            lp.LeftMargin = 2;
            lp.RightMargin = 2;

            var lp2 = new TableLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            lp2.Gravity = GravityFlags.CenterVertical;
            lp2.Weight = 1;


            // Builds one row with an arrow before every label but the first, e.g. A, B, C gives A
            // > B > C; an empty path leaves an empty row.
            for (int i = 0; i < path.Count; i++)
            {
                if (i != 0)
                {
                    var sep = new ImageView(this);
                    sep.SetImageResource(Resource.Drawable.arrow_right);
                    tableRow.AddView(sep, lp);
                }

                var lbl = new TextView(this);
                lbl.SetTextAppearance(ApplicationContext, Resource.Style.Path_Label);
                lbl.Text = path[i];

                tableRow.AddView(lbl, lp);
            }

            tableLayout.AddView(tableRow, lp2);
        
        }

        public void Init(List<string> path)
        {
            // GetSize fills the point with the usable width and height in pixels.
            Display display = this.WindowManager.DefaultDisplay;
            Android.Graphics.Point size = new Android.Graphics.Point();
            display.GetSize(size);
            WidthScreen = size.X;
            HeightScreen = size.Y;

            // A zero id means the screen has no top layout, so no menu or title is built and _Menu
            // stays null.
            if (TopLayoutResourceId() != 0)
            {
                _Menu = new UGen_Menu(this);
                _Menu.Init(FindViewById<LinearLayout>(TopLayoutResourceId()), true);
                SetPageTitle(path);
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // OnBack runs first; the key event still goes to the base implementation, whose result
            // is returned.
            if (keyCode == Keycode.Back)
                OnBack();

            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Resource id of the layout holding the top bar; return 0 for none.
        /// </summary>
        protected abstract int TopLayoutResourceId();

        /// <summary>
        /// Called with no argument when Back is pressed.
        /// </summary>
        public abstract void OnBack(string previousPage = null);

        /// <summary>
        /// Hook called after each picker sets a value; empty here.
        /// </summary>
        protected virtual void UpdateDateTimeDisplay()
        {
        }

        protected virtual void OnTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {

            // Starts from today at midnight and adds the picked time, so 14:30 gives today at
            // 14:30 and any date chosen earlier is dropped.
            _startTime = DateTime.Today; //set the date on today date
            _startTime = _startTime.AddHours(e.HourOfDay); //update our start time hours
            _startTime = _startTime.AddMinutes(e.Minute); //update our start time minutes

            UpdateDateTimeDisplay();
        }

        protected virtual void OnStartDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // Takes the picker's date, replacing any time set earlier.
            _startTime = e.Date;
            UpdateDateTimeDisplay();
        }

        protected virtual void OnEndDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            _endTime = e.Date;
            UpdateDateTimeDisplay();
        }

        protected override Dialog OnCreateDialog(int id)
        {
            switch (id)
            {
                case TIME_DIALOG_ID:
                    // Opens at the current start hour and minute in 24-hour mode.
                    var dialog = new TimePickerDialog(this, OnTimeSet, _startTime.Hour, _startTime.Minute, true);
                    dialog.SetTitle("Time spent to activity");
                    return dialog;
                case START_DATE:
                    // Android months run 0 to 11 while DateTime months run 1 to 12, so March,
                    // Month 3, is passed as 2.
                    var dialog2 = new DatePickerDialog(this, OnStartDateSet, _startTime.Year, _startTime.Month - 1, _startTime.Day);
                    dialog2.SetTitle("Start date");
                    return dialog2;
                case END_DATE:
                    // Same month conversion for the end date.
                    var dialog3 = new DatePickerDialog(this, OnEndDateSet, _endTime.Year, _endTime.Month - 1, _endTime.Day);
                    dialog3.SetTitle("End date");
                    return dialog3;
            }
            return null;
        }

        protected override void OnStart()
        {
            // Each lifecycle override logs an empty message and then calls the base method.
            Logger.Logger.Default.Log($"", LogType.Info);
            base.OnStart();
        }

        protected override void OnRestart()
        {
            Logger.Logger.Default.Log($"", LogType.Info);
            base.OnRestart();
        }

        protected override void OnResume()
        {
            Logger.Logger.Default.Log($"", LogType.Info);
            base.OnResume();
        }

        protected override void OnPause()
        {
            Logger.Logger.Default.Log($"", LogType.Info);
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            Logger.Logger.Default.Log($"", LogType.Info);
            base.OnDestroy();
        }

        protected override void OnNewIntent(Intent intent)
        {
            Logger.Logger.Default.Log($"", LogType.Info);
            base.OnNewIntent(intent);
        }

        // The old version's base had it; the pages joined from it call it.
        protected int ConvertDpToPixels(double dpValue)
        {
            // Multiplies by the display density and truncates, e.g. 10.5 dp at density 1.5 gives
            // 15.75, returned as 15.
            return (int)(dpValue * Resources.DisplayMetrics.Density);
        }
    }
}
