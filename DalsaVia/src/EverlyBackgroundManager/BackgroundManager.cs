/*
 * Lists and imports background images in one folder, creating it first each time; an import is
 * copied in under a new GUID name that keeps the original extension.
 */
using System.IO;

namespace EverlyBackgroundManager {
    public class BackgroundManager {
        public static string[] GetBackgroundPaths() {
            BackgroundPaths.CreateBackgroundsDirectory();

            return Directory.GetFiles(BackgroundPaths.GetBackgroundsFolderPath());
        }

        public static void AddBackground(string backgroundPath) {
            BackgroundPaths.CreateBackgroundsDirectory();

            string ext = Path.GetExtension(backgroundPath);
            File.Copy(backgroundPath, BackgroundPaths.GetBackgroundPath($"{System.Guid.NewGuid()}{ext}"));
        }
    }
}
