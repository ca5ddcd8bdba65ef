using Android;
using Android.Widget;
using Briteria.Common;
using rides.protocol;
using System;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>Sign-in (Login) and the main menu on the device stand-in against the park server stand-in.</summary>
    [Collection("Device")]
    public class LoginTests : IDisposable
    {
        readonly AppDevice _device = new AppDevice();

        public void Dispose() => _device.Dispose();

        [Fact]
        public void SeededUser_SignsInOnline_AndStopsAtTheLicenceExpiredNotice()
        {
            _device.Start();

            Assert.Equal(AppDevice.Text("Msg_Login_opera_expired"), _device.SignInOnLogin("mrossi", "rossi2024"));
            Assert.Equal("Login", _device.Screen);
        }

        [Fact]
        public void WrongPassword_IsRefusedByTheServer_WithTheInvalidCredentialsToast()
        {
            _device.Start();

            Assert.Equal(AppDevice.Text("Msg_Login_invalid_credential"), _device.SignInOnLogin("mrossi", "wrong"));
            Assert.Equal("Login", _device.Screen);
        }

        [Fact]
        public void EmptyUserWithPasswordConfig_OpensTheConfiguration()
        {
            _device.Start();

            _device.SignInOnLogin("", "config");
            Assert.Equal("Config", _device.Screen);
        }

        [Fact]
        public void WithoutServer_SignsInOffline_AgainstTheUserDatabase()
        {
            _device.SignInBehindLicenceCheck();
            _device.StopServer();
            _device.Start();

            Assert.Equal(AppDevice.Text("Msg_Login_invalid_credential"), _device.SignInOnLogin("mrossi", "wrong"));
            Assert.Equal("", _device.SignInOnLogin("mrossi", "rossi2024"));
            Assert.Equal("MainMenu", _device.Screen);
            Assert.Equal(Guid.Empty, AppSettings.SessionToken);
        }

        [Fact]
        public void UserUnknownOnTheDevice_CannotSignInOffline()
        {
            _device.StopServer();
            _device.Start();

            Assert.Equal(AppDevice.Text("Msg_Login_firt_init_server_unavailable"), _device.SignInOnLogin("mrossi", "rossi2024"));
        }

        [Fact]
        public void MainMenu_SignOut_ClosesTheServerSession_AndReturnsToLogin()
        {
            _device.SignInBehindLicenceCheck();
            var token = AppSettings.SessionToken;
            Assert.Equal("MainMenu", _device.Screen);

            Device.Click("btnMainVisitCard");
            Device.PressDialogButton("Log off");
            Device.WaitIdle(30000);

            Assert.Equal("Login", _device.Screen);
            Assert.False(((ResIsAlive)_device.Server.Park.Execute(new CmdIsAlive { TokenGuid = token })).Alive);
        }
    }
}
