using Android;
using Android.Widget;
using Briteria.UserInterface;
using Briteria.UserInterface.Sync;
using rides.protocol;
using Briteria.Common;
using Briteria.Storage.Entities;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>The custom step "Brake check" of the seeded weekly inspection, from ActivityExecute (its entries on
    /// ActivityCustomSteps, the form on CustomStep) to the park server stand-in.</summary>
    [Collection("Device")]
    public class CustomStepTests : IDisposable
    {
        readonly AppDevice _device = new AppDevice();

        public CustomStepTests()
        {
            _device.SignInBehindLicenceCheck();
            Assert.True(SpinWait.SpinUntil(() => !AppServices.Sync.IsDbSyncRunning, 60000));
            Device.Click("navActivity");
            Device.Click("activities_pending");
            Device.Click("gen_itemActivity_group_main"); // Weekly inspection
            Device.Click("EXECUTE");
            Device.PressDialogButton("YES");
            Device.WaitIdle(30000);
            Assert.Equal("ActivityExecute", _device.Screen);
        }

        public void Dispose() => _device.Dispose();

        ScheduledActivity OnServer() => _device.Server.Park.Data.Activities.Single(a => a.ScheduledActivityId == 1);

        // the form's field of this label (the view after it)
        static T Field<T>(string label) where T : Android.Views.View => Device.Run(() =>
        {
            var form = Device.Find<LinearLayout>("lv_steps");
            var at = Enumerable.Range(0, form.ChildCount).First(i => (form.GetChildAt(i) as TextView)?.Text?.Trim() == label
                || (form.GetChildAt(i) as LinearLayout)?.GetChildAt(0) is TextView t && t.Text?.Trim() == label);
            return Enumerable.Range(at, form.ChildCount - at).Select(form.GetChildAt).OfType<T>()
                .Concat(Enumerable.Range(at, form.ChildCount - at).Select(form.GetChildAt).OfType<LinearLayout>().SelectMany(l => Enumerable.Range(0, l.ChildCount).Select(l.GetChildAt).OfType<T>()))
                .First();
        });

        void OpenBrakeCheck()
        {
            Device.Click("customstepitem_steptitle");
            Assert.Equal("ActivityCustomSteps", _device.Screen);
            Device.Item("ActivityCustomSteps_List", 0);
            Device.WaitIdle(30000);
            Assert.Equal("CustomStep", _device.Screen);
        }

        [Fact]
        public void CustomStep_FilledAndSaved_IsCommittedByTheSync()
        {
            OpenBrakeCheck();
            Device.TypeText(Field<EditText>("INSPECTOR NOTES").Id.ToString(), "fins ok");
            Device.Item(Field<ListView>("FIN CONDITION").Id.ToString(), 1);
            Device.TypeText(Field<EditText>("FINS CHECKED").Id.ToString(), "12");
            Device.Click(Field<EditText>("CHECKED ON").Id.ToString());
            Device.PickDate(new DateTime(2025, 3, 1)); // the inline picker
            Device.Click(Field<CheckBox>("LUBRICATED").Id.ToString());
            Device.Item(Field<ListView>("Final step state").Id.ToString(), 0); // Passed
            Device.Click(AppDevice.Text("ButtonGeneric_save"));
            Device.WaitIdle(30000);

            Assert.Equal("ActivityExecute", _device.Screen);
            Assert.Empty(Device.Crashes);
            AppServices.Sync.StartAwaitableDbSync(DbSyncOptions.All, 10).Wait();
            var data = OnServer().ActivityDataList.Where(d => d.StepName == "Brakes" && d.StepIndex == 0).ToList();
            Assert.Equal("fins ok", data.Single(d => d.FieldName == "Inspector").ValueString);
            Assert.Equal("Worn", data.Single(d => d.FieldName == "Condition").ValueString);
            Assert.Equal((12, new DateTime(2025, 3, 1), true, 1), (data.Single(d => d.FieldName == "FinCount").ValueInt32, data.Single(d => d.FieldName == "CheckedOn").ValueDateTime,
                data.Single(d => d.FieldName == "Lubricated").ValueBool, data.Single(d => d.FieldName == "FinalStepState").ValueInt32));

            OpenBrakeCheck(); // changed after the first sync: the next sync keeps and commits the change
            Device.TypeText(Field<EditText>("INSPECTOR NOTES").Id.ToString(), "fins worn");
            Device.Click(AppDevice.Text("ButtonGeneric_save"));
            Device.WaitIdle(30000);
            AppServices.Sync.StartAwaitableDbSync(DbSyncOptions.All, 10).Wait();
            Assert.Equal("fins worn", OnServer().ActivityDataList.Single(d => d.StepName == "Brakes" && d.FieldName == "Inspector").ValueString);
        }

        // the linked-to field (query link, category) of this label: its view of name id
        static Android.Views.View Linked(string label, string id) => Device.Run(() => ((Android.Views.View)Device.Find(label).Parent).FindViewById(Device.IdOf(id)));

        static void OpenPicker(string label)
        {
            Device.Run(() => Linked(label, "os_link_imgbtn").PerformClick());
            Device.PressDialogButton(AppDevice.Text("CustomOperation_dbref_add"));
            Device.WaitIdle(30000);
        }

        [Fact]
        public void QueryLinkAndCategoryPickers_AnswerIntoTheirFields_AndAreCommittedByTheSync()
        {
            OpenBrakeCheck();
            OpenPicker("Tool used");
            Device.Item("MAINPage_ListView", 2); // row 0 is the columns' header
            OpenPicker("Ride area");
            Device.Item("select_categories_list_cat", 4); // Water rides
            Device.Click(AppDevice.Text("ButtonGeneric_save"));
            Device.WaitIdle(30000);
            Assert.Equal(("2 - BF-12", "Water rides"), (((EditText)Linked("Tool used", "CustomStep_editText1")).Text, ((EditText)Linked("Ride area", "CustomStep_editText1")).Text));
            Device.Click(AppDevice.Text("ButtonGeneric_save"));
            Device.WaitIdle(30000);

            Assert.Empty(Device.Crashes);
            AppServices.Sync.StartAwaitableDbSync(DbSyncOptions.All, 10).Wait();
            var data = OnServer().ActivityDataList.Where(d => d.StepName == "Brakes" && d.StepIndex == 0).Select(d => (d.FieldName, d.ValueReferenceTable, d.ValueInt32, d.ValueString));
            Assert.Contains(("Tool", "RideTools", (int?)2, "2 - BF-12"), data);
            Assert.Contains(("Area", "Category", (int?)2, "Water rides"), data);
        }

        [Fact]
        public void QueryLinkPicker_ATapOnTheColumnsHeader_PicksNothing()
        {
            OpenBrakeCheck();
            OpenPicker("Tool used");
            Device.Item("MAINPage_ListView", 0);

            Assert.Equal("SelectGenericQueryLink", _device.Screen);
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void ActionButton_TheServersAnswerUpdatesItsField()
        {
            OpenBrakeCheck();
            Device.TypeText(Field<EditText>("AIR GAP (MM)").Id.ToString(), "2.5");
            Device.TypeText(Field<EditText>("AIR GAP RIGHT (MM)").Id.ToString(), "3");
            Device.Click("form_button");
            Device.WaitIdle(30000);

            Assert.Equal("5.5", Field<EditText>("TOTAL AIR GAP (MM)").Text);
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void Finish_WithTheRequiredAirGapEmpty_IsRefused_ThenAccepted()
        {
            Device.Click(AppDevice.Text("ButtonGeneric_finish")); // the activity's details, then back to the finish checks
            Device.Back();
            Device.WaitIdle(30000);
            Assert.Contains("Brake check: Air gap (mm)", Device.Describe());
            Device.PressDialogButton(AppDevice.Text("ButtonGeneric_ok"));

            OpenBrakeCheck();
            Device.TypeText(Field<EditText>("AIR GAP (MM)").Id.ToString(), "2.5");
            Device.Click(AppDevice.Text("ButtonGeneric_save"));
            Device.WaitIdle(30000);
            OpenBrakeCheck(); // saved without a final state: it opens and saves again
            Device.Click(AppDevice.Text("ButtonGeneric_save"));
            Device.WaitIdle(30000);
            Device.Click(AppDevice.Text("ButtonGeneric_finish"));
            Device.Back();
            Device.WaitIdle(30000);
            Assert.Contains(AppDevice.Text("Msg_ActivityExecute_do_want_finish_activity"), Device.Describe());
        }

        [Fact]
        public void FileField_IsBuiltOnce()
        {
            OpenBrakeCheck();

            Assert.Single(System.Text.RegularExpressions.Regex.Matches(Device.Describe(), "\"BRAKE REPORT\""));
        }

        [Fact]
        public void ImageField_APhotoFromTheCamera_IsSavedAsTheFieldsAttachment()
        {
            var shot = Path.Combine(Path.GetTempPath(), "brake-fins.png");
            File.WriteAllBytes(shot, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            OpenBrakeCheck();
            Device.TypeText(Field<EditText>("AIR GAP (MM)").Id.ToString(), "2.5");
            Device.Click("button_addPhoto");
            Device.CameraFile = shot;
            Device.ReturnFromOutside(Android.App.Result.Ok);
            Device.WaitIdle();
            Device.Click(AppDevice.Text("ButtonGeneric_save"));
            Device.WaitIdle(30000);

            Assert.Equal("ActivityExecute", _device.Screen);
            using (var db = App.Storage.NewDbConnection(2))
            {
                var photo = db.Table<DB_Attachment>().Single(a => a.ScheduledActivityId == 1 && a.FieldName == "Photo");
                Assert.Equal(("Brakes", 0, 4, true), (photo.StepName, photo.StepIndex, photo.ContentId, photo.ToUpload)); // ConstContent.Images
                Assert.Equal(File.ReadAllBytes(shot).Take(8), File.ReadAllBytes(photo.FullFilePath).Take(8)); // the photo taken, with the text the app writes on it
            }
        }
    }
}
