using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Tests
{
    // A test of the game as the start runs it: the scenes built by the example, frames at 60 per
    // second, and what the game logs.
    public class GameTest : RunFolder
    {
        readonly TextWriter stdout = Console.Out, stderr = Console.Error;
        protected readonly StringWriter log = new StringWriter(), errors = new StringWriter();

        public GameTest()
        {
            Console.SetOut(log);
            Console.SetError(errors);
            Scenes.Register();
        }

        public override void Dispose()
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
            base.Dispose();
        }

        protected void StartGame()
        {
            Host.LoadScene("Splash");
            Frames(1);
            Assert.Equal("Main Menu", Host.activeScene);
        }

        protected static void Frames(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds * 60); i++)
            {
                Host.Frame();
            }
        }

        // Runs frames until what runs in the background has answered, as the start does in real time.
        protected static void FramesUntil(Func<bool> done, float timeout = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(timeout);
            while (!done() && DateTime.Now < end)
            {
                Host.Frame();
                Thread.Sleep(5);
            }
            Assert.True(done());
        }

        protected static T Find<T>(string name) where T : Component
        {
            return Array.Find(UnityEngine.Object.FindObjectsOfType<T>(), c => c.name == name);
        }
    }
}
