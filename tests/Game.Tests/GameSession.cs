using System;
using System.IO;
using System.Reflection;
using pellaNo.GameSystems;
using pellaNo.Objects;
using UnityEngine;
using Xunit;

// The engine stand-in is one world of statics: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// The game as the start runs it (host/Program.cs): the first scene's objects, the load sequence, and the first
    /// scene reached, with saves and PlayerPrefs in a folder of this session's own.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));
        public GameManager Manager { get; private set; }
        public int FramesToFirstScene { get; private set; }
        readonly int exceptionsBefore = FrameDriver.ExceptionCount;

        /// <summary>Exceptions the game's code threw into the engine since this session began.</summary>
        public int Exceptions
        {
            get { return FrameDriver.ExceptionCount - exceptionsBefore; }
        }

        public GameSession()
        {
            Directory.CreateDirectory(DataFolder);
            Start();
        }

        void Start()
        {
            Application.SetPersistentDataPath(DataFolder);
            Manager = Program.StartGame();
            FramesToFirstScene = Program.RunUntilFirstScene(Manager, 600);
        }

        /// <summary>The scene the game is in (its location's id), or null.</summary>
        public string Scene
        {
            get { return gtLocation.CurrentLocation != null ? gtLocation.CurrentLocation.Data.UniqueId : null; }
        }

        public T Get<T>() where T : IGtComponent
        {
            return Manager.GetGtComponent<T>();
        }

        public void Run(int frames)
        {
            FrameDriver.Run(frames);
        }

        /// <summary>
        /// Plays on (one-second frames) until the game's autosave has come round and the save it started is written
        /// (the save manager spreads a large save over many frames).
        /// </summary>
        public void PlayPastAutosave()
        {
            var saves = Get<SaveGameManager>();
            FieldInfo saving = typeof(pellaNo.Manager.gtSaveGameManager).GetField("isSaveReady", BindingFlags.Instance | BindingFlags.NonPublic);
            bool started = false;
            for (int i = 0; i < 600; i++)
            {
                FrameDriver.Step(1f);
                if ((bool)saving.GetValue(saves)) started = true;
                else if (started) return;
            }
            throw new InvalidOperationException("The autosave did not finish");
        }

        /// <summary>Quits the game as the player would, and starts it again on the same data folder.</summary>
        public void Restart()
        {
            FrameDriver.Quit();
            Start();
        }

        public void Dispose()
        {
            FrameDriver.Quit();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
