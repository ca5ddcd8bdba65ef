using Android;
using Android.Views;
using Android.Widget;
using Briteria.Common;
using Briteria.Storage.Entities;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace Briteria.Tests
{
    [Collection("Device")]
    public class TicketTests : System.IDisposable
    {
        readonly AppDevice _device = new AppDevice();
        readonly ITestOutputHelper _out;
        public TicketTests(ITestOutputHelper o) { _out = o; }
        public void Dispose() => _device.Dispose();

        [Fact]
        public void Explore()
        {
            _device.Server.Park.Data.Activities.Single(a => a.ScheduledActivityId == 3).StateLastModify = System.DateTime.Now;
            _device.SignInBehindLicenceCheck();
            Device.Click("navActivity");
            _out.WriteLine(Device.Command("click activities_history"));
            _out.WriteLine(Device.Command("click layoutHistoryActivities_activities_header_dateTimeSorting"));
            Device.Click("gen_itemActivity_group_main");
            foreach (var c in Device.Crashes) _out.WriteLine(c.ToString());
        }

        static void Tap(string text)
        {
            Device.Run(() => ((Android.Views.View)Device.Find(text).Parent).PerformClick());
            Device.WaitIdle();
        }
    }
}
