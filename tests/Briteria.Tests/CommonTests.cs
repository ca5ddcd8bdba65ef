using Android.App;
using Briteria.Common;
using Briteria.DataBuffer;
using System;
using System.IO;
using System.Linq;
using TinyIoC;
using XLabs.Ioc;
using XLabs.Ioc.TinyIOC;
using Xunit;

namespace Briteria.Tests
{
    /// <summary>The park configuration (Config.xml), its ConfigManager, and the attachment cache it sizes.</summary>
    [Collection("Device")]
    public class CommonTests
    {
        /// <summary>
        /// Only a few keys: the rest take the code's defaults (NextMonth 2, ServerTimeout 120). A
        /// 100-byte cache holds two 40-byte files but not three.
        /// </summary>
        const string ConfigXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""MaxFileCacheSizeBytes"" value=""100"" />
    <add key=""ParkName0"" value=""Test Park"" />
    <add key=""LocalWebServiceUrl0"" value=""http://127.0.0.1:8089/DeviceService.asmx"" />
    <add key=""RemoteWebServiceUrl0"" value=""http://127.0.0.1:8090/DeviceService.asmx"" />
    <add key=""Compress0"" value=""true"" />
  </appSettings>
</configuration>";

        /// <summary>A new device folder whose app assets hold <paramref name="config"/> as Config.xml.</summary>
        static void NewDevice(string config)
        {
            // Each test has a folder of its own, and a new Application, so RRGlobal reads this
            // folder's config and not an earlier test's.
            var dir = Directory.CreateTempSubdirectory("briteria-common-").FullName;
            Android.Device.Root = Path.Combine(dir, "device");
            Android.Device.AssetsDir = Directory.CreateDirectory(Path.Combine(dir, "Assets")).FullName;
            File.WriteAllText(Path.Combine(Android.Device.AssetsDir, "Config.xml"), config);
            Application.Context = new Application();
        }

        [Fact]
        public void ParkConfiguration_IsReadFromTheAssetsConfigXml_WithTheCodesDefaultsForMissingKeys()
        {
            NewDevice(ConfigXml);
            var global = new RRGlobal(Application.Context);

            var park = global.GetParkConfiguration(0);
            Assert.Equal("Test Park", park.ParkName);
            Assert.Equal("http://127.0.0.1:8089/DeviceService.asmx", park.LocalWebServiceUrl);
            Assert.Equal("http://127.0.0.1:8090/DeviceService.asmx", park.RemoteWebServiceUrl);
            Assert.True(park.Compress);
            Assert.Equal(2, park.NextMonth);
            Assert.Null(park.Domain);
            Assert.Equal(120, global.ServerTimeout);
            Assert.Equal(100, global.MaxFileCacheSize);
            Assert.True(File.Exists(global.ConfigFilePath));
            // Only park 0 is configured.
            Assert.Throws<IndexOutOfRangeException>(() => global.GetParkConfiguration(1));
        }

        [Fact]
        public void ConfigXmlInDownloads_IsTakenBeforeTheAssetsOne()
        {
            NewDevice(ConfigXml);
            var downloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
            Directory.CreateDirectory(downloads);
            // Config5.xml in Downloads takes precedence over the assets' Config.xml.
            File.WriteAllText(Path.Combine(downloads, "Config5.xml"), ConfigXml.Replace("Test Park", "Downloaded Park"));

            Assert.Equal("Downloaded Park", new RRGlobal(Application.Context).GetParkConfiguration(0).ParkName);
        }

        [Fact]
        public void ConfigManager_SetValues_AreSavedAndLoadedBack_AndMissingOrBadValuesGiveTheDefault()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("briteria-config-").FullName, "Config.xml");
            File.WriteAllText(file, ConfigXml);
            var config = new ConfigManager();
            config.Load(file);
            Assert.Equal("none", config.AppSettingsGetValue("DomainName0", "none"));
            // "Test Park" is not an int, so the default 5 comes back.
            Assert.Equal(5, config.AppSettingsGetValue("ParkName0", 5));

            config.AppSettingsSetValue("ParkName0", "Renamed Park");
            config.AppSettingsSetValue("ServerTimeoutSeconds", 30);
            config.Save(file);

            var reloaded = new ConfigManager();
            reloaded.Load(file);
            Assert.Equal("Renamed Park", reloaded.AppSettingsGetValue("ParkName0", null));
            Assert.Equal(30, reloaded.AppSettingsGetValue("ServerTimeoutSeconds", 0));
            // The value is read with the default's type: 0L reads a long.
            Assert.Equal(100L, reloaded.AppSettingsGetValue("MaxFileCacheSizeBytes", 0L));
        }

        [Fact]
        public void AttachmentCache_PastTheConfiguredSize_DeletesTheOldestFiles_AndCachesNothingWithoutAPark()
        {
            NewDevice(ConfigXml);
            var global = new RRGlobal(Application.Context);
            var container = TinyIoCContainer.Current;
            // Resolver then hands out this RRGlobal from the shared container.
            container.Register(global);
            Resolver.SetResolver(new TinyResolver(container));
            var cache = new AttachmentCache();
            // No current park yet, so nothing is cached and the path is null.
            Assert.Null(cache.AddInCache(1, "a.bin", 40, false, new byte[40]));

            AppSettings.SetCurrentPark(0, global.GetParkConfiguration(0), global.GetParkAttachmentsPath(0), global.GetParkThumbnailsPath(0),
                global.GetParkDocumentsPath(0), global.GetParkRideDocumentsPath(0), global.GetParkCategoryDocumentsPath(0));
            // Three 40-byte files make 120 bytes, past 100: the oldest (id 1) is deleted and 80
            // bytes remain.
            var paths = Enumerable.Range(1, 3).Select(id => cache.AddInCache(id, "a.bin", 40, false, new byte[40])).ToList();

            Assert.False(File.Exists(paths[0]));
            Assert.False(cache.IsAttachmentInCache(1, "a.bin", false));
            Assert.True(cache.IsAttachmentInCache(2, "a.bin", false));
            Assert.True(cache.IsAttachmentInCache(3, "a.bin", false));
        }
    }
}
