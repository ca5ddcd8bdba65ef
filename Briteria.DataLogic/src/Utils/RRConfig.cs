using System;
using System.Collections.Generic;
using Briteria.Common;
using rides.protocol;

namespace Briteria.Utils
{
    /// <summary>
    /// Settings of the RR objects and of the old-version pages. Values that AppSettings also holds are read
    /// and written there (one copy): session token, user name, connection kind, server URL, device, GCM id.
    /// </summary>
    public static class RRConfig
    {
        /// <summary>
        /// Rebuilt from AppSettings on each read, so changes to the returned object are not stored.
        /// </summary>
        public static SessionToken SessionToken
        {
            get
            {
                // An empty token means no session.
                if (AppSettings.SessionToken == Guid.Empty)
                    return null;
                // Assumes a current user is set whenever the token is not empty.
                UserSettings user = AppSettings.CurrentUser;
                return new SessionToken
                {
                    Guid = AppSettings.SessionToken.ToString(),
                    IsLocalConnected = AppSettings.LocalConnection,
                    User = new User { UserId = user.UserId, Username = user.Username, UserProfile = (UserProfile)user.UserProfileId }
                };
            }
            set
            {
                // Null clears the token. Otherwise Guid must be a valid GUID string, or Guid.Parse
                // throws FormatException.
                AppSettings.SessionToken = value == null ? Guid.Empty : Guid.Parse(value.Guid);
                // The stored password is kept.
                if (value != null && value.User != null)
                    AppSettings.SetCurrentUser(value.User.UserId, value.User.Username, AppSettings.CurrentUser.Password, (int)value.User.UserProfile, value.User.PhotoAttachmentId);
            }
        }

        public static bool IsLocalConnected
        {
            get { return AppSettings.LocalConnection; }
            set { AppSettings.LocalConnection = value; }
        }

        public static string UsedWebServiceUrl
        {
            get { return AppSettings.CurrentWebServiceUrl; }
            set { AppSettings.CurrentWebServiceUrl = value; }
        }

        public static string UserName
        {
            get { return AppSettings.CurrentUser.Username; }
            // Rewrites the whole user record, keeping every other field.
            set { UserSettings u = AppSettings.CurrentUser; AppSettings.SetCurrentUser(u.UserId, value, u.Password, u.UserProfileId, u.AttachmentId); }
        }

        public static string UserDevice
        {
            get { return AppSettings.CurrentDevice.DeviceId; }
            set { AppSettings.SetCurrentDevice(value, AppSettings.CurrentDevice.IpAddress); }
        }

        public static string DeviceIpAddress
        {
            get { return AppSettings.CurrentDevice.IpAddress; }
            set { AppSettings.SetCurrentDevice(AppSettings.CurrentDevice.DeviceId, value); }
        }

        public static string GCMApplicationId
        {
            get { return AppSettings.GcmApplicationId; }
            set { AppSettings.GcmApplicationId = value; }
        }

        /// <summary>
        /// Unlike the properties above, these live only in memory and are not written to
        /// AppSettings.
        /// </summary>
        public static string UserPW { get; set; }

        public static string LocalWebServiceUrl { get; set; }

        public static string RemoteWebServiceUrl { get; set; }

        public static bool GCMRegistrationDone { get; set; }

        public static List<Ride> RidesList { get; set; }

        public static List<Category> CategoriesList { get; set; }
    }
}
