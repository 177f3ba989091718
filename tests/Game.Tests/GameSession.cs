using System;
using System.IO;
using System.Linq;
using System.Reflection;
using pellaNo.GameSystems;
using pellaNo.Objects;
using UnityEngine;
using UnityEngine.EventSystems;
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
            // A start is a new process: no popup of the last one is open (the popup's static flag).
            typeof(Popup).GetField("popupIsActive", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            Manager = Program.StartGame();
            FramesToFirstScene = Program.RunUntilFirstScene(Manager, 600);
            if (!Manager.IsLoading) return;
            // A start that never finished loading: the game is quit, and the test fails here with the load's last lines.
            string message = "The start stayed at \"" + Manager.GetLoadingMessage() + "\"; its last lines:\n";
            lock (Debug.History) message += string.Join("\n", Debug.History.Where(l => !l.StartsWith("Crittercism")).Reverse().Take(20).Reverse());
            FrameDriver.Quit();
            throw new InvalidOperationException(message);
        }

        /// <summary>The scene the game is in (its location's id), or null.</summary>
        public string Scene
        {
            get { return gtLocation.CurrentLocation != null && gtLocation.CurrentLocation.Data != null ? gtLocation.CurrentLocation.Data.UniqueId : null; }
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
        /// On player select, picks a sex with the screen's sex buttons (the other first, so the switch really runs),
        /// presses Randomize if asked, and presses Start, as the player does; plays until the game has moved on to its
        /// first location.
        /// </summary>
        public void CreatePlayer(Player.SexType sex = Player.SexType.girl, bool randomize = false)
        {
            Run(2);   // the screen's Start and the avatars' set-up
            var select = UnityEngine.Object.FindObjectOfType<PlayerSelect>();
            Press(select, "SexButtonClicked", (int)(sex == Player.SexType.girl ? Player.SexType.boy : Player.SexType.girl));
            Press(select, "SexButtonClicked", (int)sex);
            if (randomize) Press(select, "RandomizeButtonClicked");
            Press(select, "StartButtonClicked");
            for (int i = 0; i < 300 && Scene == "PlayerSelect"; i++)
                Run(1);
            Run(30);
        }

        /// <summary>
        /// Taps the button (or toggle) that the host wired to the handler of a script of type T (the one given, else the
        /// last one found), with that call's argument (a tab's index), as the player does; fails if no such button stands.
        /// </summary>
        public void Press<T>(string handler, object argument = null, T target = null) where T : MonoBehaviour
        {
            ButtonCall call = UnityEngine.Object.FindObjectsOfType<ButtonCall>().LastOrDefault(c => c.Target is T && (target == null || c.Target == target) && c.Handler == handler && Equals(c.Argument, argument));
            if (call == null) throw new InvalidOperationException("No button calls " + typeof(T).Name + "." + handler + "(" + argument + ")");
            Tap(call.Toggle != null ? call.Toggle.gameObject : call.Button.gameObject);
        }

        /// <summary>A player's tap on the object, through the event system (its click handlers; an inactive one takes none).</summary>
        public static void Tap(GameObject target)
        {
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        }

        /// <summary>Taps the button wired to that handler of the script given (see Press&lt;T&gt;).</summary>
        public void Press(MonoBehaviour target, string handler, object argument = null)
        {
            Press<MonoBehaviour>(handler, argument, target);
        }

        /// <summary>
        /// A request of a friend's own game (friend-7: her id and the game's version in its headers) to the server
        /// stand-in, answered at once: her part of a job, as her device plays it.
        /// </summary>
        public void FriendSends(string path, System.Net.Http.HttpContent body)
        {
            using (var http = new System.Net.Http.HttpClient())
            {
                http.DefaultRequestHeaders.Add("x-blammoapp-playerid", "friend-7");
                http.DefaultRequestHeaders.Add("x-blammoapp-version", pellaNo.gtApplication.GetAppVersion());
                Assert.True(http.PostAsync(Get<NetworkManager>().CurrentServer.hostServer + path, body).Result.IsSuccessStatusCode);
            }
        }

        /// <summary>Closes the running event's screen, which opens by itself on arrival, with the back key, as the player does.</summary>
        public void CloseEventScreen()
        {
            // Each press shows the next event, the last closes the screen.
            for (int i = 0; i < 5 && UnityEngine.Object.FindObjectOfType<PromoScreen>() != null; i++)
            {
                BackKeyManager.Instance.OnBackKey();
                Run(5);
            }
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

        /// <summary>Registers a save file in the highest bucket as the game's components do; the next save writes it.</summary>
        public void RegisterSave(SaveFile file)
        {
            SaveGameManager saves = Get<SaveGameManager>();
            saves.OnGameSaveHighestTriggered += bucket =>
            {
                bool dirty = file.Dirty;
                file.DoFinalize();
                saves.RegisterSaveData(file, bucket, dirty);
                return true;
            };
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
