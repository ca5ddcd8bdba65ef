/*
 * Runs the app's launcher screen, which prepares configuration before login and then logs the user
 * in. On creation it makes sure the data and Config folders exist under the app's external files
 * directory. It puts a Config.xml in place from the existing copy, from a copy in the public
 * Downloads folder, or from the bundled asset, and opens the Config activity when setup is still
 * needed. It then loads settings into the shared RRConfig and RRConstants values, creates the
 * working folders and the attachment cache, picks brand images, records notification flags from
 * the launching intent, and shows whether the notification service is running. The login button
 * handler chooses the local or remote web service, logs in, loads user data, registers the device
 * for notifications, starts the service and opens the main menu. OnActivityResult checks the
 * service again when a child activity returns Ok, and Activity_OnBusy reflects UILockManager busy
 * and error state on screen.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Text.Format;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Locations;
using Android.Net;
using Android.Net.Wifi;
using Android.Graphics;
using Android.Gms.Common;
using Android.Locations;


using Briteria.Utils;
using Briteria.BusinessLogic;
using Briteria.BusinessLogic.SystemConfiguration;
using Briteria.NotificationService;
using Briteria.DataBuffer;
using Briteria.DataLogic;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface;
using Briteria.UserInterface.Resources;
using Briteria.UserInterface.Resources.Utils;
using Briteria.Resources.UserControls;


using rides.protocol;

namespace Briteria.Resources.Pages
{
	/// <summary>
	/// MainLauncher makes this the entry activity. SingleTask keeps at most one instance of it in
	/// its task, so launching it again reuses that instance instead of stacking a new one.
	/// </summary>
	[Activity (Label = "0pera Amusement Trial", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle", MainLauncher = true, LaunchMode=Android.Content.PM.LaunchMode.SingleTask)]			
	class Login : UActivity
	{
		/// <summary>
		/// Set by scanning the running services in OnCreate and OnActivityResult. The login handler
		/// reads it to decide whether to start the service, and the YES button clears it after
		/// sending the stop command.
		/// </summary>
		bool NotifServiceRunning = false;
		
		protected override int TopLayoutResourceId ()
		{
			return 0;
		}
		
		/// <summary>
		/// Reports Canceled to whichever activity started this one, then closes the screen.
		/// </summary>
		public override void OnBack(string previousPage)
		{
			SetResult(Result.Canceled);
			this.Finish();
		}
		
		/// <summary>
		/// Returns a two-item list, with the local URL at index 0 and the remote URL at index 1. A
		/// key that is absent yields the Value of a default KeyValuePair, which is null rather than
		/// "", so callers comparing with "" treat a missing key as filled in.
		/// </summary>
		private List<string> GetRemoteAndLocalUrl(string path)
		{
			List<string> xx = new List<string> ();
			
			// Reads every add element under the root's appSettings element into key/value pairs.
			// Two elements with the same key make ToDictionary throw, and so does an add element
			// that has no key attribute.
			Dictionary<string, string> appSettings =
				XDocument.Load(path)
					.Root.Element("appSettings").Elements("add")
				.ToDictionary(a => (string)a.Attribute("key"), a => (string)a.Attribute("value"));
			
			string LocalWebServiceURL = appSettings.FirstOrDefault(x => x.Key=="LocalWebServiceURL").Value;
			string RemoteWebServiceURL = appSettings.FirstOrDefault(x => x.Key=="RemoteWebServiceURL").Value;
			
			xx.Add(LocalWebServiceURL);
			xx.Add(RemoteWebServiceURL);
			
			return xx;
		}
		
		/// <summary>
		/// async void lets OnCreate await the address lookup. Everything after that await,
		/// including attaching the login button handler, runs only once the lookup finishes.
		/// </summary>
		protected override async void OnCreate(Bundle bundle)
		{
			((UnhandledExceptionApplication)this.Application).CurrentActivity = this;
			
			// Must run before SetContentView, and the Login layout must be set before any
			// FindViewById call below.
			base.OnCreate (bundle);
		    this.SetContentView (Resource.Layout.Login);
			
			Init(null);
			
			this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
			this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			
			// Init Repo Manager with UI Implementations
			RepoManager.Initialize();
			RepoRRManager.Initialize();
						
			// Init Configuration Manager
			ConfigurationManager ConfigData = new ConfigurationManager();

			// This is the app-specific external directory. Every folder path built below, config
			// and cache folders alike, is rooted here.
			string DataFilePath = Application.Context.GetExternalFilesDir("data").AbsolutePath;
			
			if (!System.IO.Directory.Exists(DataFilePath))
			{
				System.IO.Directory.CreateDirectory(DataFilePath);
			}

			// Stored globally because the config checks and the brand image lookups below read it.
			RRConstants.ConfigFolderPath = Path.Combine (DataFilePath, "Config");
			
			if (!System.IO.Directory.Exists (RRConstants.ConfigFolderPath)) {
				System.IO.Directory.CreateDirectory (RRConstants.ConfigFolderPath);
			}
			
			string ConfigPath = Path.Combine(RRConstants.ConfigFolderPath, "Config.xml");
			
			string LocalConfigPathForCopy = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, "Config.xml");
			
			
			// Verifico se la cartella Config non sia gia' presente all'interno della cartella relativa a BriteriaData
			// se esiste controllo che non sia stato inserito i link interno Impostazioni e guido l'utente all'inserimento
			if (System.IO.File.Exists(ConfigPath))
			{
				// Opens the Config page only when both URLs are exactly empty strings.
				// StartActivityForResult does not block, so OnCreate carries on with the current
				// file. The answer arrives later in OnActivityResult under request code 0.
				if (GetRemoteAndLocalUrl(ConfigPath)[0] == "" && GetRemoteAndLocalUrl(ConfigPath)[1] == "") {
					Intent newActivity = new Intent (this, typeof(Briteria.UserInterface.Resources.pages.Config));
					newActivity.PutExtra ("MyData", "IsFromLoginPage");
					StartActivityForResult (newActivity, 0);
				}
			}
			//se non esiste copio il config da uno sorgente comune definito all'esterno dell'applicativo, 
			//se non esiste guido l'utente all'inserimento dei link
			else if (System.IO.File.Exists(LocalConfigPathForCopy))
			{
				// Reached only when ConfigPath does not exist, so the copy without the overwrite
				// flag does not hit an existing target.
				File.Copy(LocalConfigPathForCopy, ConfigPath);

				if (GetRemoteAndLocalUrl(ConfigPath)[0] == "" && GetRemoteAndLocalUrl(ConfigPath)[1] == "")
				{
					Intent newActivity = new Intent(this, typeof(Briteria.UserInterface.Resources.pages.Config));
					newActivity.PutExtra("MyData", "IsFromLoginPage");
					StartActivityForResult(newActivity, 0);
				}
			}
			// se non esiste nessun Config lo copio dall'assets e guido l'utente all'inserimento dei link
			else
			{
				// No config exists anywhere yet, so the bundled asset is written into the Config
				// folder. File.Create overwrites any file already there.
				using (Stream source = this.Assets.Open("Config.xml"))
				{
					using (FileStream dest = File.Create(Path.Combine(RRConstants.ConfigFolderPath, "Config.xml")))
					{
						source.CopyTo(dest);
					}
				}

				// Also writes the asset into Downloads. On a later run, if the Config folder copy
				// is missing, the second branch then finds this file and copies it.
				using (Stream source = this.Assets.Open("Config.xml"))
				{
					using (FileStream dest = File.Create(Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, "Config.xml")))
					{
						source.CopyTo(dest);
					}
				}
																			
				// Always opens the Config page here, because the asset's URLs are not checked.
				Intent newActivity = new Intent (this, typeof(Briteria.UserInterface.Resources.pages.Config));
				newActivity.PutExtra("MyData", "IsFromLoginPage");
				StartActivityForResult (newActivity, 0);
			}
								
			// The settings below are read from this path, and the fallback defaults apply when it
			// does not exist.
			string filePath = Path.Combine (RRConstants.ConfigFolderPath, "config.xml");
			
			GPSLocationManager.GPSInit((LocationManager)this.GetSystemService(Context.LocationService), this);
	
			// OnCreate is suspended here until the address is returned. The remaining setup and
			// the click handler wait for it.
			string address = await GPSLocationManager.getAddress();
			
			if (System.IO.File.Exists (filePath)) {
				// ConfigData parses the whole stream during Load, which is why the stream can be
				// closed straight after.
				Stream stream = new FileStream (filePath, FileMode.Open);
				ConfigData.Load (stream);
				stream.Close ();
				stream.Dispose ();
				Briteria.Utils.RRConfig.LocalWebServiceUrl = ConfigData.GetAppSetting ("LocalWebServiceURL");
				Briteria.Utils.RRConfig.RemoteWebServiceUrl = ConfigData.GetAppSetting ("RemoteWebServiceURL");
				Briteria.Utils.RRConstants.ParkName = ConfigData.GetAppSetting ("ParkName");
				
				// When MaximumCacheSize is absent the value 200000000 is used. Convert.ToInt32
				// throws on text that is not a number or that exceeds 2147483647; "500000" becomes
				// 500000.
				string MaxCacheSize = ConfigData.GetAppSetting ("MaximumCacheSize");
				if (MaxCacheSize == null) {
					MaxCacheSize = 200000000.ToString ();
				}
				Briteria.Utils.RRConstants.MaxCacheSizeForAttachment = Convert.ToInt32 (MaxCacheSize);
				
				
				// These folder names are relative to DataFilePath. Path.Combine returns the second
				// part alone when it is rooted, so an absolute path in the config replaces
				// DataFilePath.
				Briteria.Utils.RRConstants.DocumentsRootFolderPath = Path.Combine (DataFilePath, ConfigData.GetAppSetting ("Documents"));
				Briteria.Utils.RRConstants.ServiceFileRootFolderPath = Path.Combine (DataFilePath, ConfigData.GetAppSetting ("Temp"));
				Briteria.Utils.RRConstants.FileAttachmentCachePATH = Path.Combine (DataFilePath, ConfigData.GetAppSetting ("Attachments"));
				
				// The timeout is replaced only when the setting has text. Otherwise TimeoutSecondi
				// keeps whatever value it already had.
				if (!string.IsNullOrEmpty (ConfigData.GetAppSetting ("ServerTimeOutSecondi"))) {
					Briteria.Utils.RRConstants.TimeoutSecondi = Convert.ToInt32 (ConfigData.GetAppSetting ("ServerTimeOutSecondi"));
				}
			}
			else{
				// Defaults used when no config is found. They keep the folder setup and cache code
				// below working.
				Briteria.Utils.RRConstants.DocumentsRootFolderPath = Path.Combine (DataFilePath, "Documents");
				Briteria.Utils.RRConstants.ServiceFileRootFolderPath = Path.Combine (DataFilePath, "Temp");
				Briteria.Utils.RRConstants.FileAttachmentCachePATH = Path.Combine (DataFilePath, "Attachments");
				Briteria.Utils.RRConstants.MaxCacheSizeForAttachment = 200000000;
				// Shows a toast presenting user with error instead of completely failing
		    	Toast.MakeText(this, "Missing Config file", ToastLength.Short).Show();
			}
			
			// Set after both branches because it depends on FileAttachmentCachePATH.
			RRConstants.ThumbnailCachePATH = Path.Combine (RRConstants.FileAttachmentCachePATH, "ThumbnailCache");
					
			// Creates the ride and category subfolders under the documents root when they are
			// missing. CreateDirectory also creates any missing parent folders.
			if (!System.IO.Directory.Exists (Path.Combine (RRConstants.DocumentsRootFolderPath, RRConstants.RideFolderName))) {
				System.IO.Directory.CreateDirectory (Path.Combine (RRConstants.DocumentsRootFolderPath, RRConstants.RideFolderName));
			}
			if (!System.IO.Directory.Exists (Path.Combine (RRConstants.DocumentsRootFolderPath, RRConstants.CategoryFolderName))) {
				System.IO.Directory.CreateDirectory (Path.Combine (RRConstants.DocumentsRootFolderPath, RRConstants.CategoryFolderName));
			}
			if (!System.IO.Directory.Exists (RRConstants.FileAttachmentCachePATH)) {
				System.IO.Directory.CreateDirectory (RRConstants.FileAttachmentCachePATH);
			}
			if (!System.IO.Directory.Exists (RRConstants.ServiceFileRootFolderPath)) {
				System.IO.Directory.CreateDirectory (RRConstants.ServiceFileRootFolderPath);
			}
					
			// The cache is built only while Storage.Cache is null. A recreated activity therefore
			// keeps the existing cache, and changed paths or size limits in the config do not
			// reach it.
			if (Briteria.DataBuffer.Storage.Cache == null) {
				Briteria.DataBuffer.Storage.Cache = new Briteria.DataBuffer.Cache.AttachmentCache ();
				Briteria.DataBuffer.Storage.Cache.InitAttachmentCache (
					RRConstants.FileAttachmentCachePATH,
					"ThumbnailCache",
					RRConstants.MaxCacheSizeForAttachment);
			}
			
			// Each GetFiles call uses an exact file name as its pattern and returns zero or more
			// matches. Upper- and lower-case extensions are listed separately, and all matches are
			// added together. The counts are checked further down.
			List<string> pathBrandIcon = new List<string> ();
			pathBrandIcon.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandIcon.png").ToList<string> ());
			pathBrandIcon.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandIcon.PNG").ToList<string> ());
			
			pathBrandIcon.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandIcon.JPG").ToList<string> ());
			pathBrandIcon.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandIcon.jpg").ToList<string> ());
			
			pathBrandIcon.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandIcon.bmp").ToList<string> ());
			pathBrandIcon.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandIcon.BMP").ToList<string> ());
			
			pathBrandIcon.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandIcon.gif").ToList<string> ());
			pathBrandIcon.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandIcon.GIF").ToList<string> ());
			
			List<string> pathBrandLogin = new List<string> ();
			pathBrandLogin.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandLogin.png").ToList<string> ());
			pathBrandLogin.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandLogin.PNG").ToList<string> ());
			
			pathBrandLogin.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandLogin.jpg").ToList<string> ());
			pathBrandLogin.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandLogin.JPG").ToList<string> ());
			
			pathBrandLogin.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandLogin.bmp").ToList<string> ());
			pathBrandLogin.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandLogin.BMP").ToList<string> ());
			
			pathBrandLogin.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandLogin.gif").ToList<string> ());
			pathBrandLogin.AddRange (Directory.GetFiles (RRConstants.ConfigFolderPath, "BrandLogin.GIF").ToList<string> ());
					
			Logger.logger.log ("Start Opera",LogType.INFO);
			
			// Each extra defaults to false when the launching intent lacks it. Each flag that is
			// true adds one entry to NotificationStorage.
			bool AlarmNotificationPresent = this.Intent.GetBooleanExtra ("AlarmNotificationPresent", false);
			bool ActivityNotificationPresent = this.Intent.GetBooleanExtra ("ActivityNotificationPresent", false);
			bool MessageNotificationPresent = this.Intent.GetBooleanExtra ("MessageNotificationPresent", false);
			if (ActivityNotificationPresent) {
				Briteria.DataBuffer.NotificationStorage.AddActivityNotification ();
				Logger.logger.log ("Notification Activity",LogType.DEBUG);
			}
			if (AlarmNotificationPresent) {
				Briteria.DataBuffer.NotificationStorage.AddAlarmNotification ();
				Logger.logger.log ("Notification alarm",LogType.DEBUG);
			}
			if (MessageNotificationPresent) {
				Briteria.DataBuffer.NotificationStorage.AddMessageNotification ();
				Logger.logger.log ("Notification Message",LogType.DEBUG);
			}
						
			// Checks up to 1000 running services. Only the last dot-separated part of the class
			// name is compared, so "a.b.NotificationServiceSRV" matches whatever its package is.
			IList<ActivityManager.RunningServiceInfo> services = ((ActivityManager)GetSystemService(Context.ActivityService)).GetRunningServices(1000);
			NotifServiceRunning = false;
			foreach (var item in services)
            {
				if (item.Service.ClassName.Split('.').Last().Equals("NotificationServiceSRV"))
				{
					NotifServiceRunning = true;
				}
			}			
		
			if (NotifServiceRunning){
				this.FindViewById<TextView>(Resource.Id.pnStopService).SetText("ON",TextView.BufferType.Normal);
			}
			else{
				this.FindViewById<TextView>(Resource.Id.pnStopService).SetText("OFF",TextView.BufferType.Normal);
			}
			
			// With two or more icons only a toast is shown, and BrandIcon keeps its previous
			// value.
			if (pathBrandIcon.Count > 1) {
				//Devo indicare solo 1 icon
				Toast.MakeText(this,"Too many brand incons in config directory", ToastLength.Long).Show();
			}
			
			if (pathBrandIcon.Count == 1)
			{
				Briteria.Utils.RRConstants.BrandIcon = pathBrandIcon[0];
			}
			
			if (pathBrandLogin.Count > 1) {
				//Devo indicare solo 1 icon
				Toast.MakeText(this,"Too many brand login in config directory", ToastLength.Long).Show();
			}
			
			// Exactly one file is shown from its path. None falls back to the built-in drawable.
			// Two or more leave the layout's own image and show the toast above.
			if (pathBrandLogin.Count == 1)
			{
				Briteria.Utils.RRConstants.BrandLogin = pathBrandLogin[0];
				var imgr = this.FindViewById<ImageView>(Resource.Id.idImgBrandLogin);
				imgr.SetImageURI(Android.Net.Uri.Parse(Briteria.Utils.RRConstants.BrandLogin));
			}			
			if(pathBrandLogin.Count == 0)
			{
				var imgr = this.FindViewById<ImageView>(Resource.Id.idImgBrandLogin);
				imgr.SetImageResource(Resource.Drawable.BrandLogin);
			}			
			
			// Each tap reads the fields again and reruns the whole connection check and login
			// sequence.
			this.FindViewById<Button>(Resource.Id.idBtnLoggingIn).Click += 
				async delegate (object o, System.EventArgs e) {
					
				Briteria.Utils.RRConfig.UserName = this.FindViewById<TextView>(Resource.Id.pnLoginId).Text;
				Briteria.Utils.RRConfig.UserPW = this.FindViewById<TextView>(Resource.Id.pnPWId).Text;
				
				// This device id is sent with the login and later with the notification device
				// registration.
				Briteria.Utils.RRConfig.UserDevice = ((TelephonyManager)GetSystemService(TelephonyService)).DeviceId;
				
				// Password "config" with an empty user name opens the Config page. The handler
				// still continues after that, and because the user name is empty the check below
				// fails, so the "Error. 001" toast is also shown.
				if((Briteria.Utils.RRConfig.UserPW == "config") && (String.IsNullOrEmpty(Briteria.Utils.RRConfig.UserName)))
                {
					Intent newActivity = new Intent(this, typeof(Briteria.UserInterface.Resources.pages.Config));
					newActivity.PutExtra("MyData", "IsFromMainPage");
					StartActivityForResult(newActivity, 0);
				}

				// The connection check runs behind the UI lock. A StringRes of "Remote" or "Local"
				// picks the URL and sets IsLocalConnected. Any other result keeps the URL chosen
				// on an earlier tap, or none.
				ResBase result = await UILockManager.LockGUI<ResBase> (ManageConnection.CheckLocalRemoteConnection());
	
				StringRes aux = result as StringRes;

				if (aux != null) {
					string cmp = aux.res;
					if (!String.IsNullOrEmpty (cmp)) {
						if (cmp.Equals ("Remote")) {
							Briteria.Utils.RRConfig.UsedWebServiceUrl = Briteria.Utils.RRConfig.RemoteWebServiceUrl;
							Briteria.Utils.RRConfig.IsLocalConnected = false;
						}
						if (cmp.Equals ("Local")) {
							Briteria.Utils.RRConfig.UsedWebServiceUrl = Briteria.Utils.RRConfig.LocalWebServiceUrl;
							Briteria.Utils.RRConfig.IsLocalConnected = true;
						}
					}
				}
				
				// Clearing the token means the login below runs without a session token, through
				// the call that passes null.
				Briteria.Utils.RRConfig.SessionToken = null;
				if (
					(!String.IsNullOrEmpty(Briteria.Utils.RRConfig.UserName)) &&
					(!String.IsNullOrEmpty(Briteria.Utils.RRConfig.UserPW)) &&
					(!String.IsNullOrEmpty(Briteria.Utils.RRConfig.UsedWebServiceUrl))
				)
                {
					// The boolean passed with the login call tells it whether the local web
					// service was the one chosen.
					ResLogin res;

					if (Briteria.Utils.RRConfig.SessionToken != null)
					{
						res = await UILockManager._Execute<ResLogin>(RepoManager.UserRepository.Login(Briteria.Utils.RRConfig.UserName,
							Briteria.Utils.RRConfig.UserPW,
							Briteria.Utils.RRConfig.UserDevice,
							Briteria.Utils.RRConfig.SessionToken,
							Briteria.Utils.RRConfig.IsLocalConnected));
					}
					else
					{
						res = await UILockManager._Execute<ResLogin>(RepoManager.UserRepository.Login(Briteria.Utils.RRConfig.UserName,
							Briteria.Utils.RRConfig.UserPW,
							Briteria.Utils.RRConfig.UserDevice, null, Briteria.Utils.RRConfig.IsLocalConnected));						
					}

					
					// When the login returns null, nothing more happens in this handler.
					if (res != null) {
						// When the server reports no GCM registration id, GCMManager sends a
						// registration using the application id from the response. Otherwise
						// GCMRegistrationDone is simply set to true.
						if (!res.GCMRegistrationIdPresent) {
							Briteria.Utils.RRConfig.GCMRegistrationDone = false;
							
							// Invio GCM AppId
							GCMManager myGCM = new GCMManager (); 
							myGCM.SendGCMRegistration(res.GCMApplicationID, this);
							
						} else {
							Briteria.Utils.RRConfig.GCMRegistrationDone = true;
						} 
						// UserID is taken from the returned token. The user info request below
						// uses it.
						Briteria.Utils.RRConfig.SessionToken = res.Token;
						Briteria.DataBuffer.Storage.UserID = res.Token.User.UserId;
						
						//Dal WS trovo il nge per la user label per il log file 
                        List<User> ll = await UILockManager.Execute<List<User>>(RepoManager.UserRepository.GetUserList());
						

						// Ho la sessione, memorizzo la mia foto per user info nel main menu
						User me = await UILockManager.Execute<User>(RepoManager.UserRepository.GetUserInfo(Briteria.DataBuffer.Storage.UserID));
						// Only a user with a photo gets a thumbnail. Otherwise UserImage is reset
						// to null, so a previous user's picture is not kept.
						if (me != null && me.Photo != null) {

							byte[] att = await UILockManager.Execute<byte[]>(RepoManager.FileAttachmentRepository.GetThumbnail(me.Photo.AttachmentId));
							Briteria.Utils.RRConstants.UserImage = att;
						} else {
							Briteria.Utils.RRConstants.UserImage = null;
						}
						Briteria.UserInterface.Resources.Utils.AndroidEnvironmentDataManager.WriteServiceEnvironmentParam ();

						WifiManager wifiManager = (WifiManager)GetSystemService (Context.WifiService);

						Briteria.Utils.RRConfig.DeviceIpAddress 
							= Formatter.FormatIpAddress(wifiManager.ConnectionInfo.IpAddress);
						
						//Dirige con WS l'invio notifiche al device
						await UILockManager._Execute<BoolRes> (RepoManager.NotificationsRepository.RegisterDevice (
							Briteria.Utils.RRConfig.DeviceIpAddress, 
							Briteria.Utils.RRConstants.NotificationPort,
							Briteria.Utils.RRConfig.UserDevice));


						//Se non presente activo il servizio offline per la notifica  
						if (!NotifServiceRunning) {

							// Started with no extras, which is how the service is switched on. The
							// stop request below uses the ActionType extra instead.
							Intent newActivity1 = new Intent (this, typeof(NotificationServiceSRV));
							// NON passo niente perche' chiamo il servizio dalla key d'attivazione
							this.StartService (newActivity1);
						}

						// The main menu also uses request code 0, so its result arrives in the
						// same OnActivityResult as the Config page's result.
						Intent newActivity = new Intent (this, typeof(MainMenu));
						StartActivityForResult (newActivity, 0);
						
						OverridePendingTransition(Resource.Animation.NextIn, Resource.Animation.NextOut);
						

					}
					
				} else {
					// Shown when the user name, the password or the chosen web service URL is
					// empty.
					Toast.MakeText (this, "Error. 001. Missing network connection. Check configuration file and network settings", ToastLength.Long).Show ();
				}
				
			};			
		}
		
		/// <summary>
		/// Only Ok results are handled. Config and MainMenu share request code 0, so this code
		/// cannot tell which one returned.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);							

			if (resultCode == Result.Ok)
			{
				//Controllo dello stato del servizio NotificationServiceSRV
				IList<ActivityManager.RunningServiceInfo> services = ((ActivityManager)GetSystemService(Context.ActivityService)).GetRunningServices(1000);
				NotifServiceRunning = false;
				foreach (var item in services)
				{
					if (item.Service.ClassName.Split('.').Last().Equals("NotificationServiceSRV"))
					{
						NotifServiceRunning = true;
					}
				}

				if (NotifServiceRunning)
				{
					this.FindViewById<TextView>(Resource.Id.pnStopService).SetText("ON", TextView.BufferType.Normal);
					//Chiedo all'utente se vuole stoppare il servizio notifica
					Button YesButton = new Button(this.ApplicationContext);
					YesButton.Text = "YES";
					YesButton.Click += async delegate (object s, EventArgs arg)
					{
						// YES unregisters the device and sends StopService to the service through
						// its ActionType extra. It then logs out, clears the stored credentials
						// and empties the password field.
						BoolRes res = await UILockManager._Execute<BoolRes>(RepoManager.NotificationsRepository.UnregisterDevice(string.Empty, Briteria.Utils.RRConfig.UserDevice));
						
						Intent newActivity1 = new Intent(this, typeof(NotificationServiceSRV));
						//do per ricevere in input il tipo di comando da rivolgere a NotificationServiceSRV
						newActivity1.PutExtra("ActionType", "StopService");
						this.StartService(newActivity1);
						NotifServiceRunning= false;
						this.FindViewById<TextView>(Resource.Id.pnStopService).SetText("OFF", TextView.BufferType.Normal);

						// The logout is called without await, so the session fields below are
						// cleared straight away.
						RepoManager.UserRepository.LogoutTask(Briteria.Utils.RRConfig.SessionToken, Briteria.Utils.RRConfig.UserDevice);
						
						Briteria.Utils.RRConfig.SessionToken = null;
						Briteria.Utils.RRConfig.UserName = null;
						Briteria.Utils.RRConfig.UserPW = null;
						this.FindViewById<TextView>(Resource.Id.pnPWId).Text = String.Empty;
						
					};
					Button NoButton = new Button(this.ApplicationContext);
					NoButton.Text = "NO";
					NoButton.Click += async delegate (object s, EventArgs arg)
					{
						// NO only ends the session and empties the password field. The service
						// keeps running and UserName is kept.
						RepoManager.UserRepository.LogoutTask(Briteria.Utils.RRConfig.SessionToken, Briteria.Utils.RRConfig.UserDevice);
						
						Briteria.Utils.RRConfig.SessionToken = null;
						this.FindViewById<TextView>(Resource.Id.pnPWId).Text = String.Empty;
					};
					
					new UAlertDialog (this, Resource.Drawable.Icon, "Notification engine", "Do you want STOP notification?", YesButton, NoButton, false);
				}
				else{
					this.FindViewById<TextView>(Resource.Id.pnStopService).SetText("OFF",TextView.BufferType.Normal);
				}			
			
				// "TopToBottom" uses the NextIn and NextOut animations and "LeftToRight" uses
				// BackIn and BackOut. Any other value leaves the default transition.
				if (data != null)
				{
					if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
					{
						OverridePendingTransition(Resource.Animation.NextIn, Resource.Animation.NextOut);
					}
					else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
					{
						OverridePendingTransition(Resource.Animation.BackIn, Resource.Animation.BackOut);
					}
				}
			}
		}

		/// <summary>
		/// Reacts to UILockManager property changes. While IsBusy is true a "Retrieving" dialog is
		/// shown, and any other state hides it.
		/// </summary>
		public override void Activity_OnBusy (object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			UILockManager aux = null;
			
			UILockManager uIM = sender as UILockManager;
			
			// aux gives the lambda a UILockManager through which to name IsBusy, so only changes
			// to that property pass this test.
			if (args.PropertyName == Common.GetPropertyName (() => aux.IsBusy)) {
				if (uIM != null && uIM.IsBusy) {
					PresentationManager.ShowMessageDialog (this, "Busy", "Retrieving ....", false, null);
				} else {
					PresentationManager.HideMessageDialog ();
				}
				if (uIM != null) {
					// Every IsBusy change that carries a non-empty ErrorMessage shows that message
					// in a long toast.
					string ErrMess = uIM.ErrorMessage;
					if (!String.IsNullOrEmpty (ErrMess)) {
												
						Toast.MakeText(this, ErrMess, ToastLength.Long).Show();
					}
				}
			}
		}
	}
}
