/*
 * Runs the app's main menu page. OnCreate wires the navigation tiles, the brand, profile and sync
 * icons and their popup menus, starts the notification service, sets up sync and checks Google
 * Play Services. OnResume refreshes the status icons, subscribes to sync events, may start a full
 * sync and restarts polling; OnPause undoes the subscriptions and stops polling. A scanned QR code
 * or a received NFC tag is turned by EntityFilterCodeData into a code string for QrCodeHelper,
 * then looked up as a ride, category or spare part and pinned on the tile until a later tap clears
 * it. A background task, guarded by a semaphore and a cancellation token, reads the PLC state of
 * each ride at a set interval and switches the alarm icon.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Plugin.NFC;
using Briteria.Logger;
using Briteria.UserInterface.Datastore;
using Xamarin.Essentials;
using ZXing.Mobile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Android.Graphics;
using System.Threading;
using System.Threading.Tasks;
using rides.protocol;
using Briteria.BusinessLogic;
using Briteria.Common;
using static Briteria.Common.App;
using Briteria.DataBuffer;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.UserControls;
using Briteria.DataLogic;
using Briteria.Storage;
using Android.Widget;
using Briteria.WebServiceBKGround;
using Briteria.UserInterface.Utils;
using Briteria.UserInterface.Services;
using Java.IO;
using Briteria.UserInterface.Sync;
using Android.Views;
using Android.Net;
using Briteria.UserInterface.Gcm;
using Android.Content.PM;
using Android.Runtime;
using Android.Gms.Common;

namespace Briteria.UserInterface.Pages
{
    using Logger = Briteria.Logger.Logger;
    using Storage = Briteria.DataBuffer.Storage;

    /// <summary>
    /// Registers the page as an Android activity with the main logo as icon and a theme without a
    /// title bar.
    /// </summary>
    [Activity(Label = "MainMenu", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle" )]
    internal class MainMenu : UActivity
    {
        /// <summary>
        /// Request code given to the Play Services error dialog; OnActivityResult compares against
        /// it to tell that result apart from the child pages, which are all started with code 0.
        /// </summary>
        const int GPS_REQUEST_CODE = 1000;

        /// <summary>
        /// Each string becomes one plain item of the popup opened by tapping the progress bar.
        /// </summary>
        private List<string> LoadingFileList = new List<string>();

        // Declare our dialog.
        private UAlertDialog _uDialog;
        /// <summary>
        /// Gives 0 as the top layout resource id to the UActivity base.
        /// </summary>
        protected override int TopLayoutResourceId() { return 0; }


        /// <summary>
        /// True while no progress-bar popup is open; the click handler sets it false before showing
        /// the popup, and both item click and dismiss set it back, so repeated taps cannot stack
        /// popups.
        /// </summary>
        private bool menuDismissed = true;
        /// <summary>
        /// Single-slot semaphore that StartPolling and StopPolling take around their check-then-act
        /// steps on _ctsPolling and _taskPolling, so a start and a stop cannot interleave.
        /// </summary>
        private readonly SemaphoreSlim _semaphorePolling = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Token source of the current polling run; StartPolling makes a new one for each run and
        /// StopPolling cancels and disposes it.
        /// </summary>
        private CancellationTokenSource _ctsPolling;
        /// <summary>
        /// Task running RefreshingPolling; IsPollingTaskRunning inspects it to decide whether a new
        /// run is needed.
        /// </summary>
        private Task _taskPolling;


        // NFC
        TagTypes? previousTag = null;
        /// <summary>
        /// Waiting dialog for NFC reads, made by ShowDialog when the tile is tapped;
        /// Current_OnMessageReceived fills its fields and HideDialog closes it, so both rely on
        /// ShowDialog having run first.
        /// </summary>
        Android.App.Dialog popupDialog;
        
        /// <summary>
        /// Left empty so the base back navigation does nothing here; OnKeyDown also consumes the
        /// Back key, so this page is not left by going back.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {

        }

        /// <summary>
        /// Runs after OnCreate and after every return to the page, refreshing everything that may
        /// have changed while another page was in front.
        /// </summary>
        protected async override void OnResume()
        {
            // The base call comes first, as Android requires for lifecycle overrides.
            base.OnResume();

            // Re-reads the default tag type, because the settings page opened by a long press may
            // have switched it between NFC and QR code.
            InitNFC_QRCODE();

            // Points the broadcast service back at this activity, since another page may have been
            // its receiver while this one was hidden.
            AppServices.Broadcast.UpdateReceiverContext(this);
            
            // The activity and alarm icons only read local notification flags, so they are
            // refreshed even without a network.
            UpdateActivityIcon(NotificationStorage.AnyActivityNotification());
            UpdatePlcAlarmIcon(NotificationStorage.AnyAlarmNotification());
            if (Storage.ConnectionPresent)
            {
                // The badge count calls the server through ApiManager, so it is only refreshed
                // when a connection is present.
                await UpdateNewMessageCountIcon(NotificationStorage.AnyMessageNotification("MainMenu"));
            }

            // Sets the sync icon for the current state right away; the four subscriptions after it
            // keep it current, and OnPause removes exactly these handlers, so resume and pause
            // cycles never add duplicates.
            UpdateGuiSyncOnOff(this, EventArgs.Empty);
            AppServices.Sync.DbSyncStarted += UpdateGuiSyncOnOff;
            AppServices.Sync.DbSyncCompleted += UpdateGuiSyncOnOff;
            AppServices.Sync.FileTransferStarted += UpdateGuiSyncOnOff;
            AppServices.Sync.FileTransferCompleted += UpdateGuiSyncOnOff;

            // Automatic sync
            bool bConnAndServerAvailable = Storage.ConnectionPresent;
            // Two-step check: device connectivity first, then the server check, which also sets up
            // the server connection; a full sync starts only when both succeed.
            if (bConnAndServerAvailable)
            {
                bConnAndServerAvailable = await ConnectivityHelper.CheckAndSetupServerConnectionAsync();
            }
            if (bConnAndServerAvailable)
            {
                AppServices.Sync.StartAll();
            }

            // NOTIFICATION MESSAGE - AUTO START 1st TIME AFTER LOADING CONFIG - ANDROID 5+6
            NotificationStorage.AddMessageNotification();

            // OnCreate also calls StartPolling; the running check inside it turns the second call
            // into a no-op while a run is still alive.
            StartPolling();
        }

        /// <summary>
        /// Mirror of OnResume: drops the sync event handlers so a hidden page does not redraw, and
        /// stops the PLC polling loop.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            AppServices.Sync.DbSyncStarted -= UpdateGuiSyncOnOff;
            AppServices.Sync.DbSyncCompleted -= UpdateGuiSyncOnOff;
            AppServices.Sync.FileTransferStarted -= UpdateGuiSyncOnOff;
            AppServices.Sync.FileTransferCompleted -= UpdateGuiSyncOnOff;

            StopPolling();
        }

        /// <summary>
        /// Handles the four sync events and is also called directly with EventArgs.Empty. The icon
        /// is chosen by priority: running, then warning, then on or off. For example, with no sync
        /// in progress and one warning left by the last file transfer, the result is SYNC_warn_2
        /// whatever the connection state.
        /// </summary>
        private void UpdateGuiSyncOnOff(object sender, EventArgs e)
        {
            // Sync events can be raised off the UI thread, so all view work is marshalled to it.
            RunOnUiThread(() =>
            {
                int imgRes;
                // A StartTime other than DateTime.MinValue on either current-info object is read
                // as a transfer in progress.
                if (AppServices.Sync.CurrDbSyncInfo.StartTime != DateTime.MinValue || AppServices.Sync.CurrFileTransferInfo.StartTime != DateTime.MinValue)
                {
                    imgRes = Resource.Drawable.SYNC_icon;
                }
                else if (AppServices.Sync.LastDbSyncInfo.Error || AppServices.Sync.LastDbSyncInfo.Warnings.Any() || AppServices.Sync.LastFileTransferInfo.Warnings.Any() || AppServices.Sync.LastFileTransferInfo.Error)
                {
                    imgRes = Resource.Drawable.SYNC_warn_2;
                }
                else
                {
                    // With no run in progress and no problem on record, the icon only reflects
                    // whether the device has a connection.
                    imgRes = Storage.ConnectionPresent ? Resource.Drawable.SYNC_on_icon : Resource.Drawable.SYNC_off_icon;
                }
                FindViewById<ImageView>(Resource.Id.imgSyncMainMenu).SetImageResource(imgRes);

                // Ask the user for the APP to the updated version if API returns 24 (outdated code version)
                if (e is SyncCompletedEventArgs)
                {
                    // The session dialog is only considered on completion events and only when no
                    // earlier dialog is still showing, so back-to-back completions do not stack
                    // dialogs.
                    if (_uDialog == null ||
                        !_uDialog.IsShowing)
                    {
                        // The client counts as out of date if either the file transfer or the
                        // database sync got the clientOutOfDate API error code.
                        bool outOfDate = (AppServices.Sync.LastFileTransferInfo.ApiErrorCode == ProtocolException.ErrorCodes.clientOutOfDate ||
                                          AppServices.Sync.LastDbSyncInfo.ApiErrorCode == ProtocolException.ErrorCodes.clientOutOfDate);
                        // Another active session is detected through the task error code of either
                        // transfer, not the API code.
                        bool otherActiveSession = (AppServices.Sync.LastFileTransferInfo.ErrorCode == TaskErrorCode.OtherActiveSession ||
                                                   AppServices.Sync.LastDbSyncInfo.ErrorCode == TaskErrorCode.OtherActiveSession);

                        if (outOfDate || otherActiveSession)
                        {
                            string message = "";
                            // When both conditions hold, the out-of-date text and button label
                            // win, because they are assigned after the session ones.
                            if (otherActiveSession)
                            {
                                message = string.Format(AppResources.Msg_MainMenu_another_session_active, AppSettings.OtherSessionDeviceName);
                            }
                            if (outOfDate)
                            {
                                message = AppResources.Msg_MainMenu_client_out_of_date;
                            }

                            string okButtonText = AppResources.ButtonGeneric_ok;
                            if (otherActiveSession)
                            {
                                okButtonText = AppResources.MainMenu_Logout;
                            }
                            if (outOfDate)
                            {
                                okButtonText = AppResources.MainMenu_Logout_and_go_to_store;
                            }
                            Button okButton = new Button(this);
                            okButton.Text = okButtonText;
                            // The button disables itself first so a second tap cannot start a
                            // second logout while the first is awaited.
                            okButton.Click += async (object sender1, EventArgs e1) =>
                            {
                                okButton.Enabled = false;

                                // Runs the logout through UILockManager, whose IsBusy changes
                                // Activity_OnBusy reacts to with the wait dialog.
                                await UILockManager.Execute(Logout());

                                if (outOfDate)
                                {
                                    // The store is opened only after logout has completed,
                                    // including its Finish call.
                                    GuiHelper.GoToPlayStore(this);
                                }
                            };                                

                            // The new dialog is kept in _uDialog so the IsShowing check above can
                            // see it on the next completion event.
                            _uDialog = new UAlertDialog(this, Resource.Drawable.REMO1, AppResources.Msg_MainMenu_session_closing,
                                message, okButton, true);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Ends the session and always leaves the page. The flag is cleared before anything that
        /// can fail; polling, the notification service and all sync work are stopped before the
        /// user folder is wiped, and the server logout runs only when the server can be reached.
        /// Any exception is logged and swallowed, and finally always sets Result.Ok and calls
        /// Finish.
        /// </summary>
        private async Task Logout()
        {
            AppSettings.FirstOnlineLoginDone = false;
            try
            {
                StopPolling();

                StopService(new Intent(this, typeof(OperaNotificationService)));

                // Sync is cancelled before the folder is cleared, so no transfer is writing into
                // files that are being removed.
                AppServices.Sync.CancellAll();

                // Remove all user files
                await CryptoHelper.ClearFolderAsync();

                bool bConnAndServerAvailable = Storage.ConnectionPresent;
                if (bConnAndServerAvailable)
                {
                    bConnAndServerAvailable = await ConnectivityHelper.CheckAndSetupServerConnectionAsync();
                }

                if (bConnAndServerAvailable)
                {
                    await ApiManager.LogoutAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Log("Exception during logout process.", ex);
            }
            finally
            {
                SetResult(Result.Ok);
                Finish();
            }
        }

        /// <summary>
        /// Besides stopping polling, cancels both repeating schedules set by
        /// ScheduleBackgroundTasks. Each cancel has its own try, so a failure in the first does not
        /// skip the second, and errors are ignored during teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            StopPolling();

            try
            {
                FileTransferService.CancelRepeat(this);
            }
            catch { }
            try
            {
                DbSyncService.CancelRepeat(this);
            }
            catch { }
        }

        public void UpdateConnectionStatus(bool connected)
        {
            bool connAndSearvAvailable = Storage.ConnectionPresent;
        }

        /// <summary>
        /// Can be called from any thread; the icon change runs on the UI thread.
        /// </summary>
        public void UpdateActivityIcon(bool activityPresent)
        {
            RunOnUiThread(() =>
            {
                //imgNewActivity
                FindViewById<ImageView>(Resource.Id.imgNewActivity)
                .SetImageResource(activityPresent ? Resource.Drawable.TODO_icon : Resource.Drawable.NOTODO_icon);
            
            });
        }
        /// <summary>
        /// Starts a full sync on a pool thread unless a database sync is already running; a file
        /// transfer in progress does not block it.
        /// </summary>
        public void ReceivedNewActivityFromNotifier()
        {
            Task.Run(() =>
            {
                if (AppServices.Sync.IsDbSyncRunning) { return; }
                AppServices.Sync.StartAll();
            });
        }

        /// <summary>
        /// Called from the polling loop on a background thread, hence the switch to the UI thread.
        /// </summary>
        public void UpdatePlcAlarmIcon(bool alarmPresent)
        {
            RunOnUiThread(() =>
            {
                //imgPlcAlarm
                FindViewById<ImageView>(Resource.Id.imgPlcAlarm)
                    .SetImageResource(alarmPresent ? Resource.Drawable.alarm : Resource.Drawable.no_alarm);

            });
        }
        
        /// <summary>
        /// Asks the server for new mail and topic counts only when the flag is set; otherwise the
        /// count stays 0 and no call is made. For example, 2 mail and 3 topic messages show the
        /// badge image with "5"; 0 restores the plain image and empties the text.
        /// </summary>
        public async Task UpdateNewMessageCountIcon(bool newMessagePresent)
        {
            int count = 0;
            if (newMessagePresent)
            {
                count += await ApiManager.NewMailMessagesCount();
                count += await ApiManager.NewTopicMessagesCount();
            }

            RunOnUiThread(() =>
            {
                if (count > 0)
                {
                    FindViewById<ImageView>(Resource.Id.imgMenuBadge).SetImageResource(Resource.Drawable.logobiblebadge_2);
                    FindViewById<TextView>(Resource.Id.textMenuBadge).Text = count.ToString();
                }
                else
                {
                    FindViewById<ImageView>(Resource.Id.imgMenuBadge).SetImageResource(Resource.Drawable.logobibledi);
                    FindViewById<TextView>(Resource.Id.textMenuBadge).Text = string.Empty;
                }
            });
        }


        /// <summary>
        /// Sets up the QR or NFC tile for the current default tag type. previousTag is loaded once,
        /// on the first call, so that call never clears anything; on later calls a changed tag type
        /// clears any pinned entity before the tile is rebuilt. Handlers are removed before they
        /// are added, so the repeated calls from OnCreate and OnResume leave one subscription each.
        /// </summary>
        private async void InitNFC_QRCODE()
        {
            if (previousTag == null)
            {
                previousTag = await EntityFilterCodeData.Instance.GetDefaultTagType();
            }

            RelativeLayout menu6 = FindViewById<RelativeLayout>(Resource.Id.nfcqrcode_layout);
            menu6.LongClick -= this.Menu6_LongClick;
            menu6.LongClick += this.Menu6_LongClick;

            ImageView tagtypeImage = FindViewById<ImageView>(Resource.Id.main_menu_tag_img);
            TextView tagtypeLabel = FindViewById<TextView>(Resource.Id.main_menu_qrcode);

            TagTypes tagTypes = await EntityFilterCodeData.Instance.GetDefaultTagType();

            if (previousTag != tagTypes)
            {
                ClearPinnedActivity();
                previousTag = tagTypes;
            }

            FindViewById<TextView>(Resource.Id.nfcqrcode_settings_helper).Text = AppResources.MainMenu_QrCode_settings_helper;
            // A visible pinasset image means an entity is pinned, and then the settings hint is
            // hidden.
            if (FindViewById<ImageView>(Resource.Id.pinasset).Visibility == ViewStates.Visible)
            {
                FindViewById<TextView>(Resource.Id.nfcqrcode_settings_helper).Visibility = ViewStates.Gone;
            }
            else
            {
                FindViewById<TextView>(Resource.Id.nfcqrcode_settings_helper).Visibility = ViewStates.Visible;
            }

            // Both click handlers are removed, so exactly one is attached again below for the
            // current tag type.
            menu6.Click -= this.Menu6_ClickQRCODE;
            menu6.Click -= this.Menu6_ClickNFC;
            if (tagTypes == TagTypes.NFC)
            {
                CrossNFC.Legacy = true;
                tagtypeImage.SetImageResource(Resource.Drawable.newnfcicone);
                tagtypeLabel.Text = "NFC Tag";
                // The NFC click handler is attached before the capability checks, so the tile
                // still reacts to taps when one of them fails and returns early.
                menu6.Click += this.Menu6_ClickNFC;

                if (!CrossNFC.IsSupported)
                {
                    Toast.MakeText(this, AppResources.NFCQRCODE_NFC_Not_Supported, ToastLength.Short).Show();
                    return;
                }
                if (!CrossNFC.Current.IsAvailable)
                {
                    Toast.MakeText(this, AppResources.NFCQRCODE_NFC_Not_Available, ToastLength.Short).Show();
                    return;
                }
                if (!CrossNFC.Current.IsEnabled)
                {
                    Toast.MakeText(this, AppResources.NFCQRCODE_NFC_Not_Enabled, ToastLength.Short).Show();
                    return;
                }
                // Tag messages are subscribed only after NFC is confirmed supported, available and
                // enabled.
                CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
                CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
            }
            else
            {
                menu6.Click += this.Menu6_ClickQRCODE;
                tagtypeImage.SetImageResource(Resource.Drawable.qr_code_scan);
                tagtypeLabel.Text = "QR Code";
            }
        }


        /// <summary>
        /// Passes every new intent to the NFC plugin so it can handle tags delivered to this
        /// activity.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CrossNFC.OnNewIntent(intent);
        }

        /// <summary>
        /// Handles a tag read while the waiting dialog is open. The tag serial number is mapped by
        /// EntityFilterCodeData to an asset id, entity type and a reserved text, rebuilt as "[park
        /// name]-type-id" and handed to QrCodeHelper, which parses it into CurrentQrCode. For
        /// example, park "Demo", entity type value 2 and asset 17 give "[Demo]-2-17". The entity is
        /// then looked up and pinned exactly as in the QR scan path.
        /// </summary>
        private async void Current_OnMessageReceived(ITagInfo tagInfo)
        {
            int entityCode = 0;
            string json_code = tagInfo.SerialNumber;
            // A tag without a serial number cannot be mapped, so the user is told and the dialog
            // closed.
            if (json_code == null)
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_Asset_Not_Found, ToastLength.Short).Show();
                HideDialog();
                    return;
            }
            int? assetId;
            QrCodeEntityType entityType;
            string reserved;
            EntityFilterCodeData.Instance.GetAssetIdFromNFCTagId(json_code, out assetId, out entityType, out reserved);
            entityCode = assetId != null ? (int)assetId : 0;
            // No mapping was found for this tag; the same message and close as for a missing
            // serial.
            if (assetId == null)
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_Asset_Not_Found, ToastLength.Short).Show();
                HideDialog();
                return;
            }
            // The park name comes from configuration 0 and is placed in brackets as the first
            // field of the code string.
            var AppRealname = Global.GetParkConfiguration(0).ParkName;
            QrCodeHelper.SetCurrentQrCode($"[{AppRealname}]-{(int)entityType}-{entityCode}", null);

            var qrCode = QrCodeHelper.CurrentQrCode;

            // None means QrCodeHelper could not turn the rebuilt string into a known entity type.
            if (qrCode.EntityCodeType == QrCodeEntityType.None)
            {
                Logger.Default.Log($"QR Code not valid: '{qrCode.ReadText}'");

                RunOnUiThread(() =>
                {
                    // The dialog stays up about 2.5 seconds so the message can be read before
                    // HideDialog closes it.
                    Task.Delay(2500).ContinueWith(t => HideDialog());
                });
                Toast.MakeText(this, AppResources.Msg_MainMenu_qrcode_not_valid, ToastLength.Long).Show();
                return;
            }

            // The reserved text from the mapping is shown as serial number and the raw tag serial
            // as identifier, then the wait text and arrow switch to the found state.
            popupDialog.FindViewById<TextView>(Resource.Id.serial_number_nfctag_text).Text = reserved;
            popupDialog.FindViewById<TextView>(Resource.Id.identifier_nfctag_text).Text = json_code;
            popupDialog.FindViewById<TextView>(Resource.Id.nfctag_wait).Text = AppResources.NFCQRCODE_Asset_Found;
            popupDialog.FindViewById<ImageView>(Resource.Id.nfctag_green_arrow).SetImageResource(Resource.Drawable.verdesi);

            var user = AppSettings.CurrentUser;
            // Opens an async database connection for the current user's own store.
            var conn = Briteria.Common.App.Storage.NewAsyncDbConnection(user.UserId);

            // LOGICS - SET VALUES
            if (qrCode.EntityCodeType == QrCodeEntityType.Ride)
            {
                var asset = await new RideDbRepoAsync(conn).Get(qrCode.EntityId);
                if (asset == null)
                {
                    // When the entity is missing from the local database, the current code is
                    // cleared so nothing stays half-pinned.
                    QrCodeHelper.ClearCurrentQrCode();
                    Toast.MakeText(this, AppResources.Msg_MainMenu_qrcode_not_found, ToastLength.Long).Show();
                    return;
                }

                qrCode.EntityDescription = asset.Name;
                Vibrate();

                // The pin icons follow the current default tag type, so NFC and QR pins look
                // different.
                SetActivityTypeIcons(await EntityFilterCodeData.Instance.GetDefaultTagType());

                FindViewById<ImageView>(Resource.Id.pinfilter1).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter2).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter3).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter4).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinasset).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.description).Visibility = ViewStates.Visible;

                FindViewById<TextView>(Resource.Id.description).Text = qrCode.EntityDescription;
                FindViewById<TextView>(Resource.Id.main_menu_qrcode).Text = qrCode.ReadTextToGui;

                await new UtilDbRepoAsync(conn).SetQrCodeByAssetId(qrCode.EntityId);


            }
            // Category: the description comes from the category, and the category id is saved.
            if (qrCode.EntityCodeType == QrCodeEntityType.Category)
            {
                var category = await new DatabaseManager.DB.CategoryDbRepoAsync(conn).Get(qrCode.EntityId);
                if (category == null)
                {
                    QrCodeHelper.ClearCurrentQrCode();
                    Toast.MakeText(this, AppResources.Msg_MainMenu_qrcode_not_found, ToastLength.Long).Show();
                    return;
                }
                qrCode.EntityDescription = category.Description;

                Vibrate();

                SetActivityTypeIcons(await EntityFilterCodeData.Instance.GetDefaultTagType());

                FindViewById<ImageView>(Resource.Id.pinfilter1).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter2).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter3).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter4).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinasset).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.description).Visibility = ViewStates.Visible;

                FindViewById<TextView>(Resource.Id.description).Text = qrCode.EntityDescription;
                FindViewById<TextView>(Resource.Id.main_menu_qrcode).Text = qrCode.ReadTextToGui;

                await new UtilDbRepoAsync(conn).SetQrCodeByCategoryId(qrCode.EntityId);
            }
            // Spare part: the description is SP_TabRef, and unlike the other two types nothing is
            // written back to the database.
            if (qrCode.EntityCodeType == QrCodeEntityType.SparePart)
            {
                var sp = await new SparePartDbRepoAsync(conn).Get(qrCode.EntityId);
                if (sp == null)
                {
                    QrCodeHelper.ClearCurrentQrCode();
                    Toast.MakeText(this, AppResources.Msg_MainMenu_qrcode_not_found, ToastLength.Long).Show();
                    return;
                }
                qrCode.EntityDescription = sp.SP_TabRef;
                Vibrate();

                SetActivityTypeIcons(await EntityFilterCodeData.Instance.GetDefaultTagType());

                FindViewById<ImageView>(Resource.Id.pinfilter1).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter2).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter3).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter4).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.description).Visibility = ViewStates.Visible;

                FindViewById<TextView>(Resource.Id.description).Text = qrCode.EntityDescription;
                FindViewById<TextView>(Resource.Id.main_menu_qrcode).Text = qrCode.ReadTextToGui;
                FindViewById<ImageView>(Resource.Id.pinasset).Visibility = ViewStates.Visible;

            }

            // Once an entity is resolved and pinned, the settings hint is hidden.
            FindViewById<TextView>(Resource.Id.nfcqrcode_settings_helper).Visibility = ViewStates.Gone;

            RunOnUiThread(() =>
            {
                Task.Delay(2500).ContinueWith(t => HideDialog());
            });
            return;
        }





        /// <summary>
        /// Tile tap in QR mode. If something is pinned, this tap only clears it. Otherwise the
        /// camera scanner runs; a mapped code is rebuilt in the "[park name]-type-id" form, while
        /// an unmapped one is passed to QrCodeHelper unchanged for it to parse. The lookup and
        /// pinning then match the NFC path, without the dialog.
        /// </summary>
        private async void Menu6_ClickQRCODE(object sender, EventArgs e)
        {
            if (ClearPinnedActivity())
            {
                return;
            }

            ZXing.Result barcodeResult = null;

            try
            {
                var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                // A cancelled scan returns null, and a scanner exception is logged; both end in
                // the "not read" message below.
                barcodeResult = await scanner.Scan();

                string barcode = barcodeResult != null ? barcodeResult.Text : String.Empty;
                Logger.Default.Log($"QR Code read. Content: '{barcode}'");
            }
            catch (Exception ex)
            {
                Logger.Default.Log("QR Code not read", ex);
            }

            if (barcodeResult == null)
            {
                Toast.MakeText(this, AppResources.Msg_MainMenu_qrcode_not_read, ToastLength.Long).Show();
                return;
            }

            var AppRealname = Global.GetParkConfiguration(0).ParkName;
            int? assetId;
            QrCodeEntityType entityType;
            string reserved;

            EntityFilterCodeData.Instance.GetAssetIdFromQRCODEId(barcodeResult.Text, out assetId, out entityType, out reserved);
            
            string codetext;
            // With a mapping, the code is normalised; for example, park "Demo", type value 1 and
            // asset 5 give "[Demo]-1-5".
            if (assetId.HasValue) {
                codetext = $"[{AppRealname}]-{(int)entityType}-{assetId}";
            }
            else
            {
                codetext = barcodeResult.Text;
            }
            QrCodeHelper.SetCurrentQrCode(codetext, null);
            
            var qrCode = QrCodeHelper.CurrentQrCode;

            // Neither the mapping nor QrCodeHelper found an entity type, so the scan is reported
            // as not found.
            if (qrCode.EntityCodeType == QrCodeEntityType.None)
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_QRCODE_Not_Found, ToastLength.Short).Show();
                return;
            }

            var user = AppSettings.CurrentUser;
            var conn = Briteria.Common.App.Storage.NewAsyncDbConnection(user.UserId);
            if (qrCode.EntityCodeType == QrCodeEntityType.Ride)
            {
                var asset = await new RideDbRepoAsync(conn).Get(qrCode.EntityId);
                if (asset == null)
                {
                    QrCodeHelper.ClearCurrentQrCode();
                    Toast.MakeText(this, AppResources.Msg_MainMenu_qrcode_not_found, ToastLength.Long).Show();
                    return;
                }

                qrCode.EntityDescription = asset.Name;
                Vibrate();

                SetActivityTypeIcons(await EntityFilterCodeData.Instance.GetDefaultTagType());

                FindViewById<ImageView>(Resource.Id.pinfilter1).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter2).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter3).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter4).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinasset).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.description).Visibility = ViewStates.Visible;

                FindViewById<TextView>(Resource.Id.description).Text = qrCode.EntityDescription;
                FindViewById<TextView>(Resource.Id.main_menu_qrcode).Text = qrCode.ReadTextToGui;

                await new UtilDbRepoAsync(conn).SetQrCodeByAssetId(qrCode.EntityId);
            }
            if (qrCode.EntityCodeType == QrCodeEntityType.Category)
            {
                var category = await new DatabaseManager.DB.CategoryDbRepoAsync(conn).Get(qrCode.EntityId);
                if (category == null)
                {
                    QrCodeHelper.ClearCurrentQrCode();
                    Toast.MakeText(this, AppResources.Msg_MainMenu_qrcode_not_found, ToastLength.Long).Show();
                    return;
                }

                qrCode.EntityDescription = category.Description;

                Vibrate();

                SetActivityTypeIcons(await EntityFilterCodeData.Instance.GetDefaultTagType());

                FindViewById<ImageView>(Resource.Id.pinfilter1).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter2).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter3).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter4).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinasset).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.description).Visibility = ViewStates.Visible;

                FindViewById<TextView>(Resource.Id.description).Text = qrCode.EntityDescription;
                FindViewById<TextView>(Resource.Id.main_menu_qrcode).Text = qrCode.ReadTextToGui;

                await new UtilDbRepoAsync(conn).SetQrCodeByCategoryId(qrCode.EntityId);
            }
            if (qrCode.EntityCodeType == QrCodeEntityType.SparePart)
            {
                var sp = await new SparePartDbRepoAsync(conn).Get(qrCode.EntityId);
                if (sp == null)
                {
                    QrCodeHelper.ClearCurrentQrCode();
                    Toast.MakeText(this, AppResources.Msg_MainMenu_qrcode_not_found, ToastLength.Long).Show();
                    return;
                }

                qrCode.EntityDescription = sp.SP_TabRef;
                Vibrate();

                SetActivityTypeIcons(await EntityFilterCodeData.Instance.GetDefaultTagType());

                FindViewById<ImageView>(Resource.Id.pinfilter1).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter2).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter3).Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.pinfilter4).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.description).Visibility = ViewStates.Visible;

                FindViewById<TextView>(Resource.Id.description).Text = qrCode.EntityDescription;
                FindViewById<TextView>(Resource.Id.main_menu_qrcode).Text = qrCode.ReadTextToGui;
                FindViewById<ImageView>(Resource.Id.pinasset).Visibility = ViewStates.Visible;

            }

            FindViewById<TextView>(Resource.Id.nfcqrcode_settings_helper).Visibility = ViewStates.Gone;
        }


        /// <summary>
        /// Tile tap in NFC mode: a pinned entity is cleared first; otherwise the plugin starts
        /// listening and the waiting dialog opens, and the read arrives later in
        /// Current_OnMessageReceived.
        /// </summary>
        private void Menu6_ClickNFC(object sender, EventArgs e)
        {
            if (ClearPinnedActivity())
            {
                return;
            }

            CrossNFC.Current.StartListening();
            ShowDialog(AppResources.NFCQRCODE_Tag_Identifier_Label_Waiting, false);
        }

        /// <summary>
        /// Sets the four pin filter images to the NFC or the plain variant.
        /// </summary>
        private void SetActivityTypeIcons(TagTypes tagTypes)
        {
            if (tagTypes == TagTypes.NFC)
            {
                FindViewById<ImageView>(Resource.Id.pinfilter1).SetImageResource(Resource.Drawable.pin_filter_icon_filled_nfc);
                FindViewById<ImageView>(Resource.Id.pinfilter2).SetImageResource(Resource.Drawable.pin_filter_icon_filled_nfc);
                FindViewById<ImageView>(Resource.Id.pinfilter3).SetImageResource(Resource.Drawable.pin_filter_icon_filled_nfc);
                FindViewById<ImageView>(Resource.Id.pinfilter4).SetImageResource(Resource.Drawable.pin_filter_icon_filled_nfc);
            }
            else
            {
                FindViewById<ImageView>(Resource.Id.pinfilter1).SetImageResource(Resource.Drawable.pin_filter_icon_filled);
                FindViewById<ImageView>(Resource.Id.pinfilter2).SetImageResource(Resource.Drawable.pin_filter_icon_filled);
                FindViewById<ImageView>(Resource.Id.pinfilter3).SetImageResource(Resource.Drawable.pin_filter_icon_filled);
                FindViewById<ImageView>(Resource.Id.pinfilter4).SetImageResource(Resource.Drawable.pin_filter_icon_filled);
            }
        }

        /// <summary>
        /// Removes the pinned entity, if any, and reports whether it did. Pinned means the pinasset
        /// image is visible. Clearing hides the pins, the NFC alarm image and the description,
        /// restores the default label and tag image, shows the settings hint, clears the current QR
        /// code and vibrates. With nothing pinned, it hides the hint and returns false, so callers
        /// go on to scan or listen.
        /// </summary>
        private bool ClearPinnedActivity()
        {
            // The default tag type is read synchronously here, unlike the awaited calls elsewhere.
            TagTypes? tagType = EntityFilterCodeData.Instance.GetDefaultTagType().Result;

            // The two branches differ only in the tag image restored; any type other than QRCODE
            // gets the NFC image.
            if (tagType == TagTypes.QRCODE)
            {
                if (FindViewById<ImageView>(Resource.Id.pinasset).Visibility == ViewStates.Visible)
                {
                    FindViewById<ImageView>(Resource.Id.pinfilter1).Visibility = ViewStates.Gone;
                    FindViewById<ImageView>(Resource.Id.imgPlcAlarmNFC).Visibility = ViewStates.Gone;
                    FindViewById<ImageView>(Resource.Id.pinfilter2).Visibility = ViewStates.Gone;
                    FindViewById<ImageView>(Resource.Id.pinfilter3).Visibility = ViewStates.Gone;
                    FindViewById<ImageView>(Resource.Id.pinfilter4).Visibility = ViewStates.Gone;
                    FindViewById<TextView>(Resource.Id.description).Visibility = ViewStates.Gone;
                    FindViewById<TextView>(Resource.Id.main_menu_qrcode).Text = AppResources.MainMenu_QrCode_default_text;
                    FindViewById<ImageView>(Resource.Id.pinasset).Visibility = ViewStates.Gone;
                    FindViewById<ImageView>(Resource.Id.main_menu_tag_img).SetImageResource(Resource.Drawable.qr_code_scan);

                    FindViewById<TextView>(Resource.Id.nfcqrcode_settings_helper).Visibility = ViewStates.Visible;

                    QrCodeHelper.ClearCurrentQrCode();

                    Vibrate();
                    return true;
                }
            }
            else
            {
                if (FindViewById<ImageView>(Resource.Id.pinasset).Visibility == ViewStates.Visible)
                {
                    FindViewById<ImageView>(Resource.Id.pinfilter1).Visibility = ViewStates.Gone;
                    FindViewById<ImageView>(Resource.Id.imgPlcAlarmNFC).Visibility = ViewStates.Gone;
                    FindViewById<ImageView>(Resource.Id.pinfilter2).Visibility = ViewStates.Gone;
                    FindViewById<ImageView>(Resource.Id.pinfilter3).Visibility = ViewStates.Gone;
                    FindViewById<ImageView>(Resource.Id.pinfilter4).Visibility = ViewStates.Gone;
                    FindViewById<TextView>(Resource.Id.description).Visibility = ViewStates.Gone;
                    FindViewById<TextView>(Resource.Id.main_menu_qrcode).Text = AppResources.MainMenu_QrCode_default_text;
                    FindViewById<ImageView>(Resource.Id.pinasset).Visibility = ViewStates.Gone;

                    FindViewById<TextView>(Resource.Id.nfcqrcode_settings_helper).Visibility = ViewStates.Visible;

                    FindViewById<ImageView>(Resource.Id.main_menu_tag_img).SetImageResource(Resource.Drawable.newnfcicone);

                    QrCodeHelper.ClearCurrentQrCode();

                    Vibrate();
                    return true;
                }
            }

            FindViewById<TextView>(Resource.Id.nfcqrcode_settings_helper).Visibility = ViewStates.Gone;
            return false;
        }

        /// <summary>
        /// Builds a new dialog from the nfctagDialog layout on each call, replacing the earlier
        /// reference in popupDialog, and shows the given waiting text.
        /// </summary>
        private void ShowDialog(string dialog, bool showCancel = false)
        {
            popupDialog = new Android.App.Dialog(this);
            popupDialog.SetContentView(Resource.Layout.nfctagDialog);
            popupDialog.Window.SetSoftInputMode(SoftInput.AdjustResize);
            popupDialog.Show();

            popupDialog.FindViewById<TextView>(Resource.Id.nfctag_wait).Text = dialog;


        }

        /// <summary>
        /// Dismisses and then hides the current popupDialog.
        /// </summary>
        private void HideDialog()
        {
            popupDialog.Dismiss();
            popupDialog.Hide();
        }

        /// <summary>
        /// Long press opens the tag settings page, but only when NFC is supported, available and
        /// enabled; its result returns through OnActivityResult with code 0.
        /// </summary>
        private void Menu6_LongClick(object sender, View.LongClickEventArgs e)
        {
            if (!CrossNFC.IsSupported)
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_NFC_Not_Supported, ToastLength.Short).Show();
                return;
            }
            if (!CrossNFC.Current.IsAvailable)
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_NFC_Not_Available, ToastLength.Short).Show();
                return;
            }
            if (!CrossNFC.Current.IsEnabled)
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_NFC_Not_Enabled, ToastLength.Short).Show();
                return;
            }
            
            StartActivityForResult(typeof(EntityFilterCodePage), 0);
        }





        /// <summary>
        /// Builds the page once. The current activity is registered on the application before the
        /// base call, the NFC plugin and Xamarin.Essentials are initialised, and the layout is set
        /// before any FindViewById. The remaining steps configure services and tiles and attach the
        /// click handlers.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;

            base.OnCreate(bundle);
            CrossNFC.Init(this);
            Platform.Init(this, bundle);

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.MainMenu);

            // Initialisation of the UActivity base; it comes after SetContentView.
            Init(null);

            // Keeps the soft keyboard hidden and locks the page to portrait.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            RequestedOrientation = ScreenOrientation.Portrait;

            // Starts the notification service that Logout stops again.
            StartService(new Intent(this, typeof(OperaNotificationService)));

            AppServices.Broadcast.Init(this);

            // The barcode scanner is initialised before any tile tap can call Scan.
            MobileBarcodeScanner.Initialize(Application);

            // Sync is set up here, before OnResume subscribes to its events and may call StartAll.
            AppServices.Sync.Setup();

            LocalizeResources();

            // First run of the tile setup; this call loads previousTag. It runs after
            // LocalizeResources, so its "NFC Tag" or "QR Code" text replaces the localized tile
            // label.
            InitNFC_QRCODE();


            // A brand icon URI from settings is used when present; otherwise the built-in brand
            // drawable.
            if (!string.IsNullOrEmpty(AppSettings.BrandIcon))
            {
                FindViewById<ImageView>(Resource.Id.imgRemorBrand).SetImageURI(Android.Net.Uri.Parse(AppSettings.BrandIcon));
            }
            else
            {
                int id = Resource.Drawable.BriteriaBrand;
                FindViewById<ImageView>(Resource.Id.imgRemorBrand).SetImageResource(id);
            }

            
            // Enable Spare part
            if (AppSettings.SparePartsEnabled)
            {
                // When the spare parts feature is off, the tile is disabled and shown with the
                // monochrome background.
                FindViewById<RelativeLayout>(Resource.Id.navSpareParts).Enabled = true;
                FindViewById<RelativeLayout>(Resource.Id.navSpareParts).SetBackgroundResource(Resource.Drawable.button_main_menu);
            }
            else
            {
                FindViewById<RelativeLayout>(Resource.Id.navSpareParts).Enabled = false;
                FindViewById<RelativeLayout>(Resource.Id.navSpareParts).SetBackgroundResource(Resource.Drawable.button_monochrome);
            }

            // Enable Status
            if (AppSettings.DeviceStatusEnabled)
            {
                // The status tile follows the same rule, using DeviceStatusEnabled.
                FindViewById<RelativeLayout>(Resource.Id.navStatus).Enabled = true;
                FindViewById<RelativeLayout>(Resource.Id.navStatus).SetBackgroundResource(Resource.Drawable.button_main_menu);
            }
            else
            {
                FindViewById<RelativeLayout>(Resource.Id.navStatus).Enabled = false;
                FindViewById<RelativeLayout>(Resource.Id.navStatus).SetBackgroundResource(Resource.Drawable.button_monochrome);
            }


            // Load profile picture thumbnail
            var user = AppSettings.CurrentUser;
            Briteria.Storage.Entities.DB_Attachment attachment = null;
            // The profile attachment is looked up only for a positive id; the synchronous
            // connection is closed in finally even when the lookup throws.
            if (user.AttachmentId > 0)
            {
                SQLite.SQLiteConnection conn = null;
                try
                {
                    conn = Briteria.Common.App.Storage.NewDbConnection(user.UserId);
                    attachment = new AttachmentDbRepo(conn).FindByAttachmentId(user.AttachmentId);
                }
                finally
                {
                    if (conn != null) { conn.Close(); }
                }
            }
            Bitmap bmp = null;
            // The picture is decrypted and shrunk to 48 by 48 only when the file is marked local
            // and exists on disk; otherwise the silhouette is shown.
            if (attachment != null && attachment.FileLocalAvailable && System.IO.File.Exists(attachment.FullFilePath))
            {
                bmp = CryptoHelper.DecryptAndShrinkBitmap(attachment.FullFilePath, 48, 48);
            }
            if (bmp != null)
            {
                FindViewById<ImageView>(Resource.Id.btnMainVisitCard).SetImageBitmap(bmp);
            }
            else
            {
                FindViewById<ImageView>(Resource.Id.btnMainVisitCard).SetImageResource(Resource.Drawable.user_silhouette);
            }

            // CHECK IF QR CODE CURRENT EXISTS
            if (QrCodeHelper.CurrentQrCode == null)
            {
                // An existing current code is kept; only a missing one is initialised.
                QrCodeHelper.InitQrCode();
            }

            // Sync icon tap. The status dialog opens first, whatever the connection state; an
            // older fragment with the same tag is removed so only one is shown. A full sync then
            // starts only if the network and the server are both reachable.
            FindViewById<ImageView>(Resource.Id.imgSyncMainMenu).Click += async (object sender, EventArgs arg) =>
            {
                // Open and show the dialog
                var ft = SupportFragmentManager.BeginTransaction();
                var prev = SupportFragmentManager.FindFragmentByTag("SyncStatusDialogFragment");
                if (prev != null)
                {
                    ft.Remove(prev);
                }
                ft.AddToBackStack(null);
                var dialog = SyncStatusDialogFragment.NewInstance(null);
                dialog.Show(ft, "SyncStatusDialogFragment");

                // Connection
                if (!Storage.ConnectionPresent)
                {
                    Toast.MakeText(this, AppResources.Msg_MainMenu_network_not_available, ToastLength.Long).Show();
                    return;
                }

                // Server
                if (!await ConnectivityHelper.CheckAndSetupServerConnectionAsync())
                {
                    // A failed server check is broadcast as a connectivity change before the
                    // toast.
                    ConnectivityHelper.BroadcastServerConnectivityChange(false);
                    Toast.MakeText(this, AppResources.Msg_MainMenu_server_not_available, ToastLength.Long).Show();
                    return;
                }

                AppServices.Sync.StartAll();
            };

            // Profile picture tap opens the logged-in popup; Log off clears the current QR code
            // before running Logout through UILockManager.
            FindViewById<ImageView>(Resource.Id.btnMainVisitCard).Click += (object sender, EventArgs arg) =>
            {
                PopupMenu menu = new PopupMenu(this, FindViewById<ImageView>(Resource.Id.btnMainVisitCard));
                menu.MenuInflater.Inflate(Resource.Menu.popupLoggedIn, menu.Menu);

                menu.MenuItemClick += async (o, args) =>
                {
                    if (args.Item.ItemId == Resource.Id.action_logoff)
                    {
                        QrCodeHelper.ClearCurrentQrCode();
                        await UILockManager.Execute(Logout());
                    }
                };

                menu.Show();
            };

            // Brand icon tap shows an information popup. Group 0 holds version, user, instance and
            // service URL, group 1 the current address, and group 2 item 0 sends the log; only
            // that last item reacts to a click.
            FindViewById<ImageView>(Resource.Id.imgRemorBrand).Click += async (object s, EventArgs arg) =>
            {
                PopupMenu operaInfosMenu = new PopupMenu(this, FindViewById<ProgressBar>(Resource.Id.pbMain));
                operaInfosMenu.Menu.Add(0, 0, 0, String.Format(AppResources.PopupMenu_appversion, Global.AppVersion));
                operaInfosMenu.Menu.Add(0, 1, 1, String.Format(AppResources.PopupMenu_user, AppSettings.CurrentUser.Username));
                operaInfosMenu.Menu.Add(0, 2, 2, String.Format(AppResources.PopupMenu_Instance, AppSettings.CurrentPark.Configuration.ParkName));
                operaInfosMenu.Menu.Add(0, 3, 3, AppSettings.CurrentWebServiceUrl);
                
                // The location lookup is awaited before the popup is shown, so the menu appears
                // only after the address is known.
                var address = await AppServices.Location.GetAddress();
                operaInfosMenu.Menu.Add(1, 0, 4, address);
                operaInfosMenu.Menu.Add(2, 0, 5, AppResources.PopupMenu_send_log);
                operaInfosMenu.MenuItemClick += async (o, e) =>
                {
                    if (e.Item.GroupId != 2 || e.Item.ItemId != 0)
                    {
                        return;
                    }
                    else
                    {
                        // For the log item, the wait dialog covers the connectivity checks and is
                        // hidden once both pass, before the support dialog opens.
                        PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.SyncSupportFile_check_network, true);

                        // Connection
                        if (!Storage.ConnectionPresent)
                        {
                            Toast.MakeText(this, AppResources.Msg_MainMenu_network_not_available, ToastLength.Long).Show();
                            return;
                        }

                        // Server
                        PresentationManager.UpdateMessage(null, AppResources.SyncSupportFile_establish_server_connection);
                        if (!await ConnectivityHelper.CheckAndSetupServerConnectionAsync())
                        {
                            ConnectivityHelper.BroadcastServerConnectivityChange(false);
                            Toast.MakeText(this, AppResources.Msg_MainMenu_server_not_available, ToastLength.Long).Show();
                            return;
                        }
                        PresentationManager.HideWaitDialog();

                        // Open and show the dialog
                        var ft = SupportFragmentManager.BeginTransaction();
                        var prev = SupportFragmentManager.FindFragmentByTag("SyncSupportDialogFragment");
                        if (prev != null)
                        {
                            ft.Remove(prev);
                        }
                        ft.AddToBackStack(null);
                        var dialog = SyncSupportDialogFragment.NewInstance(null);
                        dialog.Show(ft, "SyncSupportDialogFragment");
                    }
                };

                operaInfosMenu.Show();
            };

            // Progress-bar tap lists the loading files, adds the file now downloading as a
            // sub-menu when there is one, then inflates the fixed DownloadingFile items.
            // menuDismissed keeps it to one popup at a time.
            FindViewById<ProgressBar>(Resource.Id.pbMain).Click += (object sender, EventArgs arg) =>
            {
                if (menuDismissed == true)
                {
                    menuDismissed = false;
                    PopupMenu pbmenu = new PopupMenu(this, FindViewById<ProgressBar>(Resource.Id.pbMain));

                    foreach (var item in LoadingFileList)
                    {
                        pbmenu.Menu.Add(item);
                    }

                    if (Storage.NowInDownloading != null)
                    {
                        pbmenu.Menu.AddSubMenu(Storage.NowInDownloading);
                    }
                    
                    pbmenu.MenuInflater.Inflate(Resource.Menu.DownloadingFile, pbmenu.Menu);

                    pbmenu.MenuItemClick += (s, arg1) =>
                    {
                        menuDismissed = true;
                    };
                    pbmenu.DismissEvent += (s, arg1) =>
                    {
                        menuDismissed = true;
                    };

                    pbmenu.Show();

                }
            };


            // Opens the activities menu with the localized category name as its path and the
            // left-scroll transition.
            FindViewById<RelativeLayout>(Resource.Id.navActivity).Click += (object sender, EventArgs arg) =>
            {
                Intent intent = new Intent(this, typeof(MenuActivity));
                List<string> menuPath = new List<string> { AppResources.MainMenu_Category_path_activities };
                intent.PutStringArrayListExtra("MenuActivityPath", menuPath);
                StartActivityForResult(intent, 0);
                OverridePendingTransition(Resource.Animation.LeftScrollIn, Resource.Animation.LeftScrollOut);
            };

            FindViewById<RelativeLayout>(Resource.Id.navStatus).Click += (object sender, EventArgs arg) =>
            {
                // When connected, starts a full sync before opening the status menu, so the pages
                // there can work on fresh data.
                RunOnUiThread(() =>
                {
                    if (Storage.ConnectionPresent) AppServices.Sync.StartAll();
                    Intent intent = new Intent(this, typeof(MenuStatus));
                    List<string> menuPath = new List<string> { AppResources.MainMenu_Category_path_status };
                    intent.PutStringArrayListExtra("MenuStatusPath", menuPath);
                    StartActivityForResult(intent, 0);
                    OverridePendingTransition(Resource.Animation.LeftScrollIn, Resource.Animation.LeftScrollOut);
                });
            };

            // Opens spare parts at the top level: empty position and folder type None.
            FindViewById<RelativeLayout>(Resource.Id.navSpareParts).Click += (object sender, EventArgs arg) =>
            {
                Intent intent = new Intent(this, typeof(NavigationInSpareParts));
                intent.PutStringArrayListExtra("NavigationInSpareParts_Path", new List<string> { AppResources.MainMenu_Category_path_spare_parts });
                intent.PutExtra("NavigationInSpareParts_Position", string.Empty);
                intent.PutExtra("NavigationInSpareParts_FolderType", (int)SparePartsListAdapter.FolderType.None);
                StartActivityForResult(intent, 0);
                OverridePendingTransition(Resource.Animation.LeftScrollIn, Resource.Animation.LeftScrollOut);
            };

            // Opens documents at the root folder; guest users get read-only mode.
            FindViewById<RelativeLayout>(Resource.Id.navDocuments).Click += (object sender, EventArgs arg) =>
            {
                Intent intent = new Intent(this, typeof(NavigationInFolder));
                intent.PutStringArrayListExtra("NavigationInFolder_Path", new List<string> { AppResources.MainMenu_Category_path_documents });
                intent.PutExtra("NavigationInFolder_Position", string.Empty);
                intent.PutExtra("NavigationInFolder_Label", string.Empty);
                intent.PutExtra("NavigationInFolder_FolderType", (int)DirectoryListAdapter.FolderType.Root);
                intent.PutExtra("NavigationInFolder_ReadonlyMode", AppSettings.CurrentUser.IsGuest);
                StartActivityForResult(intent, 0);
                OverridePendingTransition(Resource.Animation.LeftScrollIn, Resource.Animation.LeftScrollOut);
            };

            // Messages need both the network and the server; otherwise a toast explains which one
            // is missing.
            FindViewById<RelativeLayout>(Resource.Id.navMessages).Click += async (object sender, EventArgs arg) =>
            {
                if (!Storage.ConnectionPresent)
                {
                    Toast.MakeText(this, AppResources.Msg_MainMenu_network_not_available, ToastLength.Long).Show();
                    return;
                }

                // Server
                if (!await ConnectivityHelper.CheckAndSetupServerConnectionAsync())
                {
                    ConnectivityHelper.BroadcastServerConnectivityChange(false);
                    Toast.MakeText(this, AppResources.Msg_MainMenu_server_not_available, ToastLength.Long).Show();
                    return;
                }

                Intent intent = new Intent(this, typeof(MessagesInOut));
                var messagesPath = new List<string> { AppResources.MainMenu_Category_path_messages };
                // The same path list is passed under both extra keys.
                intent.PutStringArrayListExtra("MenuMessagesPath", messagesPath);
                intent.PutStringArrayListExtra("MessagesInOutPath", messagesPath);
                StartActivityForResult(intent, 0);
                OverridePendingTransition(Resource.Animation.LeftScrollIn, Resource.Animation.LeftScrollOut);
            };

            EntityFilterCodeData.Instance.GetDefaultTagType();


            // The video tutorial opens in the in-app Browser page and needs only a network
            // connection.
            FindViewById<LinearLayout>(Resource.Id.videotutorial_button).Click += (object sender, EventArgs arg) =>
            {
                if (!Storage.ConnectionPresent)
                {
                    Toast.MakeText(this, AppResources.Msg_MainMenu_network_not_available, ToastLength.Long).Show();
                    return;
                }

                Intent intent = new Intent(this, typeof(Browser));
                var browserPath = new List<string> { AppResources.MainMenu_Category_path_browser };
                intent.PutStringArrayListExtra("BrowserPath", browserPath);
                intent.PutExtra("BrowserURL", "https://videos.example/it/video-mobile");
                StartActivityForResult(intent, 0);
                OverridePendingTransition(Resource.Animation.LeftScrollInExp, Resource.Animation.LeftScrollOutExp);
            };

            
            // Check for Google Play Services availability
            var gpsResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            // Device registration and background scheduling run only when Play Services are
            // usable. A user-resolvable problem shows Google's error dialog, whose result comes
            // back with GPS_REQUEST_CODE; any other problem shows a warning.
            if (gpsResult == ConnectionResult.Success)
            {
                StartGcmRegistration();
                ScheduleBackgroundTasks();
            }
            else if (GoogleApiAvailability.Instance.IsUserResolvableError(gpsResult))
            {
                GoogleApiAvailability.Instance.ShowErrorDialogFragment(this, gpsResult, GPS_REQUEST_CODE);
            }
            else
            {
                new UAlertDialog(this, AppResources.Msg_Generic_warning, AppResources.Msg_MainMenu_google_play_services_missing, false);
            }
            
            // Polling Interazione PLC
            // Avvia Poll 
            StartPolling();
            
        }

        /// <summary>
        /// Schedules the repeating database sync and file transfer with the same arguments on the
        /// application context; OnDestroy cancels both.
        /// </summary>
        private void ScheduleBackgroundTasks()
        {
            DbSyncService.ScheduleRepeat(this.ApplicationContext, 600, 0);
            FileTransferService.ScheduleRepeat(this.ApplicationContext, 600, 0);
        }

        /// <summary>
        /// Starts the registration intent service only when settings say a registration is still
        /// required.
        /// </summary>
        private void StartGcmRegistration()
        {
            if (AppSettings.GcmRegistrationRequired)
            {
                // Start IntentService to register this application with GCM.
                var intent = new Intent(this, typeof(RegistrationIntentService));
                StartService(intent);
            }
        }

        /// <summary>
        /// Returning true consumes the Back key, so it never reaches the base handler; all other
        /// keys go through as usual.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// The Play Services result retries registration and scheduling on Ok, warns otherwise, and
        /// stops there. Any other result that carries data is handed to
        /// GuiHelper.ExecuteTransition.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == GPS_REQUEST_CODE)
            {
                if (resultCode == Result.Ok)
                {
                    StartGcmRegistration();
                    ScheduleBackgroundTasks();
                }
                else
                {
                    new UAlertDialog(this, AppResources.Msg_Generic_warning, AppResources.Msg_MainMenu_google_play_services_require_update, false);
                }
                return;
            }

            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
            }
        }

        /// <summary>
        /// Reacts only to IsBusy changes: busy shows the wait dialog; not busy hides it and, if an
        /// error message was left, logs it and shows it as a toast. The logging is wrapped so a
        /// logger failure cannot stop the toast.
        /// </summary>
        public override void Activity_OnBusy(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(UILockManager.IsBusy))
            {
                if (UILockManager.IsBusy)
                {
                    PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_please_wait, false);
                }
                else
                {
                    PresentationManager.HideWaitDialog();

                    string errorSync = UILockManager.ErrorMessage;
                    if (!string.IsNullOrEmpty(errorSync))
                    {
                        try
                        {
                            Logger.Default.Log("Main menu - UILocker Error Message " + errorSync, new Exception(errorSync));
                        }
                        catch (Exception) { }

                        Toast.MakeText(this, errorSync, ToastLength.Long).Show();
                    }
                }
            }
        }

        /// <summary>
        /// Vibrates for the given time, 1000 ms by default, and does nothing without a vibrator.
        /// From API 26 it uses a one-shot VibrationEffect, where -1 means the default amplitude;
        /// older versions use the plain duration overload.
        /// </summary>
        private void Vibrate(long millisecond = 1000)
        {
            var v = (Android.OS.Vibrator)GetSystemService(Context.VibratorService);
            if (v == null || !v.HasVibrator)
            {
                return;
            }
            if ((int)Build.VERSION.SdkInt >= 26)
            { 
                v.Vibrate(VibrationEffect.CreateOneShot(millisecond, -1));
            }
            else
            {
                v.Vibrate(millisecond);
            }
        }

        /// <summary>
        /// Sets the localized labels of the menu tiles.
        /// </summary>
        protected void LocalizeResources()
        {
            FindViewById<TextView>(Resource.Id.labelActivity).Text = AppResources.MainMenu_Activities;
            FindViewById<TextView>(Resource.Id.labelStatus).Text = AppResources.MainMenu_Status;
            FindViewById<TextView>(Resource.Id.labelSpareParts).Text = AppResources.MainMenu_SparePart;
            FindViewById<TextView>(Resource.Id.labelDocuments).Text = AppResources.MainMenu_Documents;
            FindViewById<TextView>(Resource.Id.labelMessages).Text = AppResources.MainMenu_Messages;
            FindViewById<TextView>(Resource.Id.main_menu_qrcode).Text = AppResources.MainMenu_QrCode;
            FindViewById<TextView>(Resource.Id.labelVideoTutorial).Text = AppResources.MainMenu_VideoTutorial;
        }

        /// <summary>
        /// Starts one polling run unless polling is disabled with 0 seconds or a run is still
        /// alive. The semaphore is taken here and released by the new task as its first step, so a
        /// concurrent StartPolling or StopPolling waits until the run has started.
        /// </summary>
        private void StartPolling()
        {
            if (AppSettings.PlcPollingSeconds == 0)
            {
                return;
            }
            _semaphorePolling.Wait();
            if (IsPollingTaskRunning())
            {
                _semaphorePolling.Release();
                return;
            }
            _ctsPolling = new CancellationTokenSource();
            _taskPolling = Task.Run(async () =>
            {
                _semaphorePolling.Release();
                // The token is passed as object, matching RefreshingPolling's parameter.
                await RefreshingPolling(_ctsPolling.Token);
            }, _ctsPolling.Token);
        }

        /// <summary>
        /// Cancels and disposes the token source when a run is alive; a page that never started
        /// polling is skipped. Exceptions are ignored, and finally always releases the semaphore.
        /// </summary>
        private void StopPolling()
        {
            if (_taskPolling != null)
            {
                try
                {
                    _semaphorePolling.Wait();
                    if (IsPollingTaskRunning())
                    {
                        _ctsPolling.Cancel();
                        _ctsPolling.Dispose();
                    }
                }
                catch (Exception) { }
                finally
                {
                    _semaphorePolling.Release();
                }
            }
        }

        /// <summary>
        /// A task that has completed, faulted or been cancelled counts as not running, so
        /// StartPolling may start a new run after it.
        /// </summary>
        private bool IsPollingTaskRunning()
        {
            return (_taskPolling != null) &&
                   (!_taskPolling.IsCompleted ||
                     _taskPolling.Status == TaskStatus.Running ||
                     _taskPolling.Status == TaskStatus.WaitingToRun ||
                     _taskPolling.Status == TaskStatus.WaitingForActivation);
        }

        /// <summary>
        /// Loop that turns ride PLC states into the alarm notification. The ride list is read once
        /// and reduced to rides with a PLC; with none, polling ends until the next StartPolling.
        /// The inner loop then reads each ride's state, raises or clears the alarm notification,
        /// updates the icon and waits. It ends only on cancellation, so the list is not read again
        /// in the same run.
        /// </summary>
        private async Task RefreshingPolling(object o)
        {
            CancellationToken token = (CancellationToken)o;

            try
            {
                while (!token.IsCancellationRequested)
                {
                    IEnumerable<Ride> allRidesForPolling = await RepoManager.RideRepository.GetRideList();

                    if (token.IsCancellationRequested) { break; }

                    List<Ride> rides = allRidesForPolling.ToList().Where(r => r.Plc != null).ToList();
                    if (!rides.Any()) { break; }

                    List<PlcForUI> plcs = new List<PlcForUI>();

                    if (token.IsCancellationRequested) { break; }
                    foreach (var r in rides)
                    {
                        plcs.Add(new PlcForUI { Plc = r.Plc });
                    }

                    if (token.IsCancellationRequested) { break; }
                    // PlcPollingSeconds gives the pause between rounds; for example, 30 means each
                    // round starts about 30 seconds after the previous one ended.
                    TimeSpan delay = new TimeSpan(0, 0, AppSettings.PlcPollingSeconds);
                    do
                    {
                        if (token.IsCancellationRequested) { break; }
                        foreach (var ride in rides)
                        {
                            // The state of each ride is read synchronously, one ride at a time.
                            int connState = RepoManager.RideRepository.GetRideStatusForUI(ride, true).Result;
                            if (token.IsCancellationRequested) { break; }
                            // States are matched by PlcId; if two rides share a PLC, both update
                            // the same entry and the later ride's state is kept.
                            PlcForUI p = plcs.FirstOrDefault(f => f.Plc.PlcId == ride.Plc.PlcId);
                            if (p != null)
                            {
                                p.ConnectionState_Value = connState;
                            }
                        }

                        // One PLC in StatusAlarm is enough to raise the alarm notification;
                        // otherwise it is cleared, so the icon follows the latest round.
                        if (plcs.Any(p => p.ConnectionState_Value == (int)RS.StatusAlarm))
                        {
                            NotificationStorage.AddAlarmNotification();
                        }
                        else
                        {
                            NotificationStorage.clearAlarmNotification();
                        }

                        // UPDATE AND SHOW IN MAINMENU THE ALARM PLC ICON
                        UpdatePlcAlarmIcon(NotificationStorage.AnyAlarmNotification());

                        if (token.IsCancellationRequested) { break; }
                        try
                        {
                            // Blocking wait for the interval, cut short when the token is
                            // cancelled.
                            Task.Delay(delay, token).Wait();
                        }
                        catch (TaskCanceledException)
                        {
                            // We just want to stop polling no exception should be generated
                        }
                    } while (!token.IsCancellationRequested);
                }
            }
            catch (TaskCanceledException)
            {
                // We just want to stop polling no exception should be generated
            }
            catch (Exception crex)
            {
                // Any other exception is logged and rethrown, faulting _taskPolling so
                // IsPollingTaskRunning reports it as not running.
                Logger.Default.Log("Exception during retrieve Plc data", crex);
                throw;
            }
        }
    }
}
