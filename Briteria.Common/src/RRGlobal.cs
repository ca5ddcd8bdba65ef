using Android.Content;
using AndroidX.DocumentFile.Provider;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Briteria.Common
{
    /// <summary>
    /// Builds the app's folder layout under the external files "data" directory when constructed,
    /// and holds the settings and per-park configuration read from Config.xml.
    /// </summary>
    public class RRGlobal
    {
        public const string LogsFolderName = "Logs";
        public const string TempFolderName = "Temp";
        public const string DecryptTempFolderName = "Decr";
        public const string AttachmentsFolderName = "Attachments";
        public const string ThumbnailsFolderName = "Thumbnails";
        public const string DocumentsFolderName = "Documents";
        public const string RideDocumentsFolderName = "Rides";
        public const string CategoryDocumentsFolderName = "Categories";
        public const string SparePartDocumentsFolderName = "Spare Parts";

        private const string ConfigFolderName = "Config";
        private const string ConfigFileName = "Config.xml";
        public const string ConfigMaxFileCacheSizeKey = "MaxFileCacheSizeBytes";
        public const string ConfigServerTimeoutKey = "ServerTimeoutSeconds";
        public const string ConfigParkNameKey = "ParkName";
        public const string ConfigLocaWsUrlKey = "LocalWebServiceUrl";
        public const string ConfigRemoteWsUrlKey = "RemoteWebServiceUrl";
        public const string ConfigCompressKey = "Compress";
        public const string ConfigTypeKey = "Type";
        public const string ConfigNextMonthKey = "NextMonth";
        public const string ConfigDomainKey = "DomainName";

        #region Fields

        private List<ParkConfig> _parkConfigurations = new List<ParkConfig>();

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public RRGlobal(Context context)
        {
            // package
            var pm = context.PackageManager;
            var pinfo = pm.GetPackageInfo(context.PackageName, 0);
            var ai = pm.GetApplicationInfo(context.PackageName, 0);


            // app name
            this.AppName = pm.GetApplicationLabel(ai);

            // app version
            this.AppVersion = pinfo.VersionName;

            // data paths
            this.DataPath = context.GetExternalFilesDir("data").AbsolutePath;
            if (!Directory.Exists(this.DataPath))
            {
                Directory.CreateDirectory(this.DataPath);
            }

            this.ConfigDataPath = Path.Combine(this.DataPath, ConfigFolderName);
            if (!Directory.Exists(this.ConfigDataPath))
            {
                Directory.CreateDirectory(this.ConfigDataPath);
            }

            this.LogsDataPath = Path.Combine(this.DataPath, LogsFolderName);
            if (!Directory.Exists(this.LogsDataPath))
            {
                Directory.CreateDirectory(this.LogsDataPath);
            }

            this.DocumentsDataPath = Path.Combine(this.DataPath, DocumentsFolderName);
            if (!Directory.Exists(this.DocumentsDataPath))
            {
                Directory.CreateDirectory(this.DocumentsDataPath);
            }

            this.TempDataPath = Path.Combine(this.DataPath, TempFolderName);
            if (!Directory.Exists(this.TempDataPath))
            {
                Directory.CreateDirectory(this.TempDataPath);
            }

            // Decr sits inside Temp, so this path can only be formed after TempDataPath has been
            // set.
            this.DecryptTempDataPath = Path.Combine(this.TempDataPath, DecryptTempFolderName);
            if (!Directory.Exists(this.DecryptTempDataPath))
            {
                Directory.CreateDirectory(this.DecryptTempDataPath);
            }

            this.AttachmentsDataPath = Path.Combine(this.DataPath, AttachmentsFolderName);
            if (!Directory.Exists(this.AttachmentsDataPath))
            {
                Directory.CreateDirectory(this.AttachmentsDataPath);
            }


            // brand files data paths
            this.BrandIconFiles = Directory.GetFiles(this.ConfigDataPath, "BrandIcon.*");
            this.BrandLoginFiles = Directory.GetFiles(this.ConfigDataPath, "BrandLogin.*");


            // initial load config
            var configFilePath = Path.Combine(this.ConfigDataPath, ConfigFileName);
            // Config.xml is seeded only when it is missing. An existing file is never overwritten,
            // so a config placed in Downloads later has no effect until Config.xml is removed.
            if (!File.Exists(configFilePath))
            {
                // A Config5.xml in the public Downloads folder takes precedence over the config
                // bundled with the app.
                var downloadConfigPath = Path.Combine(
                    Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath,
                    "Config5.xml"
                );

                if (File.Exists(downloadConfigPath))
                {
                    File.Copy(downloadConfigPath, configFilePath);
                }
                else
                {
                    // Falls back to the Config.xml asset. Opening it throws if the package has no
                    // such asset.
                    using (var assetFile = context.Assets.Open(ConfigFileName))
                    using (var localFile = File.Create(configFilePath))
                    {
                        assetFile.CopyTo(localFile);
                    }
                }
            }
            // Runs whether the file was just seeded or was already there.
            this.ReloadConfigFile();
        }

        /// <summary>
        /// The Name of the Application
        /// </summary>
        public string AppName { get; private set; }

        /// <summary>
        /// The Version of the Application
        /// </summary>
        public string AppVersion { get; private set; }

        public bool UseSdCard { get; set; }

        public DocumentFile AttachmentDocumentFile { get; set; }

        /// <summary>
        /// The Root Data Path of the Application
        /// </summary>
        public string DataPath { get; private set; }

        /// <summary>
        /// The Config Data Path of the Application
        /// </summary>
        public string ConfigDataPath { get; private set; }

        /// <summary>
        /// The Logs Data Path of the Application
        /// </summary>
        public string LogsDataPath { get; private set; }

        /// <summary>
        /// The Documents Data Path of the Application
        /// </summary>
        public string DocumentsDataPath { get; private set; }

        /// <summary>
        /// The Temp Data Path of the Application
        /// </summary>
        public string TempDataPath { get; private set; }

        /// <summary>
        /// The Decrypt Temp Data Path of the Application
        /// </summary>
        public string DecryptTempDataPath { get; private set; }

        /// <summary>
        /// The Attachments Data Path of the Application
        /// </summary>
        public string AttachmentsDataPath { get; private set; }

        /// <summary>
        /// The Path of the Config File in the Application's Data folder
        /// </summary>
        public string ConfigFilePath
        {
            // Computed on each call from ConfigDataPath. It is the same path the constructor
            // seeds.
            get { return Path.Combine(this.ConfigDataPath, ConfigFileName); }
        }

        /// <summary>
        /// The current brand login file names.
        /// </summary>
        public string[] BrandLoginFiles { get; private set; }

        /// <summary>
        /// The current brand icon file names.
        /// </summary>
        public string[] BrandIconFiles { get; private set; }

        public string PackageName { get; set; }
        public bool CheckVisibilityUpdate { get; set; }
        public bool CheckAttachmentVisibilityUpdate { get; set; }
        public bool CheckCleaningAttachment { get; set; }

        #region Methods

        /// <summary>
        /// Reloads the Config File for the application
        /// </summary>
        public void ReloadConfigFile()
        {
            // A new ConfigManager is made on every reload, so this object holds nothing from an
            // earlier load.
            var configManager = new ConfigManager();

            configManager.Load(this.ConfigFilePath);

            var maxFileCacheSize = configManager.AppSettingsGetValue(ConfigMaxFileCacheSizeKey, 0);
            // The default 0, or any value that is not positive, falls back to 209715200 bytes (200
            // × 1024 × 1024, which is 200 MiB).
            this.MaxFileCacheSize = maxFileCacheSize > 0 ? maxFileCacheSize : 209715200L;

            var serverTimeout = configManager.AppSettingsGetValue(ConfigServerTimeoutKey, 0);
            // Falls back to 120 seconds when the value is not positive.
            this.ServerTimeout = serverTimeout > 0 ? serverTimeout : 120;

            // clear out what we have
            _parkConfigurations.Clear();

            // get parks
            int parkIndex = 0;
            // Parks are read from numbered keys ParkName0, ParkName1 and so on. The scan stops at
            // the first missing or empty name, so with ParkName0 and ParkName2 but no ParkName1,
            // only park 0 is loaded.
            var parkName = configManager.AppSettingsGetValue(ConfigParkNameKey + parkIndex, null);

            while (!string.IsNullOrEmpty(parkName))
            {
                var parkConfig = new ParkConfig();
                // ParkIndex always equals the park's position in _parkConfigurations. The
                // index-based getters below rely on that.
                parkConfig.ParkIndex = parkIndex;
                parkConfig.ParkName = parkName;
                // Only ParkName decides whether a park exists. These values are read with null as
                // the default.
                parkConfig.LocalWebServiceUrl = configManager.AppSettingsGetValue(ConfigLocaWsUrlKey + parkIndex, null);
                parkConfig.RemoteWebServiceUrl = configManager.AppSettingsGetValue(ConfigRemoteWsUrlKey + parkIndex, null);
                parkConfig.Domain = configManager.AppSettingsGetValue(ConfigDomainKey + parkIndex, null);
                // Defaults used when a key is absent: Compress false, Type 0, NextMonth 2.
                parkConfig.Compress = configManager.AppSettingsGetValue(ConfigCompressKey + parkIndex, false);
                parkConfig.Type = configManager.AppSettingsGetValue(ConfigTypeKey + parkIndex, 0);
                parkConfig.NextMonth = configManager.AppSettingsGetValue(ConfigNextMonthKey + parkIndex, 2);

                _parkConfigurations.Add(parkConfig);

                // get next park
                parkIndex++;
                parkName = configManager.AppSettingsGetValue(ConfigParkNameKey + parkIndex, null);
            }
        }

        /// <summary>
        /// The Maximum FileCache Size, representing by bytes, according to the Config file
        /// </summary>
        public long MaxFileCacheSize { get; private set; }

        /// <summary>
        /// The Timeout of the Web Server in seconds
        /// </summary>
        public int ServerTimeout { get; private set; }

        /// <summary>
        /// The Park Configurations defined in the Config.xml
        /// </summary>
        public ReadOnlyCollection<ParkConfig> ParkConfigurations
        {
            get
            {
                // A new read-only wrapper is returned on each call. It is a view over the live
                // list, so a later ReloadConfigFile changes what earlier returned collections
                // show.
                return new ReadOnlyCollection<ParkConfig>(_parkConfigurations);
            }
        }

        /// <summary>
        /// Gets a Park Configuration from the given park index
        /// </summary>
        /// <param name="parkIndex">The zero based index of the park</param>
        /// <returns>The Park Configuration</returns>
        /// <exception cref="IndexOutOfRangeException"/>
        public ParkConfig GetParkConfiguration(int parkIndex)
        {
            // With no parks configured, every index throws.
            if (parkIndex < 0 || parkIndex >= _parkConfigurations.Count)
            {
                throw new IndexOutOfRangeException();
            }
            return _parkConfigurations[parkIndex];
        }

        /// <summary>
        /// Gets the Attachments path for a given Park using the Park's index
        /// </summary>
        /// <param name="parkIndex">The zero based index of the park</param>
        /// <returns>The path of the Attachments folder for the given park</returns>
        /// <exception cref="IndexOutOfRangeException"/>
        public string GetParkAttachmentsPath(int parkIndex)
        {
            if (parkIndex < 0 || parkIndex >= _parkConfigurations.Count)
            {
                throw new IndexOutOfRangeException();
            }

            // The folder is keyed by park name, not by index. Renaming a park in Config.xml can
            // point it at a new, empty folder, and parks whose names coerce to the same value
            // share one folder.
            var path = Path.Combine(this.AttachmentsDataPath, FileSystemHelper.CoerceValidFileName(_parkConfigurations[parkIndex].ParkName));

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Gets the Thumbnails path for a given Park using the Park's index
        /// </summary>
        /// <param name="parkIndex">The zero based index of the park</param>
        /// <returns>The path of the Thumbnails folder for the given park</returns>
        /// <exception cref="IndexOutOfRangeException"/>
        public string GetParkThumbnailsPath(int parkIndex)
        {
            // The bounds check and creation of the parent folder happen in GetParkAttachmentsPath.
            var path = Path.Combine(this.GetParkAttachmentsPath(parkIndex), ThumbnailsFolderName);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Gets the Documents path for a given Park using the Park's index
        /// </summary>
        /// <param name="parkIndex">The zero based index of the park</param>
        /// <returns>The path of the Documents folder for the given park</returns>
        /// <exception cref="IndexOutOfRangeException"/>
        public string GetParkDocumentsPath(int parkIndex)
        {
            if (parkIndex < 0 || parkIndex >= _parkConfigurations.Count)
            {
                throw new IndexOutOfRangeException();
            }

            // Keyed by the coerced park name, like the attachments folder, so the same renaming
            // rule applies.
            var path = Path.Combine(this.DocumentsDataPath, FileSystemHelper.CoerceValidFileName(_parkConfigurations[parkIndex].ParkName));

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Gets the Ride Documents path for a given Park using the Park's index
        /// </summary>
        /// <param name="parkIndex">The zero based index of the park</param>
        /// <returns>The path of the Ride Documents folder for the given park</returns>
        /// <exception cref="IndexOutOfRangeException"/>
        public string GetParkRideDocumentsPath(int parkIndex)
        {
            // GetParkDocumentsPath does the bounds check and creates the parent folder first.
            var path = Path.Combine(this.GetParkDocumentsPath(parkIndex), RideDocumentsFolderName);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Gets the Category Documents path for a given Park using the Park's index
        /// </summary>
        /// <param name="parkIndex">The zero based index of the park</param>
        /// <returns>The path of the Category Documents folder for the given park</returns>
        /// <exception cref="IndexOutOfRangeException"/>
        public string GetParkCategoryDocumentsPath(int parkIndex)
        {
            // GetParkDocumentsPath does the bounds check and creates the parent folder first.
            var path = Path.Combine(this.GetParkDocumentsPath(parkIndex), CategoryDocumentsFolderName);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Gets the Sqlite Database filename for a Park
        /// </summary>
        /// <exception cref="IndexOutOfRangeException"/>
        public string GetParkDbFileName(int parkIndex)
        {
            if (parkIndex < 0 || parkIndex >= _parkConfigurations.Count)
            {
                throw new IndexOutOfRangeException();
            }
            // Only a file name is returned. No folder is joined and no file is created.
            return FileSystemHelper.CoerceValidFileName(_parkConfigurations[parkIndex].ParkName) + ".db";
        }

        #endregion
    }
}
