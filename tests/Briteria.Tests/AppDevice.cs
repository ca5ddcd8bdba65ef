using Android;
using Briteria.Common;
using DeviceServer = Briteria.DeviceService.DeviceServer;
using Briteria.Storage.Repositories;
using Briteria.UserInterface;
using Briteria.UserInterface.Pages;
using Briteria.UserInterface.Sync;
using Briteria.UserInterface.Utils;
using Briteria.WebServiceBKGround;
using System;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using XLabs.Ioc;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>The app (010) on the device stand-in, in a device folder of its own, with the park server stand-in
    /// on a free loopback port. Screen tests start it, or sign in behind the licence check and open MainMenu.</summary>
    public sealed class AppDevice : IDisposable
    {
        /// <summary>
        /// Resolved once per test run, from the first folder up from the test binaries that holds
        /// it; if none is found, the type's static initialisation fails and every use of AppDevice
        /// throws.
        /// </summary>
        static readonly string AppFolder = FindUp("Briteria.UserInterface");
        static readonly ResourceManager Texts = new ResourceManager("Briteria.UserInterface.AppResources", typeof(Main).Assembly);

        /// <summary>
        /// Port 0 lets the OS pick a free port, so each AppDevice gets a server of its own at a
        /// fresh Url.
        /// </summary>
        public DeviceServer Server { get; } = DeviceServer.Start(0);

        /// <param name="serverUrl">Whether the device's own Config.xml points the park at the server stand-in;
        /// otherwise the app reads the Config.xml it ships with.</param>
        public AppDevice(bool serverUrl = true)
        {
            // Device is static and shared by every test: an app left running by an earlier
            // instance is stopped before its folders are swapped.
            Device.Stop();
            // A new temp folder per instance, so databases, settings and config files from earlier
            // tests never carry over.
            Device.Root = Path.Combine(Directory.CreateTempSubdirectory("briteria-app-").FullName, "device");
            Device.ResourcesDir = Path.Combine(AppFolder, "Resources");
            Device.AssetsDir = Path.Combine(AppFolder, "Assets");
            Device.ResourceClass = typeof(Briteria.UserInterface.Resource);
            // Clears any resolver an earlier test set (CommonTests sets a TinyResolver).
            Resolver.SetResolver(null);
            if (serverUrl)
            {
                // the device's own park configuration (RRGlobal copies Download/Config5.xml on first start)
                var shipped = File.ReadAllText(Path.Combine(Device.AssetsDir, "Config.xml"));
                // Only the value of LocalWebServiceUrl0 is replaced and the rest of the shipped
                // file is kept; "${1}" keeps the group reference unambiguous whatever the URL
                // starts with.
                File.WriteAllText(Path.Combine(Device.Folder("external", "Download"), "Config5.xml"),
                    Regex.Replace(shipped, "(key=\"LocalWebServiceUrl0\" value=\")[^\"]*", "${1}" + Server.Url));
            }
        }

        /// <summary>
        /// The app's own resource strings for the current UI culture, so tests find buttons and
        /// messages by what the app shows; null for an unknown key.
        /// </summary>
        public static string Text(string key) => Texts.GetString(key);

        /// <summary>
        /// Null while no activity is shown.
        /// </summary>
        public string Screen => Device.CurrentActivity?.GetType().Name;

        public void Start() => Device.Start();

        /// <summary>Types the credentials on Login and presses its button; returns the toasts shown.</summary>
        public string SignInOnLogin(string user, string password)
        {
            Device.TypeText("username", user);
            Device.TypeText("password", password);
            Device.Click("loginBtn");
            Device.WaitIdle(60000);
            // Taking the toasts also empties them, so a later check sees only new ones.
            return string.Join("\n", Device.TakeToasts());
        }

        /// <summary>Signs in through ApiManager, then takes the steps Login takes after the licence check
        /// (user database, first sync, flags, migration, locks) and opens MainMenu on the device.</summary>
        public void SignInBehindLicenceCheck(string user = "mrossi", string password = "rossi2024")
        {
            // A second call on the same device reuses the running app.
            if (Device.CurrentActivity == null)
                Start();
            // GetResult rethrows the original exception, so a failed Assert inside SignInAsync
            // shows up as it is rather than wrapped.
            Device.Run(() => SignInAsync(user, password)).GetAwaiter().GetResult();
            Device.StartActivity("MainMenu");
            Device.WaitIdle(60000);
        }

        static async Task SignInAsync(string user, string password)
        {
            var app = App.Global;
            var park = app.ParkConfigurations[0];
            AppSettings.SetCurrentUser(0, user, password, -1, 0);
            AppSettings.SetCurrentPark(park.ParkIndex, app.GetParkConfiguration(park.ParkIndex), app.GetParkAttachmentsPath(park.ParkIndex),
                app.GetParkThumbnailsPath(park.ParkIndex), app.GetParkDocumentsPath(park.ParkIndex),
                app.GetParkRideDocumentsPath(park.ParkIndex), app.GetParkCategoryDocumentsPath(park.ParkIndex));
            Briteria.DataBuffer.Storage.ConnectionPresent = ConnectivityHelper.IsConnectionAvailable(Android.App.Application.Context);
            Assert.True(await ConnectivityHelper.CheckAndSetupServerConnectionAsync());
            // A device folder used before already holds the park, so it is reused rather than
            // added twice.
            var parkInfo = App.Storage.GetParkInfo(park.ParkName) ?? App.Storage.AddPark(park.ParkName, app.GetParkDbFileName(park.ParkIndex), app.ConfigDataPath);
            App.Storage.MarkParkAsInUse(parkInfo.Id);
            // Reached by reflection and invoked as a static method with a single null argument;
            // the cast throws if it returns something other than UniqueData.
            var unique = (UniqueData)Device.FindAppType("UniqueDeviceID").GetMethod("GetDbUniqueId").Invoke(null, new object[] { null });
            AppSettings.SetCurrentDevice(unique.DeviceId, "127.0.0.1");
            Assert.Equal(LoginResult.Success, await ApiManager.LoginAsync());
            Assert.True(AppSettings.OperaIsExpiredEnabled); // the server stand-in's licence: Login stops here

            var userId = AppSettings.CurrentUser.UserId;
            App.Storage.CreateUserDbIfNotExists(userId, parkInfo);
            App.Storage.UpgradeDatabaseIfNecessary(userId);
            App.Storage.UpgradeSystemDatabaseIfNecessary();
            var db = App.Storage.NewAsyncDbConnection(userId);
            var utilDbRepo = new UtilDbRepoAsync(db);
            await CryptoHelper.ClearFolderAsync();
            // The first sync runs only on a user database not yet initialised; the flag is set
            // only after the Assert has seen a sync with no error.
            if (!await utilDbRepo.IsDbInitialized())
            {
                // Clears the cancel state that Dispose sets through CancellAll.
                AppServices.Sync.ResetCancel();
                await AppServices.Sync.StartAwaitableDbSync(DbSyncOptions.IgnoreUncompleted, 10);
                Assert.False(AppServices.Sync.LastDbSyncInfo.Error, "first sync: " + AppServices.Sync.LastDbSyncInfo.ErrorCode);
                await utilDbRepo.SetDbInitialized();
            }
            var customstepDbRepo = new CustomStepDbRepoAsync(db);
            await customstepDbRepo.InsertOrUpdateCustomStepsEnabled(AppSettings.CustomStepsEnabled, AppSettings.SparePartsEnabled, AppSettings.DeviceStatusEnabled, AppSettings.LdapEnabled);
            await ApiManager.RegisterDeviceForNotificationAsync();
            DataMigrationHandler.Execute();
            // Locks are released last, after every step that writes to the database.
            await utilDbRepo.ReleaseLocks(LockRequest.All);
        }

        /// <summary>The park server goes away (the device then signs in offline).</summary>
        public void StopServer()
        {
            Server.Dispose();
        }

        public void Dispose()
        {
            // the app's process ends with the test: its background sync stops first
            if (TinyIoC.TinyIoCContainer.Current.TryResolve<SyncEngine>(out var sync) && (sync.IsDbSyncRunning || sync.IsFileTransferRunning))
                sync.CancellAll();
            // Sync is cancelled, then the app stopped, then the server disposed, so the app never
            // runs against a server already gone.
            Device.Stop();
            Server.Dispose();
        }

        static string FindUp(string folder)
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, folder)))
                    return Path.Combine(dir.FullName, folder);
            throw new DirectoryNotFoundException(folder);
        }
    }
}
