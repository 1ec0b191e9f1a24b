/*
 * Gives the saved sign-in file's path inside the current directory.
 */
using System.IO;

namespace EverlyUsersManager {
    public class UsersPaths {
        public static string userFile = "lastfm-user.json";

        public static string GetUserFilePath() {
            return Directory.GetCurrentDirectory() + "/" + userFile;
        }
    }
}
