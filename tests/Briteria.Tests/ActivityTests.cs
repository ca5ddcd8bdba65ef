using Android;
using Android.Views;
using Android.Widget;
using Briteria.Common;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UserInterface;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.Sync;
using rides.protocol;
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>A scheduled activity from the pending list (MainMenu → MenuActivity → ActivitiesPending) executed on the
    /// device, then committed by the sync to the park server stand-in.</summary>
    [Collection("Device")]
    public class ActivityTests : IDisposable
    {
        const int UserId = 2;
        readonly AppDevice _device = new AppDevice();

        public ActivityTests()
        {
            _device.SignInBehindLicenceCheck();
            Assert.True(SpinWait.SpinUntil(() => !AppServices.Sync.IsDbSyncRunning, 60000));
            Device.Click("navActivity");
            Device.Click("activities_pending");
        }

        public void Dispose()
        {
            Device.CameraFile = null;
            _device.Dispose();
        }

        ScheduledActivity OnServer(int id) => _device.Server.Park.Data.Activities.Single(a => a.ScheduledActivityId == id);

        [Fact]
        public void RunningActivity_OpensForExecution_AStepNoteIsKept_AndTheSyncCommitsItToTheServer()
        {
            // the pending list: to do and running, not the finished monthly service
            Assert.NotNull(Device.Find("Weekly inspection"));
            Assert.Null(Device.Find("Monthly service"));

            Row("Boat check");
            Assert.Equal("ActivityExecute", _device.Screen);
            ClickIn("2) Check the seat belts", "runningJob_btn_camera");
            Assert.Equal("EditTextPage", _device.Screen);
            Device.TypeText("UI_GenericBody", "belt 4 frayed");
            Device.Click(AppDevice.Text("ButtonGeneric_save"));

            Assert.Equal("ActivityExecute", _device.Screen);
            using (var db = App.Storage.NewDbConnection(UserId))
            {
                var state = db.Table<DB_ActivityStepState>().Single(s => s.StepId == 202 && s.UserId == UserId);
                Assert.Equal("belt 4 frayed", state.Note);
                Assert.True(state.Dirty);
            }
            AppServices.Sync.StartAwaitableDbSync(DbSyncOptions.All, 10).Wait();
            Assert.Equal("belt 4 frayed", OnServer(2).ActivityPartecipationSteps.Single(s => s.ActivityStepId == 202 && s.UserId == UserId).Note);
        }

        [Fact]
        public void RunningActivity_StepCheckedPhotoMeasureAndTravel_Finished_ReachTheServer()
        {
            Row("Brake service");
            Assert.NotNull(Device.Find("Urgent ")); // the urgency code as the park names it (not "Priority medium")
            ClickIn("1) Replace the worn brake fins", "buttonCheck");
            Device.Run(() => ((TextView)In("2) Measure the brake air gap", "misura_value")).Text = "31"); // typed digit by digit: 3,1
            ClickIn("2) Measure the brake air gap", "buttonCheck");
            var photo = System.IO.Path.Combine(Device.Folder("external", "Download"), "fins.png");
            System.IO.File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            TicketTests.AddAttachment(AppDevice.Text("ButtonGeneric_images"));
            Device.CameraFile = photo;
            Device.ReturnFromOutside(Android.App.Result.Ok);
            Device.WaitIdle();
            Device.Back();
            Row(AppDevice.Text("ActivitiesExecute_hour_travel_expenses"));
            Assert.Equal("TravelDetails", _device.Screen);
            Device.TypeText("travel_details_distance_value", "42");
            Device.TypeText("travel_details_vehicle_value", "Van 3");
            Device.Click(AppDevice.Text("ButtonGeneric_save"));

            EndOnDetailsAndSync("ButtonGeneric_finish");
            AppServices.Sync.StartAwaitableFileTransfer().Wait();
            var onServer = OnServer(5);
            Assert.Equal(ActivityState.Finished, onServer.State);
            Assert.Equal(StepCheckState.Pass, onServer.ActivityPartecipationSteps.Single(s => s.ActivityStepId == 501).State);
            Assert.Equal(3.1, onServer.ActivityPartecipationSteps.Single(s => s.ActivityStepId == 502).ValoreMisurato);
            var part = onServer.ActivityPartecipation.Single(p => p.UserId == UserId);
            Assert.Equal((42, "Van 3"), (part.Km, part.Vehicle));
            var uploaded = _device.Server.Park.Data.Attachments.Single(a => a.ScheduledActivityId == 5 && a.ContentId == 4); // beside the server's report
            Assert.Equal(System.IO.File.ReadAllBytes(photo).Take(8), _device.Server.Park.Blob(uploaded.FileDataId).Take(8)); // the photo taken, with the text the app writes on it
        }

        [Fact]
        public void Finish_WhileARequiredMeasureIsEmpty_IsRefused_AndTheActivityStaysRunning()
        {
            Row("Brake service");
            ClickIn("1) Replace the worn brake fins", "buttonCheck");
            ClickIn("2) Measure the brake air gap", "buttonCheck");
            Assert.Contains(AppDevice.Text("Msg_ActivityExecute_measure_is_required"), Device.TakeToasts());

            Device.Click(AppDevice.Text("ButtonGeneric_finish"));
            Device.Back();
            Device.WaitIdle(30000);

            Assert.Contains(AppDevice.Text("Msg_ActivityExecute_activity_cannot_be_finished"), Device.Describe());
            Device.PressDialogButton(AppDevice.Text("ButtonGeneric_ok"));
            Assert.Equal("ActivityExecute", _device.Screen);
            using (var db = App.Storage.NewDbConnection(UserId))
            {
                Assert.Null(db.Find<DB_ScheduledActivity>(5).ConflictedState);
                Assert.Null(db.Table<DB_ActivityStepState>().FirstOrDefault(s => s.StepId == 502));
            }
        }

        [Fact]
        public void Pause_WithANote_IsCommittedAsPausedWithTheNote()
        {
            Row("Boat check");
            Device.Click("table_txtview_body");
            Assert.Equal("EditTextPage", _device.Screen);
            Device.TypeText("UI_GenericBody", "waiting for a new belt");
            Device.Click(AppDevice.Text("ButtonGeneric_save"));

            EndOnDetailsAndSync("ButtonGeneric_pause");
            Assert.Equal(ActivityState.Paused, OnServer(2).State);
            Assert.Equal("waiting for a new belt", OnServer(2).ActivityPartecipation.Single(p => p.UserId == UserId).Note);
        }

        [Fact]
        public void SparePartUsage_OfARunningActivity_IsSavedAndCommitted()
        {
            Row("Brake service");
            TicketTests.TapCell(AppDevice.Text("ButtonGeneric_spare_parts"));
            Assert.Equal("SparePartsGallery", _device.Screen);
            var grid = Device.Find<ViewGroup>("UGen_GridImages_GridViewImages");
            Device.Run(() => grid.GetChildAt(0).PerformClick()); // the ride's drawing T-01
            Device.WaitIdle(30000);
            Assert.Equal("SparePartsDrawing", _device.Screen);
            Row("BF12-S"); // the tools of the drawing, with their product codes
            Assert.Equal("InputSpartePartUsages", _device.Screen);
            Device.TypeText("editTextQuantity", "4"); // the warehouse spinner as it opens: Main store
            Device.Click(AppDevice.Text("ButtonGeneric_save"));

            Assert.Equal("SparePartsDrawing", _device.Screen);
            Assert.Empty(Device.Crashes);
            AppServices.Sync.StartAwaitableDbSync(DbSyncOptions.All, 10).Wait();
            var usage = OnServer(5).ActivityPartecipation.Single(p => p.UserId == UserId).ActivityPartecipationUsages.Single();
            Assert.Equal((2, 4.0, 1), (usage.ToolId, usage.UsedQty, usage.WarehouseId));
        }

        [Fact]
        public void StepNote_Cancelled_LeavesTheStepWithoutAState()
        {
            Row("Boat check");
            ClickIn("2) Check the seat belts", "runningJob_btn_camera");
            Device.TypeText("UI_GenericBody", "not kept");
            Device.Click(AppDevice.Text("ButtonGeneric_cancel"));

            Assert.Equal("ActivityExecute", _device.Screen);
            using (var db = App.Storage.NewDbConnection(UserId))
                Assert.Empty(db.Table<DB_ActivityStepState>().Where(s => s.StepId == 202));
        }

        [Fact]
        public void ActivityToDo_TakingPartOnItsDetails_MakesItRunningOnTheServer_AndOpensItForExecution_ANoteAfterItsCustomStepIsKept()
        {
            Row("Weekly inspection");
            Assert.Equal("ActivityDetails", _device.Screen);
            Device.Click("EXECUTE");
            Device.PressDialogButton("YES");
            Device.WaitIdle(30000);

            Assert.Equal("ActivityExecute", _device.Screen);
            Assert.NotNull(Device.Find("Brake check")); // the custom step of the server's definition replaces the steps
            Assert.Equal(ActivityState.Running, OnServer(1).State);
            Assert.Contains(OnServer(1).ActivityPartecipation, p => p.UserId == UserId);
            Device.Click("customstepitem_steptitle"); // the custom step's entry saved, then a note of the activity
            Device.Item("ActivityCustomSteps_List", 0);
            Device.WaitIdle(30000);
            Device.Click(AppDevice.Text("ButtonGeneric_save"));
            Device.WaitIdle(30000);
            Device.Click("table_txtview_body");
            Device.TypeText("UI_GenericBody", "brakes fine");
            Device.Click(AppDevice.Text("ButtonGeneric_save"));
            Assert.Empty(Device.Crashes);
            AppServices.Sync.StartAwaitableDbSync(DbSyncOptions.All, 10).Wait();
            Assert.Equal("brakes fine", OnServer(1).ActivityPartecipation.Single(p => p.UserId == UserId).Note);
        }

        [Fact]
        public void Sync_KeepsTheCustomStepDefinitionAndStepListOfAServerActivity()
        {
            using (var db = App.Storage.NewDbConnection(UserId))
            {
                Assert.Contains("<Name>Brakes</Name>", db.Find<DB_ActivityXML>(1).XMLfile);
                Assert.Equal("Brake check", db.Table<DB_StepList>().Single(s => s.ScheduledActivityId == 1).StepTitle);
                Assert.Null(db.Find<DB_ActivityXML>(2));
            }
        }

        [Fact]
        public void Signature_NeedsANameAndStrokes_ThenIsSavedAsAnImage()
        {
            Row("Boat check");
            Row(AppDevice.Text("ActivitiesExecute_signature"));
            Assert.Equal("FirmaDigitale", _device.Screen);
            var save = AppDevice.Text("ButtonGeneric_save");

            Device.Click(save);
            Assert.Contains(AppDevice.Text("Msg_FirmDigitale_insert_name"), Device.Describe());
            Device.PressDialogButton("Neutral");
            Device.TypeText("FirmaDigitale_UserName", "Mario Rossi");
            Device.Click(save);
            Assert.Contains(AppDevice.Text("Msg_FirmDigitale_no_signature_saved"), Device.Describe());
            Device.PressDialogButton("Neutral");
            var pad = Device.Find<Xamarin.Controls.SignaturePadView>("signatureView");
            Device.Run(() => pad.LoadStrokes(new[] { new[] { new System.Drawing.PointF(1, 1), new System.Drawing.PointF(40, 20) } }));
            Device.Click(save);

            Assert.Equal("ActivityExecute", _device.Screen);
            Assert.Contains(AppDevice.Text("Msg_FirmDigitale_signature_saved"), Device.TakeToasts());
            Assert.True(Globals.IfSignatureExist);
            var signature = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath, "Opera", Globals.SignatureName);
            var signed = System.IO.File.ReadAllBytes(signature);

            // linked to the activity: back on the pending list it is kept, and the sync uploads it with the activity
            Device.Back();
            Assert.Equal("ActivitiesPending", _device.Screen);
            Assert.Empty(Device.Crashes);
            AppServices.Sync.StartAwaitableFileTransfer().Wait();
            var uploaded = _device.Server.Park.Data.Attachments.Single(a => a.FileName == Globals.SignatureName);
            Assert.Equal(2, uploaded.ScheduledActivityId);
            Assert.Equal(signed, _device.Server.Park.Blob(uploaded.FileDataId));
        }

        [Fact]
        public void PendingFilter_ByPriority_KeepsOnlyTheActivitiesOfTheCheckedPriorities()
        {
            Assert.Equal(ViewStates.Gone, Device.Find("ActivitiesPending_FilterSectionBackground").Visibility);
            Row("Filter activities by:");
            ClickBeside("Medium");
            Device.Click("Confirm");

            Assert.NotNull(Device.Find("Weekly inspection"));
            Assert.Null(Device.Find("Boat check"));
            Assert.Equal("1", Device.Find<Android.Widget.TextView>("Control_GenFilter_Text_Number_R").Text);
        }

        [Fact]
        public void ExistingActivityOnActivityNew_ATimePicked_IsSavedOnBack()
        {
            Device.Run(() => Device.CurrentActivity.StartActivity(new Android.Content.Intent(Device.CurrentActivity, Device.FindAppType("ActivityNew"))
                .PutStringArrayListExtra("ActivityNewPath", new System.Collections.Generic.List<string> { "Activity" })
                .PutExtra("ActivityListIds", new[] { 1 }).PutExtra("ActivityListLocalIds", new[] { "" }).PutExtra("ActivityListPosition", 0)));
            Device.WaitIdle(30000);
            Device.Click("UGen_SelectTime_ButtonTime");
            Device.PickTime(new TimeSpan(1, 30, 0));
            Device.Back();
            Device.PressDialogButton(AppDevice.Text("ButtonGeneric_yes"));

            Assert.Equal("ActivitiesPending", _device.Screen);
            Assert.Empty(Device.Crashes);
            using (var db = App.Storage.NewDbConnection(UserId))
            {
                var part = db.Table<DB_ActivityPartecipation>().Single(p => p.ScheduledActivityId == 1 && p.UserId == UserId);
                Assert.Equal((1, 30), (part.Hour, part.Minute));
            }
        }

        /// <summary>Finish or Pause: the activity's details, back, Yes; back on the pending list, then the sync.</summary>
        void EndOnDetailsAndSync(string button)
        {
            Device.Click(AppDevice.Text(button));
            Assert.Equal("ActivityDetails", _device.Screen);
            Device.Back();
            Device.PressDialogButton(AppDevice.Text("ButtonGeneric_yes"));
            Device.WaitIdle(30000);
            Assert.Equal("ActivitiesPending", _device.Screen);
            Assert.Empty(Device.Crashes);
            AppServices.Sync.StartAwaitableDbSync(DbSyncOptions.All, 10).Wait();
        }

        /// <summary>A tap on the list row that shows this text (the row takes the tap).</summary>
        static void Row(string text)
        {
            var v = Device.Find(text) ?? throw new InvalidOperationException("no row " + text);
            Device.Run(() => { for (var p = v; p != null && !p.PerformClick(); p = p.Parent as View) { } });
            Device.WaitIdle(30000);
        }

        /// <summary>A tap on the view <paramref name="id"/> of the item that shows this text.</summary>
        static void ClickIn(string text, string id)
        {
            var target = In(text, id);
            Device.Run(() => target.PerformClick());
            Device.WaitIdle(30000);
        }

        /// <summary>The view <paramref name="id"/> of the item that shows this text.</summary>
        static View In(string text, string id)
        {
            var v = Device.Find(text) ?? throw new InvalidOperationException("no item " + text);
            return Device.Run(() =>
            {
                for (var p = v; p != null; p = p.Parent as View)
                    if (p.FindViewById(Device.IdOf(id)) is View target)
                        return target;
                throw new InvalidOperationException("no " + id + " in " + text);
            });
        }

        /// <summary>A tap on the check box beside the text <paramref name="label"/>.</summary>
        static void ClickBeside(string label)
        {
            var v = Device.Find(label) ?? throw new InvalidOperationException("no " + label);
            var row = (ViewGroup)v.Parent;
            Device.Run(() => Enumerable.Range(0, row.ChildCount).Select(row.GetChildAt).OfType<Android.Widget.CheckBox>().Single().PerformClick());
            Device.WaitIdle(30000);
        }
    }
}
