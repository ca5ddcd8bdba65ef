/*
 * Persists app-wide settings in the cross-platform Plugin.Settings store, using the private string
 * constants as keys. Simple values are read and written directly, each with its own default. The
 * device, user, park and language records are turned into XML strings through SerDes, and each
 * getter returns a shared empty instance when TryXmlStringToObject returns false. Each record has
 * a Set method that replaces the whole record and a Clear method that removes its key. The class
 * also builds locale lists for choosing a language and holds a semaphore for coordinating session
 * token updates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Java.Util;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using Briteria.Storage;
using Briteria.Common.Entities;

namespace Briteria.Common {
    public static class AppSettings {
        #region Setting Constants

        /// <summary>
        /// These are the storage keys. Renaming a string orphans any value already saved under the
        /// old key on existing installs.
        /// </summary>
        private const string BrandIconFileKey = "brand_icon_key";

        private const string BrandLoginFileKey = "brand_login_key";

        private const string CurrentDeviceKey = "device_key";

        private const string CurrentUserKey = "user_key";

        private const string CurrentParkKey = "park_key";

        private const string LocalConnectionKey = "local_conn_key";

        private const string CurrentWsUrlKey = "ws_url_key";

        private const string FirstOnlineLoginDoneKey = "first_online_login_done_key";

        private const string SessionTokenKey = "token_key";

        private const string GcmRegRequiredKey = "gcm_reg_required_key";

        private const string GcmAppIdKey = "gcm_app_id_key";

        private const string OtherSessionDeviceNameKey = "other_session_device_name_key";

        private const string CustomStepsEnabledKey = "custom_steps_enabled_key";

        private const string SparePartsEnabledKey = "spare_parts_enabled_key";

        private const string DeviceStatusEnabledKey = "device_status_enabled_key";

        private const string LdapEnabledKey = "ldap_enabled_key";

        private const string PlcPollingSecondsKey = "plc_polling_seconds_key";

        private const string MaximumActivityRunningDaysKey = "maximum_activity_running_days_key";

        private const string OperaIsExpiredEnabledKey = "expireDate_enabled_key";

        private const string DiskSpaceIsRunningOutKey = "disk_is_running_out_key";

        private const string CurrentLanguageKey = "language_key";

        #endregion

        /// <summary>
        /// Kept only in a static field, not in the settings store, so it resets to false each time
        /// the process starts.
        /// </summary>
        public static bool Debug1 { get; set; }

        /// <summary>
        /// Fetched from CrossSettings.Current on every access rather than cached.
        /// </summary>
        private static ISettings Settings => CrossSettings.Current;

        public static string BrandIcon {
            // Returns null when no value has been stored for the key.
            get { return Settings.GetValueOrDefault(BrandIconFileKey, null); }
            set { Settings.AddOrUpdateValue(BrandIconFileKey, value); }
        }

        public static string BrandLogin {
            get { return Settings.GetValueOrDefault(BrandLoginFileKey, null); }
            set { Settings.AddOrUpdateValue(BrandLoginFileKey, value); }
        }

        public static DeviceSettings CurrentDevice  {
            get {
                // A missing key yields an empty string. Whenever TryXmlStringToObject returns
                // false, the shared DeviceSettings.Emtpy is returned. It is the same static
                // instance on every fallback, so modifying it would change what later fallbacks
                // return.
                string xml = Settings.GetValueOrDefault(CurrentDeviceKey, string.Empty);

                DeviceSettings ret;
                if (!SerDes.TryXmlStringToObject(xml, out ret))
                    return DeviceSettings.Emtpy;

                return ret;
            }
        }

        /// <summary>
        /// Replaces the whole stored record; there is no partial update, so both fields must be
        /// passed each time.
        /// </summary>
        public static void SetCurrentDevice(string deviceId, string ipAddress) {
            var device = new DeviceSettings {
                DeviceId = deviceId,
                IpAddress = ipAddress
            };

            string xml = SerDes.ObjectToXmlString(device);

            Settings.AddOrUpdateValue(CurrentDeviceKey, xml);
        }

        public static void ClearCurrentDevice() {
            // After removal, CurrentDevice falls back to DeviceSettings.Emtpy.
            Settings.Remove(CurrentDeviceKey);
        }

        public static string OtherSessionDeviceName {
            // Reads "ND" when nothing has been stored.
            get { return Settings.GetValueOrDefault(OtherSessionDeviceNameKey, "ND"); }
            set { Settings.AddOrUpdateValue(OtherSessionDeviceNameKey, value); }
        }

        public static UserSettings CurrentUser {
            get {
                // Same fallback as CurrentDevice: missing or unreadable XML gives the shared
                // UserSettings.Emtpy.
                string xml = Settings.GetValueOrDefault(CurrentUserKey, string.Empty);

                UserSettings ret;
                if (!SerDes.TryXmlStringToObject(xml, out ret))
                    return UserSettings.Emtpy;

                return ret;
            }
        }

        /// <summary>
        /// Overwrites the stored user as one XML string. When omitted, userProfileId defaults to -1
        /// and attachmentId to 0.
        /// </summary>
        public static void SetCurrentUser(int userId, string username, string pwd, int userProfileId = -1, int attachmentId = 0) {
            var user = new UserSettings {
                UserId = userId,
                Username = username,
                Password = pwd,
                UserProfileId = userProfileId,
                AttachmentId = attachmentId
            };

            string xml = SerDes.ObjectToXmlString(user);

            Settings.AddOrUpdateValue(CurrentUserKey, xml);
        }

        public static void ClearCurrentUser() {
            Settings.Remove(CurrentUserKey);
        }

        public static ParkSettings CurrentPark {
            get {
                // Missing or unreadable XML gives the shared ParkSettings.Emtpy, whose
                // Configuration is null, so code reading CurrentPark.Configuration must allow for
                // that.
                string xml = Settings.GetValueOrDefault(CurrentParkKey, string.Empty);

                ParkSettings ret;
                if (!SerDes.TryXmlStringToObject(xml, out ret))
                    return ParkSettings.Emtpy;

                return ret;
            }
        }

        /// <summary>
        /// The ParkConfig is serialized inside the same XML string, so it is read back as part of
        /// CurrentPark and replaced together with the paths.
        /// </summary>
        public static void SetCurrentPark(int parkIndex, ParkConfig parkConfig, string attachmentsPath, string thumbnailsPath, string documentsPath, string rideDocumentsPath, string categoryDocumentsPath) {
            var park = new ParkSettings {
                ParkIndex = parkIndex,
                Configuration = parkConfig,
                AttachmentsPath = attachmentsPath,
                ThumbnailsPath = thumbnailsPath,
                DocumentsPath  = documentsPath,
                RideDocumentsPath = rideDocumentsPath,
                CategoryDocumentsPath = categoryDocumentsPath
            };

            string xml = SerDes.ObjectToXmlString(park);

            Settings.AddOrUpdateValue(CurrentParkKey, xml);
        }

        public static void ClearCurrentPark() {
            Settings.Remove(CurrentParkKey);
        }

        public static bool LocalConnection {
            // Every boolean flag here defaults to false when unset, except
            // GcmRegistrationRequired, which defaults to true.
            get { return Settings.GetValueOrDefault(LocalConnectionKey, false); }
            set { Settings.AddOrUpdateValue(LocalConnectionKey, value); }
        }

        public static bool FirstOnlineLoginDone {
            get { return Settings.GetValueOrDefault(FirstOnlineLoginDoneKey, false); }
            set { Settings.AddOrUpdateValue(FirstOnlineLoginDoneKey, value); }
        }

        public static bool CustomStepsEnabled {
            get { return Settings.GetValueOrDefault(CustomStepsEnabledKey, false); }
            set { Settings.AddOrUpdateValue(CustomStepsEnabledKey, value); }
        }

        public static bool SparePartsEnabled {
            get { return Settings.GetValueOrDefault(SparePartsEnabledKey, false); }
            set { Settings.AddOrUpdateValue(SparePartsEnabledKey, value); }
        }

        public static bool DeviceStatusEnabled {
            get { return Settings.GetValueOrDefault(DeviceStatusEnabledKey, false); }
            set { Settings.AddOrUpdateValue(DeviceStatusEnabledKey, value); }
        }

        public static bool LdapEnabled {
            get { return Settings.GetValueOrDefault(LdapEnabledKey, false); }
            set { Settings.AddOrUpdateValue(LdapEnabledKey, value); }
        }

        public static int PlcPollingSeconds {
            // Reads 0 when unset, so an unset value cannot be told apart from an explicitly stored
            // 0. MaximumActivityRunningDays behaves the same way.
            get { return Settings.GetValueOrDefault(PlcPollingSecondsKey, 0); }
            set { Settings.AddOrUpdateValue(PlcPollingSecondsKey, value); }
        }

        public static int MaximumActivityRunningDays {
            get { return Settings.GetValueOrDefault(MaximumActivityRunningDaysKey, 0); }
            set { Settings.AddOrUpdateValue(MaximumActivityRunningDaysKey, value); }
        }

        public static bool OperaIsExpiredEnabled {
            get { return Settings.GetValueOrDefault(OperaIsExpiredEnabledKey, false); }
            set { Settings.AddOrUpdateValue(OperaIsExpiredEnabledKey, value); }
        }

        public static bool DiskSpaceIsRunningOut {
            get { return Settings.GetValueOrDefault(DiskSpaceIsRunningOutKey, false); }
            set { Settings.AddOrUpdateValue(DiskSpaceIsRunningOutKey, value); }
        }

        public static Guid SessionToken {
            // Guid.Empty is returned when no token has been stored.
            get { return Settings.GetValueOrDefault(SessionTokenKey, Guid.Empty); }
            set { Settings.AddOrUpdateValue(SessionTokenKey, value); }
        }

        public static string CurrentWebServiceUrl {
            get { return Settings.GetValueOrDefault(CurrentWsUrlKey, string.Empty); }
            set { Settings.AddOrUpdateValue(CurrentWsUrlKey, value); }
        }

        public static bool GcmRegistrationRequired {
            // Defaults to true, so until false is written the app reports that registration is
            // required.
            get { return Settings.GetValueOrDefault(GcmRegRequiredKey, true); }
            set { Settings.AddOrUpdateValue(GcmRegRequiredKey, value); }
        }

        public static string GcmApplicationId {
            get { return Settings.GetValueOrDefault(GcmAppIdKey, string.Empty); }
            set { Settings.AddOrUpdateValue(GcmAppIdKey, value); }
        }

        /// <summary>
        /// A single-slot semaphore (initial and maximum count 1) shared by every caller. Nothing in
        /// this class waits on it, so holding it around SessionToken updates is left to callers.
        /// </summary>
        public static readonly SemaphoreSlim SemaphoreUpdateSessionToken = new SemaphoreSlim(1, 1);

        public static LanguageSettings CurrentLanguage {
            get {
                // Missing or unreadable XML gives the shared LanguageSettings.Emtpy.
                string xml = Settings.GetValueOrDefault(CurrentLanguageKey, string.Empty);

                LanguageSettings ret;
                if (!SerDes.TryXmlStringToObject(xml, out ret))
                {
                    return LanguageSettings.Emtpy;
                }

                return ret;
            }
        }

        /// <summary>
        /// Copies the Locale's codes and display strings into a LanguageSettings and stores it as
        /// XML. The display strings are kept exactly as the Locale reported them at the moment of
        /// the call.
        /// </summary>
        public static void SetCurrentLanguage(Locale locale) {
            var account = new LanguageSettings
            {
                Language = locale.Language,
                Country = locale.Country,
                DisplayLanguage = locale.DisplayLanguage,
                DisplayCountry = locale.DisplayCountry,
                DisplayName = locale.DisplayName
            };

            string xml = SerDes.ObjectToXmlString(account);

            Settings.AddOrUpdateValue(CurrentLanguageKey, xml);
        }

        public static void ClearCurrentLanguage() {
            Settings.Remove(CurrentLanguageKey);
        }

        /// <summary>
        /// Cache for the fixed language list, filled on the first call to the parameterless
        /// GetLanguageList.
        /// </summary>
        private static List<Locale> _locals = null;
        
        public static List<Locale> GetLanguageList() {
            if (_locals == null) {
                // Holds four locales in fixed order: en, it, fr, es. Every later call returns this
                // same List instance, so a caller that changes it changes it for everyone.
                _locals = new List<Locale>();
                _locals.Add(new Locale("en"));
                _locals.Add(new Locale("it"));
                _locals.Add(new Locale("fr"));
                _locals.Add(new Locale("es"));
            }
            return _locals;
        }

        /// <summary>
        /// Builds a new list with one Locale per distinct two-letter ISO language code, in
        /// first-seen order. For example, the cultures en-US, en-GB and it-IT give en, it.
        /// </summary>
        public static List<Locale> GetLanguageList(System.Globalization.CultureInfo[] cultures) {
            List<Locale> localesList = new List<Locale>();
            foreach (System.Globalization.CultureInfo ci in cultures)
            {
                // Uses a linear lookup in the list being built, so the work grows with the square
                // of the number of cultures.
                if (localesList.FirstOrDefault(l => l.Language.Equals(ci.TwoLetterISOLanguageName)) == null) {
                    localesList.Add(new Locale(ci.TwoLetterISOLanguageName));
                }
            }
            return localesList;
        }
    }
}
