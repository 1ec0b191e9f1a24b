/*
 * Reads and writes UserSettings as JSON in user-settings.json in the working directory, falling
 * back to a built-in default set when that file is absent.
 */
using System.IO;

namespace PriveRex {
    public class SettingsManager {
        public static bool UserSettingsExists() {
            return File.Exists(SettingsPaths.GetSettingsFilePath());
        }

        /// <summary>
        /// Builds a new object on each call, so callers may change the result freely.
        /// </summary>
        public static UserSettings DefaultUserSettings() {
            return new UserSettings() {
                scrollSpeed = 10,
                songOffset = 0.0f,
                fpsCap = 240.0f,
                saturation = 100.0f,
                musicVol = 0.5f,
                sfxVol = 0.5f,
                deleteNote = false,
                particles = true,
                uiScale = 1.0f,
                backgroundShake = true,
                systemCursor = false,
                cursorSize = 1.0f,
                scrobble = true,
                scrobbleOnDeath = true
            };
        }

        public static UserSettings LoadUserSettings() {
            return Selroto.Json.DeserializeFromFile<UserSettings>(SettingsPaths.GetSettingsFilePath());
        }

        /// <summary>
        /// Only existence is checked. The defaults are returned without being written, so the file
        /// appears only once SaveUserSettings is called.
        /// </summary>
        public static UserSettings LoadUserSettingsOrDefault() {
            if (UserSettingsExists())
                return LoadUserSettings();

            return DefaultUserSettings();
        }

        public static void SaveUserSettings(UserSettings userSettings) {
            Selroto.Json.SerializeToFile(SettingsPaths.GetSettingsFilePath(), userSettings);
        }
    }
}
