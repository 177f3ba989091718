using System;
using System.IO;
using pellaNo.Objects;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Tests that run the engine stand-in share its statics (objects, time, PlayerPrefs): one at a time.</summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class EngineCollection
    {
        public const string Name = "Engine";
    }

    /// <summary>
    /// The game started as the host starts it, with saves and PlayerPrefs in a folder of the test's own. Launch again
    /// to start the game anew on what the last run kept there (as a player reopening the app).
    /// </summary>
    public sealed class TestWorld : IDisposable
    {
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));
        public GameManager Manager { get; private set; }

        public TestWorld()
        {
            Directory.CreateDirectory(DataFolder);
        }

        /// <summary>Clears the scene, reads the folder's PlayerPrefs and runs the game until its first scene.</summary>
        public GameManager Launch()
        {
            FrameDriver.Reset();
            Application.SetPersistentDataPath(DataFolder);
            Manager = Program.StartGame();
            Program.RunUntilFirstScene(Manager, 500);
            Assert.False(Manager.IsLoading, "the game did not finish loading");
            return Manager;
        }

        public T Get<T>() where T : IGtComponent
        {
            return Manager.GetGtComponent<T>();
        }

        /// <summary>Turns saving on (as entering a play scene does) and runs frames past the autosave interval.</summary>
        public void PlayUntilAutosave()
        {
            Get<SaveGameManager>().ToggleSaving(true);
            FrameDriver.Run(20, 1f);
        }

        /// <summary>Runs frames until the condition holds or some seconds have passed (for answers from other threads).</summary>
        public static bool RunUntil(Func<bool> condition, double seconds = 10)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds)
            {
                FrameDriver.Step();
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }

        public void Dispose()
        {
            FrameDriver.Reset();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
