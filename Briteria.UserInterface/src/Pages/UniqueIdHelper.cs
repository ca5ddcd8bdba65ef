using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using System;


namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// Builds one device identifier per install. It prefers the telephony device ID and otherwise
    /// uses a GUID that is kept in shared preferences.
    /// </summary>
    class UniqueDeviceID
    {
        #region Constants
        public const string UniqueDeviceIdDbProp = "unique_device_id";       // Name of the uniqueID in the API file

        public const string UniqueIdPreferencesName = "uniqueIdPreference";
        public const string KeyUid = "uid_value";
        #endregion

        #region Static Fields
        /// <summary>
        /// This must equal the default that GetUid returns, since a match means no GUID has been
        /// saved yet.
        /// </summary>
        static string EmptyToken = Guid.Empty.ToString();
        #endregion

        #region Static methods
        public static UniqueData GetDbUniqueId(TelephonyManager tm)
        {
            var uniqueIdData = new UniqueData();
            // The telephony device ID is only tried below API level 29. From 29 on, the stored
            // GUID path is always taken.
            if ((int)Build.VERSION.SdkInt < 29)
            {
                try
                {
                    // setting the procedure field 
                    uniqueIdData.DeviceId = tm.DeviceId;
                    uniqueIdData.IsImei = true;

                    // Check ImeiCode
                    if (string.IsNullOrEmpty(uniqueIdData.DeviceId))
                    {
                        // An empty ID is thrown so the catch logs it and execution falls through
                        // to the GUID path.
                        throw new System.Exception("IMEI is null");
                    }
                    return uniqueIdData;
                }
                catch (Exception ex)
                {
                    Logger.Logger.Default.Log("Error during retrieve IMEI code", ex);
                }
            }

            // IMEI is not available, get in another way
            uniqueIdData.DeviceId = GetUid();
            // This resets the flag, because the try block set it to true before it could fail.
            uniqueIdData.IsImei = false;

            // Looking if is phone UID was used before
            if (uniqueIdData.DeviceId.Equals(EmptyToken))
            {
                // There isn't a phone UID, I generate new one
                uniqueIdData.DeviceId = Guid.NewGuid().ToString().ToUpper();
                // I save the new UID Onboard
                SetUid(uniqueIdData.DeviceId);
            }
            return uniqueIdData;
        }

        private static void SetUid(string value)
        {
            SetPreferences(KeyUid, value);
        }

        private static string GetUid()
        {
            var preferences = global::Android.App.Application.Context.GetSharedPreferences(UniqueIdPreferencesName, FileCreationMode.Private);
            return preferences.GetString(KeyUid, Guid.Empty.ToString());
        }
        #endregion


        #region Helper method
        /// <summary>
        /// Set preferences
        /// </summary>
        /// <param name="key">field name</param>
        /// <param name="value">field value</param>
        private static void SetPreferences(string key, object value)
        {
            var prefEditor = global::Android.App.Application.Context.GetSharedPreferences(UniqueIdPreferencesName, FileCreationMode.Private).Edit();

            // Now we need to do a test around what object you are storing, a string, bool, 
            // int, float, etc
            if (value is string)
            {
                prefEditor.PutString(key, (string)value);
            }
            else if (value is bool)
            {
                prefEditor.PutBoolean(key, (bool)value);
            }
            else
            {
                // Only string and bool values are stored; any other type throws.
                throw new NotImplementedException("Data type not implemented");
            }
            // Commit writes synchronously, so the new GUID is stored before it is returned and
            // later calls read the same value.
            prefEditor.Commit();
        }
        #endregion

    }
}
