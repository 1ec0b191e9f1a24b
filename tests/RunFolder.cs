using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Each test works in a fresh run folder holding DefaultResources, as the game's own folder does,
    // with the engine reset.
    public class RunFolder : IDisposable
    {
        readonly string previous = Directory.GetCurrentDirectory();
        protected readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public RunFolder()
        {
            Directory.CreateDirectory(folder);
            Selroto.Other.CopyDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DefaultResources"),
                Path.Combine(folder, "DefaultResources"));
            Directory.SetCurrentDirectory(folder);
            UnityEngine.Host.Reset();
        }

        public virtual void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(folder, true);
        }
    }
}
