using Android;
using Android.Widget;
using rides.protocol;
using Briteria.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>Messages (MessagesInOut, MessageView, MessageNew, SelectSubject) and the RSS page on the device stand-in against the park server stand-in.</summary>
    [Collection("Device")]
    public class MessageTests : IDisposable
    {
        readonly AppDevice _device = new AppDevice();

        public MessageTests()
        {
            // Every test starts signed in on the main menu.
            _device.SignInBehindLicenceCheck(); // mrossi
        }

        static void OpenMessages()
        {
            Device.Click("navMessages");
            Device.WaitIdle(30000);
        }

        public void Dispose() => _device.Dispose();

        /// <summary>
        /// Single throws if the id is missing or appears twice.
        /// </summary>
        Discussion Discussion(int id) => _device.Server.Park.Data.Discussions.Single(d => d.DiscussionId == id);

        /// <summary>The texts of the list's shown item views whose id ends with idEnd, in order.</summary>
        static string[] Items(string list, string idEnd)
        {
            // From the list's own line on; its items are the following lines indented deeper than
            // it.
            var lines = Device.Describe().Split('\n').SkipWhile(l => !l.Contains("#" + list + " ")).ToList();
            int Indent(string l) => l.Length - l.TrimStart().Length;
            // Indent of the nearest hidden view; lines deeper than it are skipped. E.g. a row
            // ending " gone" at indent 6 hides its children at 8 until a line at indent 6 or less.
            int gone = int.MaxValue;
            var texts = new List<string>();
            foreach (var l in lines.Skip(1).TakeWhile(l => Indent(l) > Indent(lines[0])))
            {
                // A line at or above the hidden view's indent ends that block, and may start a new
                // one if it is hidden itself.
                if (Indent(l) <= gone)
                    gone = l.EndsWith(" gone") ? Indent(l) : int.MaxValue;
                // An id ending in idEnd followed by a quoted text; the text cannot hold a quote.
                var m = Regex.Match(l, "#\\w*" + idEnd + " \"([^\"]*)\"");
                if (gone == int.MaxValue && m.Success)
                    texts.Add(m.Groups[1].Value);
            }
            return texts.ToArray();
        }

        [Fact]
        public void TabButtons_SwitchBetweenMailAndForum_AndATopicOpensWithItsCategory()
        {
            OpenMessages();
            Assert.Contains("Gearbox delivery", Items("MessageList", "Title"));

            Device.Click("UGen_TabButton_Button2");
            Assert.Equal(new[] { "River Rapids season opening", "Pump spare seals" }, Items("MessageList", "Title"));
            // Index 1 is the second topic as listed.
            Device.Item("MessageList", 1);
            Device.WaitIdle(30000);
            Assert.Equal("Water rides: Pump spare seals", Device.Find<TextView>("discussDesc").Text);

            Device.Back();
            Device.WaitIdle(30000);
            Device.Click("UGen_TabButton_Button1");
            Assert.Contains("Thunder Loop brake fins", Items("MessageList", "Title"));
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void Discussion_ShowsItsMessagesNewestFirst_AndMarksThemReadOnTheServer()
        {
            OpenMessages();
            // Message 3 is still unread by user 2 before the discussion is opened.
            Assert.DoesNotContain(_device.Server.Park.Data.MessagesRead, r => r.MessageId == 3 && r.UserId == 2);

            Device.Item("MessageList", 1); // Thunder Loop brake fins
            Device.WaitIdle(30000);

            var texts = Items("bubbleListView", "textview3");
            // Newest first: the later reply comes before the earlier message.
            Assert.True(Array.IndexOf(texts, "Replace it before opening") < Array.IndexOf(texts, "Please check the brake fins today"));
            Assert.Contains(_device.Server.Park.Data.MessagesRead, r => r.MessageId == 3 && r.UserId == 2);
        }

        [Fact]
        public void Reply_GoesToTheOtherParticipants_AndShowsOnTop_AnEmptyReplyIsRefused()
        {
            OpenMessages();
            Device.Item("MessageList", 1);
            Device.WaitIdle(30000);
            Device.Click("addComment");
            Device.WaitIdle(30000);
            Device.Click(AppDevice.Text("ButtonGeneric_send"));
            Device.WaitIdle(30000);
            Assert.Equal(new[] { AppDevice.Text("Msg_MessageNew_missing_text") }, Device.TakeToasts());
            // Still only the 3 seeded messages: the empty reply added nothing.
            Assert.Equal(3, Discussion(1).Messages.Count);

            Device.TypeText("MessageNew_MessageString", "Fin 4 replaced");
            Device.Click(AppDevice.Text("ButtonGeneric_send"));
            Device.WaitIdle(30000);

            Assert.Equal("MessageView", _device.Screen);
            Assert.Equal("Fin 4 replaced", Items("bubbleListView", "textview3")[0]);
            var reply = Discussion(1).Messages.Last();
            Assert.Equal(("Fin 4 replaced", 2), (reply.Text, reply.Sender.UserId));
            // The sender is left out of the receivers, leaving user 1.
            Assert.Equal(new[] { 1 }, reply.Receivers.Select(u => u.UserId));
        }

        [Fact]
        public void TwoReplies_ShowOnTopOnceEach()
        {
            OpenMessages();
            Device.Item("MessageList", 1);
            Device.WaitIdle(30000);
            foreach (var text in new[] { "Fin 4 replaced", "Fin 5 replaced" })
            {
                Device.Click("addComment");
                Device.WaitIdle(30000);
                Device.TypeText("MessageNew_MessageString", text);
                Device.Click(AppDevice.Text("ButtonGeneric_send"));
                Device.WaitIdle(30000);
            }

            // Each reply exactly once, newest on top; a duplicate would shift the older ones down.
            Assert.Equal(new[] { "Fin 5 replaced", "Fin 4 replaced", "Replace it before opening" }, Items("bubbleListView", "textview3").Take(3));
        }

        [Fact]
        public void NewDiscussion_ToAPickedColleague_IsCreatedOnTheServer_AndListedOnTop_NotWithoutRecipients()
        {
            OpenMessages();
            Device.Click("layoutNewMessage");
            Device.WaitIdle(30000);
            Device.TypeText("MessageNew_Subject", "Night shift");
            Device.TypeText("MessageNew_MessageString", "Can you swap on Friday?");
            Device.Click(AppDevice.Text("ButtonGeneric_send"));
            Device.WaitIdle(30000);
            Assert.Equal(new[] { AppDevice.Text("Msg_MessageNew_missing_data") }, Device.TakeToasts());
            // No discussion was created without a recipient.
            Assert.Equal(5, _device.Server.Park.Data.Discussions.Count);

            Device.Click("MessageNew_Receiver");
            Device.WaitIdle(30000);
            Assert.Contains("lbianchi: Luca Bianchi", Device.Describe()); // the colleagues of mrossi's level: not himself
            Assert.DoesNotContain("mrossi: Mario Rossi", Device.Describe());
            // The first listed colleague, user 3 as checked below.
            Device.Click("UGen_ListItemButton_FrameLayout");
            Device.Click(AppDevice.Text("ButtonGeneric_save"));
            Device.WaitIdle(30000);
            Device.Click(AppDevice.Text("ButtonGeneric_send"));
            Device.WaitIdle(30000);

            Assert.Equal(new[] { AppDevice.Text("Msg_MessagesInOut_message_sent") }, Device.TakeToasts());
            Assert.Equal("Night shift", Items("MessageList", "Title")[0]);
            var created = _device.Server.Park.Data.Discussions.Last();
            Assert.Equal((DiscussionType.Mail, 2), (created.DiscussionType, created.DiscussionCreator.UserId));
            Assert.Equal(new[] { 3 }, created.Messages.Single().Receivers.Select(u => u.UserId));
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void RssPage_ListsTheItemsOfTheFeedsOfItsFeedFile()
        {
            using var feed = new HttpListener();
            // Port 0 makes the OS pick a free port; it is freed right away because HttpListener
            // needs a concrete port.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            feed.Prefixes.Add($"http://127.0.0.1:{port}/");
            feed.Start();
            // Only the first request is answered.
            feed.BeginGetContext(r =>
            {
                var ctx = feed.EndGetContext(r);
                var body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Park</title><item><title>Thunder Loop reopens</title>"
                    + "<link>http://127.0.0.1/n/1</link><pubDate>Tue, 10 Jun 2025 08:00:00 GMT</pubDate></item></channel></rss>");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }, null);
            // Each line of the feed file is URL;abbreviation, and the abbreviation is shown beside
            // every item of that feed.
            File.WriteAllLines(Path.Combine(App.Global.ConfigDataPath, "RSSFeedFile.txt"), new[] { $"http://127.0.0.1:{port}/rss.xml;PARK" });

            Device.Run(() => Device.CurrentActivity.StartActivity(new Android.Content.Intent(Device.CurrentActivity, Device.FindAppType("RSSPage"))
                .PutStringArrayListExtra("RSSPagePath", new List<string> { "RSS" })));
            // Up to 200 × 50 ms, about 10 s, for the feed to load.
            for (int i = 0; i < 200 && !Device.Describe().Contains("Thunder Loop reopens"); i++)
                System.Threading.Thread.Sleep(50);

            Assert.Equal(new[] { "Thunder Loop reopens" }, Items("RSSFeedFound", "rssFeedItemTitle"));
            Assert.Equal(new[] { "PARK" }, Items("RSSFeedFound", "feedAbbreviation"));
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void ForumSubjectFilter_ShowsOnlyTheTopicsOfThePickedCategory()
        {
            OpenMessages();
            Device.Click("UGen_TabButton_Button2");
            Device.Click("Layout_SelectSubjectHome");
            Device.WaitIdle(30000);
            // The clickable part is a sibling of the category text, so it is reached through the
            // text's parent.
            var item = ((Android.Views.View)Device.Find("Water rides").Parent).FindViewById(Device.IdOf("UGen_ListItemButton_FrameLayout"));
            Device.Run(() => item.PerformClick());
            Device.Click(AppDevice.Text("ButtonGeneric_save"));
            Device.WaitIdle(30000);

            Assert.Equal("MessagesInOut", _device.Screen);
            Assert.Equal(new[] { "Pump spare seals" }, Items("MessageList", "Title"));
        }
    }
}
