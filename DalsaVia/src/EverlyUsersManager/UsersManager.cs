/*
 * Keeps at most one signed-in user as a JSON file at a fixed path: loading yields null when no
 * file exists, saving overwrites it, and deleting removes it.
 */
using System.IO;

namespace EverlyUsersManager {
    public class UsersManager {
        public static bool UserExists() {
            return File.Exists(UsersPaths.GetUserFilePath());
        }

        public static User LoadUserOrNull() {
            if (UserExists())
                return Selroto.Json.DeserializeFromFile<User>(UsersPaths.GetUserFilePath());

            return null;
        }

        public static void SaveUser(User user) {
            Selroto.Json.SerializeToFile(UsersPaths.GetUserFilePath(), user);
        }

        public static void DeleteUser() {
            File.Delete(UsersPaths.GetUserFilePath());
        }
    }
}
