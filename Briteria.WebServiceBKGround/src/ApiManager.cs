using Android.OS;
using Briteria.Common;
using Briteria.Logger;
using rides.protocol;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Briteria.WebServiceBKGround
{
    /// <summary>
    /// Static wrappers that build protocol commands with the session token and reduce each reply to
    /// a count, a flag or a LoginResult.
    /// </summary>
    public class ApiManager
    {
        #region Async/Await calls

        public static async Task<int> NewMailMessagesCount()
        {
            var cmd = new CmdGetDiscussionsCounter();
            cmd.TokenGuid = AppSettings.SessionToken;
            cmd.DiscussionType = DiscussionType.Mail;
            cmd.Unread = true;

            var result = await TryExecuteAsync<ResGetDiscussionsCounter>(cmd);
            // Any failure, including a missing connection, reads as 0 unread.
            return result.Result != null ? ((ResGetDiscussionsCounter)result.Result).MessageCounter : 0;
        }

        public static async Task<int> NewTopicMessagesCount()
        {
            var cmd = new CmdGetDiscussionsCounter();
            cmd.TokenGuid = AppSettings.SessionToken;
            cmd.DiscussionType = DiscussionType.Topic;
            cmd.Unread = true;

            var result = await TryExecuteAsync<ResGetDiscussionsCounter>(cmd);
            // Topic messages use DiscussionCounter, while mail uses MessageCounter.
            return result.Result != null ? ((ResGetDiscussionsCounter)result.Result).DiscussionCounter : 0;
        }

        public static async Task<int> NewAlarmCount()
        {
            var cmd = new CmdCheckAlarmsCount();
            cmd.TokenGuid = AppSettings.SessionToken;
            cmd.PlcId = 2;

            var result = await TryExecuteAsync<ResCheckAlarmsCount>(cmd);
            return result.Result != null ? ((ResCheckAlarmsCount)result.Result).AlarmsNumber : 0;
        }

        public static bool RegisterDeviceForNotification()
        {
            var device = AppSettings.CurrentDevice;

            var cmdSetIp = new CmdSetUserIpAddress();
            cmdSetIp.TokenGuid = AppSettings.SessionToken;
            cmdSetIp.DeviceUDID = device.DeviceId;
            // The device IP is sent only on a local connection. Otherwise null is sent.
            cmdSetIp.NewIpAddress = AppSettings.LocalConnection ? device.IpAddress : null;
            cmdSetIp.Port = 8085;

            var result = TryExecute<ResSetUserIpAddress>(cmdSetIp);
            // True whenever the reply has the expected type. Its content is not checked.
            return result.Result != null;
        }

        public static async Task<bool> RegisterDeviceForNotificationAsync()
        {
            var device = AppSettings.CurrentDevice;

            var cmdSetIp = new CmdSetUserIpAddress();
            cmdSetIp.TokenGuid = AppSettings.SessionToken;
            cmdSetIp.DeviceUDID = device.DeviceId;
            cmdSetIp.NewIpAddress = AppSettings.LocalConnection ? device.IpAddress : null;
            cmdSetIp.Port = 8085;

            var result = await TryExecuteAsync<ResSetUserIpAddress>(cmdSetIp);
            return result.Result != null;
        }

        public static bool RegisterDeviceForGcmNotification(string token)
        {
            // An empty token returns false without contacting the server.
            if (string.IsNullOrEmpty(token))
                return false;

            var cmd = new CmdSetGCMRegistrationId
            {
                DeviceUId = AppSettings.CurrentDevice.DeviceId,
                GCMRegistrationId = token
            };
            cmd.TokenGuid = AppSettings.SessionToken;

            var result = TryExecute<ResSetGCMRegistrationId>(cmd);
            // Needs both a typed reply and the server's Success flag.
            return result.Result != null && ((ResSetGCMRegistrationId)result.Result).Success;
        }

        public static async Task<bool> RegisterDeviceForGcmNotificationAsync(string token)
        {
            if (string.IsNullOrEmpty(token))
                return false;

            var cmd = new CmdSetGCMRegistrationId
            {
                DeviceUId = AppSettings.CurrentDevice.DeviceId,
                GCMRegistrationId = token
            };
            cmd.TokenGuid = AppSettings.SessionToken;

            var result = await TryExecuteAsync<ResSetGCMRegistrationId>(cmd);
            return result.Result != null && ((ResSetGCMRegistrationId)result.Result).Success;
        }

        public static LoginResult Login(bool closeOtherSessions = false, DeviceServiceClient client = null, bool nestedCall = false)
        {
            // Check if cached session token is still valid before login
            var cachedSessionToken = AppSettings.SessionToken;
            // A cached token is checked with IsAlive first, so a live session skips the credential
            // login.
            if (cachedSessionToken != Guid.Empty)
            {
                var cmdIsAlive = new CmdIsAlive();
                cmdIsAlive.TokenGuid = cachedSessionToken;

                var aliveBefore = System.DateTime.Now;
                ApiTaskResult result;
                // Only ConnectionUnavailable is retried, once a second, until 7 s have passed.
                // Instant failures give attempts at 0 to 7 s, 8 in all. Any other outcome stops at
                // once and, unless Alive is true, falls through to the credential login.
                do
                {
                    result = TryExecute<ResIsAlive>(cmdIsAlive, client);
                    if (result.ErrorCode == ApiTaskErrorCode.ConnectionUnavailable)
                    {
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        break;
                    }
                } while (result.ErrorCode == ApiTaskErrorCode.ConnectionUnavailable && System.DateTime.Now - aliveBefore <= new TimeSpan(0, 0, 0, 0, 7000));
                if (result.Result != null && ((ResIsAlive)result.Result).Alive)
                    return LoginResult.Success;
            }

            // Cached session token is not valid anymore, login with credentials

            // Get current user information
            var current = AppSettings.CurrentUser;

            var cmd = new CmdLogin();
            cmd.Username = current.Username;
            cmd.Password = current.Password;
            cmd.DeviceId = AppSettings.CurrentDevice.DeviceId;
            cmd.CloseOtherActiveSession = closeOtherSessions;
            cmd.ClientVersion = Briteria.Common.App.Global.AppVersion;
            cmd.UtcNow = DateTime.UtcNow;

            cmd.DeviceName = Build.Model;

            // A timeout returns before the try, so the finally never releases a semaphore this
            // call did not get. Nested calls already run under the outer call's hold.
            if (!nestedCall && !AppSettings.SemaphoreUpdateSessionToken.Wait(30000))
                return LoginResult.ErrorGeneric;

            try
            {
                // Read under the semaphore, so it reflects a token saved by a login that just
                // finished.
                cmd.TokenGuid = AppSettings.SessionToken;
                var result = TryExecute<ResLogin>(cmd, client);
                if (result.Result != null)
                {
                    var loginResult = (ResLogin)result.Result;
                    if (loginResult.OtherActiveSession != null)
                    {
                        // Save Information about other device session
                        AppSettings.OtherSessionDeviceName = loginResult.OtherActiveSession.DeviceName;

                        // If it's first login, we always override the other session silently
                        if ((!AppSettings.FirstOnlineLoginDone || loginResult.OtherActiveSession.IsSameDevice) && !nestedCall)
                        {
                            if (AppSettings.FirstOnlineLoginDone)
                                Logger.Logger.Default.Log("Forcing close OtherActiveSession even if it's not the first online login");
                            // Retries with CloseOtherActiveSession set, inside the hold this call
                            // already has.
                            return Login(true, client, true);
                        }
                        else
                            return LoginResult.ErrorOtherActiveSession;
                    }

                    // Save updated user data
                    current.UserId = loginResult.UserId;
                    current.AttachmentId = loginResult.AttachmentId;
                    current.UserProfileId = loginResult.UserProfileId;
                    // User data is stored before the new token, and FirstOnlineLoginDone is set
                    // last.
                    AppSettings.SetCurrentUser(current.UserId, current.Username, current.Password, current.UserProfileId, current.AttachmentId);

                    // Save new Session Token
                    AppSettings.SessionToken = loginResult.TokenGuid;

                    AppSettings.GcmRegistrationRequired = loginResult.GcmRegistrationIdNeeded;
                    AppSettings.GcmApplicationId = loginResult.GcmApplicationId;
                    // Only LoginAsync also stores the feature settings. This method leaves them as
                    // they were.
                    AppSettings.FirstOnlineLoginDone = true; // When opera server replies to login, we'll assume that it worked and we have an online connection

                    return LoginResult.Success;
                }
                else if (result.ApiErrorCode == ProtocolException.ErrorCodes.invalidUserOrPassword)
                {
                    return LoginResult.ErrorInvalidCredentials;
                }
                else if (result.ApiErrorCode == ProtocolException.ErrorCodes.incorrectDevice)
                {
                    return LoginResult.ErrorIncorrectDevice;
                }
                else if (result.ApiErrorCode == ProtocolException.ErrorCodes.clientOutOfDate)
                {
                    return LoginResult.ErrorClientOutOfDate;
                }
                else if (result.ApiErrorCode == ProtocolException.ErrorCodes.utcTimeOutOfSync)
                {
                    return LoginResult.utcTimeOutOfSync;
                }
                else
                {
                    return LoginResult.ErrorGeneric;
                }
            }
            finally
            {
                // Paired with the Wait above. Nested calls neither wait nor release.
                if (!nestedCall)
                    AppSettings.SemaphoreUpdateSessionToken.Release();
            }
        }

        /// <summary>
        /// Same flow as Login. When silentOverrideSessionAllowed is false, any other active session
        /// gives ErrorOtherActiveSession.
        /// </summary>
        public static async Task<LoginResult> LoginAsync(bool closeOtherSessions = false, DeviceServiceClient client = null, bool silentOverrideSessionAllowed = true, bool nestedCall = false)
        {
            // Check if cached session token is still valid before login
            var cachedSessionToken = AppSettings.SessionToken;
            if (cachedSessionToken != Guid.Empty)
            {
                var cmdIsAlive = new CmdIsAlive();
                cmdIsAlive.TokenGuid = cachedSessionToken;

                var aliveBefore = System.DateTime.Now;
                ApiTaskResult result;
                do
                {
                    // Thread.Sleep between attempts holds the thread; the retry timing is the same
                    // as in Login.
                    result = await TryExecuteAsync<ResIsAlive>(cmdIsAlive, client);
                    if (result.ErrorCode == ApiTaskErrorCode.ConnectionUnavailable)
                        Thread.Sleep(1000);
                    else
                        break;
                } while (result.ErrorCode == ApiTaskErrorCode.ConnectionUnavailable && System.DateTime.Now - aliveBefore <= new TimeSpan(0, 0, 0, 0, 7000));
                if (result.Result != null && ((ResIsAlive)result.Result).Alive)
                    return LoginResult.Success;
            }

            // Cached session token is not valid anymore, login with credentials

            // Get current user information
            var user = AppSettings.CurrentUser;

            var cmd = new CmdLogin();
            cmd.Username = user.Username;
            cmd.Password = user.Password;
            cmd.DeviceId = AppSettings.CurrentDevice.DeviceId;
            cmd.CloseOtherActiveSession = closeOtherSessions;
            cmd.ClientVersion = Briteria.Common.App.Global.AppVersion;
            cmd.UtcNow = DateTime.UtcNow;

            cmd.DeviceName = Build.Model;

            // A timeout returns before the try, so nothing is released that was not acquired.
            if (!nestedCall && !AppSettings.SemaphoreUpdateSessionToken.Wait(30000))
                return LoginResult.ErrorGeneric;

            try
            {
                cmd.TokenGuid = AppSettings.SessionToken;
                var result = await TryExecuteAsync<ResLogin>(cmd, client);
                if (result.Result != null)
                {
                    var loginResult = (ResLogin)result.Result;
                    if (loginResult.OtherActiveSession != null)
                    {
                        // Save Information about other device session
                        AppSettings.OtherSessionDeviceName = loginResult.OtherActiveSession.DeviceName;

                        // If it's first login, we always override the other session silently
                        if ((!AppSettings.FirstOnlineLoginDone || loginResult.OtherActiveSession.IsSameDevice) && !nestedCall && silentOverrideSessionAllowed)
                        {
                            if (AppSettings.FirstOnlineLoginDone)
                                Logger.Logger.Default.Log("Forcing close OtherActiveSession even if it's not the first online login");
                            // nestedCall true stops further recursion and skips the semaphore the
                            // outer call holds.
                            return await LoginAsync(true, client, true, true);
                        }
                        else
                            return LoginResult.ErrorOtherActiveSession;
                    }

                    // Save updated user data
                    user.UserId = loginResult.UserId;
                    user.AttachmentId = loginResult.AttachmentId;
                    user.UserProfileId = loginResult.UserProfileId;
                    AppSettings.SetCurrentUser(user.UserId, user.Username, user.Password, user.UserProfileId, user.AttachmentId);

                    // Save new Session Token
                    AppSettings.SessionToken = loginResult.TokenGuid;

                    AppSettings.GcmRegistrationRequired = loginResult.GcmRegistrationIdNeeded;
                    AppSettings.GcmApplicationId = loginResult.GcmApplicationId;
                    AppSettings.FirstOnlineLoginDone = true; // When opera server replies to login, we'll assume that it worked and we have an online connection
                    // These come from every successful credential login, and not when a cached
                    // token is still alive.
                    AppSettings.CustomStepsEnabled = loginResult.CustomStepsEnabled;
                    AppSettings.SparePartsEnabled = loginResult.SpareParts;
                    AppSettings.DeviceStatusEnabled = loginResult.DeviceStatus;
                    AppSettings.LdapEnabled = loginResult.Ldap;
                    AppSettings.PlcPollingSeconds = loginResult.PlcPollingSeconds;
                    AppSettings.MaximumActivityRunningDays = loginResult.MaximumActivityRunningDays;
                    AppSettings.OperaIsExpiredEnabled = loginResult.OperaIsExpired;
                    AppSettings.DiskSpaceIsRunningOut = loginResult.DiskSpaceIsRunningOut;

                    return LoginResult.Success;
                }
                else if (result.ApiErrorCode == ProtocolException.ErrorCodes.invalidUserOrPassword)
                {
                    return LoginResult.ErrorInvalidCredentials;
                }
                else if (result.ApiErrorCode == ProtocolException.ErrorCodes.incorrectDevice)
                {
                    return LoginResult.ErrorIncorrectDevice;
                }
                else if (result.ApiErrorCode == ProtocolException.ErrorCodes.clientOutOfDate)
                {
                    return LoginResult.ErrorClientOutOfDate;
                }
                else if (result.ApiErrorCode == ProtocolException.ErrorCodes.utcTimeOutOfSync)
                {
                    return LoginResult.utcTimeOutOfSync;
                }
                else if (result.ApiErrorCode == ProtocolException.ErrorCodes.diskSpaceIsFull)
                {
                    return LoginResult.ErrorDiskIsFull;
                }
                else if (result.ApiErrorCode == ProtocolException.ErrorCodes.opera_expired)
                {
                    return LoginResult.ErrorTemporarilySuspended;
                }
                else if (result.ApiErrorCode == ProtocolException.ErrorCodes.deviceNotEnabled)
                {
                    return LoginResult.DeviceNotEnabled;
                }
                else
                {
                    return LoginResult.ErrorGeneric;
                }
            }
            finally
            {
                if (!nestedCall)
                    AppSettings.SemaphoreUpdateSessionToken.Release();
            }
        }

        /// <summary>
        /// Only four codes map to specific results. Any other code, including a UTC mismatch, gives
        /// ErrorGeneric.
        /// </summary>
        public static LoginResult ConvertLoginResult(ProtocolException.ErrorCodes errorCode)
        {
            if (errorCode == ProtocolException.ErrorCodes.invalidUserOrPassword)
            {
                return LoginResult.ErrorInvalidCredentials;
            }
            else if (errorCode == ProtocolException.ErrorCodes.incorrectDevice)
            {
                return LoginResult.ErrorIncorrectDevice;
            }
            else if (errorCode == ProtocolException.ErrorCodes.clientOutOfDate)
            {
                return LoginResult.ErrorClientOutOfDate;
            }
            else if (errorCode == ProtocolException.ErrorCodes.deviceNotEnabled)
            {
                return LoginResult.DeviceNotEnabled;
            }
            else
            {
                return LoginResult.ErrorGeneric;
            }
        }

        /// <summary>
        /// ErrorOtherActiveSession throws instead of returning. Every other result not listed,
        /// Success included, gives undefined.
        /// </summary>
        public static ProtocolException.ErrorCodes ConvertLoginResult(LoginResult result)
        {
            if (result == LoginResult.ErrorInvalidCredentials)
            {
                return ProtocolException.ErrorCodes.invalidUserOrPassword;
            }
            else if (result == LoginResult.ErrorIncorrectDevice)
            {
                return ProtocolException.ErrorCodes.incorrectDevice;
            }
            else if (result == LoginResult.ErrorClientOutOfDate)
            {
                return ProtocolException.ErrorCodes.clientOutOfDate;
            }
            else if (result == LoginResult.ErrorOtherActiveSession)
            {
                throw new OtherActiveSessionException();
            }
            else
            {
                return ProtocolException.ErrorCodes.undefined; // That's usually what we are getting from the login 
            }
        }

        public static bool Logout()
        {
            var cmd = new CmdLogout();
            cmd.DeviceId = AppSettings.CurrentDevice.DeviceId;
            cmd.TokenGuid = AppSettings.SessionToken;

            var result = TryExecute<ResLogout>(cmd);
            // True only with a typed reply whose Success flag is set.
            return (result.Result != null && ((ResLogout)result.Result).Success);
        }

        public static async Task<bool> LogoutAsync()
        {
            var cmd = new CmdLogout();
            cmd.DeviceId = AppSettings.CurrentDevice.DeviceId;
            cmd.TokenGuid = AppSettings.SessionToken;

            var result = await TryExecuteAsync<ResLogout>(cmd);
            return (result.Result != null && ((ResLogout)result.Result).Success);
        }

        #endregion

        #region Asynchronous calls

        /// <summary>
        /// Never throws: every outcome becomes an ApiTaskResult. Without a client, one is created
        /// for CurrentWebServiceUrl and disposed afterwards. A passed client is left open.
        /// </summary>
        private static ApiTaskResult TryExecute<TRes>(CmdBase cmd, DeviceServiceClient client = null) where TRes : ResBase
        {
            DeviceServiceClient localClient = null;
            bool clientDisposable = false;
            try
            {
                if (client == null)
                {
                    clientDisposable = true;
                    localClient = new DeviceServiceClient();
                    localClient.SetUrl(AppSettings.CurrentWebServiceUrl);
                }
                else
                {
                    localClient = client;
                }

                {
                    var result = localClient.Execute(cmd);
                    // An expected reply becomes Result. A ResException carries the server's error
                    // code. Anything else counts as an invalid response.
                    if (result is TRes)
                        return ApiTaskResult.FromResult((TRes)result);
                    else if (result is ResException)
                        return ApiTaskResult.FromApiError(((ResException)result)._dwec);
                    else
                        return ApiTaskResult.FromGenericError(ApiTaskErrorCode.InvalidResponse);
                }
            }
            catch (System.Net.WebException)
            {
                // Connection to web service is missing
                return ApiTaskResult.FromGenericError(ApiTaskErrorCode.ConnectionUnavailable);
            }
            catch (TimeoutException)
            {
                return ApiTaskResult.FromGenericError(ApiTaskErrorCode.OperationTimeout);
            }
            catch (System.Exception)
            {
                return ApiTaskResult.FromGenericError(ApiTaskErrorCode.Undefined);
            }
            finally
            {
                if (clientDisposable && localClient != null)
                {
                    localClient.Dispose();
                    localClient = null;
                }
            }
        }


        /// <summary>
        /// Same contract as TryExecute: never throws, and a client it creates itself is disposed.
        /// </summary>
        private static async Task<ApiTaskResult> TryExecuteAsync<TRes>(CmdBase cmd, DeviceServiceClient client = null) where TRes : ResBase
        {
            DeviceServiceClient localClient = null;
            bool clientDisposable = false;
            try
            {
                if (client == null)
                {
                    clientDisposable = true;
                    localClient = new DeviceServiceClient();
                    localClient.SetUrl(AppSettings.CurrentWebServiceUrl);
                }
                else
                {
                    localClient = client;
                }

                {
                    var result = await localClient.ExecuteAsync(cmd, 0);
                    // The same three-way reply mapping as in TryExecute.
                    if (result is TRes)
                        return ApiTaskResult.FromResult((TRes)result);
                    else if (result is ResException)
                        return ApiTaskResult.FromApiError(((ResException)result)._dwec);
                    else
                        return ApiTaskResult.FromGenericError(ApiTaskErrorCode.InvalidResponse);
                }
            }
            catch (System.Net.WebException)
            {
                // Connection to web service is missing
                return ApiTaskResult.FromGenericError(ApiTaskErrorCode.ConnectionUnavailable);
            }
            catch (TimeoutException)
            {
                return ApiTaskResult.FromGenericError(ApiTaskErrorCode.OperationTimeout);
            }
            catch (System.Exception)
            {
                return ApiTaskResult.FromGenericError(ApiTaskErrorCode.Undefined);
            }
            finally
            {
                if (clientDisposable && localClient != null)
                {
                    localClient.Dispose();
                    localClient = null;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Result is non-null only with ErrorCode None. ApiErrorCode is meaningful only when ErrorCode
    /// is ApiError. Callers test Result for success.
    /// </summary>
    public class ApiTaskResult
    {
        public static ApiTaskResult FromResult(ResBase res)
        {
            return new ApiTaskResult
            {
                Result = res,
                ErrorCode = ApiTaskErrorCode.None,
                ApiErrorCode = ProtocolException.ErrorCodes.none
            };
        }

        public static ApiTaskResult FromGenericError(ApiTaskErrorCode error)
        {
            return new ApiTaskResult
            {
                Result = null,
                ErrorCode = error,
                ApiErrorCode = ProtocolException.ErrorCodes.none
            };
        }

        public static ApiTaskResult FromApiError(ProtocolException.ErrorCodes error)
        {
            return new ApiTaskResult
            {
                Result = null,
                ErrorCode = ApiTaskErrorCode.ApiError,
                ApiErrorCode = error
            };
        }

        public ResBase Result { get; set; }
        public ApiTaskErrorCode ErrorCode { get; set; }
        public ProtocolException.ErrorCodes ApiErrorCode { get; set; }
    }
}
