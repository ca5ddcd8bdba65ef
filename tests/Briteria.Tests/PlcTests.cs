using Android;
using Android.Views;
using Android.Widget;
using System;
using System.Diagnostics;
using System.Reflection;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>The status menu and its PLC pages on the device stand-in against the park server stand-in
    /// (seed: Thunder Loop = PLC 1 with an active alarm, River Rapids = PLC 3 in test phase, Mini Dragon without PLC).</summary>
    [Collection("Device")]
    public class PlcTests : IDisposable
    {
        readonly AppDevice _device = new AppDevice();

        public void Dispose()
        {
            // the PLC pages poll the server until they are left
            while (_device.Screen is "PlcStatusDetails" or "PlcStatus" or "PlcAlarm" or "PlcTest" or "PlcWakeUp")
                Device.Back();
            _device.Dispose();
        }

        static View Row(string list, int position) => Device.Run(() => Device.Find<ListView>(list).GetChildAt(position));

        static string Text(View row, string id) => Device.Run(() => row.FindViewById<TextView>(Device.IdOf(id)).Text);

        /// <summary>What the screen shows of a list's row (its views as text, images by name).</summary>
        static string Shown(string list, int position)
        {
            var screen = Device.Describe();
            int from = screen.IndexOf("[" + position + "] ", screen.IndexOf("#" + list)), to = screen.IndexOf("[" + (position + 1) + "] ", from);
            return to < 0 ? screen.Substring(from) : screen.Substring(from, to - from);
        }

        static void Tap(View row, string id)
        {
            Device.Run(() => row.FindViewById<View>(Device.IdOf(id)).PerformClick());
            Device.WaitIdle();
        }

        static void WaitFor(Func<bool> condition)
        {
            for (var watch = Stopwatch.StartNew(); !condition() && watch.ElapsedMilliseconds < 15000;)
                System.Threading.Thread.Sleep(100);
            Assert.True(condition(), Device.Describe());
        }

        void OpenFromStatusMenu(string button, string screen)
        {
            _device.SignInBehindLicenceCheck();
            Device.Click("navStatus");
            Device.Click(button);
            Assert.Equal(screen, _device.Screen);
        }

        [Fact]
        public void PlcStatus_ListsTheRidesWithPlc_AndTheirDetailsTabsShowParametersAndAlarms()
        {
            OpenFromStatusMenu("MenuStatus_plc_status_button", "PlcStatus");
            Assert.Equal(new[] { "Thunder Loop", "River Rapids" }, new[] { Text(Row("plcFoundList", 0), "rideName"), Text(Row("plcFoundList", 1), "rideName") });
            Assert.Contains("#blink image=status_error", Shown("plcFoundList", 0));           // active alarm
            Assert.Contains("#blink image=ic_green_stop_icon", Shown("plcFoundList", 1));     // in test phase

            Tap(Row("plcFoundList", 1), "grid_background"); // River Rapids: ride 3, PLC 3
            Assert.Equal("PlcStatusDetails", _device.Screen);
            WaitFor(() => Row("PlcStatusDetails_Details", 0) is View r && Text(r, "Machine_Description") == "Main pump flow");
            Assert.Equal("120.00", Text(Row("PlcStatusDetails_Details", 0), "Machine_CurrentValue"));

            Device.Click("UGen_TabButton_Button2");
            WaitFor(() => Row("PlcStatusDetails_Details", 0) is View r && Text(r, "RideError_Code") == "Main pump pressure low");
            Device.Click("UGen_TabButton_Button1");
            WaitFor(() => Row("PlcStatusDetails_Details", 0) is View r && Text(r, "Machine_Description") == "Main pump flow");
            Device.Back();
            Assert.Equal("PlcStatus", _device.Screen);
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void PlcStatus_FollowsTheServer_TestPhaseEnded_AndPlcDisabled()
        {
            OpenFromStatusMenu("MenuStatus_plc_status_button", "PlcStatus");
            var park = _device.Server.Park;

            lock (park)
                park.Data.RidesInTestPhase.Clear(); // River Rapids back in run: its pump alarm shows
            WaitFor(() => Shown("plcFoundList", 1).Contains("image=status_error"));
            lock (park)
                park.Data.RidePlcs[1].Plc.Enabled = false; // its PLC no longer polled: suspended
            WaitFor(() => Shown("plcFoundList", 1).Contains("image=ic_red_stop_icon"));
        }

        [Fact]
        public void PlcWakeUp_ConnectsASuspendedRidesPlc_AndDisconnectsARideInTest_OnTheServer()
        {
            var plc = _device.Server.Park.Data.RidePlcs[0].Plc; // Thunder Loop's
            lock (_device.Server.Park)
                plc.Enabled = false;
            OpenFromStatusMenu("MenuStatus_wakeup_button", "PlcWakeUp");
            Assert.Equal("Thunder Loop", Text(Row("GenericActivityWithListView_List__XMLTAG", 0), "SubSection_MachineWakeup_Description__XMLTAG"));

            Tap(Row("GenericActivityWithListView_List__XMLTAG", 0), "Plc_WakeUp_ButtonConnection__XMLTAG");
            Device.PressDialogButton(AppDevice.Text("ButtonGeneric_yes"));
            WaitFor(() => { lock (_device.Server.Park) return plc.Enabled == true; });
            WaitFor(() => Shown("GenericActivityWithListView_List__XMLTAG", 0).Contains("image=Power_48x48x32")); // polled: its alarm
            Assert.Contains("image=Connection_Status_TestOn_32x32x16", Shown("GenericActivityWithListView_List__XMLTAG", 1)); // River Rapids

            Tap(Row("GenericActivityWithListView_List__XMLTAG", 1), "Plc_WakeUp_ButtonConnection__XMLTAG");
            Device.PressDialogButton(AppDevice.Text("ButtonGeneric_yes"));
            var data = _device.Server.Park.Data;
            WaitFor(() => { lock (_device.Server.Park) return data.RidePlcs[1].Plc.Enabled == false; });
            Assert.Equal(new[] { 3 }, data.RidesInTestPhase); // ride 3 kept in test, no other
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void PlcWakeUp_ShowsThePolledStatus_OfAPlcWhoseIdIsNotItsRidesId()
        {
            var plc = _device.Server.Park.Data.RidePlcs[0].Plc; // Thunder Loop's (ride 1)
            lock (_device.Server.Park)
                (plc.PlcId, plc.Enabled) = (7, false);
            OpenFromStatusMenu("MenuStatus_wakeup_button", "PlcWakeUp");

            Tap(Row("GenericActivityWithListView_List__XMLTAG", 0), "Plc_WakeUp_ButtonConnection__XMLTAG");
            Device.PressDialogButton(AppDevice.Text("ButtonGeneric_yes"));
            WaitFor(() => Shown("GenericActivityWithListView_List__XMLTAG", 0).Contains("image=Power_48x48x32")); // polled: its alarm
        }

        [Fact]
        public void StatusTile_IsOffWhenTheParkHasNoDeviceStatus()
        {
            _device.Server.Park.Data.Server.DeviceStatus = false;
            _device.SignInBehindLicenceCheck();

            Assert.Contains("#navStatus disabled", Device.Describe());
        }

        [Fact]
        public void PlcAlarm_TabsSwitchRidesWithAndWithoutPlc_AndAnAlarmOpensANewTicketForItsRide()
        {
            OpenFromStatusMenu("MenuStatus_notify_button", "PlcAlarm");
            Assert.Equal("Thunder Loop", Text(Row("list_plc_found_section", 0), "rideName"));

            Device.Click("UGen_TabButton_Button2");
            Assert.Equal("Mini Dragon", Text(Row("list_plc_found_section", 0), "rideName"));
            Device.Click("UGen_TabButton_Button1");
            Assert.Equal("River Rapids", Text(Row("list_plc_found_section", 1), "rideName"));

            Tap(Row("list_plc_found_section", 1), "plc_added_image");
            Device.PressDialogButton(AppDevice.Text("ButtonGeneric_yes"));
            Assert.Equal("ActivityNew", _device.Screen);
            Assert.Equal("River Rapids", Device.Find<TextView>("Gen_ListItemButton_Body").Text); // ride 3, not PLC 2's id
        }

        [Theory]
        [InlineData("MenuStatus_notify_button", "PlcAlarm", "_pollingStopped")]
        [InlineData("MenuStatus_wakeup_button", "PlcWakeUp", "pollingStopped")]
        [InlineData("MenuStatus_plc_status_button", "PlcStatus", "pollingStopped")] // and River Rapids' PlcStatusDetails
        public void PlcPage_LeftByTheHomeButton_StopsPolling(string button, string screen, string stopped)
        {
            OpenFromStatusMenu(button, screen);
            if (screen == "PlcStatus")
                Tap(Row("plcFoundList", 1), "grid_background");
            var page = Device.CurrentActivity;

            Device.Click("Gen_Menu_HomeButton");
            Assert.Equal("MainMenu", _device.Screen);
            Assert.True((bool)page.GetType().GetField(stopped, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page));
        }

        [Fact]
        public void PlcTest_HiddenOnTheStatusMenu_SwitchesARideBetweenTestAndRunOnTheServer()
        {
            _device.SignInBehindLicenceCheck();
            Device.Click("navStatus");
            var test = Device.Find("MenuStatus_plc_test_button");
            Assert.Equal(ViewStates.Gone, test.Visibility); // "Remove test from briteria"
            Device.Run(() => test.PerformClick());
            Device.WaitIdle();
            Assert.Equal("PlcTest", _device.Screen);
            var rides = _device.Server.Park.Data.RidesInTestPhase;

            Tap(Row("PlcTest_PlcFoundListSection", 1), "PlcList_LayoutButton1"); // River Rapids is in test already: nothing to ask
            Assert.Empty(Device.Dialogs);
            Tap(Row("PlcTest_PlcFoundListSection", 1), "PlcList_LayoutButton2");
            Device.PressDialogButton(AppDevice.Text("ButtonGeneric_yes"));
            WaitFor(() => { lock (_device.Server.Park) return !rides.Contains(3); });

            Tap(Row("PlcTest_PlcFoundListSection", 0), "PlcList_LayoutButton1"); // Thunder Loop (in run, alarm) to test
            Device.PressDialogButton(AppDevice.Text("ButtonGeneric_yes"));
            WaitFor(() => { lock (_device.Server.Park) return rides.Contains(1); });
        }
    }
}
