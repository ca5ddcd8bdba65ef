using Briteria.Common;
using Briteria.Storage.Entities;
using Briteria.UserInterface;
using Android.Views;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Device = Android.Device;

namespace Briteria.Tests
{
    /// <summary>New activity / ticket from the menu (ActivityNew, SelectCategories, ActivityAttachments), committed by the
    /// sync; the history list (HistoryActivities) and its details.</summary>
    [Collection("Device")]
    public class TicketTests : IDisposable
    {
        readonly AppDevice _device = new AppDevice();

        public void Dispose()
        {
            // PickedFile and CameraFile are static on Device and outlive this instance, so they
            // are cleared here so a later test does not pick up this test's file.
            Device.PickedFile = null;
            Device.CameraFile = null;
            _device.Dispose();
        }

        /// <summary>A tap on a text whose parent row handles the tap (table cells, list rows).</summary>
        static void Tap(string text)
        {
            Device.Run(() => ((View)Device.Find(text).Parent).PerformClick());
            Device.WaitIdle();
        }

        static string Picked(string name, string text)
        {
            var path = Path.Combine(Device.Folder("external", "Download"), name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>The tappable part of row <paramref name="position"/> of ActivityAttachments' list.</summary>
        static View AttachmentRow(int position) => ((ViewGroup)Device.Find("listAttachments")).GetChildAt(position)?.FindViewById(Device.IdOf("llAttachment"));

        internal static void AddAttachment(string kind)
        {
            TapCell(kind);
            Device.Click("llIsAction");
        }

        /// <summary>A tap on the image of the attachment cell with this text.</summary>
        internal static void TapCell(string kind)
        {
            // The cell's image is the first child of its first child, not the text itself. The
            // longer wait covers the picker, camera or recorder that opens.
            Device.Run(() => ((ViewGroup)((ViewGroup)Device.Find(kind).Parent).GetChildAt(0)).GetChildAt(0).PerformClick());
            Device.WaitIdle(30000);
        }

        /// <summary>Menu -> new activity: title, high priority, Thunder Loop, picked files (or a photo taken by the
        /// camera, or a recorded audio, then <paramref name="onAttachments"/> on its list); Create, Yes.</summary>
        static void CreateOnActivityNew(string title, string file, bool photo = false, string secondFile = null, Action onAttachments = null)
        {
            Device.Click("navActivity");
            Device.Click("new_activity");
            Device.TypeText("UI_GenericBody", title);
            Tap("Priority high");
            Device.Click("Gen_ListItemButton_ClickableSpace");
            Tap("Thunder Loop");
            Device.Click("Save");
            // This must be set before AddAttachment, because the click on llIsAction returns
            // whatever file is set here.
            Device.PickedFile = file;
            // A null file means an audio recording. With photo set, the same path comes back from
            // the camera, otherwise from the file picker.
            AddAttachment(file == null ? "Audios" : photo ? "Images" : "Files");
            if (photo)
            {
                // The camera's file is set only after the Images action has started, and
                // ReturnFromOutside then hands it back with a successful result.
                Device.CameraFile = file;
                Device.ReturnFromOutside(Android.App.Result.Ok);
                Device.WaitIdle();
            }
            if (file == null)
            {
                // The first click starts the recording and the second stops it, so something
                // exists to save.
                Device.Click("startRecordImage");
                Device.Click("startRecordImage");
                Device.Click("saveRecordButton");
            }
            if (secondFile != null)
            {
                Device.PickedFile = secondFile;
                // The second file is added from the attachment list, which is already open, so no
                // cell tap is needed.
                Device.Click("llIsAction");
            }
            onAttachments?.Invoke();
            // Back leaves the attachment list for ActivityNew, where Create is.
            Device.Back();
            Device.Click("Create");
            Device.PressDialogButton("Yes");
            // Create starts a sync. The device is idled on each spin so the sync can finish, and
            // the test fails if it is still running after 30 seconds.
            Assert.True(SpinWait.SpinUntil(() => { Device.WaitIdle(); return !AppServices.Sync.IsDbSyncRunning; }, 30000));
        }

        [Fact]
        public void NewActivity_IsSavedLocally_TakesTheServersIdsOnSync_AndEachOfItsFilesIsUploaded()
        {
            _device.SignInBehindLicenceCheck();
            var files = new[] { Picked("bolt-report.txt", "bolt M12 loose"), Picked("torque.csv", "M12;80Nm") };
            // The contents are read before the activity is created so they can be compared byte
            // for byte with the server's blobs.
            var bytes = files.Select(File.ReadAllBytes).ToArray();

            CreateOnActivityNew("Loose bolt on car 2", files[0], secondFile: files[1]);
            // The sync commits only the records. Files go up only with this separate transfer.
            AppServices.Sync.StartAwaitableFileTransfer().Wait();

            Assert.Equal(new[] { "Activity created." }, Device.TakeToasts());
            var onServer = _device.Server.Park.Data.Activities.Single(a => a.ScheduledActivityName == "Loose bolt on car 2");
            Assert.Equal((1, 3, false), (onServer.RideId, onServer.UrgencyCodeId, onServer.Ticket));
            for (int i = 0; i < files.Length; i++)
            {
                var uploaded = _device.Server.Park.Data.Attachments.Single(a => a.FileName == Path.GetFileName(files[i]));
                Assert.Equal(onServer.ScheduledActivityId, uploaded.ScheduledActivityId);
                Assert.Equal(bytes[i], _device.Server.Park.Blob(uploaded.FileDataId));
            }
            // The number passed matches the signed-in user's id, as in the guest test, where 4 is
            // used for user 4.
            using (var db = App.Storage.NewDbConnection(2))
            {
                var local = db.Table<DB_ScheduledActivity>().Single(a => a.ScheduledActivityName == "Loose bolt on car 2");
                Assert.Equal(onServer.ScheduledActivityId, local.ScheduledActivityId);
                // Dirty cleared means the sync has committed the record with the server's id.
                Assert.False(local.Dirty);
            }
        }

        [Fact]
        public void NewTicket_ByAGuest_IsCommittedAsATicket_AndItsFileFollowsTheTicketsServerId()
        {
            // The guest is disabled in the seed and could not sign in otherwise.
            _device.Server.Park.Data.Users.Single(u => u.UserId == 4).Enabled = true; // Giulia Neri, guest
            _device.SignInBehindLicenceCheck("gneri", "neri2024");

            CreateOnActivityNew("Squeaking wheel", Picked("wheel-noise.txt", "car 3"));
            // The ticket confirmation dialog has to be closed before anything else on screen can
            // be used.
            Device.PressDialogButton("OK"); // "Ticket created."
            AppServices.Sync.StartAwaitableFileTransfer().Wait();

            Assert.Equal("MenuActivity", _device.Screen);
            var ticket = _device.Server.Park.Data.Tickets.Single();
            Assert.Equal(("Squeaking wheel", 1, 4), (ticket.ShortDescr, ticket.RideId, ticket.ActivityCreatorUserId));
            Assert.DoesNotContain(_device.Server.Park.Data.Activities, a => a.ScheduledActivityName == "Squeaking wheel");
            // The attachment is linked through ActivityId to the ticket's server id, not to an
            // activity.
            Assert.Equal(ticket.TicketId, _device.Server.Park.Data.Attachments.Single(a => a.FileName == "wheel-noise.txt").ActivityId);
            using (var db = App.Storage.NewDbConnection(4))
                Assert.Equal(ticket.TicketId, db.Table<DB_Ticket>().Single(t => !t.ToUpload).TicketId);
        }

        [Fact]
        public void AudioRecordedOnTheDevice_PlaysBack_AndIsSavedWithTheNewActivityAsItsAudio_ThenUploaded()
        {
            _device.SignInBehindLicenceCheck();

            CreateOnActivityNew("Brake noise", null, onAttachments: () =>
            {
                // Row 2 is where the recorded audio appears in this list.
                Device.Run(() => AttachmentRow(2).PerformClick());
                Device.WaitIdle();
                Assert.Equal("AudioRecorder", _device.Screen);
                Device.Click("playRecordButton");
                // The button is enabled again only once playback has ended.
                Assert.True(Device.Find("playRecordButton").Enabled); // played to the end
                Assert.Empty(Device.Crashes);
                Device.Back();
            });

            var id = _device.Server.Park.Data.Activities.Single(a => a.ScheduledActivityName == "Brake noise").ScheduledActivityId;
            AppServices.Sync.StartAwaitableFileTransfer().Wait();
            using (var db = App.Storage.NewDbConnection(2))
            {
                var audio = db.Table<DB_Attachment>().Single(a => a.ScheduledActivityId == id);
                Assert.Equal((7, false), (audio.ContentId, audio.ToUpload)); // ConstContent.Audios, uploaded
                Assert.StartsWith("AudioRecord-", audio.FileName);
                var uploaded = _device.Server.Park.Data.Attachments.Single(a => a.FileName == audio.FileName);
                Assert.Equal(id, uploaded.ScheduledActivityId);
                Assert.NotEmpty(_device.Server.Park.Blob(uploaded.FileDataId));
            }
        }

        [Fact]
        public void RecordingCutByAnotherScreen_RecordsAgainOnReturn()
        {
            _device.SignInBehindLicenceCheck();

            Device.Click("navActivity");
            Device.Click("new_activity");
            AddAttachment("Audios");
            Device.Click("startRecordImage");
            // Opening another screen interrupts the recording that was just started.
            Device.StartActivity("InputPartecipationTime"); // another screen over the recorder
            Device.Back();
            Device.Click("startRecordImage");
            Device.Click("startRecordImage");
            Device.Click("saveRecordButton");

            Assert.Equal("ActivityAttachments", _device.Screen);
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void RecordingDeletedWithALongPress_IsNotSavedWithTheNewActivity()
        {
            _device.SignInBehindLicenceCheck();

            CreateOnActivityNew("Brake hiss", null, onAttachments: () =>
            {
                Device.Run(() => AttachmentRow(2).PerformLongClick());
                Device.WaitIdle();
                Device.PressDialogButton("Yes");
                // After deletion the list has no child at that position, so AttachmentRow returns
                // null.
                Assert.Null(AttachmentRow(2));
            });

            var id = _device.Server.Park.Data.Activities.Single(a => a.ScheduledActivityName == "Brake hiss").ScheduledActivityId;
            using (var db = App.Storage.NewDbConnection(2))
                Assert.Empty(db.Table<DB_Attachment>().Where(a => a.ScheduledActivityId == id));
        }

        [Fact]
        public void PhotoTakenWithTheCamera_IsSavedWithTheNewActivityAsItsImage()
        {
            _device.SignInBehindLicenceCheck();
            // The app writes this position onto the photo, and the assertion below checks for it.
            Device.Gps(45, 9);
            // Picked writes only text, so the file is created empty and its bytes are replaced on
            // the next line.
            var picture = Picked("shot.png", "");
            File.WriteAllBytes(picture, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));

            CreateOnActivityNew("Cracked seat", picture, photo: true);

            var id = _device.Server.Park.Data.Activities.Single(a => a.ScheduledActivityName == "Cracked seat").ScheduledActivityId;
            using (var db = App.Storage.NewDbConnection(2))
            {
                var photo = db.Table<DB_Attachment>().Single(a => a.ScheduledActivityId == id);
                // ToUpload stays true because this test runs no file transfer.
                Assert.Equal((4, true), (photo.ContentId, photo.ToUpload)); // ConstContent.Images
                Assert.StartsWith("OperaPhoto_", photo.FileName);
                var saved = File.ReadAllBytes(photo.FullFilePath);
                Assert.Equal(File.ReadAllBytes(picture)[..33], saved[..33]); // the picture, with what the app writes on it
                Assert.Contains("Latitude: 45", System.Text.Encoding.UTF8.GetString(saved));
            }
        }

        [Fact]
        public void NewActivity_WithoutPriorityOrSubject_ShowsTheMandatoryAlert_AndSavesNothing()
        {
            _device.SignInBehindLicenceCheck();
            Device.Click("navActivity");
            Device.Click("new_activity");
            Device.TypeText("UI_GenericBody", "No subject");
            Tap("Priority high");

            // No subject or ride was chosen, so Create must refuse.
            Device.Click("Create");

            Assert.Contains(AppDevice.Text("Msg_ActivityNew_create_alert_message"), Device.Describe());
            Device.PressDialogButton("OK");
            Assert.Equal("ActivityNew", _device.Screen);
            using (var db = App.Storage.NewDbConnection(2))
                Assert.Equal(4, db.Table<DB_ScheduledActivity>().Count()); // the seeded ones mrossi sees
        }

        [Fact]
        public void History_ListsTheFinishedActivities_FiltersByPriority_AndOpensTheDetails()
        {
            // Mini Dragon's monthly service (routine priority) was finished today
            _device.Server.Park.Data.Activities.Single(a => a.ScheduledActivityId == 3).StateLastModify = DateTime.Now;
            // The finish time is changed on the server before sign-in so the synced data already
            // has it.
            _device.SignInBehindLicenceCheck();
            Device.Click("navActivity");
            Device.Click("activities_history");
            Assert.Equal("Mini Dragon monthly service", Device.Find<Android.Widget.TextView>("gen_itemActivity_text_name").Text);

            Device.Click("layoutHistoryActivities_filter");
            Tap("Priority low");
            Device.Click("Confirm");
            // No finished activity has low priority, so the list is empty and the counter shows 0.
            Assert.Null(Device.Find("gen_itemActivity_text_name"));
            Assert.Equal("0", Device.Find<Android.Widget.TextView>("Control_GenFilter_Text_Number_R").Text);
            Device.Click("layoutHistoryActivities_filter");
            // The filter is reset so the finished activity is listed again before its row is
            // tapped.
            Device.Click("Reset default");

            Device.Click("gen_itemActivity_group_main");
            Assert.Equal("HistoryActivityDetails", _device.Screen);
            Assert.NotNull(Device.Find("Monthly service"));
            Assert.NotNull(Device.Find("1) Grease the wheels"));
            Assert.Empty(Device.Crashes);
        }
    }
}
