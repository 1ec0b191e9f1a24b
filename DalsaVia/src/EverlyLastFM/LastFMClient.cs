/*
 * Talks to Last.fm for one player: signs in for a session key, fetches the profile picture,
 * reports the track when a map starts and scrobbles it when the map ends, announcing results
 * through events. The user is read from disk when the client is built and saved or deleted as the
 * login changes. OnMapStart leaves the track in playingTrack for OnMapEnd to send, and every
 * request passes through Call, which adds the method, key, signature and format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using EverlyUsersManager;
using Newtonsoft.Json.Linq;
using SoldeNix;

namespace EverlyLastFM {
    public class GotProfilePictureEventArgs : EventArgs {
        public string profilePictureUrl { get; set; }
    }

    // Speaks the Last.fm web API 2.0. Events are raised on the caller's synchronization context.
    public class LastFMClient {
        /// <summary>
        /// Environment variables override the API root, key and secret.
        /// </summary>
        public static string apiRoot = Environment.GetEnvironmentVariable("LASTFM_API_ROOT") ?? "https://ws.audioscrobbler.com/2.0/";
        public static string apiKey = Environment.GetEnvironmentVariable("LASTFM_API_KEY") ?? "";
        public static string apiSecret = Environment.GetEnvironmentVariable("LASTFM_API_SECRET") ?? "";

        /// <summary>
        /// One HttpClient is shared by every client, so connections are reused across calls.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// Null when no saved user file exists, which is what loggedIn checks.
        /// </summary>
        private User user = UsersManager.LoadUserOrNull();
        /// <summary>
        /// Holds the track from OnMapStart until OnMapEnd consumes it; null means there is nothing
        /// to scrobble.
        /// </summary>
        private Dictionary<string, string> playingTrack;

        public bool loggedIn {
            get { return user != null; }
        }

        public string username {
            get { return user?.name; }
        }

        public event EventHandler LoginStatusChange;
        public event EventHandler<GotProfilePictureEventArgs> GotProfilePicture;
        public event EventHandler ScrobbleSuccess;
        public event EventHandler<Everly.ErrorEventArgs> ScrobbleError;

        public async Task Login(string name, string password) {
            try {
                JObject response = await Call("auth.getMobileSession", new Dictionary<string, string>() {
                    { "username", name },
                    { "password", password }
                });

                // The user is replaced, and saved so later clients start signed in, only after the
                // response yields both session fields.
                user = new User() {
                    name = (string)response["session"]["name"],
                    sessionKey = (string)response["session"]["key"]
                };
                UsersManager.SaveUser(user);
            } catch (Exception) {
                // A refused sign-in leaves the user as they were.
            }

            // Raised after success and failure alike; listeners read loggedIn to tell which.
            LoginStatusChange?.Invoke(this, EventArgs.Empty);
        }

        public void Logout() {
            user = null;
            UsersManager.DeleteUser();

            LoginStatusChange?.Invoke(this, EventArgs.Empty);
        }

        public async Task GetProfilePicture() {
            JObject response;
            try {
                response = await Call("user.getInfo", new Dictionary<string, string>() { { "user", user.name } });
            } catch (Exception) {
                // A failed request, or having no user, ends quietly without raising
                // GotProfilePicture.
                return;
            }

            // Takes the last image entry with text, so entries a.png, then one without text, then
            // b.png give b.png; with none, no event is raised.
            string url = response["user"]["image"].Select(image => (string)image["#text"]).LastOrDefault(text => !string.IsNullOrEmpty(text));
            if (url != null)
                GotProfilePicture?.Invoke(this, new GotProfilePictureEventArgs() { profilePictureUrl = url });
        }

        public async Task OnMapStart(MapInfo mapInfo) {
            playingTrack = new Dictionary<string, string>() {
                { "artist", mapInfo.songInfo.artist },
                { "track", mapInfo.songInfo.title },
                { "duration", ((long)mapInfo.LoadInputs(false).GetMapLength().TotalSeconds).ToString() }
            };
            if (!string.IsNullOrEmpty(mapInfo.songInfo.album))
                playingTrack["album"] = mapInfo.songInfo.album;

            // The copy keeps the session key and Call's added fields out of playingTrack, and it
            // is taken before the timestamp, which only the scrobble sends.
            Dictionary<string, string> parameters = new Dictionary<string, string>(playingTrack) { { "sk", user.sessionKey } };
            playingTrack["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();

            try {
                await Call("track.updateNowPlaying", parameters);
            } catch (Exception e) {
                ScrobbleError?.Invoke(this, new Everly.ErrorEventArgs() { message = e.Message });
            }
        }

        public async Task OnMapEnd() {
            if (playingTrack == null)
                return;

            Dictionary<string, string> parameters = new Dictionary<string, string>(playingTrack) { { "sk", user.sessionKey } };
            // Cleared before the request, so another OnMapEnd while it is pending returns at once.
            playingTrack = null;

            try {
                await Call("track.scrobble", parameters);
            } catch (Exception e) {
                ScrobbleError?.Invoke(this, new Everly.ErrorEventArgs() { message = e.Message });
                return;
            }

            ScrobbleSuccess?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds its fields to the caller's dictionary, which is why callers pass copies or fresh
        /// ones.
        /// </summary>
        private static async Task<JObject> Call(string method, Dictionary<string, string> parameters) {
            parameters["method"] = method;
            parameters["api_key"] = apiKey;
            parameters["api_sig"] = Sign(parameters);
            parameters["format"] = "json";

            FormUrlEncodedContent content = new FormUrlEncodedContent(parameters);
            // user.getInfo goes as a GET with the form encoding as its query string; every other
            // method posts it as the body.
            HttpResponseMessage response = method == "user.getInfo"
                ? await http.GetAsync(apiRoot + "?" + await content.ReadAsStringAsync())
                : await http.PostAsync(apiRoot, content);

            JObject body = JObject.Parse(await response.Content.ReadAsStringAsync());
            // Failures are read from the JSON error field and surface as an exception carrying the
            // service's message.
            if (body["error"] != null)
                throw new Exception((string)body["message"]);

            return body;
        }

        // The signature is the MD5 of every parameter's name and value in name order, then the secret.
        private static string Sign(Dictionary<string, string> parameters) {
            StringBuilder text = new StringBuilder();
            // Keys sort ordinally: method x and api_key k sign the text api_keykmethodx followed
            // by the secret.
            foreach (KeyValuePair<string, string> parameter in parameters.OrderBy(p => p.Key, StringComparer.Ordinal)) {
                if (parameter.Key != "format" && parameter.Key != "callback" && parameter.Key != "api_sig")
                    text.Append(parameter.Key).Append(parameter.Value);
            }
            text.Append(apiSecret);

            using (MD5 md5 = MD5.Create()) {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text.ToString()));
                // Each hash byte becomes two lowercase hex digits, giving 32 characters.
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
