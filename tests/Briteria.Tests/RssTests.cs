using Briteria.BusinessLogic;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>The RSS page's feed: RepoManager.RSSFeedRepository reads an RSS 2.0 feed over HTTP.</summary>
    public class RssTests : IDisposable
    {
        const string Feed = "<?xml version=\"1.0\"?><rss version=\"2.0\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:content=\"http://purl.org/rss/1.0/modules/content/\"><channel><title>Park news</title>"
            + "<item><title>Alarm on Wild Mouse</title><link>http://127.0.0.1/a/1</link><pubDate>Tue, 10 Jun 2025 08:00:00 GMT</pubDate><dc:creator>mrossi</dc:creator><description>Brake sensor</description><content:encoded>Brake sensor 3 raised</content:encoded></item>"
            + "<item><title>New discussion</title><link>http://127.0.0.1/d/7</link><category>Messages</category><description>Weekly check</description></item>"
            + "</channel></rss>";

        readonly HttpListener _listener = new HttpListener();
        readonly string _url;

        public RssTests()
        {
            // HttpListener needs an explicit port, so a free one is found with a TcpListener on
            // port 0 and released for it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _url = $"http://127.0.0.1:{port}/rss.xml";
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            // Serves Feed to every request for as long as the listener runs.
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var ctx = await _listener.GetContextAsync();
                    var body = Encoding.UTF8.GetBytes(Feed);
                    ctx.Response.ContentType = "application/rss+xml";
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
            RepoManager.Initialize();
        }

        public void Dispose() => _listener.Close();

        [Fact]
        public void Feed_ItemsComeWithTheirSourceContraction_ContentFallsBackToDescription()
        {
            // The second argument is copied into every item's Contraction.
            var items = RepoManager.RSSFeedRepository.GetRSSFeedItems(_url, "PN");

            Assert.Equal(new[] { "Alarm on Wild Mouse", "New discussion" }, items.Select(i => i.Title));
            Assert.All(items, i => Assert.Equal("PN", i.Contraction));
            Assert.Equal("http://127.0.0.1/d/7", items[1].Link);
            Assert.Equal("mrossi", items[0].Creator);
            // pubDate is given in GMT; comparing after ToUniversalTime keeps the local time zone
            // out of it.
            Assert.Equal(new DateTime(2025, 6, 10, 8, 0, 0, DateTimeKind.Utc), items[0].PubDate.ToUniversalTime());
            Assert.Equal("Brake sensor 3 raised", items[0].Content);
            // The second item has no content:encoded, so Content falls back to its description.
            Assert.Equal("Weekly check", items[1].Content);
        }

        [Fact]
        public void UnreachableFeed_FailsToTheCaller()
        {
            // With the listener closed the request cannot connect, and the WebException reaches
            // the caller as it is.
            _listener.Close();

            Assert.Throws<WebException>(() => RepoManager.RSSFeedRepository.GetRSSFeedItems(_url, null));
        }
    }
}
