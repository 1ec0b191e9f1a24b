/*
 * Exercises LastFMClient against the server that LastFmStandIn starts, checking sign-in, the
 * profile picture, now-playing and scrobble calls, and how a saved session carries over to new
 * clients. Each test gets its own server through the field initializer, and Called searches the
 * lines that server prints. Run pumps frames, because the client's events come back on the frame
 * loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EverlyLastFM;
using EverlyUsersManager;
using SoldeNix;
using Xunit;

namespace Tests
{
    public class LastFmTests : RunFolder
    {
        readonly LastFmStandIn server = new LastFmStandIn();
        readonly List<string> calls;

        public LastFmTests()
        {
            calls = server.calls;
        }

        public override void Dispose()
        {
            server.Dispose();
            base.Dispose();
        }

        bool Called(string text)
        {
            // Sleeps 200 ms first, so the output of a call just made has time to reach the list.
            Thread.Sleep(200);
            lock (calls) return calls.Any(line => line != null && line.Contains(text));
        }

        // The client's events come back on the frame loop, so frames run until the call is over.
        static void Run(Task call)
        {
            // Runs up to 1000 frames with 10 ms sleeps, at least 10 seconds, and the task must be
            // complete by then.
            for (int i = 0; i < 1000 && !call.IsCompleted; i++)
            {
                UnityEngine.Host.Frame();
                Thread.Sleep(10);
            }
            Assert.True(call.IsCompleted);
        }

        static MapInfo Map()
        {
            MapInfo map = new MapInfo
            {
                mapName = "map",
                songInfo = new SongInfo { title = "Song", artist = "Band", album = "Record" },
                inputsFileName = "inputs.json"
            };
            // A single note at 95 seconds gives the map a length of 95, which the server is
            // expected to log as duration=95.
            map.SaveInputs(new Inputs { inputs = new List<Input> { new Input { key = "a", time = 95f } } });
            return map;
        }

        [Fact]
        public void SignsInShowsThePictureAndScrobblesAMap()
        {
            LastFMClient client = new LastFMClient();
            int changes = 0;
            client.LoginStatusChange += (s, e) => changes++;
            Assert.False(client.loggedIn);

            Run(client.Login("alice", "wonder"));
            Assert.Equal(1, changes);
            Assert.True(client.loggedIn);
            Assert.Equal("alice", client.username);

            string picture = null;
            client.GotProfilePicture += (s, e) => picture = e.profilePictureUrl;
            Run(client.GetProfilePicture());
            // The picture URL points at the server, which is expected to serve the same bytes as
            // default-background.png.
            Assert.EndsWith("/avatar.png", picture);
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/default-background.png")),
                new WebClient().DownloadData(picture));

            int scrobbled = 0;
            client.ScrobbleSuccess += (s, e) => scrobbled++;
            client.ScrobbleError += (s, e) => Assert.Fail(e.message);
            Run(client.OnMapStart(Map()));
            Assert.True(Called("track.updateNowPlaying album=Record artist=Band duration=95"));
            Run(client.OnMapEnd());
            // The second OnMapEnd must not scrobble again, so the count stays at 1.
            Run(client.OnMapEnd());
            Assert.Equal(1, scrobbled);
            Assert.True(Called("track.scrobble album=Record artist=Band duration=95"));

            // A new client is expected to be signed in from the session that the login above
            // saved, and after Logout a later client is not.
            LastFMClient restarted = new LastFMClient();
            Assert.True(restarted.loggedIn);
            Assert.Equal("alice", restarted.username);

            restarted.Logout();
            Assert.False(restarted.loggedIn);
            Assert.False(new LastFMClient().loggedIn);
        }

        [Fact]
        public void WrongPasswordStaysSignedOut()
        {
            LastFMClient client = new LastFMClient();
            bool changed = false;
            client.LoginStatusChange += (s, e) => changed = true;

            // A failed login still raises LoginStatusChange, but no user is saved.
            Run(client.Login("alice", "guess"));

            Assert.True(changed);
            Assert.False(client.loggedIn);
            Assert.False(UsersManager.UserExists());
        }

        [Fact]
        public void FailedScrobbleReachesScrobbleError()
        {
            UsersManager.SaveUser(new User { name = "alice", sessionKey = "stale" });
            LastFMClient client = new LastFMClient();
            List<string> errors = new List<string>();
            client.ScrobbleError += (s, e) => errors.Add(e.message);
            client.ScrobbleSuccess += (s, e) => Assert.Fail("scrobbled");

            Run(client.OnMapStart(Map()));
            Run(client.OnMapEnd());

            // With a stale session key, both the now-playing call and the scrobble fail, and each
            // failure is reported through ScrobbleError.
            Assert.Equal(2, errors.Count);
            Assert.All(errors, message => Assert.StartsWith("Invalid session key", message));
        }
    }
}
