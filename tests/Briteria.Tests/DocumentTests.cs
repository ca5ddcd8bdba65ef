using Android;
using Android.Views;
using Android.Widget;
using Briteria.Common;
using Briteria.UserInterface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>Documents (NavigationInFolder, PdfViewer, ImageFullScreen) and spare parts (NavigationInSpareParts,
    /// SparePartsGallery, SparePartsDrawing) from the main menu, on attachments the sync brought.</summary>
    [Collection("Device")]
    public class DocumentTests : IDisposable
    {
        readonly AppDevice _device = new AppDevice();

        public DocumentTests()
        {
            Briteria.Storage.QrCodeHelper.ClearCurrentQrCode(); // a pin the app's process kept from an earlier test
            _device.SignInBehindLicenceCheck();
            Idle();
        }

        public void Dispose()
        {
            _device.Dispose();
            // Cleared again so the next test does not inherit a pin.
            Briteria.Storage.QrCodeHelper.ClearCurrentQrCode();
        }

        /// <summary>
        /// Waits for both the database sync and the file transfers; it fails after 60 s.
        /// </summary>
        static void Idle() => Assert.True(SpinWait.SpinUntil(() => !AppServices.Sync.IsDbSyncRunning && !AppServices.Sync.IsFileTransferRunning, 60000));

        /// <summary>A tap on the view <paramref name="id"/> of row <paramref name="position"/> of a list (the rows' own click).</summary>
        static void Tap(string list, int position, string id = null)
        {
            Device.Run(() =>
            {
                // The position is the index among the list's child views.
                var row = ((ViewGroup)Device.Find(list)).GetChildAt(position);
                (id == null ? row : row.FindViewById(Device.IdOf(id))).PerformClick();
            });
            Device.WaitIdle();
        }

        static string[] Names(string list, string id) => Device.Run(() =>
        {
            var rows = (ViewGroup)Device.Find(list);
            // A row without that view gives null.
            return Enumerable.Range(0, rows.ChildCount).Select(i => rows.GetChildAt(i).FindViewById<TextView>(Device.IdOf(id))?.Text).ToArray();
        });

        static void OpenFolder(int position) => Tap("listViewFile", position, "NavigationInFolder_Folder_RL");

        [Fact]
        public void RideManual_IsDownloadedOnTap_AndOpensInThePdfViewer_DecryptedFromTheDownloadedFile()
        {
            Device.Click("navDocuments");
            Assert.Equal(new[] { "Roller coasters", "Water rides" }, Names("listViewFile", "Folder_Name"));
            OpenFolder(0);
            Assert.Equal(new[] { "Family coasters", "Thunder Loop", "Images" }, Names("listViewFile", "Folder_Name"));
            OpenFolder(1);
            OpenFolder(0); // Manuals
            Assert.Equal(new[] { "operating-manual" }, Names("listViewFile", "FileRowItem_FullFileName"));

            // The manual is downloaded on this tap.
            Tap("listViewFile", 0, "FileRowItem_RL");

            Assert.Equal("PdfViewer", _device.Screen);
            var shown = Device.CurrentActivity.Intent.GetStringExtra("attachment_path");
            // The file the viewer opens holds exactly the server's bytes for blob 2.
            Assert.Equal(_device.Server.Park.Blob(2), File.ReadAllBytes(shown));
            Device.Back();
            Assert.Equal("NavigationInFolder", _device.Screen);
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void CategoryImage_MissingOnTheServer_IsRefused_ThenOpensFullScreenOnceThereAndDownloaded()
        {
            var file = _device.Server.Park.Data.Files.Single(f => f.FileDataId == 3);
            // The same object is added back later, so only its absence changes between the two
            // taps.
            _device.Server.Park.Data.Files.Remove(file);
            Device.Click("navDocuments");
            OpenFolder(0);
            OpenFolder(2); // Images
            Tap("listViewFile", 0, "FileRowItem_RL");
            // Both toasts, in this order; taking them clears them.
            Assert.Equal(new[] { AppDevice.Text("Msg_Generic_downloading_file"), AppDevice.Text("Msg_Attachment_local_missing") }, Device.TakeToasts());
            Assert.Equal("NavigationInFolder", _device.Screen);

            _device.Server.Park.Data.Files.Add(file);
            // Now present on the server, the image downloads and opens.
            Tap("listViewFile", 0, "FileRowItem_RL");

            Assert.Equal("ImageFullScreen", _device.Screen);
            Assert.Equal("1/1", Device.Find<TextView>("imageFullScreen_number").Text);
            Assert.Contains("#imageFullScreen_image image=bitmap", Device.Describe());
        }

        [Fact]
        public void SpareParts_RideDrawing_ListsItsPartsWithTheStock_AndOpensFullScreen()
        {
            Device.Click("navSpareParts");
            // Row 0 is "Rides".
            Tap("ListContents", 0, "row_container"); // Rides
            Assert.Equal(new[] { "Thunder Loop" }, Names("ListContents", "row_content"));
            Tap("ListContents", 0, "row_container");
            Assert.Equal("SparePartsGallery", _device.Screen);
            Assert.Equal((AppDevice.Text("SparePart_filter_asset"), "1"), (Device.Find<TextView>("Control_GenFilter_Text_Body").Text, Device.Find<TextView>("Control_GenFilter_Text_Number_R").Text));

            Tap("UGen_GridImages_GridViewImages", 0);

            Assert.Equal("SparePartsDrawing", _device.Screen);
            // Skip(1) leaves out the first row, which is not a part; stock is shown with two
            // decimals.
            Assert.Equal(new[] { "Gearbox GX-200", "Brake fin set" }, Names("list", "description").Skip(1));
            Assert.Equal(new[] { "2.00", "10.00" }, Names("list", "stock_str").Skip(1));
            Assert.Contains("#imageView image=bitmap", Device.Describe());
            Device.Click("open_image");
            Assert.Equal("ImageFullScreen", _device.Screen);
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void QrCodeOfARide_PinsDocumentsAndSpareParts_ToThatRide()
        {
            Device.ScanText = "[Park]-10-1"; // Thunder Loop
            Device.Click("nfcqrcode_layout");
            Device.Click("navDocuments");
            Assert.Equal(new[] { "Thunder Loop" }, Names("listViewFile", "Folder_Name"));
            Device.Back();
            Device.Click("navSpareParts");
            Tap("ListContents", 0, "row_container");
            Assert.Equal("SparePartsGallery", _device.Screen); // straight to its drawings
            Device.Back();
            Assert.Equal("MainMenu", _device.Screen);

            Device.Click("nfcqrcode_layout"); // unpins
            Device.ScanText = "[Park]-10-3"; // River Rapids: no spare parts
            Device.Click("nfcqrcode_layout");
            // Drops the scans' toasts so only the spare parts message is checked.
            Device.TakeToasts();
            Device.Click("navSpareParts");
            Tap("ListContents", 0, "row_container");

            Assert.Empty(Names("ListContents", "row_content"));
            Assert.Equal(new[] { AppDevice.Text("Msg_NavigationInSparePart_empty_by_qrcode") }, Device.TakeToasts());
        }

        [Fact]
        public void QrCodeOfACategory_PinsDocumentsToThatCategory_WithItsSubcategories()
        {
            Device.ScanText = "[Park]-20-1"; // Roller coasters
            Device.Click("nfcqrcode_layout");
            Device.Click("navDocuments");
            Assert.Equal(new[] { "Roller coasters", "Thunder Loop" }, Names("listViewFile", "Folder_Name"));
            OpenFolder(0);
            Assert.Equal(new[] { "Family coasters", "Thunder Loop", "Images" }, Names("listViewFile", "Folder_Name"));
        }
    }
}
