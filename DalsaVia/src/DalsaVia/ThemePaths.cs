/*
 * Builds theme paths by joining the current working directory, the Themes folder, a theme name and
 * a file or folder name with forward slashes, so every result moves if the working directory
 * changes. Only the two Create methods change the disk, and only HasResourcesFolder checks whether
 * anything exists.
 */
using System.IO;

namespace DalsaVia {
    public class ThemePaths {
        public static string defaultResourcesFolderPath = "DefaultResources";
        public static string themesFolderPath = "Themes";
        public static string themeInfoFilename = "theme-info.json";
        public static string resourcesFolderPath = "resources";

        public static void CreateThemesDirectory() {
            Directory.CreateDirectory(GetThemesFolderPath());
        }

        public static void CreateThemeDirectory(ThemeInfo themeInfo) {
            Directory.CreateDirectory(GetThemePath(themeInfo.themeName));
        }

        public static string GetThemesFolderPath() {
            return Directory.GetCurrentDirectory() + "/" + themesFolderPath;
        }

        public static string GetThemePath(string themeName) {
            return GetThemesFolderPath() + "/" + themeName;
        }

        public static string GetThemeInfoPath(string themeName) {
            return GetThemePath(themeName) + "/" + themeInfoFilename;
        }

        /// <summary>
        /// With a blank themeName, the background resolves directly in the working directory, such
        /// as cwd/background.png, rather than in a theme folder.
        /// </summary>
        public static string GetBackgroundPath(ThemeInfo themeInfo) {
            if (string.IsNullOrWhiteSpace(themeInfo.themeName))
                return Directory.GetCurrentDirectory() + "/" + themeInfo.backgroundFileName;
            return GetThemePath(themeInfo.themeName) + "/" + themeInfo.backgroundFileName;
        }

        public static string GetThemeResourceFullPath(string themeName, string resourcePath) {
            return GetThemeResourcesPath(themeName) + "/" + resourcePath;
        }

        public static string GetThemeResourcesPath(string themeName) {
            return GetThemePath(themeName) + "/" + resourcesFolderPath;
        }

        public static string GetDefaultResourcesFolderPath() {
            return Directory.GetCurrentDirectory() + "/" + defaultResourcesFolderPath;
        }

        /// <summary>
        /// True only when the theme's resources subfolder exists; ThemeManager uses this to decide
        /// whether to copy or refill resources.
        /// </summary>
        public static bool HasResourcesFolder(string themeName) {
            return Directory.Exists(GetThemeResourcesPath(themeName));
        }
    }
}
