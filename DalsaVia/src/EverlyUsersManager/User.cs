/*
 * The signed-in Last.fm account: its name and session key, stored as JSON.
 */
namespace EverlyUsersManager {
    public class User {
        public string name { get; set; }
        public string sessionKey { get; set; }
    }
}
