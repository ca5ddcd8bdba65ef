using System;

namespace Briteria.WebServiceBKGround
{
    /// <summary>Outcome of ApiManager.Login/LoginAsync.</summary>
    public enum LoginResult
    {
        Success,
        ErrorGeneric,
        ErrorOtherActiveSession,
        ErrorInvalidCredentials,
        ErrorIncorrectDevice,
        ErrorClientOutOfDate,
        utcTimeOutOfSync,
        ErrorDiskIsFull,
        ErrorTemporarilySuspended,
        DeviceNotEnabled
    }

    /// <summary>Why an ApiManager call got no result (ApiError: the server answered a ResException).</summary>
    public enum ApiTaskErrorCode
    {
        /// <summary>
        /// None is the enum's default value, so a field or result that was never assigned reads as
        /// no error.
        /// </summary>
        None,
        ConnectionUnavailable,
        OperationTimeout,
        Undefined,
        InvalidResponse,
        ApiError
    }

    /// <summary>Which of the park's servers answers.</summary>
    public enum ConnectionType
    {
        /// <summary>
        /// None is the default value, so an unset ConnectionType means neither server has been
        /// picked.
        /// </summary>
        None,
        Local,
        Remote
    }

    /// <summary>The user has a live session on another device, which was not closed.</summary>
    public class OtherActiveSessionException : Exception
    {
    }
}
