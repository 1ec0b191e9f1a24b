/*
 * Builds the settings file path from the working directory and user-settings.json.
 */
using System.IO;

namespace PriveRex {
    public class SettingsPaths {
        public static string settingsFile = "user-settings.json";

        public static string GetSettingsFilePath() {
            return Directory.GetCurrentDirectory() + "/" + settingsFile;
        }
    }
}
