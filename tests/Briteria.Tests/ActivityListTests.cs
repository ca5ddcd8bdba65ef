using Android;
using Android.Views;
using Android.Widget;
using Briteria.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>The lists of activities on the device: pending (MenuActivity → ActivitiesPending: filter by ride, sorts,
    /// periods) and history (MenuActivity → HistoryActivities: a date, the details of an activity with step notes).</summary>
    [Collection("Device")]
    public class ActivityListTests : IDisposable
    {
        readonly AppDevice _device = new AppDevice();

        public void Dispose() => _device.Dispose();

        [Fact]
        public void Pending_FilteredByRide_SortedByDateBothWays_ThenThisMonth_AndTheDetailsShowTheTool()
        {
            // the weekly inspection is due this month; the boat check and the brake service were due in 2024
            var today = DateTime.Today;
            // Day 1 at noon UTC stays within this month in any zone within twelve hours of UTC, so
            // "This month" keeps it on whatever day the test runs.
            _device.Server.Park.Data.Activities.Single(a => a.ScheduledActivityId == 1).ExecutionDate = new DateTime(today.Year, today.Month, 1, 12, 0, 0, DateTimeKind.Utc);
            _device.SignInBehindLicenceCheck();
            // The first sync must end, within a minute, before the list opens, or the server's
            // activities are not there yet.
            Assert.True(SpinWait.SpinUntil(() => !AppServices.Sync.IsDbSyncRunning, 60000));
            Device.Click("navActivity");
            Device.Click("activities_pending");
            Assert.Equal(new[] { "Weekly inspection", "Boat check", "Brake service" }, Names());

            // The first tap reverses the date order and the second brings it back.
            Device.Click("ActivitiesPending_ActivitiesFound_SortingDate");
            Assert.Equal(new[] { "Brake service", "Boat check", "Weekly inspection" }, Names());
            Device.Click("ActivitiesPending_ActivitiesFound_SortingDate");
            Assert.Equal(new[] { "Weekly inspection", "Boat check", "Brake service" }, Names());

            Tap(t => t == "Filter activities by:");
            Tap(t => t == "ALL");
            Assert.Equal("SelectSubject", _device.Screen);
            // The tap goes to the row's button frame rather than to the name's text.
            Tap(t => t.Trim() == "River Rapids", "UGen_ListItemButton_FrameLayout");
            Device.Click(AppDevice.Text("ButtonGeneric_save"));
            Assert.Equal("ActivitiesPending", _device.Screen);
            Assert.NotNull(Find(t => t == "CATEGORY/RIDE: 1subject"));
            Device.Click("Confirm");
            Assert.Equal(new[] { "Boat check" }, Names());

            Tap(t => t == "Filter activities by:");
            // Reset clears the ride filter first, so only the period narrows the list.
            Device.Click("Reset to default");
            Device.Click("ViewSelectDateSelectPeriod");
            Device.PressDialogButton("This month");
            Assert.Equal("This month", Device.Find<TextView>("ViewSelectDateSelectPeriodText").Text);
            Assert.Equal(new[] { "Weekly inspection" }, Names());

            Tap(t => t == "Weekly inspection"); // its seed lists the torque wrench
            Assert.Equal("ActivityDetails", _device.Screen);
            // The trailing space belongs to the label, because Find matches whole texts.
            Assert.NotNull(Find(t => t == "Required "));
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void History_OnADate_ShowsTheActivity_ItsNotesWithTheirDate_AndAStepNote()
        {
            _device.SignInBehindLicenceCheck();
            Device.Click("navActivity");
            Device.Click("activities_history");
            Assert.Empty(Names()); // nothing finished today

            Device.Click("ViewSelectDateSelectPeriod");
            Device.PressDialogButton("Select date");
            Device.PickDate(new DateTime(2024, 2, 19)); // from
            Device.PickDate(new DateTime(2024, 2, 19)); // to
            Assert.Equal(new[] { "Mini Dragon monthly service" }, Names());

            Device.Click("gen_itemActivity_group_main");
            Assert.Equal("HistoryActivityDetails", _device.Screen);
            Assert.Contains("Service done, wheels ok", Device.Describe());
            Assert.NotNull(Find(t => t.StartsWith("Mario Rossi - ") && t.Contains("2024")));
            Tap(t => t == "1) Grease the wheels", "Gen_ListItemButton_Arrow");
            Assert.Equal("EditTextPage", _device.Screen);
            Assert.Contains("front wheels greased twice", Device.Describe());
            Device.Back();
            Assert.Equal("HistoryActivityDetails", _device.Screen);
            Assert.Empty(Device.Crashes);
        }

        /// <summary>The names of the listed activities, top to bottom.</summary>
        static string[] Names() => Device.Run(() => Views(Root())
            .Where(v => v.Id == Device.IdOf("gen_itemActivity_text_name")).Select(v => ((TextView)v).Text).ToArray());

        static View Find(Func<string, bool> text) => Device.Run(() => Views(Root()).FirstOrDefault(v => v is TextView t && text(t.Text)));

        /// <summary>A tap on the text (or on the view <paramref name="id"/> of its item): the nearest view with a click handler takes it.</summary>
        static void Tap(Func<string, bool> text, string id = null)
        {
            var v = Find(text) ?? throw new InvalidOperationException("no such text on " + Device.CurrentActivity);
            // This climbs from the text's view until a PerformClick returns true. With an id, each
            // ancestor that holds that view clicks it instead of itself.
            Device.Run(() => { for (var p = v; p != null && !(id == null ? p : p.FindViewById(Device.IdOf(id)) ?? p).PerformClick(); p = p.Parent as View) { } });
            Device.WaitIdle(30000);
        }

        /// <summary>The screen's root view (above the page path every page shows).</summary>
        static View Root()
        {
            // Any view works as a start, and the path table is on every page. The loop climbs
            // while the parent is still a View.
            var v = Device.Find("topLayout_path_tableLayout");
            while (v.Parent is View p)
                v = p;
            return v;
        }

        /// <summary>
        /// Depth first, each group before its children in index order, which gives Names its
        /// top-to-bottom order.
        /// </summary>
        static IEnumerable<View> Views(View v) => new[] { v }.Concat(v is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => Views(g.GetChildAt(i))) : Enumerable.Empty<View>());
    }
}
