using Android;
using Android.Widget;
using Briteria.Common;
using rides.protocol;
using System;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>Sign-in (Login) and the main menu on the device stand-in against the park server stand-in.</summary>
    [Collection("Device")]
    public class LoginTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own device, released in Dispose; the "Device" collection keeps these
        /// classes from running in parallel, since they all drive the static Device.
        /// </summary>
        readonly AppDevice _device = new AppDevice();

        public void Dispose() => _device.Dispose();

        [Fact]
        public void SeededUser_SignsInOnline_AndStopsAtTheLicenceExpiredNotice()
        {
            _device.Start();

            // Online sign-in goes through, but the expiry notice keeps the app on Login.
            Assert.Equal(AppDevice.Text("Msg_Login_opera_expired"), _device.SignInOnLogin("mrossi", "rossi2024"));
            Assert.Equal("Login", _device.Screen);
            // an outside program (the host's "start") cannot open the main menu past the notice
            Assert.StartsWith("error: InvalidOperationException: MainMenu is not exported", Device.Command("start MainMenu"));
            Assert.Equal("Login", _device.Screen);
        }

        [Fact]
        public void WrongPassword_IsRefusedByTheServer_WithTheInvalidCredentialsToast()
        {
            _device.Start();

            Assert.Equal(AppDevice.Text("Msg_Login_invalid_credential"), _device.SignInOnLogin("mrossi", "wrong"));
            Assert.Equal("Login", _device.Screen);
        }

        [Fact]
        public void EmptyUserWithPasswordConfig_OpensTheConfiguration_WhoseSavedServerTheNextStartUses()
        {
            var config5 = System.IO.Path.Combine(Device.Folder("external", "Download"), "Config5.xml");
            // Points the saved server at an address other than the server's, so the later sign-in
            // can only work through the server typed into the configuration.
            System.IO.File.WriteAllText(config5, System.IO.File.ReadAllText(config5).Replace(_device.Server.Url, "http://127.0.0.1:1/DeviceService.asmx"));
            _device.Start();

            // An empty user with the password "config" opens the configuration instead of signing
            // in.
            _device.SignInOnLogin("", "config");
            Assert.Equal("Config", _device.Screen);
            var server = _device.Server.Url.Replace("http://", "").Replace("/DeviceService.asmx", "");
            Device.TypeText("editSainoEditText", server);
            Device.TypeText("editSainoEditTextEstero", server);
            // The on radio is what the restart reads back as Compress on park configuration 0.
            Device.Click("radioOn");
            Device.Click("buttonSizeAndSave");
            Assert.Equal(new[] { "Data Saved Successfully !!" }, Device.TakeToasts());
            Assert.Equal(AppDevice.Text("Msg_Login_opera_expired"), _device.SignInOnLogin("mrossi", "rossi2024"));

            // The restart shows the saved configuration is used, not just what is held in memory.
            _device.Start();
            Assert.True(App.Global.GetParkConfiguration(0).Compress);
            Assert.Equal(AppDevice.Text("Msg_Login_opera_expired"), _device.SignInOnLogin("mrossi", "rossi2024"));
        }

        [Fact]
        public void WithoutServer_SignsInOffline_AgainstTheUserDatabase()
        {
            // A first online sign-in stores the user on the device; without it the offline sign-in
            // fails, as the next test shows.
            _device.SignInBehindLicenceCheck();
            _device.StopServer();
            _device.Start();

            Assert.Equal(AppDevice.Text("Msg_Login_invalid_credential"), _device.SignInOnLogin("mrossi", "wrong"));
            Assert.Equal("", _device.SignInOnLogin("mrossi", "rossi2024"));
            Assert.Equal("MainMenu", _device.Screen);
            // Offline there is no server session, so the token stays empty.
            Assert.Equal(Guid.Empty, AppSettings.SessionToken);
        }

        [Fact]
        public void UserUnknownOnTheDevice_CannotSignInOffline()
        {
            _device.StopServer();
            _device.Start();

            // No earlier online sign-in stored this user, so offline there is nothing to check
            // against.
            Assert.Equal(AppDevice.Text("Msg_Login_firt_init_server_unavailable"), _device.SignInOnLogin("mrossi", "rossi2024"));
        }

        [Fact]
        public void MainMenu_Counters_AreComputedFromTheServersData()
        {
            // mrossi: 2 unread mail messages + 1 topic discussion with unread ones; Thunder Loop's PLC in alarm
            // (River Rapids' alarm does not count: the ride is in test phase)
            _device.SignInBehindLicenceCheck();
            // 3 = 2 unread mails + 1 discussion with unread messages; the PLC icon is set later,
            // so it is polled.
            Assert.Equal("3", Device.Find<TextView>("textMenuBadge").Text);
            Assert.True(WaitFor("#imgPlcAlarm image=alarm\n"), Device.Describe());

            // The server reads its data on other threads; changes made here take the Park lock.
            lock (_device.Server.Park)
            {
                // Message 3 read by user 2, the signed-in user, drops the badge to 2; a newer
                // reading for alarm 1 turns the icon to no_alarm.
                _device.Server.Park.Data.MessagesRead.Add(new DeviceService.MessageRead { MessageId = 3, UserId = 2 });
                _device.Server.Park.Data.PlcAlarmReadings.Add(new PlcAlarmRaw { PlcAlarmRawId = "5", ReadingDate = DateTime.UtcNow, PlcAlarmId = 1 });
            }
            // Leaving the menu and coming back makes it recompute the counters.
            Device.Click("navActivity");
            Device.Back();

            Assert.Equal("MainMenu", _device.Screen);
            Assert.Equal("2", Device.Find<TextView>("textMenuBadge").Text);
            Assert.True(WaitFor("#imgPlcAlarm image=no_alarm\n"), Device.Describe());
        }

        [Fact]
        public void MainMenu_EachTile_OpensItsScreen_AndBackReturnsToTheMenu()
        {
            _device.SignInBehindLicenceCheck();

            foreach (var (tile, screen) in new[] { ("navActivity", "MenuActivity"), ("navStatus", "MenuStatus"), ("navSpareParts", "NavigationInSpareParts"),
                ("navDocuments", "NavigationInFolder"), ("navMessages", "MessagesInOut"), ("videotutorial_button", "Browser") })
            {
                Device.Click(tile);
                Assert.Equal(screen, _device.Screen);
                Device.Back();
                Assert.Equal("MainMenu", _device.Screen);
            }
            Device.ScanText = "[Park]-10-1"; // Thunder Loop's QR code pins the ride on the menu
            Device.Click("nfcqrcode_layout");
            Assert.Equal("Thunder Loop", Device.Find<TextView>("description").Text);
            Assert.Empty(Device.TakeToasts());

            Device.Click("nfcqrcode_layout"); // unpins
            Device.Command("nfc on"); // with an NFC reader, a long press on the QR tile opens the tag settings
            Device.LongClick("nfcqrcode_layout");
            Assert.Equal("EntityFilterCodePage", _device.Screen);
            foreach (var view in new[] { "EnityFilterCodeNFCChecked", "ImageViewSearchAsset", "item_category_checkBox#5", "Save", "ImageViewSearchNFC" })
                Device.Click(view); // River Rapids, its NFC tag read and linked
            // The tag is read while the settings wait for one, then linked to the chosen asset.
            Device.Command("nfctag 0F12AB34");
            Device.Click("ImageViewLinkUnlinkNFC");
            Device.Back();
            // Tapping the tile again arms it, so the next tag read pins the ride linked to that
            // tag.
            Device.Click("nfcqrcode_layout");
            Device.Command("nfctag 0F12AB34");
            Assert.Equal("River Rapids", Device.Find<TextView>("description").Text);
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void TagSettings_ATagReadAfterClean_LeavesTheAssetsLink()
        {
            _device.SignInBehindLicenceCheck();
            Device.Command("nfc on");
            Device.LongClick("nfcqrcode_layout");
            foreach (var view in new[] { "EnityFilterCodeNFCChecked", "ImageViewSearchAsset", "item_category_checkBox#5", "Save", "ImageViewSearchNFC" })
                Device.Click(view); // River Rapids, its NFC tag read and linked
            Device.Command("nfctag 0F12AB34");
            Device.Click("ImageViewLinkUnlinkNFC");
            // Clean empties the form; a tag read with no asset chosen must not undo the earlier
            // link.
            Device.Click("CleanAllData");
            Device.Command("nfctag 0F12AB35"); // another tag, with no asset chosen
            Device.Back();

            Device.Click("nfcqrcode_layout");
            Device.Command("nfctag 0F12AB34");
            Assert.Equal("River Rapids", Device.Find<TextView>("description").Text);
        }

        [Fact]
        public void MainMenu_VideoTutorial_OpensTheBrowserWithItsTitle_OnTheTutorialsUrl()
        {
            _device.SignInBehindLicenceCheck();
            Device.Click("videotutorial_button");

            Assert.Equal("Browser", _device.Screen);
            Assert.Equal("https://videos.example/it/video-mobile", Device.Find<Android.Webkit.WebView>("BrowserWebView").Url);
            Assert.NotNull(Device.Find(AppDevice.Text("MainMenu_Category_path_browser")));
            Device.Back();
            Assert.Equal("MainMenu", _device.Screen);
        }

        [Fact]
        public void MainMenu_PushOfANewActivity_IsStored_LightsTheActivityIcon_AndItsNotificationOpensLogin()
        {
            // The notification store outlives a test, so it is cleared before and after.
            Briteria.DataBuffer.NotificationStorage.clearActivityNotification();
            _device.SignInBehindLicenceCheck();
            Assert.Contains("#imgNewActivity image=NOTODO_icon\n", Device.Describe());

            Device.Push("ActivityIds=1 message=New activity");

            Assert.True(Briteria.DataBuffer.NotificationStorage.AnyActivityNotification());
            Assert.Contains("#imgNewActivity image=TODO_icon\n", Device.Describe());
            // The notification leads to Login, not straight to the activity.
            Device.TapNotification();
            Assert.Equal("Login", _device.Screen);
            Briteria.DataBuffer.NotificationStorage.clearActivityNotification();
        }

        /// <summary>
        /// Polls every 50 ms for up to 300 tries, about 15 s; the final check returns the result
        /// even if the text appears during the last sleep.
        /// </summary>
        static bool WaitFor(string screenText)
        {
            for (int i = 0; i < 300 && !Device.Describe().Contains(screenText); i++)
                System.Threading.Thread.Sleep(50);
            return Device.Describe().Contains(screenText);
        }

        [Fact]
        public void MainMenu_SignOut_ClosesTheServerSession_AndReturnsToLogin()
        {
            _device.SignInBehindLicenceCheck();
            var token = AppSettings.SessionToken;
            Assert.Equal("MainMenu", _device.Screen);

            Device.Click("btnMainVisitCard");
            Device.PressDialogButton("Log off");
            // Sign-out waits on the server, allowed up to 30 s.
            Device.WaitIdle(30000);

            Assert.Equal("Login", _device.Screen);
            // The token from before sign-out must no longer be alive on the server.
            Assert.False(((ResIsAlive)_device.Server.Park.Execute(new CmdIsAlive { TokenGuid = token })).Alive);
        }
    }
}
