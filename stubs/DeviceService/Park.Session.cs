// Stand-in for the park server (DeviceService.asmx): session and device registration commands.
using rides.protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using Codes = rides.protocol.ProtocolException.ErrorCodes;

namespace Briteria.DeviceService
{
    public class Session
    {
        public Guid Token;
        public User User;
        public string DeviceId;
        public string DeviceName;
        public DateTime ExpiresAt;
    }

    public partial class Park
    {
        readonly List<Session> _sessions = new List<Session>();
        // (UserId, DeviceUDID) -> (IP address, port) for notifications
        readonly Dictionary<(int, string), (string Ip, int Port)> _ipAddresses = new Dictionary<(int, string), (string, int)>();
        // DeviceUId -> GCM registration id
        readonly Dictionary<string, string> _gcmIds = new Dictionary<string, string>();

        /// <summary>Ends every session, as the server's idle timeout does.</summary>
        public void ExpireSessions()
        {
            lock (this)
                _sessions.Clear();
        }

        /// <summary>The live session of the command's token: TokenGuid (modern client), else Token.Guid (older callers).</summary>
        Session LiveSession(CmdBase cmd)
        {
            var token = cmd.TokenGuid;
            if (token == Guid.Empty && cmd.Token != null)
                Guid.TryParse(cmd.Token.Guid, out token);
            _sessions.RemoveAll(s => s.ExpiresAt <= Now);
            return token == Guid.Empty ? null : _sessions.FirstOrDefault(s => s.Token == token);
        }

        void RegisterSession()
        {
            On<CmdIsAlive>((c, s) => new ResIsAlive { Alive = s != null }, true);
            On<CmdLogin>(Login, true);
            On<CmdLogout>((c, s) => new ResLogout { Success = _sessions.Remove(s) });
            On<CmdGetServerUtcNow>((c, s) => new ResGetServerUtcNow { UtcNow = Now });
            On<CmdServerDateTime>((c, s) => new ResServerDateTime { Time = Now });
            On<CmdSetUserIpAddress>(SetUserIpAddress);
            On<CmdDelUserIpAddress>((c, s) => new ResDelUserIpAddress
            {
                Success = _ipAddresses.Keys.Where(k => k.Item2 == c.DeviceUDID && (string.IsNullOrEmpty(c.IpAddress) || _ipAddresses[k].Ip == c.IpAddress))
                    .ToList().Count(k => _ipAddresses.Remove(k)) > 0
            });
            On<CmdSetGCMRegistrationId>((c, s) =>
            {
                _gcmIds[c.DeviceUId] = c.GCMRegistrationId;
                return new ResSetGCMRegistrationId { Success = true };
            });
        }

        ResBase Login(CmdLogin c, Session current)
        {
            var name = c.Username?.Substring(c.Username.IndexOf('\\') + 1);
            var user = Data.Users.FirstOrDefault(u => string.Equals(u.Username, name, StringComparison.OrdinalIgnoreCase));
            if (user == null || !user.Enabled || user.Password != c.Password)
                return Error(Codes.invalidUserOrPassword);

            var device = Data.Devices.FirstOrDefault(d => d.DeviceId == c.DeviceId);
            if (device == null && Data.Server.AutoRegisterDevices && !string.IsNullOrEmpty(c.DeviceId))
                Data.Devices.Add(device = new Device { DeviceId = c.DeviceId, Enabled = true });
            if (device == null || !device.Enabled)
                return Error(Codes.deviceNotEnabled);
            if (device.UserIds.Count > 0 && !device.UserIds.Contains(user.UserId))
                return Error(Codes.incorrectDevice);

            if (!string.IsNullOrEmpty(Data.Server.MinClientVersion)
                && !(Version.TryParse(c.ClientVersion, out var version) && version >= Version.Parse(Data.Server.MinClientVersion)))
                return Error(Codes.clientOutOfDate);
            if (Math.Abs((c.UtcNow.ToUniversalTime() - Now).TotalSeconds) > Data.Server.MaxClockSkewSeconds)
                return Error(Codes.utcTimeOutOfSync);

            var others = _sessions.Where(s => s.User == user && s != current).ToList();
            if (others.Count > 0 && !c.CloseOtherActiveSession)
                return new ResLogin { OtherActiveSession = new OtherActiveSession { DeviceName = others[0].DeviceName, IsSameDevice = others[0].DeviceId == c.DeviceId } };
            _sessions.RemoveAll(s => s.User == user);

            var session = new Session { Token = Guid.NewGuid(), User = user, DeviceId = c.DeviceId, DeviceName = c.DeviceName, ExpiresAt = Now.AddMinutes(Data.Server.SessionMinutes) };
            _sessions.Add(session);
            var cfg = Data.Server;
            return new ResLogin
            {
                TokenGuid = session.Token,
                Token = new SessionToken
                {
                    Guid = session.Token.ToString("N"),
                    Expiration = session.ExpiresAt,
                    User = new User { UserId = user.UserId, Username = user.Username, FirstName = user.FirstName, LastName = user.LastName, UserProfile = user.UserProfile, PhotoAttachmentId = user.PhotoAttachmentId },
                    IsLocalConnected = c.IsLocalConnected
                },
                UserId = user.UserId,
                AttachmentId = user.PhotoAttachmentId,
                UserProfileId = (int)user.UserProfile,
                GcmApplicationId = cfg.GcmApplicationId,
                GcmRegistrationIdNeeded = !string.IsNullOrEmpty(cfg.GcmApplicationId) && !_gcmIds.ContainsKey(c.DeviceId),
                CustomStepsEnabled = cfg.CustomStepsEnabled,
                SpareParts = cfg.SpareParts,
                DeviceStatus = cfg.DeviceStatus,
                Ldap = cfg.Ldap,
                PlcPollingSeconds = cfg.PlcPollingSeconds,
                MaximumActivityRunningDays = cfg.MaximumActivityRunningDays,
                DiskSpaceIsRunningOut = cfg.DiskSpaceIsRunningOut,
                // No licence to grant here: the session stays valid, the client stops at its expiry notice.
                OperaIsExpired = true
            };
        }

        ResBase SetUserIpAddress(CmdSetUserIpAddress c, Session s)
        {
            var res = new ResSetUserIpAddress
            {
                Success = true,
                UserAlreadyRegistered = _ipAddresses.Keys.Any(k => k.Item1 == s.User.UserId),
                DeviceAlreadyRegistered = _ipAddresses.Keys.Any(k => k.Item2 == c.DeviceUDID),
                IpAlreadyRegistered = c.NewIpAddress != null && _ipAddresses.Values.Any(v => v.Ip == c.NewIpAddress)
            };
            _ipAddresses[(s.User.UserId, c.DeviceUDID)] = (c.NewIpAddress, c.Port);
            return res;
        }
    }
}
