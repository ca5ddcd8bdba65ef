using Briteria.Common;
using Briteria.Logger;
using Plugin.Settings;

namespace Briteria.UserInterface.Utils
{
    // Runs after each sign-in: records the app version the local data was last opened with.
    public static class DataMigrationHandler
    {
        const string DataVersionKey = "data_migration_app_version";

        public static void Execute()
        {
            var lastVersion = CrossSettings.Current.GetValueOrDefault(DataVersionKey, string.Empty);
            // Any difference, including a downgrade or a first run with nothing stored, logs once
            // and stores the current version, so the next call with that version does nothing.
            if (lastVersion != App.Global.AppVersion)
            {
                Logger.Logger.Default.Log($"Data migration from app version '{lastVersion}' to '{App.Global.AppVersion}'", LogType.Info);
                CrossSettings.Current.AddOrUpdateValue(DataVersionKey, App.Global.AppVersion);
            }
        }
    }
}
