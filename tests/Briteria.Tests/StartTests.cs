using Android;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>The app's start from its launcher (Main) on the device stand-in.</summary>
    [Collection("Device")]
    public class StartTests
    {
        [Fact]
        public void ShippedConfig_ShowsTheLandingScreen_WhoseButtonsOpenLoginAndTheBrowser()
        {
            // The shipped configuration has no server URL, so the app stays on the landing screen.
            using (var device = new AppDevice(serverUrl: false))
            {
                device.Start();

                Assert.Equal("Main", device.Screen);
                Device.Click("BtnFreeTrial");
                // The trial button leaves the app: it shows up only as an outside intent carrying
                // the page address.
                Assert.Contains(Device.OutsideIntents, i => i.Contains("http://www.vendor-site.example/en/free-trial-eng"));
                Device.Click("BtnLoginOffline");
                Assert.Equal("Login", device.Screen);
                Assert.Empty(Device.Crashes);
            }
        }

        [Fact]
        public void ServerUrlInTheDeviceConfig_GoesToLogin_ThroughThePermissionRequestAndWithPermissionsGranted_NoParkOnToTheConfiguration()
        {
            using (var device = new AppDevice())
            {
                device.Start(); // a new device: Main asks the permissions, OnRequestPermissionsResult goes on
                Assert.Equal(Android.Content.PM.Permission.Granted, Device.CheckPermission(Android.Manifest.Permission.Camera));
                Assert.Equal(new[] { "Login" }, Device.Activities.Select(a => a.GetType().Name));

                device.Start(); // permissions already granted: OnCreate goes on by itself
                Assert.Equal(new[] { "Login" }, Device.Activities.Select(a => a.GetType().Name));
                Assert.Empty(Device.Crashes);
            }
            // A second device, set up anew, to change its configuration before starting.
            using (var device = new AppDevice())
            {
                var config5 = Path.Combine(Device.Folder("external", "Download"), "Config5.xml");
                // Blanking the first park's name in the device configuration leaves it with no
                // park.
                File.WriteAllText(config5, File.ReadAllText(config5).Replace("key=\"ParkName0\" value=\"Park\"", "key=\"ParkName0\" value=\"\""));
                device.Start(); // no park in the configuration: Login opens the configuration page
                Assert.Equal(new[] { "Login", "Config" }, Device.Activities.Select(a => a.GetType().Name));
                Assert.Empty(Device.Crashes);
            }
        }
    }
}
