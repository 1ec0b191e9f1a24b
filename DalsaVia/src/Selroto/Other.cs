/*
 * Copies a folder tree recursively: destination folders are created as needed, files overwrite
 * same-named ones, and each subfolder is copied by the same call.
 */
using System.IO;

namespace Selroto {
    public class Other {
        public static void CopyDirectory(string sourcePath, string destinationPath) {
            Directory.CreateDirectory(destinationPath);

            foreach (string file in Directory.GetFiles(sourcePath))
                File.Copy(file, destinationPath + "/" + Path.GetFileName(file), true);

            foreach (string directory in Directory.GetDirectories(sourcePath))
                CopyDirectory(directory, destinationPath + "/" + Path.GetFileName(directory));
        }
    }
}
