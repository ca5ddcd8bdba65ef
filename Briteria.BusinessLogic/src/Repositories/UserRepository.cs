using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteria.Business.Repositories;
using Briteria.Common;
using Briteria.Utils;
using rides.protocol;

namespace Briteria.BusinessLogic.Repositories
{
    public class UserRepository : IUserRepository
    {
        /// <summary>Logs in on the server in use; the reply (ResLogin or ResException) is the caller's to read.</summary>
        public async Task<ResBase> Login(string _userID, string _userPW, string _deviceUDID, SessionToken _sessTok, bool IsLocalConnected, string PasswordEncrypted, bool _closeOtherSession)
        {
            // An encrypted password, when given, is sent in place of the plain one. A null session
            // token is sent as Guid.Empty; otherwise Guid.Parse throws if the token's Guid text is
            // not a valid GUID.
            CmdLogin cmd = new CmdLogin
            {
                Username = _userID,
                Password = string.IsNullOrEmpty(PasswordEncrypted) ? _userPW : PasswordEncrypted,
                DeviceId = _deviceUDID,
                IsLocalConnected = IsLocalConnected,
                CloseOtherActiveSession = _closeOtherSession,
                UtcNow = DateTime.UtcNow,
                TokenGuid = _sessTok == null ? Guid.Empty : Guid.Parse(_sessTok.Guid)
            };
            return await RRWebService.RRBaseTask(cmd);
        }

        /// <summary>Null when the session is closed, else the server's error code.</summary>
        public async Task<string> LogoutTask(SessionToken _sessionToken, string _deviceUDID)
        {
            CmdLogout cmd = new CmdLogout { DeviceId = _deviceUDID, TokenGuid = _sessionToken == null ? Guid.Empty : Guid.Parse(_sessionToken.Guid) };
            ResBase res = await RRWebService.RRBaseTask(cmd);
            // A null reply also yields null, the same as a closed session.
            return res is ResException ? ((ResException)res)._dwec.ToString() : null;
        }

        public async Task<User> GetUserInfo(int userId)
        {
            return await RepoDBManager.RepoDBManager.DBUser.GetUser(userId);
        }

        public async Task<User> GetUserInfoOnline(int userId)
        {
            // Null when the reply is not a ResGetUserInfo, for example an error reply.
            return (await RRWebService.RRBaseTask(new CmdGetUserInfo { TokenGuid = AppSettings.SessionToken, UserId = userId }) as ResGetUserInfo)?.User;
        }

        public async Task<List<User>> GetUserList()
        {
            return (await RRWebService.RRBaseTask(new CmdGetUsersList { TokenGuid = AppSettings.SessionToken }) as ResGetUsersList)?.Users;
        }

        public async Task<List<string>> GetUserNames(List<int> list)
        {
            List<User> users = await GetUserList() ?? new List<User>();
            // The result keeps the order and length of list. An id with no matching user, or a
            // failed list fetch, gives a null entry. Each id scans the whole user list.
            return list.Select(id => users.FirstOrDefault(u => u.UserId == id)?.Username).ToList();
        }

        public async Task<byte[]> GetUserPhoto(int userId)
        {
            // Null when no thumbnail is stored for the user.
            return (await RepoDBManager.RepoDBManager.DBAttachment.GetUserPhotoThumbnailAsync(userId))?.Content;
        }
    }
}
