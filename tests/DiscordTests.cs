/*
 * Runs DiscordPresence against a local DiscordIpc.exe process and checks the activities that
 * process prints. The constructor starts the process, gathers its stdout and stderr into one
 * shared list and waits for its ready line. Activity polls that list and NextActivity parses the
 * JSON after the "activity " prefix. Dispose clears the application id and kills the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class DiscordTests : RunFolder
    {
        readonly Process discord;
        readonly List<string> lines = new List<string>();

        public DiscordTests()
        {
            // Discord clients on Unix look for their IPC socket under XDG_RUNTIME_DIR, so this
            // test's folder is where DiscordPresence finds the process started here.
            Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", folder);
            Environment.SetEnvironmentVariable("DISCORD_APPLICATION_ID", "1");
            ProcessStartInfo start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiscordIpc.exe")}\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            discord = Process.Start(start);
            // Output events arrive on other threads, so every add to and search of lines takes its
            // lock.
            discord.OutputDataReceived += (s, e) => { lock (lines) lines.Add(e.Data); };
            discord.BeginOutputReadLine();
            discord.ErrorDataReceived += (s, e) => { lock (lines) lines.Add(e.Data); };
            discord.BeginErrorReadLine();
            Assert.True(Activity(l => l.StartsWith("Discord stand-in listening")) != null, string.Join("\n", lines));
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("DISCORD_APPLICATION_ID", null);
            discord.Kill();
            discord.WaitForExit();
            base.Dispose();
        }

        /// <summary>
        /// Polls up to 200 times with 50 ms sleeps, about 10 seconds, and returns the earliest
        /// matching line or null. Null entries, which a stream sends when it closes, are skipped.
        /// </summary>
        string Activity(Func<string, bool> wanted)
        {
            for (int i = 0; i < 200; i++)
            {
                lock (lines)
                {
                    string line = lines.FirstOrDefault(l => l != null && wanted(l));
                    if (line != null)
                        return line;
                }
                Thread.Sleep(50);
            }
            return null;
        }

        JObject NextActivity(string details)
        {
            // Matching on details picks this step's activity, because Activity returns the
            // earliest match rather than the latest.
            string line = Activity(l => l.StartsWith("activity ") && l.Contains(details));
            Assert.True(line != null, string.Join("\n", lines));
            return JObject.Parse(line.Substring("activity ".Length));
        }

        [Fact]
        public void PresenceFollowsTheMenuTheEditorAndAMap()
        {
            DiscordPresence presence = new DiscordPresence();

            presence.OnMenuEnter();
            Assert.Equal("In the menu", (string)NextActivity("In the menu")["details"]);

            presence.OnEditorEnter("first map");
            Assert.Equal("first map", (string)NextActivity("Editing a map")["state"]);

            presence.OnMapStart("Song", "Band", 95);
            JObject map = NextActivity("Song");
            Assert.Equal("by Band", (string)map["state"]);
            JToken times = map["timestamps"];
            // Timestamps are in milliseconds, so a 95-second map puts end 95000 after start, with
            // 1000 allowed either way.
            Assert.InRange((long)times["end"] - (long)times["start"], 94000, 96000);
        }
    }
}
