/*
 * Declares user session and profile access in the Briteria.Business.Repositories namespace: login
 * and logout, user info with an Online variant, the user list, names for a list of ids, and a
 * user's photo as raw bytes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using rides.protocol;

namespace Briteria.Business.Repositories
{
    public interface IUserRepository
    {
        Task<ResBase> Login(string _userID, string _userPW, string _deviceUDID, SessionToken _sessTok, bool IsLocalConnected, string PasswordEncrypted, bool _closeOtherSession);

        Task<string> LogoutTask(SessionToken _sessionToken, string _deviceUDID);

        Task<User> GetUserInfo(int userId);

        Task<User> GetUserInfoOnline(int userId);

        Task<List<User>> GetUserList();
        Task<List<string>> GetUserNames(List<int> list);


        Task<byte[]> GetUserPhoto(int userId);
    }
}
