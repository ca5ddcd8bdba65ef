using Android;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace Briteria.Tests
{
    [Collection("Device")]
    public class DocumentTests : IDisposable
    {
        readonly AppDevice _device = new AppDevice();
        readonly ITestOutputHelper _out;
        public DocumentTests(ITestOutputHelper o) { _out = o; }
        public void Dispose() { var d = Briteria.Logger.Logger.Default.LogFolderPath; if (d != null) foreach (var f in System.IO.Directory.GetFiles(d)) foreach (var l in System.IO.File.ReadAllLines(f)) _out.WriteLine("LOG " + l); _device.Dispose(); }

        static void Row(string list, int pos, string id)
        {
            var row = Device.Run(() => ((ViewGroup)Device.Find(list)).GetChildAt(pos));
            Device.Run(() => row.FindViewById(Device.IdOf(id)).PerformClick());
            Device.WaitIdle();
        }

        [Fact]
        public void Explore()
        {
            _device.SignInBehindLicenceCheck();
            System.Threading.SpinWait.SpinUntil(() => !Briteria.UserInterface.DradeTo.Sync.IsDbSyncRunning && !Briteria.UserInterface.DradeTo.Sync.IsFileTransferRunning, 60000);
            new Briteria.Storage.Repositories.AttachmentDbRepoAsync(Briteria.Common.App.Storage.NewAsyncDbConnection(2)).MarkAttachmentsToDownload(new System.Collections.Generic.List<int> { 4, 5 }).GetAwaiter().GetResult();
            Briteria.UserInterface.DradeTo.Sync.StartAwaitableFileTransfer().GetAwaiter().GetResult();
            using (var db = Briteria.Common.App.Storage.NewDbConnection(2)) foreach (var a in db.Table<Briteria.Storage.Entities.DB_Attachment>()) _out.WriteLine($"{a.AttachmentId} {a.FileName} {a.FullFilePath} local={a.FileLocalAvailable} todl={a.ToDownload} exists={System.IO.File.Exists(a.FullFilePath ?? "")}");
            _out.WriteLine(Briteria.UserInterface.DradeTo.Sync.LastFileTransferInfo?.ErrorCode.ToString());
            foreach (var cmd in System.IO.File.ReadAllLines("/tmp/doc/cmds.txt"))
            {
                _out.WriteLine("> " + cmd);
                if (cmd.StartsWith("sleep")) { System.Threading.Thread.Sleep(int.Parse(cmd.Substring(6))); continue; }
                if (cmd.StartsWith("row ")) { var p = cmd.Split(' '); try { Row(p[1], int.Parse(p[2]), p[3]); } catch (Exception e) { _out.WriteLine(e.ToString()); } foreach (var c in Device.Crashes) _out.WriteLine(c.ToString()); _out.WriteLine(Device.Command("screen")); continue; }
                foreach (var c in Device.Crashes) _out.WriteLine(c.ToString());
                _out.WriteLine(Device.Command(cmd));
            }
        }
    }
}
