/*
 * Runs the login screen. OnCreate builds the IoC container once per process, fills the park
 * spinner from the loaded park configurations, applies the domain, company-code, branding and
 * language settings, and wires up the login button and the fingerprint shortcut. Each login
 * attempt passes the same gate (the configuration shortcut or the storage-permission check), then
 * goes to LoginCaller, which lets only one attempt run at a time using a semaphore and a flag.
 * LoginFunction then sets the current user, park and device, and authenticates against the server
 * or, when the server is unreachable, against the local databases. OnActivityResult handles
 * results from the configuration screen and the SD-card folder picker and can restart the login,
 * while language choices rebuild the UI culture and relabel the views.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Text;
using Android.Net.Wifi;
using Android.Text.Format;
using Android.Telephony;
using DataManager;
using Briteria.BusinessLogic;
using Briteria.Common;
using Briteria.Common.Entities;
using Briteria.DataBuffer;
using Briteria.Logger;
using Briteria.Storage;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UserInterface.Receivers;
using Briteria.UserInterface.Services;
using Briteria.UserInterface.Sync;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using Briteria.WebServiceBKGround;
using Debug = System.Diagnostics.Debug;
using App = Briteria.Common.App;
using Exception = System.Exception;
using Formatter = Android.Text.Format.Formatter;
using Android.Gms.Common;
using Android.Graphics;
using AndroidX.Core.Content;
using AndroidX.DocumentFile.Provider;
using Java.Util;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using rides.protocol;
using XLabs.Ioc;

namespace Briteria.UserInterface.Pages
{
    [Activity (Label = "0pera Industry", MainLauncher=false, Icon = "@drawable/BriteriaLogo_ind", Theme="@style/Theme.NoTitle")]
    class Login : UActivity
    {
        /// <summary>
        /// Park selector. Its positions follow the order of app.ParkConfigurations, which
        /// LoginFunction indexes with SelectedItemPosition, and spinner_ItemSelected keeps the
        /// domain row in step with it.
        /// </summary>
        private Spinner _spinner;
        private bool _notificationServiceRunning;
        /// <summary>
        /// Disabled by LoginCaller while a login runs and enabled again when it ends.
        /// </summary>
        private Button _loginBtn;
        /// <summary>
        /// Only visible in company-code mode; in spinner mode the field is found but hidden.
        /// </summary>
        private EditText _companyCode;
        /// <summary>
        /// Holds the domain followed by a backslash. NeedStartConfigActivity prefixes it to the
        /// username only while _domainLayout is visible.
        /// </summary>
        private EditText _domain;
        private LinearLayout _domainLayout;
        private TextView _txtLanguageDescr;
        /// <summary>
        /// True from the moment LoginCaller claims a login until that login finishes; it is read
        /// and written only while _semaphoreLogin is held.
        /// </summary>
        private bool _loginInProgress;
        /// <summary>
        /// Set at the end of OnCreate so that the OnResume which immediately follows creation does
        /// not run the fingerprint setup a second time.
        /// </summary>
        private bool _fingerprintSetUpInCreate;
        /// <summary>
        /// SetUpFingerPrint runs again on every later resume; this flag keeps it from attaching the
        /// icon click handler more than once.
        /// </summary>
        private bool _fingerprintClickSet;
        /// <summary>
        /// Single-slot lock that only guards the check and update of _loginInProgress; the login
        /// itself runs outside it.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _semaphoreLogin = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Request code for the configuration activity. The same value 0 is passed when starting
        /// the Fingerprint activity and the online MainMenu, so an Ok result from those also
        /// reaches the configuration branch of OnActivityResult.
        /// </summary>
        private const int IntentCodeConfig = 0;
        /// <summary>
        /// Request code for the document-tree picker whose result grants access to the SD-card
        /// folder.
        /// </summary>
        private const int IntentCodePermission = 42;

        #region UImplementation

        protected override int TopLayoutResourceId()
        {
            return 0;
        }

        public override void OnBack(string previousPage = null)
        {
            // A caller that started this activity for a result receives Canceled.
            this.SetResult(Result.Canceled);
            this.Finish();
        }
        #endregion

        /// <summary>
        /// Registers the shared services in the current TinyIoC container and then installs that
        /// container as the XLabs resolver.
        /// </summary>
        private void SetIoc(Context context)
        {
            var container = TinyIoC.TinyIoCContainer.Current;

            // The global object is created first because the service database path is built from
            // its ConfigDataPath.
            var g = new RRGlobal(context);
            container.Register(g);
            container.Register(new GpsLocationManager(context));
            container.Register(new StorageManager(System.IO.Path.Combine(g.ConfigDataPath, "ServiceDB.db")));
            container.Register(new BroadcastManager());
            container.Register(new SyncEngine());

            // The data and business-logic modules add their own registrations to the same
            // container before it is exposed.
            DataManager.LogicUnityConfigurator.RegisterTypes(container);
            BusinessLogic.LogicUnityConfigurator.RegisterTypes(container);
            // The resolver is set last, so Resolver.IsSet only becomes true once every
            // registration above is in place, which is what the guard in OnCreate relies on.
            Resolver.SetResolver(new XLabs.Ioc.TinyIOC.TinyResolver(container));
        }

        protected override void OnResume()
        {
            base.OnResume();
            // On the first resume after OnCreate the setup has already run, so it is skipped.
            // Every later resume, for example on return from another activity, runs it again and
            // may prompt for a fingerprint.
            if (!_fingerprintSetUpInCreate)
            {
                this.SetUpFingerPrint();
            }
            // Cleared every time, so only that one resume directly after creation is skipped.
            _fingerprintSetUpInCreate = false;
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Login);

            Init(null);
            this.Window.SetSoftInputMode(SoftInput.AdjustResize);
            this.RequestedOrientation = ScreenOrientation.Portrait;

            var button = this.FindViewById<Button>(Resource.Id.loginBtn);
            button.SetBackgroundResource(Resource.Drawable.opera3_login_button);
            button.SetTextSize(Android.Util.ComplexUnitType.Sp, 25);
            button.SetTextColor(Color.White);

            // The fingerprint plugin uses this callback to find the activity on which to show its
            // prompt.
            Plugin.Fingerprint.CrossFingerprint.SetCurrentActivityResolver(() => this);

            // The container is built only when no resolver exists yet, so recreating this activity
            // reuses it. It receives the application context, so the registered objects do not
            // keep this activity.
            if (!Resolver.IsSet)
            {
                SetIoc(Android.App.Application.Context); 
            }

            var app = App.Global;

            _domainLayout = FindViewById<LinearLayout>(Resource.Id.domainLayout);
            _domain = FindViewById<EditText>(Resource.Id.Domain);
            // The domain of the first park plus a backslash. With no parks, or a park without a
            // domain, null plus the backslash leaves a single backslash, which the test below
            // treats as no domain.
            _domain.Text = app.ParkConfigurations.FirstOrDefault()?.Domain + "\\";
            var domainImage = FindViewById<LinearLayout>(Resource.Id.linearLayoutImage);
            // A real domain shows the read-only domain row and fixes the image area at a height of
            // 200. Otherwise the row is hidden and the image area wraps its content.
            if (!string.IsNullOrEmpty(_domain.Text) && !_domain.Text.Equals("\\"))
            {
                _domainLayout.Visibility = ViewStates.Visible;
                _domain.Enabled = false;
                this.FindViewById<TextView>(Resource.Id.txtDomainUsername).SetTextColor(Color.Gray);
                var paramNoDomain = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, 200);
                domainImage.LayoutParameters = paramNoDomain;
            }
            else
            {
                _domainLayout.Visibility = ViewStates.Gone;

                var paramNoDomain = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                domainImage.LayoutParameters = paramNoDomain;
            }
            // With no park configured there is nothing to log into, so the configuration screen
            // opens; its result is handled under IntentCodeConfig.
            if (app.ParkConfigurations.Count == 0)
            {
                var intent = new Intent(this, typeof(Config));
                this.StartActivityForResult(intent, IntentCodeConfig);
            }

            // A missing config file only produces a short message; startup continues.
            if (!File.Exists(app.ConfigFilePath))
            {
                Toast.MakeText(this, AppResources.Msg_Login_config_not_found, ToastLength.Short).Show();
            }

            _spinner = FindViewById<Spinner>(Resource.Id.park);
            _spinner.Adapter = new Utils.GenericAdapter<ParkConfig>(app.ParkConfigurations, this, Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _spinner.ItemSelected += spinner_ItemSelected;

            // The log folder and file prefix are set before the first Log call, so the start
            // entries are written there.
            Logger.Logger.Default.LogFolderPath = App.Global.LogsDataPath;
            Logger.Logger.Default.LogFileNamePrefix = "0peraApp";
            Logger.Logger.Default.Log("Start Opera " + App.Global.AppVersion, LogType.Info);
            Logger.Logger.Default.Log(string.Format("Android API Version {0}", Build.VERSION.SdkInt), LogType.Info);
            App.Global.PackageName = PackageName;
            App.Global.UseSdCard = SdCardHelper.GetUseSdCard();
            // Flags passed by the notification that started this activity; each true flag records
            // a pending notification of its kind. Unlike the other two, the message flag defaults
            // to true, so a launch without that extra still records a message notification.
            var messageParam = Intent.GetBooleanExtra("AlarmNotificationPresent", false);
            var activityParam = Intent.GetBooleanExtra("ActivityNotificationPresent", false);
            var messageparam = Intent.GetBooleanExtra("MessageNotificationPresent", true);
            if (activityParam)
            {
                NotificationStorage.AddActivityNotification();
                Logger.Logger.Default.Log("Notification Activity");
            }
            if (messageParam)
            {
                NotificationStorage.AddAlarmNotification();
                Logger.Logger.Default.Log("Notification alarm");
            }
            if (messageparam)
            {
                NotificationStorage.AddMessageNotification();
                Logger.Logger.Default.Log("Notification Message");
            }

            _notificationServiceRunning = ServiceHelper.IsServiceRunning(typeof(OperaNotificationService));

            FindViewById<LinearLayout>(Resource.Id.TxtviewNotificationStatus).Visibility = ViewStates.Gone;

            // Exactly one brand icon file becomes the brand icon. More than one only shows a
            // warning and none is chosen.
            if (app.BrandIconFiles.Length > 1)
            {
                Toast.MakeText(this, AppResources.Msg_Login_config_many_brand_icon, ToastLength.Long).Show(); 
            }
            else if (app.BrandIconFiles.Length > 0)
            {
                AppSettings.BrandIcon = app.BrandIconFiles[0];
            }

            // One login image is shown from its URI, none falls back to the default drawable, and
            // more than one only shows a warning.
            if (app.BrandLoginFiles.Length > 1)
            {
                Toast.MakeText(this, AppResources.Msg_Login_config_many_login_files, ToastLength.Long).Show(); 
            }
            else if (app.BrandLoginFiles.Length > 0)
            {
                AppSettings.BrandLogin = app.BrandLoginFiles[0];
                FindViewById<ImageView>(Resource.Id.iconBrand).SetImageURI(Android.Net.Uri.Parse(AppSettings.BrandLogin));
            }
            else
            {
                FindViewById<ImageView>(Resource.Id.iconBrand).SetImageResource(Resource.Drawable.briteria);
            }

            FindViewById<ImageView>(Resource.Id.iconBrand).SetImageResource(Resource.Drawable.operaind);

            // When no language was stored, the device UI language (two-letter code, no country) is
            // saved and read back.
            var lang = AppSettings.CurrentLanguage;
            if (lang == LanguageSettings.Emtpy)
            {
                AppSettings.SetCurrentLanguage(new Java.Util.Locale(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName));
                lang = AppSettings.CurrentLanguage;
            }

            var langughe = AppSettings.GetLanguageList();
            // A stored language without a country matches the first list entry with that language;
            // with a country, both must match. No match leaves the culture and labels as they are.
            var locale = string.IsNullOrEmpty(lang.Country)
                ? langughe.FirstOrDefault(l => l.Language == lang.Language)
                : langughe.FirstOrDefault(l => l.Language == lang.Language && l.Country == lang.Country);
            
            if (locale != null)
            {
                this.UpdateCurrentCultureInfo(locale);
                this.LocalizeResources();
            }

            var imgLanguagePopup = FindViewById<ImageView>(Resource.Id.ivLanguageDropDown);
            imgLanguagePopup.SetImageResource(Resource.Drawable.expand_icon);
            // The arrow, the description text and the whole container all open the same language
            // popup.
            imgLanguagePopup.Click += ViewLanguagePopup_Click;

            _txtLanguageDescr = FindViewById<TextView>(Resource.Id.txtLanguageDescr);
            _txtLanguageDescr.Click += ViewLanguagePopup_Click;

            var langContainer = this.FindViewById<LinearLayout>(Resource.Id.languageContainer);
            langContainer.Click += ViewLanguagePopup_Click;

            // Company-code mode applies when the first park's local web service URL contains one
            // fixed address. With no parks the comparison yields false, so spinner mode is used.
            if (app.ParkConfigurations.FirstOrDefault()?.LocalWebServiceUrl.Contains("http://192.168.0.69:8089/DeviceService.asmx") == true)
            {
                _companyCode = FindViewById<EditText>(Resource.Id.code);
                _companyCode.Visibility = ViewStates.Visible;
                _companyCode.Text = string.Empty;
                _spinner.Visibility = ViewStates.Invisible;
                FindViewById<ImageView>(Resource.Id.iconBrand).LayoutParameters.Height = 355;
                new Button(this).Text = AppResources.ButtonGeneric_ok;

                // While no code is entered, the username, password and login button stay disabled
                // and greyed, so a login cannot start without a code.
                if (string.IsNullOrEmpty(_companyCode.Text))
                {
                    this.FindViewById<TextView>(Resource.Id.lblCompanyCode).SetTextColor(Color.Black);
                    FindViewById<Button>(Resource.Id.loginBtn).Enabled = false;
                    this.FindViewById<EditText>(Resource.Id.username).Enabled = false;
                    this.FindViewById<EditText>(Resource.Id.password).Enabled = false;
                    this.FindViewById<TextView>(Resource.Id.txtDomainPassword).SetTextColor(Color.Gray);
                    this.FindViewById<TextView>(Resource.Id.lblPassword).SetTextColor(Color.Gray);
                    FindViewById<ImageView>(Resource.Id.ImageViewCompanyCode).SetImageResource(Resource.Drawable.skyblu_user);
                    FindViewById<ImageView>(Resource.Id.ImageViewPassword).SetImageResource(Resource.Drawable.skyblu_pwd_lock_gray);
                    FindViewById<ImageView>(Resource.Id.ImageViewUsername).SetImageResource(Resource.Drawable.skyblu_user_gray);

                    FindViewById<Button>(Resource.Id.loginBtn).SetBackgroundResource(Resource.Drawable.opera3_login_button_pressed);
                }
                else
                {
                    _companyCode.Enabled = false;
                    this.FindViewById<TextView>(Resource.Id.lblCompanyCode).SetTextColor(Color.Gray);
                    this.FindViewById<TextView>(Resource.Id.txtDomainPassword).SetTextColor(Color.Black);
                    this.FindViewById<TextView>(Resource.Id.lblPassword).SetTextColor(Color.Black);
                    this.FindViewById<EditText>(Resource.Id.username).Enabled = true;
                    this.FindViewById<EditText>(Resource.Id.password).Enabled = true;
                    FindViewById<ImageView>(Resource.Id.ImageViewCompanyCode).SetImageResource(Resource.Drawable.skyblu_user_gray);
                    FindViewById<ImageView>(Resource.Id.ImageViewPassword).SetImageResource(Resource.Drawable.skyblu_pwd_lock_black);
                    FindViewById<ImageView>(Resource.Id.ImageViewUsername).SetImageResource(Resource.Drawable.skyblu_user_black);
                }

                // Enables or disables the credential fields and the login button as the code field
                // becomes non-empty or empty again.
                _companyCode.TextChanged += (sender, e) =>
                {
                    if (_companyCode.Length() > 0)
                    {
                        this.FindViewById<TextView>(Resource.Id.txtDomainPassword).SetTextColor(Color.Black);
                        this.FindViewById<TextView>(Resource.Id.lblPassword).SetTextColor(Color.Black);
                        this.FindViewById<EditText>(Resource.Id.username).Enabled = true;
                        this.FindViewById<EditText>(Resource.Id.password).Enabled = true;
                        FindViewById<Button>(Resource.Id.loginBtn).Enabled = true;
                        FindViewById<ImageView>(Resource.Id.ImageViewCompanyCode).SetImageResource(Resource.Drawable.skyblu_user);
                        FindViewById<ImageView>(Resource.Id.ImageViewPassword).SetImageResource(Resource.Drawable.skyblu_pwd_lock_black);
                        FindViewById<ImageView>(Resource.Id.ImageViewUsername).SetImageResource(Resource.Drawable.skyblu_user_black);
                        FindViewById<Button>(Resource.Id.loginBtn).SetBackgroundResource(Resource.Drawable.opera3_login_button);
                    }
                    else
                    {
                        this.FindViewById<TextView>(Resource.Id.lblCompanyCode).SetTextColor(Color.Black);
                        FindViewById<Button>(Resource.Id.loginBtn).Enabled = false;
                        this.FindViewById<EditText>(Resource.Id.username).Enabled = false;
                        this.FindViewById<EditText>(Resource.Id.password).Enabled = false;
                        this.FindViewById<TextView>(Resource.Id.txtDomainPassword).SetTextColor(Color.Gray);
                        this.FindViewById<TextView>(Resource.Id.lblPassword).SetTextColor(Color.Gray);
                        FindViewById<ImageView>(Resource.Id.ImageViewCompanyCode).SetImageResource(Resource.Drawable.skyblu_user);
                        FindViewById<ImageView>(Resource.Id.ImageViewPassword).SetImageResource(Resource.Drawable.skyblu_pwd_lock_gray);
                        FindViewById<ImageView>(Resource.Id.ImageViewUsername).SetImageResource(Resource.Drawable.skyblu_user_gray);

                        FindViewById<Button>(Resource.Id.loginBtn).SetBackgroundResource(Resource.Drawable.opera3_login_button_pressed);
                    }
                };

                // Runs on every focus change, whether gaining or losing focus. Whenever the field
                // holds text, park 0's service URL is rebuilt from the code: the base chosen by
                // GetCompanyDestinarionUrl, then "/" plus the code, then "/DeviceService.asmx".
                // For example, code "demo1" gets the base for the demo prefix followed by
                // "/demo1/DeviceService.asmx".
                _companyCode.FocusChange += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(_companyCode.Text))
                    {
                        Briteria.Common.ConfigManager _config = new ConfigManager();
                        string url = GetCompanyDestinarionUrl(_companyCode.Text) + "/" + _companyCode.Text + "/DeviceService.asmx";
                        // The in-memory configuration of park 0 is updated first, so it applies
                        // without waiting for the file reload.
                        app.GetParkConfiguration(0).LocalWebServiceUrl = url;
                        app.GetParkConfiguration(0).RemoteWebServiceUrl = url;
                        app.GetParkConfiguration(0).ParkName = _companyCode.Text;
                        // The config file is loaded fresh, and the keys ending in index 0 are
                        // overwritten: local and remote URLs get the same value and compression is
                        // switched on. The file is then saved and reloaded into the global
                        // configuration.
                        _config.Load(Briteria.Common.App.Global.ConfigFilePath);
                        _config.AppSettingsSetValue("LocalWebServiceUrl" + 0.ToString(), url);
                        _config.AppSettingsSetValue("RemoteWebServiceUrl" + 0.ToString(), url);
                        _config.AppSettingsSetValue("Compress" + 0.ToString(), true);
                        _config.AppSettingsSetValue("ParkName" + 0.ToString(), _companyCode.Text);
                        _config.Save(Briteria.Common.App.Global.ConfigFilePath);
                        Briteria.Common.App.Global.ReloadConfigFile();
                    }
                };
            }
            else
            {
                // Spinner mode: the park is chosen from the spinner and the company code field is
                // hidden.
                _companyCode = FindViewById<EditText>(Resource.Id.code);
                _companyCode.Visibility = ViewStates.Gone;
                _spinner.Visibility = ViewStates.Visible;
                String val = Title;
                

                // The company-code icon is chosen from the activity title. The three checks are
                // not exclusive, so when several match, the last one applied wins.
                if (val.Contains("Audit"))
                {
                    FindViewById<ImageView>(Resource.Id.ImageViewCompanyCode).SetImageResource(Resource.Drawable.skyblu_user);
                }if (val.Contains("Industry"))
                {
                    FindViewById<ImageView>(Resource.Id.ImageViewCompanyCode).SetImageResource(Resource.Drawable.skyblu_user);
                }if(val.Contains("Amusement"))
                {
                    FindViewById<ImageView>(Resource.Id.ImageViewCompanyCode).SetImageResource(Resource.Drawable.iconCompanyCode);
                }
            }
            // The fingerprint setup runs here and sets the flag that makes the following OnResume
            // skip it.
            this.SetUpFingerPrint();
            _fingerprintSetUpInCreate = true;

            _loginBtn = FindViewById<Button>(Resource.Id.loginBtn);
            // Because the condition short-circuits, the configuration shortcut skips the storage
            // check and lets LoginFunction open the configuration screen. Otherwise
            // NeedUserPermission may start a picker or a popup and return true, which holds the
            // login back until the picker result or a popup button restarts it.
            FindViewById<Button>(Resource.Id.loginBtn).Click += async (sender, e) => {
                if (NeedStartConfigActivity().ShowConfig || !NeedUserPermission())
                {
                    await LoginCaller(false);
                }

            };
        }

        /// <summary>
        /// Sets the fingerprint icon and, when credentials were stored earlier in secure storage,
        /// asks for a fingerprint and logs in with them.
        /// </summary>
        private async void SetUpFingerPrint()
        {
            ImageView ImageView = FindViewById<ImageView>(Resource.Id.ImageViewUsingFingerprint);

            // When there is no sensor, the icon is hidden and both the prompt and the click
            // handler are skipped.
            if (CrossFingerprint.Current.GetAvailabilityAsync().Result == FingerprintAvailability.NoSensor)
            {
                ImageView.Visibility = ViewStates.Invisible;
                return;
            }

            // A closed lock means no username is stored under RM_USER, so no automatic prompt
            // appears.
            if (await Xamarin.Essentials.SecureStorage.GetAsync("RM_USER") == null)
            {
                ImageView.SetImageResource(Resource.Drawable.ic_lock_lock);
            }
            else
            {
                ImageView.SetImageResource(Resource.Drawable.ic_lock_open);
                // Only a successful authentication fills the fields from secure storage; the login
                // then goes through the same config and permission gate as the button.
                if ((await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(AppResources.Fingerprint_request_title, AppResources.Fingerprint_request_message))).Authenticated)
                {
                    var username = FindViewById<EditText>(Resource.Id.username);
                    var password = FindViewById<EditText>(Resource.Id.password);
                    username.Text = await Xamarin.Essentials.SecureStorage.GetAsync("RM_USER");
                    password.Text = await Xamarin.Essentials.SecureStorage.GetAsync("RM_PASS");
                    ConfigStructure cfgStr = NeedStartConfigActivity();
                    if (cfgStr.ShowConfig || !NeedUserPermission())
                    {
                        await LoginCaller(false);
                    }
                    
                }
            }
            if (!_fingerprintClickSet)
            {
                _fingerprintClickSet = true;
                ImageView.Click += async (object sender, EventArgs e) =>
                {
                    // A sensor without enrolled fingerprints only gets a message; otherwise the
                    // Fingerprint activity opens.
                    if (await CrossFingerprint.Current.GetAvailabilityAsync() == FingerprintAvailability.NoFingerprint)
                    {
                        Android.Widget.Toast.MakeText(this, AppResources.Fingerprint_no_fingerprint, ToastLength.Short).Show();
                        return;
                    }
                    else
                    {
                        this.StartActivityForResult(typeof(Fingerprint), 0);
                    }
                };
            }
        }

        /// <summary>
        /// Maps a company code to a service base address using case-insensitive rules tried in
        /// order: the "-o4s" suffix, then the "opr" prefix, then "demo" or "trial", and otherwise
        /// the default. For example, " Demo-O4S " becomes "demo-o4s", which matches the suffix rule
        /// before the demo rule is reached.
        /// </summary>
        private string GetCompanyDestinarionUrl(string companyCode)
        {
            string cc = companyCode.Trim().ToLowerInvariant();
            if (cc.EndsWith("-o4s"))
                return "https://www.spac.cloudservice.example";
            if (cc.StartsWith("opr"))
                return "https://www.prod.cloudservice.example"; 
            if (cc.StartsWith("demo") || cc.StartsWith("trial"))
                return "https://www.demo.cloudservice.example";
            return "https://www.test.cloudservice.example";
        }

        #region Overrides
        /// <summary>
        /// Handles results from the configuration screen and from the SD-card folder picker; any
        /// result other than Ok is ignored.
        /// </summary>
        protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult (requestCode, resultCode, data);

            if (resultCode != Result.Ok)
                return;

            if (requestCode == IntentCodeConfig)
            {
                // Coming back from configuration clears the password and locks the company code
                // field.
                FindViewById<EditText>(Resource.Id.password).Text = string.Empty;
                FindViewById<EditText>(Resource.Id.code).Enabled = false;
                // A null intent yields null, which is not 1, so only an explicit fromConfig of 1
                // applies the returned park.
                var fromConfig = data?.GetIntExtra("fromConfig", 0);
                if (fromConfig == 1)
                {
                    var parkIndex = data.GetIntExtra("parkIndex", 0);
                    var app = App.Global;

                    _domain = FindViewById<EditText>(Resource.Id.Domain);
                    // The domain text is rebuilt for the returned park index, and the spinner
                    // moves to that park.
                    _domain.Text = app.GetParkConfiguration(parkIndex).Domain + "\\";
                    _spinner.SetSelection(parkIndex);

                    var domainImage = FindViewById<LinearLayout>(Resource.Id.linearLayoutImage);
                    var imageAvatar = FindViewById<ImageView>(Resource.Id.ImageViewAvatar);
                    if (!string.IsNullOrEmpty(_domain.Text) && !_domain.Text.Equals("\\"))
                    {
                        _domainLayout.Visibility = ViewStates.Visible;
                        _domain.Enabled = false;
                        this.FindViewById<TextView>(Resource.Id.txtDomainUsername).SetTextColor(Color.Gray);
                        var paramDomain = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, 200);
                        domainImage.LayoutParameters = paramDomain;
                        // With a domain the activity is recreated, so OnCreate rebuilds the whole
                        // screen.
                        this.Recreate();
                    }
                    else
                    {
                        _domainLayout.Visibility = ViewStates.Gone;
                        var paramNoDomain = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                        domainImage.LayoutParameters = paramNoDomain;
                    }
                }
            }
            else if (requestCode == IntentCodePermission)
            {
                // A picked tree whose path contains an "Android" segment or the app's package name
                // is refused, and the storage settings stay unchanged.
                var pickedFolder = data.Data;
                Logger.Logger.Default.Log($"SdCardUserPermission - User select Uri: {pickedFolder?.Path}");
                if(pickedFolder.PathSegments.Contains("Android") || pickedFolder.PathSegments.Contains(PackageName))
                {
                    Toast.MakeText(this, "Invalid permission folder", ToastLength.Short).Show();
                    Logger.Logger.Default.Log("SdCardUserPermission - Invalid folder");
                    return;
                }

                // Read and write access is granted and made persistable, so the grant shows up in
                // PersistedUriPermissions on later launches, where NeedUserPermission reuses it
                // instead of asking again.
                GrantUriPermission(PackageName, pickedFolder, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                ContentResolver.TakePersistableUriPermission(pickedFolder, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                // The attachment location is derived from the persisted permissions, and SD-card
                // use is recorded and marked as already asked.
                App.Global.AttachmentDocumentFile = SdCardHelper.GetAttachmentUriPermission(ContentResolver.PersistedUriPermissions);
                Logger.Logger.Default.Log($"SdCardUserPermission - Attachment Uri: {App.Global.AttachmentDocumentFile?.Uri?.Path}");
                SdCardHelper.SetRequestShowToUser(true);
                SdCardHelper.SetUseSdCard(true);
                Logger.Logger.Default.Log("SdCardUserPermission: Use SD");
                App.Global.UseSdCard = SdCardHelper.GetUseSdCard();

                // The picker interrupted a login attempt, so the login starts again from here.
                LoginCaller(false);
            }
        }

        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            // Only IsBusy changes matter: true shows the wait dialog and false hides it.
            if (args.PropertyName == nameof (UILockManager.IsBusy))
            {
                if (UILockManager.IsBusy)
                {
                    PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_please_wait);
                }
                else
                {
                    PresentationManager.HideWaitDialog();
                }
            }
        }

        #endregion

        /// <summary>
        /// Lets at most one login run at a time. The semaphore guards only the check-and-set of
        /// _loginInProgress and is released once the flag is set, so the login runs unlocked and
        /// any concurrent caller finds the flag set and returns. A caller that cannot take the
        /// semaphore within its wait time does nothing.
        /// </summary>
        private async Task LoginCaller(bool mandatoryAndCloseOtherSessions)
        {
            // se mandatoryAndCloseOtherSessions = true, attendo 7 secondi la release del semaforo. Altrimenti faccio check immediato
            var waitTime = mandatoryAndCloseOtherSessions ? 7000 : 1; 
            if (_semaphoreLogin.Wait(waitTime))
            {
                if (!_loginInProgress)
                {
                    // The button is disabled before the lock is released, so further clicks are
                    // also stopped in the UI.
                    _loginBtn.Enabled = false;
                    _loginInProgress = true;
                    _semaphoreLogin.Release();
                    try
                    {
                        await UILockManager.Execute(LoginFunction(mandatoryAndCloseOtherSessions));
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the login is logged and shown here instead of
                        // escaping the click handler.
                        AppServices.LogAndShow(this, AppResources.Msg_Login_unexpected_error, LogType.Error, ex);
                    }

                    // The flag reset and the button re-enable happen under the semaphore again,
                    // pairing with the check above.
                    _semaphoreLogin.Wait(7000);
                    _loginBtn.Enabled = true;
                    _loginInProgress = false;
                    _semaphoreLogin.Release();
                }
                else
                {
                    _semaphoreLogin.Release();
                }
            }
        }

        /// <summary>
        /// Keeps the domain row in step with the selected park. Here the raw domain is tested:
        /// "CORP" shows "CORP\" in the read-only field. An empty domain hides the row and leaves
        /// the previous text, which NeedStartConfigActivity ignores because the row is not visible.
        /// </summary>
        private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var domainImage = FindViewById<LinearLayout>(Resource.Id.linearLayoutImage);
            var domain = Briteria.Common.App.Global.GetParkConfiguration(e.Position).Domain;
            if (!string.IsNullOrEmpty(domain) && !domain.Equals("\\"))
            {
                _domain.Text = domain + "\\";
                _domainLayout.Visibility = ViewStates.Visible;
                _domain.Enabled = false;
                this.FindViewById<TextView>(Resource.Id.txtDomainUsername).SetTextColor(Color.Gray);
                var paramDomain = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, 200);
                domainImage.LayoutParameters = paramDomain;
            }
            else
            {
                _domainLayout.Visibility = ViewStates.Gone;
                var paramNoDomain = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                domainImage.LayoutParameters = paramNoDomain;
            }
        }
     
        /// <summary>
        /// Performs one login attempt. It builds the session state, then authenticates online
        /// through ApiManager when the server is reachable, or offline against the local service
        /// and user databases. closeOtherSession asks the server to end sessions open elsewhere.
        /// Results are reported with toasts or dialogs, and MainMenu opens only after a successful
        /// login.
        /// </summary>
        private async Task LoginFunction(bool closeOtherSession)
        {
            try
            {
                var wifiManager = (WifiManager) GetSystemService(WifiService);
                // The Wi-Fi IP address is stored with the current device further down.
                var ipAddress = Formatter.FormatIpAddress(wifiManager.ConnectionInfo.IpAddress);

                ConfigStructure cfgStr = NeedStartConfigActivity();

                // An empty username with the password "config" opens the configuration screen
                // instead of logging in.
                if (cfgStr.ShowConfig)
                {
                    var intent = new Intent(this, typeof(Config));
                    this.StartActivityForResult(intent, IntentCodeConfig);
                    return;
                }

                _domainLayout = FindViewById<LinearLayout>(Resource.Id.domainLayout);
                var domainImage = FindViewById<LinearLayout>(Resource.Id.linearLayoutImage);
                // LDAP is switched on when the domain row is visible and holds text.
                if (_domainLayout.Visibility == ViewStates.Visible && !string.IsNullOrEmpty(FindViewById<EditText>(Resource.Id.Domain).Text) && !_domain.FindViewById<EditText>(Resource.Id.Domain).Equals("\\"))
                {
                    AppSettings.LdapEnabled = true;
                }
                else
                {
                    AppSettings.LdapEnabled = false;
                }

                // The trimmed password as typed. It is reused for the offline credential check
                // and, for LDAP users, to update the locally stored password.
                var encpwd = cfgStr.Password;
                // A provisional current user with id 0 and profile -1 is set before the login
                // calls, which take no credentials as arguments. After a successful login it is
                // replaced with the stored user.
                AppSettings.SetCurrentUser(0, cfgStr.Username, cfgStr.Password, -1, 0);

                var app = App.Global;

                // The park comes from the spinner position, and its ParkIndex selects the
                // configuration and the attachment, thumbnail and document folders.
                var pconfig = app.ParkConfigurations[_spinner.SelectedItemPosition];

                AppSettings.SetCurrentPark(
                    pconfig.ParkIndex,
                    app.GetParkConfiguration(pconfig.ParkIndex),
                    app.GetParkAttachmentsPath(pconfig.ParkIndex),
                    app.GetParkThumbnailsPath(pconfig.ParkIndex),
                    app.GetParkDocumentsPath(pconfig.ParkIndex),
                    app.GetParkRideDocumentsPath(pconfig.ParkIndex),
                    app.GetParkCategoryDocumentsPath(pconfig.ParkIndex)
                    );
                // These three checks start enabled and are switched off below when the user
                // database is created for the first time.
                app.CheckVisibilityUpdate = true;
                app.CheckAttachmentVisibilityUpdate = true;
                app.CheckCleaningAttachment = true;

                // isConnected reflects device connectivity; connectionPresent also requires the
                // server setup check to succeed. The buffer records device connectivity, while the
                // online or offline choice below uses connectionPresent.
                var isConnected = ConnectivityHelper.IsConnectionAvailable(this);
                var connectionPresent = isConnected;
                if (connectionPresent)
                {
                    connectionPresent = await ConnectivityHelper.CheckAndSetupServerConnectionAsync();
                }

                DataBuffer.Storage.ConnectionPresent = isConnected;

                var parkName = AppSettings.CurrentPark.Configuration.ParkName;
                // The park is looked up by name, added with its database file name when missing,
                // and then marked as in use.
                var parkInfo = App.Storage.GetParkInfo(parkName) ?? App.Storage.AddPark(
                    parkName,
                    App.Global.GetParkDbFileName(AppSettings.CurrentPark.ParkIndex),                               
                    Briteria.Common.App.Global.ConfigDataPath);

                App.Storage.MarkParkAsInUse(parkInfo.Id);

                // The telephony manager is optional: a failure to get it is logged, and null is
                // passed to the device id helper.
                TelephonyManager tManager = null;
                try
                {
                    tManager = (TelephonyManager)this.GetSystemService(TelephonyService);
                }
                catch (Exception ex)
                {
                    Logger.Logger.Default.Log(ex);
                }
                UniqueData unique = UniqueDeviceID.GetDbUniqueId(tManager);
                AppSettings.SetCurrentDevice(unique.DeviceId, ipAddress);

                if (connectionPresent == true)
                {
                    LoginResult resultLogin;

                    // With closeOtherSession the server is asked to close sessions on other
                    // devices; this path is reached from the other-session dialog.
                    if (closeOtherSession)
                    {
                        resultLogin = await ApiManager.LoginAsync(closeOtherSessions: true);
                    }
                    else
                    {
                        resultLogin = await ApiManager.LoginAsync();
                    }

                    switch (resultLogin)
                    {
                        case LoginResult.Success:
                            {
                                // A login that succeeds but is reported as expired stops with a
                                // message and does not open the main menu.
                                if (AppSettings.OperaIsExpiredEnabled)
                                {
                                    Toast.MakeText(this, AppResources.Msg_Login_opera_expired, ToastLength.Long).Show();
                                    return;
                                }
                                var userId = AppSettings.CurrentUser.UserId;
                                // A user database that does not exist yet holds no earlier data,
                                // so the three update checks set above are switched off.
                                if (!App.Storage.DbExist(userId, parkInfo))
                                {
                                    app.CheckVisibilityUpdate = false;
                                    app.CheckAttachmentVisibilityUpdate = false;
                                    app.CheckCleaningAttachment = false;
                                }
                                // The user database is created and both the user and system
                                // schemas are upgraded before any repository reads from them.
                                App.Storage.CreateUserDbIfNotExists(userId, parkInfo);
                                App.Storage.UpgradeDatabaseIfNecessary(userId);
                                App.Storage.UpgradeSystemDatabaseIfNecessary();
                                var currentUser = await RepoDBManager.RepoDBManager.DBUser.GetUser(userId);

                                var db = App.Storage.NewAsyncDbConnection(userId);
                                var utilDbRepo = new UtilDbRepoAsync(db);
                                var customstepDbRepo = new CustomStepDbRepoAsync(db);
                                await CryptoHelper.ClearFolderAsync();

                                // First login for this user on this device: a setup dialog is
                                // shown while the full database sync runs, with one retry after 7
                                // seconds on error. If the sync still fails, the dialog closes, an
                                // error with its code is shown, and the database stays
                                // uninitialized, so the next login tries again.
                                if (!await utilDbRepo.IsDbInitialized())
                                {
                                    PresentationManager.HideWaitDialog();
                                    var transaction = this.SupportFragmentManager.BeginTransaction();
                                    var prev = this.SupportFragmentManager.FindFragmentByTag("FirstSetupDialogFragment");
                                    if (prev != null)
                                    {
                                        transaction.Remove(prev);
                                    }

                                    transaction.AddToBackStack(null);
                                    var newFragment = FirstSetupDialogFragment.NewInstance(null);
                                    newFragment.Show(transaction, "FirstSetupDialogFragment");

                                    AppServices.Sync.ResetCancel();
                                    await AppServices.Sync.StartAwaitableDbSync(DbSyncOptions.IgnoreUncompleted, 10);
                                    if (AppServices.Sync.LastDbSyncInfo.Error)
                                    {
                                        await Task.Delay(7000);
                                        await AppServices.Sync.StartAwaitableDbSync(DbSyncOptions.IgnoreUncompleted, 10);
                                    }
                                    if (AppServices.Sync.LastDbSyncInfo.Error)
                                    {
                                        newFragment.Dismiss();
                                        DbSyncInfo info = AppServices.Sync.LastDbSyncInfo;
                                        // For API errors the server's error code is shown;
                                        // otherwise the task error code is shown.
                                        string errorCode = info.ErrorCode == TaskErrorCode.ApiError
                                            ? info.ApiErrorCode.ToString()
                                            : info.ErrorCode.ToString();
                                        Button buttonOk = new Button(this);
                                        ((TextView)buttonOk).Text = AppResources.ButtonGeneric_ok;
                                        new UAlertDialog(this, Resource.Drawable.allert_warning, AppResources.Msg_Login_first_initialization_error_title, AppResources.Msg_Login_first_initialization_error_message + System.Environment.NewLine + System.Environment.NewLine + errorCode, buttonOk, true);
                                        return;
                                    }

                                    // The database is marked initialized only after a sync without
                                    // error.
                                    await utilDbRepo.SetDbInitialized();
                                    newFragment.Dismiss();
                                }

                                // The feature flags are written to the user database and then read
                                // back, so the stored values become the current settings; the
                                // offline branch reads the same values.
                                await customstepDbRepo.InsertOrUpdateCustomStepsEnabled(AppSettings.CustomStepsEnabled, AppSettings.SparePartsEnabled, AppSettings.DeviceStatusEnabled, AppSettings.LdapEnabled);
                                AppSettings.CustomStepsEnabled = await customstepDbRepo.GetCustomStepsEnabled();
                                AppSettings.SparePartsEnabled = await customstepDbRepo.GetSparePartsEnabled();
                                AppSettings.DeviceStatusEnabled = await customstepDbRepo.GetDeviceStatusEnabled();
                                AppSettings.LdapEnabled = await customstepDbRepo.GetLdapStatusEnabled();

                                // For LDAP users the local password is set to the one just
                                // accepted online, which the offline branch later checks with
                                // UserExists.
                                if (currentUser != null && AppSettings.LdapEnabled)
                                {
                                    await RepoDBManager.RepoDBManager.DBUser.UpdateUserPassword(userId, encpwd);
                                }

                                // Uses the user read before any first-setup sync; when that was
                                // null, the provisional user stays. Otherwise the stored id,
                                // profile and photo attachment id (0 when there is no photo)
                                // replace it.
                                if (currentUser != null)
                                {
                                    var user = await RepoDBManager.RepoDBManager.DBUser.GetUser(userId);
                                    var attachmentId = user.Photo != null ? user.Photo.AttachmentId : 0;
                                    AppSettings.SetCurrentUser(user.UserId, cfgStr.Username, cfgStr.Password, (int)user.UserProfile, attachmentId);
                                }

                                await ApiManager.RegisterDeviceForNotificationAsync();
                                DataMigrationHandler.Execute();
                                // All locks held in the user database are released before the main
                                // menu opens.
                                await utilDbRepo.ReleaseLocks(LockRequest.All);
                                
                                if (AppSettings.DiskSpaceIsRunningOut)
                                {
                                    Toast.MakeText(this, GuiHelper.ReplaceSpecialCharacters(AppResources.Msg_Login_disk_is_running_out), ToastLength.Long).Show();
                                }

                                StartActivityForResult(typeof(MainMenu), 0);
                                OverridePendingTransition(Resource.Animation.slidein_left, Resource.Animation.slideout_left);
                                break;
                            }

                        // Another device holds a session. Yes retries through LoginCaller with
                        // mandatoryAndCloseOtherSessions true; its 7-second wait for the semaphore
                        // keeps the retry from being dropped while this attempt is still
                        // finishing. No has no handler here.
                        case LoginResult.ErrorOtherActiveSession:
                            {
                                var buttonDiscard = new Button(this);
                                ((TextView) buttonDiscard).Text = AppResources.ButtonGeneric_no;
                                var buttonClose = new Button(this);
                                ((TextView) buttonClose).Text = AppResources.ButtonGeneric_yes;
                                buttonClose.Click += async (sender, e) =>
                                {
                                    await LoginCaller(true);
                                };
                                
                                new UAlertDialog(this, Resource.Drawable.allert_warning,
                                    AppResources.Msg_Generic_warning,
                                    string.Format(AppResources.Msg_Login_another_session_active,
                                        AppSettings.OtherSessionDeviceName), buttonClose,  buttonDiscard, false);
                                break;
                            }

                        case LoginResult.ErrorInvalidCredentials:
                        {
                            Toast.MakeText(this, AppResources.Msg_Login_invalid_credential, ToastLength.Long).Show();
                            break;
                        }

                        // The device id goes into an editable text field of a reused layout so
                        // that it can be read or copied. The button's text labels the dialog's
                        // negative button, which closes the dialog.
                        case LoginResult.ErrorIncorrectDevice:
                        {
                            var buttonOk = new Button(this) {Text = AppResources.ButtonGeneric_ok};
                                View view = LayoutInflater.Inflate(Resource.Layout.stRIRepairDetail, null);
                                view.FindViewById<TextView>(Resource.Id.tvRepair).Text = AppResources.Msg_Login_incorrect_device;
                                view.FindViewById<TextView>(Resource.Id.rl_info).Text = GuiHelper.ReplaceSpecialCharacters(AppResources.Msg_Login_incorrect_device_message);
                                view.FindViewById<EditText>(Resource.Id.etDescription).Text = unique.DeviceId;
                                
                               AlertDialog.Builder builder = new AlertDialog.Builder(this);
                                builder.SetView(view);
                                builder.SetNegativeButton(buttonOk.Text, delegate { buttonOk.CallOnClick(); });
                                builder.Create().Show();
                            break;
                        }
                        // Same dialog pattern with another reused layout, showing only the
                        // not-enabled title and message.
                        case LoginResult.DeviceNotEnabled:
                        {
                            Button buttonOk = new Button(this) { Text = AppResources.ButtonGeneric_ok };
                            View view = LayoutInflater.Inflate(Resource.Layout.stRIRepairCatalogHead, null);
                                view.FindViewById<TextView>(Resource.Id.tvType).Text = AppResources.Msg_Login_device_not_enabled;
                                view.FindViewById<TextView>(Resource.Id.listHeaderInit).Text = GuiHelper.ReplaceSpecialCharacters(AppResources.Msg_Login_device_not_enabled_message);

                                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                                builder.SetView(view);
                                builder.SetNegativeButton(buttonOk.Text, delegate { buttonOk.CallOnClick(); });
                                builder.Create().Show();
                                break;
                        }
                        case LoginResult.utcTimeOutOfSync:
                            {
                                var buttonOk = new Button(this) {Text = AppResources.ButtonGeneric_ok};
                                new UAlertDialog(this, AppResources.Msg_Generic_warning, AppResources.Msg_Login_warning_time_settings, buttonOk, false);
                                break;
                            }

                        case LoginResult.ErrorClientOutOfDate:
                            {
                                // The dialog button calls GuiHelper.GoToPlayStore so the client
                                // can be updated.
                                var buttonOk = new Button(this) {Text = AppResources.Msg_Login_go_to_store};
                                buttonOk.Click += (sender, e) =>
                                {
                                    GuiHelper.GoToPlayStore(this);
                                };
                                new UAlertDialog(this, Resource.Drawable.allert_warning, 
                                    AppResources.Msg_Generic_warning, 
                                    AppResources.Msg_Login_client_out_of_date, buttonOk, false);
                                break;
                            }
                            
                        case LoginResult.ErrorDiskIsFull:
                        {
                            var buttonOk = new Button(this) {Text = AppResources.ButtonGeneric_ok};
                            new UAlertDialog(this, AppResources.Msg_Generic_warning,
                                GuiHelper.ReplaceSpecialCharacters(AppResources.Msg_Login_disk_space_full), buttonOk, false);
                            break;
                        }
                        case LoginResult.ErrorTemporarilySuspended:
                        {
                            var buttonOk = new Button(this) {Text = AppResources.ButtonGeneric_ok};
                            new UAlertDialog(this, AppResources.Msg_Generic_warning,
                                GuiHelper.ReplaceSpecialCharacters(AppResources.Msg_Login_account_temporarily_suspended), buttonOk, false);
                            break;
                        }
                        // Any other result only shows a generic error message.
                        default:
                            Toast.MakeText(this, AppResources.Msg_Generic_unexpected_error, ToastLength.Long).Show();
                            break;
                    }
                }
                else
                {
                    // Offline path: the user must already be known in the service database for
                    // this park. A missing user gets a first-initialization message that depends
                    // on whether the device has a network at all.
                    var dbService = App.Storage.NewServiceAsyncDbConnection();
                    var repoService = new ServiceDbRepoAsync(dbService);                    
                    var user = await repoService.FindUser(parkInfo.Id, cfgStr.Username);
                    if (user == null)
                    {
                        if (isConnected == false)
                        {
                            Toast.MakeText(this, AppResources.Msg_Login_firt_init_no_network, ToastLength.Long).Show();
                        }
                        else
                        {
                            Toast.MakeText(this, AppResources.Msg_Login_firt_init_server_unavailable, ToastLength.Long).Show();
                        }
                    }
                    else
                    {
                        // As on the online path, a newly created user database switches off the
                        // three update checks before it is created and upgraded.
                        if (!App.Storage.DbExist(user.UserId, parkInfo))
                        {
                            app.CheckVisibilityUpdate = false;
                            app.CheckAttachmentVisibilityUpdate = false;
                            app.CheckCleaningAttachment = false;
                        }
                        App.Storage.CreateUserDbIfNotExists(user.UserId, parkInfo);
                        App.Storage.UpgradeDatabaseIfNecessary(user.UserId);
                        App.Storage.UpgradeSystemDatabaseIfNecessary();
                        var db = App.Storage.NewAsyncDbConnection(user.UserId);
                        var utilDbRepo = new UtilDbRepoAsync(db);
                        // An uninitialized user database cannot be used offline, so the same pair
                        // of messages is shown.
                        if (!await utilDbRepo.IsDbInitialized())
                        {
                            if (isConnected == false)
                            {
                                Toast.MakeText(this, AppResources.Msg_Login_firt_init_no_network, ToastLength.Long).Show();
                            }
                            else
                            {
                                Toast.MakeText(this, AppResources.Msg_Login_firt_init_server_unavailable, ToastLength.Long).Show();
                            }
                        }
                        else
                        {
                            var userRepo = new UserDbRepoAsync(db);
                            // The credentials are checked against the local user table using the
                            // trimmed typed password.
                            if (await userRepo.UserExists(cfgStr.Username, encpwd))
                            {
                                AppSettings.SetCurrentUser(user.UserId, cfgStr.Username, encpwd, user.UserProfileId, user.PhotoAttachmentId);
                                // No server session exists offline, so the session token is
                                // cleared to Guid.Empty.
                                AppSettings.SessionToken = Guid.Empty;
                                var customstepDbRepo = new CustomStepDbRepoAsync(db);
                                AppSettings.CustomStepsEnabled = await customstepDbRepo.GetCustomStepsEnabled();
                                AppSettings.SparePartsEnabled = await customstepDbRepo.GetSparePartsEnabled();
                                AppSettings.DeviceStatusEnabled = await customstepDbRepo.GetDeviceStatusEnabled();
                                AppSettings.LdapEnabled = await customstepDbRepo.GetLdapStatusEnabled();
                                await CryptoHelper.ClearFolderAsync();
                                DataMigrationHandler.Execute();
                                await utilDbRepo.ReleaseLocks(LockRequest.All);
                                // Unlike the online path, MainMenu is started here without a
                                // request code.
                                StartActivity(typeof(MainMenu));
                                OverridePendingTransition(Resource.Animation.slidein_left, Resource.Animation.slideout_left);
                            }
                            else
                            {
                                Toast.MakeText(this, AppResources.Msg_Login_invalid_credential, ToastLength.Long).Show();
                            }
                        }                        
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Credentials read from the form, plus whether they ask for the configuration screen.
        /// </summary>
        private struct ConfigStructure
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public bool ShowConfig { get; set; }
        }

        private ConfigStructure NeedStartConfigActivity()
        {
            var cfgStr = new ConfigStructure
            {
                Password = FindViewById<TextView>(Resource.Id.password).Text.Trim(),
                Username = FindViewById<TextView>(Resource.Id.username).Text.Trim()
            };
            if (_domainLayout.Visibility == ViewStates.Visible && !string.IsNullOrEmpty(_domain.Text) && !string.IsNullOrEmpty(cfgStr.Username))
            {
                cfgStr.Username = _domain.Text + cfgStr.Username;
            }

            cfgStr.ShowConfig = string.IsNullOrEmpty(cfgStr.Username) && cfgStr.Password == "config";

            return cfgStr;
        }

        /// <summary>
        /// Detects a removable volume. When the context lists more than one app-specific external
        /// directory, any path outside /storage/emulated/ counts as an SD card; a single directory
        /// means internal storage only.
        /// </summary>
        private bool SdCardMounted()
        {
            var dirs = ContextCompat.GetExternalFilesDirs(Android.App.Application.Context, Android.OS.Environment.ExternalStorageDirectory.Path);
            if (dirs.Length > 1)
            {
                return dirs.Any(f => !f.Path.StartsWith("/storage/emulated/"));
            }
            return false;
        }

        /// <summary>
        /// Decides whether the login must wait for a storage choice. It returns true when it has
        /// started the folder picker or shown the SD-card popup, whose handlers restart the login,
        /// and false to let the login go ahead.
        /// </summary>
        private bool NeedUserPermission()
        {
            var requestShowToUser = SdCardHelper.GetRequestShowToUser();

            // From API R (Android 11) onward, attachments are forced onto the device and the
            // request is marked as shown, so the checks below take the device branch.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R) 
            {
                if (requestShowToUser == false || SdCardHelper.GetUseSdCard() == true)
                {
                    requestShowToUser = true;
                    SdCardHelper.SetRequestShowToUser(true);
                    SdCardHelper.SetUseSdCard(false);
                    App.Global.UseSdCard = SdCardHelper.GetUseSdCard();
                    Logger.Logger.Default.Log("SdCardUserPermission - ANDROID 11 - FORCE ATTACHMENT ON DEVICE");
                }
            }

            // Already asked: using the SD card needs a persisted tree permission, and when none
            // remains, the picker opens again.
            if (requestShowToUser)
            {
                if (SdCardHelper.GetUseSdCard())
                {
                    if (!ContentResolver.PersistedUriPermissions.Any())
                    {
                        Logger.Logger.Default.Log("SdCardUserPermission - Permission deleted. Start activity for request new grant permission.");                        
                        StartActivityForResult(new Intent(Intent.ActionOpenDocumentTree), IntentCodePermission);
                        return true;
                    }
                    else
                    {
                        App.Global.AttachmentDocumentFile = SdCardHelper.GetAttachmentUriPermission(ContentResolver.PersistedUriPermissions);                        
                        Logger.Logger.Default.Log("SdCardUserPermission - ATTACHMENT ON SD CARD - Continue with login operation...");
                    }
                }
                else
                {
                    Logger.Logger.Default.Log("SdCardUserPermission - ATTACHMENT ON DEVICE - Continue with login operation...");
                }
            }
            else if (!SdCardMounted())
            {
                Logger.Logger.Default.Log("SdCardUserPermission - NO Popup ->  SD NOT FOUND");
                SdCardHelper.SetRequestShowToUser(true);                
                return false;
            }
            else
            {
                Logger.Logger.Default.Log("SdCardUserPermission - FOUND SD CARD");
                Logger.Logger.Default.Log("SdCardUserPermission - Show popup");

                // Never asked and an SD card is present: the popup offers SD card, device or
                // cancel.
                var useSdCard = new Button(this);
                useSdCard.Text = AppResources.Popup_SdCardPermission_ButtonSdCard;
                var useDevice = new Button(this);
                useDevice.Text = AppResources.Popup_SdCardPermission_ButtonDevice;
                var cancel = new Button(this);
                cancel.Text = AppResources.Popup_SdCardPermission_ButtonCancel;

                _ = new UAlertDialog(this, Resource.Drawable.ic_sd_card_black_24dp,
                    AppResources.Popup_SdCardPermission_Title,
                    AppResources.Popup_SdCardPermission_Message,
                    useSdCard, useDevice, cancel, false);

                // Opens the tree picker; OnActivityResult stores the grant and restarts the login.
                useSdCard.Click += (o, e) =>
                {
                    Logger.Logger.Default.Log("SdCardUserPermission - User click on 'USE SD'");
                    StartActivityForResult(new Intent(Intent.ActionOpenDocumentTree), IntentCodePermission);
                };
                // Records device storage as the choice and marked as asked, then starts the login.
                useDevice.Click += async (o, e) =>
                {
                    Logger.Logger.Default.Log("SdCardUserPermission - User click on 'USE DEVICE'");

                    SdCardHelper.SetUseSdCard(false);
                    SdCardHelper.SetRequestShowToUser(true);
                    Logger.Logger.Default.Log("SdCardUserPermission: Use DEVICE");
                    App.Global.UseSdCard = SdCardHelper.GetUseSdCard();

                    await LoginCaller(false);
                };
                // Cancel only logs. The request stays unrecorded, so the popup appears again on
                // the next attempt.
                cancel.Click += (o, e) =>
                {
                    Logger.Logger.Default.Log("SdCardUserPermission - User close popop only");
                };
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the language menu anchored to the language label. Each item maps to a two-letter
        /// language, with English for any other item, and the first list entry with that language
        /// is applied regardless of country.
        /// </summary>
        private void ViewLanguagePopup_Click(object sender, EventArgs eventArgs)
        {
            PopupMenu menu = new PopupMenu(this, _txtLanguageDescr);
            menu.MenuInflater.Inflate(Resource.Menu.popup_language_list, menu.Menu);
            menu.MenuItemClick += (o, args) =>
            {
                var languages = AppSettings.GetLanguageList();
                Locale locale;
                switch (args.Item.ItemId)
                {
                    case Resource.Id.popup_language_it:
                        locale = languages.FirstOrDefault(l => l.Language.Equals("it"));
                        break;
                    case Resource.Id.popup_language_fr:
                        locale = languages.FirstOrDefault(l => l.Language.Equals("fr"));
                        break;
                    case Resource.Id.popup_language_es:
                        locale = languages.FirstOrDefault(l => l.Language.Equals("es"));
                        break;
                    case Resource.Id.popup_language_vi:
                        locale = languages.FirstOrDefault(l => l.Language.Equals("vi"));
                        break;
                    default:
                        locale = languages.FirstOrDefault(l => l.Language.Equals("en"));
                        break;
                }

                // A language missing from the list only shows a message and leaves the culture
                // unchanged.
                if (locale == null)
                {
                    Toast.MakeText(this, AppResources.Msg_Login_selected_language_not_found, ToastLength.Short).Show();
                    return;
                }

                UpdateCurrentCultureInfo(locale);
                LocalizeResources();
            };
            menu.Show();
        }

        /// <summary>
        /// Stores the locale, then builds a .NET culture from it: "it" with country "IT" becomes
        /// "it-IT", and without a country it is just "it". If that name is rejected, the first
        /// culture whose three-letter ISO language equals the locale's ISO3Language (for example
        /// "ita") is used instead.
        /// </summary>
        private void UpdateCurrentCultureInfo(Locale locale)
        {
            AppSettings.SetCurrentLanguage(locale);
            if (locale == null)
            {
                Toast.MakeText(this, AppResources.Msg_Login_locale_not_found, ToastLength.Short).Show();
                return;
            }

            System.Globalization.CultureInfo cultureInfo;
            try
            {
                cultureInfo = string.IsNullOrEmpty(locale.Country)
                    ? new System.Globalization.CultureInfo(locale.Language)
                    : new System.Globalization.CultureInfo(locale.Language + "-" + locale.Country);
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("Error", $"Can not found culture {locale}. {ex.Message}");
                cultureInfo = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures).FirstOrDefault(c => c.ThreeLetterISOLanguageName == locale.ISO3Language);
            }

            if (cultureInfo == null)
            {
                Toast.MakeText(this, AppResources.Msg_Login_cultureinfo_not_found, ToastLength.Short).Show();
                return;
            }

            // Setting both the thread UI culture and AppResources.Culture makes the resource
            // lookups in LocalizeResources return the new language.
            System.Globalization.CultureInfo.CurrentUICulture = cultureInfo;
            AppResources.Culture = System.Globalization.CultureInfo.CurrentUICulture;
        }

        /// <summary>
        /// Reassigns every label, hint and button text from AppResources, because existing views
        /// keep their old text after a culture change. The language label shows the culture's
        /// native name in upper case, for example "ITALIANO".
        /// </summary>
        private void LocalizeResources()
        {
            FindViewById<TextView>(Resource.Id.lblCompanyCode).Text = AppResources.Login_CompanyCode;
            FindViewById<TextView>(Resource.Id.txtDomainUsername).Text = AppResources.Login_Domain;
            FindViewById<TextView>(Resource.Id.txtDomainPassword).Text = AppResources.Login_Username;
            FindViewById<TextView>(Resource.Id.lblPassword).Text = AppResources.Login_Password;
            FindViewById<TextView>(Resource.Id.lblNotification).Text = AppResources.Login_NotificationStatus;
            FindViewById<TextView>(Resource.Id.lblNotification2).Text = AppResources.Login_NotificationStatus2;
            FindViewById<TextView>(Resource.Id.lblVersionBottom).Text = string.Format(AppResources.Login_Version, App.Global.AppVersion);
            FindViewById<EditText>(Resource.Id.code).Hint = AppResources.Login_CompanyCode_wmk;
            FindViewById<EditText>(Resource.Id.Domain).Hint = AppResources.Login_Domain_wmk;
            FindViewById<EditText>(Resource.Id.username).Hint = AppResources.Login_Username_wmk;
            FindViewById<EditText>(Resource.Id.password).Hint = AppResources.Login_Password_wmk;
            FindViewById<Button>(Resource.Id.loginBtn).Text = AppResources.Login_Button;
            FindViewById<TextView>(Resource.Id.txtLanguageDescr).Text = AppResources.Culture.NativeName.ToUpperInvariant();
        }
    }
}
