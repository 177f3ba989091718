using System;
using pellaNo.Manager;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    [Collection(EngineCollection.Name)]
    public class ProbeTests : IDisposable
    {
        readonly TestWorld world = new TestWorld();
        readonly ITestOutputHelper output;
        public ProbeTests(ITestOutputHelper o) { output = o; }
        public void Dispose() { world.Dispose(); }

        [Fact]
        public void Probe()
        {
            for (int k = 0; k < 3; k++) {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            FrameDriver.Reset();
            Application.SetPersistentDataPath(world.DataFolder);
            int e0 = FrameDriver.ExceptionCount;
            var gm = Program.StartGame();
            int frames = Program.RunUntilFirstScene(gm, 500);
            output.WriteLine("frames " + frames + " loading " + gm.IsLoading + " exc " + (FrameDriver.ExceptionCount - e0) + " ms " + sw.ElapsedMilliseconds);
            output.WriteLine("str " + gtStringManager.Instance["gt_loading_text"]);
            output.WriteLine("files " + string.Join(",", System.IO.Directory.GetFileSystemEntries(world.DataFolder, "*", System.IO.SearchOption.AllDirectories)));
            }
        }
    }
}
