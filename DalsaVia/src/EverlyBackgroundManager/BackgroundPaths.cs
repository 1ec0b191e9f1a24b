/*
 * Builds background paths by joining the current directory, the folder name and a file name with
 * slashes, so changing backgroundsFolderPath moves every path; creating an existing folder does
 * nothing.
 */
using System.IO;

namespace EverlyBackgroundManager {
    public class BackgroundPaths {
        public static string backgroundsFolderPath = "Backgrounds";

        public static void CreateBackgroundsDirectory() {
            Directory.CreateDirectory(GetBackgroundsFolderPath());
        }

        public static string GetBackgroundsFolderPath() {
            return Directory.GetCurrentDirectory() + "/" + backgroundsFolderPath;
        }

        public static string GetBackgroundPath(string backgroundFileName) {
            return GetBackgroundsFolderPath() + "/" + backgroundFileName;
        }
    }
}
