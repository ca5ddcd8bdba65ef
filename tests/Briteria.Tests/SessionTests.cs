using Briteria.Common;
using Briteria.DeviceService;
using Briteria.WebServiceBKGround;
using rides.protocol;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TinyIoC;
using XLabs.Ioc;
using XLabs.Ioc.TinyIOC;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>Sign-in through ApiManager against the park server stand-in on a free loopback port.</summary>
    [Collection("Device")]
    public class SessionTests : IDisposable
    {
        /// <summary>
        /// Port 0 gives a free port; its Url is written into park 0 of the device configuration.
        /// </summary>
        readonly DeviceServer _server = DeviceServer.Start(0);

        public SessionTests()
        {
            var dir = Directory.CreateTempSubdirectory("briteria-session-").FullName;
            Android.Device.Root = Path.Combine(dir, "device");
            Android.Device.AssetsDir = Directory.CreateDirectory(Path.Combine(dir, "Assets")).FullName;
            // Park 0 points at this server; the URL is read back through GetParkConfiguration
            // rather than set directly.
            File.WriteAllText(Path.Combine(Android.Device.AssetsDir, "Config.xml"), "<configuration><appSettings><add key=\"ParkName0\" value=\"Test Park\" />"
                + "<add key=\"LocalWebServiceUrl0\" value=\"" + _server.Url + "\" /></appSettings></configuration>");
            var app = new Android.App.Application();
            Android.App.Application.Context = app;
            var container = new TinyIoCContainer();
            container.Register(new RRGlobal(app));
            Resolver.SetResolver(new TinyResolver(container));
            AppSettings.CurrentWebServiceUrl = App.Global.GetParkConfiguration(0).LocalWebServiceUrl;
            // The default account and device; tests that need another call SignInAs again.
            SignInAs("mrossi", "rossi2024", "TAB-WORKSHOP-01");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        static void SignInAs(string user, string password, string device)
        {
            // Only sets what the next LoginAsync presents; nothing is sent here.
            AppSettings.SetCurrentUser(0, user, password);
            AppSettings.SetCurrentDevice(device, "127.0.0.1");
        }

        ResLogin LoginElsewhere(string device)
        {
            // Executed straight on the server, so AppSettings on this device keep their own
            // session.
            return (ResLogin)_server.Park.Execute(new CmdLogin { Username = "mrossi", Password = "rossi2024", DeviceId = device, DeviceName = device, ClientVersion = "9.0", UtcNow = DateTime.UtcNow });
        }

        [Fact]
        public async Task Refusals_GiveTheirLoginResults()
        {
            SignInAs("mrossi", "wrong", "TAB-WORKSHOP-01");
            // Each device id draws its own refusal from the server's data: the retired tablet is
            // not enabled, the coaster tablet is the wrong device.
            Assert.Equal(LoginResult.ErrorInvalidCredentials, await ApiManager.LoginAsync());

            SignInAs("mrossi", "rossi2024", "TAB-RETIRED-03");
            Assert.Equal(LoginResult.DeviceNotEnabled, await ApiManager.LoginAsync());
            SignInAs("mrossi", "rossi2024", "TAB-COASTER-02");
            Assert.Equal(LoginResult.ErrorIncorrectDevice, await ApiManager.LoginAsync());

            SignInAs("mrossi", "rossi2024", "TAB-WORKSHOP-01");
            // With no skew allowed, any difference between the two clocks refuses the login.
            _server.Park.Data.Server.MaxClockSkewSeconds = 0;
            Assert.Equal(LoginResult.utcTimeOutOfSync, await ApiManager.LoginAsync());
            // Skew is still 0 here, yet the answer is ErrorClientOutOfDate: the version check
            // comes before the clock check.
            _server.Park.Data.Server.MinClientVersion = "99.0";
            Assert.Equal(LoginResult.ErrorClientOutOfDate, await ApiManager.LoginAsync());
            // None of the refusals leaves a session token behind.
            Assert.Equal(Guid.Empty, AppSettings.SessionToken);
        }

        [Fact]
        public async Task OtherLiveSession_IsReported_AndClosingItSignsIn()
        {
            // With a first online login already done, another live session is reported instead of
            // closed.
            AppSettings.FirstOnlineLoginDone = true;
            var other = LoginElsewhere("TAB-GATE-09");

            Assert.Equal(LoginResult.ErrorOtherActiveSession, await ApiManager.LoginAsync());
            Assert.Equal("TAB-GATE-09", AppSettings.OtherSessionDeviceName);

            Assert.Equal(LoginResult.Success, await ApiManager.LoginAsync(closeOtherSessions: true));
            // The other device's token is no longer alive once this device signed in with
            // closeOtherSessions.
            Assert.False(((ResIsAlive)_server.Park.Execute(new CmdIsAlive { TokenGuid = other.TokenGuid })).Alive);

            // a session this device lost track of is closed silently
            AppSettings.SessionToken = Guid.Empty;
            Assert.Equal(LoginResult.Success, await ApiManager.LoginAsync());
        }

        [Fact]
        public async Task Client_RefusedConnection_IsWebException_AndNoAnswer_IsTimeoutException()
        {
            // Accepts connections but never answers, so the call can only end in a
            // TimeoutException.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            using (var client = new DeviceServiceClient())
            {
                client.SetUrl("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/DeviceService.asmx");
                await Assert.ThrowsAsync<TimeoutException>(() => client.ExecuteAsync(new CmdIsAlive(), 1));
                // Once stopped, the port refuses connections, which surfaces as WebException
                // instead.
                silent.Stop();
                await Assert.ThrowsAsync<WebException>(() => client.ExecuteAsync(new CmdIsAlive(), 1));
                Assert.False(await client.IsConnectionAliveAsync());
            }
        }
    }
}
