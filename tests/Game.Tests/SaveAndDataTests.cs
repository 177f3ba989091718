using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using pellaNo.Localization;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Web;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The local save: written encrypted and compressed by the save manager, read back on the next start.</summary>
    public class SaveGameTests : IDisposable
    {
        const string SaveId = "TestSave";
        readonly GameSession game = new GameSession();

        public void Dispose() { game.Dispose(); }

        /// <summary>Turns saving on (as entering a play scene does) and plays past the autosave interval.</summary>
        void PlayUntilAutosave()
        {
            game.Get<SaveGameManager>().ToggleSaving(true);
            game.PlayPastAutosave();
        }

        /// <summary>Registers a save file in the highest bucket as the game's components do, and plays until it is saved.</summary>
        void SaveWithAutosave(Dictionary<string, object> values)
        {
            var file = new SaveFile(new SaveMetaData(SaveId, 1));
            foreach (var pair in values) file.AddToSave(pair.Key, pair.Value);
            game.RegisterSave(file);
            PlayUntilAutosave();
        }

        string SavedFile()
        {
            return Directory.GetFiles(Path.Combine(game.DataFolder, "Save"), "highest.kk", SearchOption.AllDirectories).Single();
        }

        [Fact]
        public void SavedDataIsStoredUnreadableAndComesBackOnTheNextStart()
        {
            SaveWithAutosave(new Dictionary<string, object>
            {
                { "name", "Zoë \"Z\" Star" }, { "cash", 1234567 }, { "ratio", 0.25 }, { "vip", true },
                { "outfits", new List<object> { "hat", 3 } }, { "home", new Dictionary<string, object> { { "pet", "cat" } } }
            });

            byte[] stored = File.ReadAllBytes(SavedFile());
            Assert.DoesNotContain("cash", Encoding.UTF8.GetString(stored));

            game.Restart();
            var loaded = game.Get<SaveGameManager>().GetSaveData(SaveId) as Dictionary<string, object>;
            Assert.NotNull(loaded);
            Assert.Equal("Zoë \"Z\" Star", loaded["name"]);
            Assert.Equal(1234567, Convert.ToInt32(loaded["cash"]));
            Assert.Equal(0.25, Convert.ToDouble(loaded["ratio"]));
            Assert.Equal(true, loaded["vip"]);
            Assert.Equal(new object[] { "hat", 3L }, ((List<object>)loaded["outfits"]).Select(o => o is string ? o : (object)Convert.ToInt64(o)));
            Assert.Equal("cat", ((Dictionary<string, object>)loaded["home"])["pet"]);
        }

        public static IEnumerable<object[]> Damages()
        {
            yield return new object[] { "truncated", (Func<byte[], byte[]>)(b => b.Take(b.Length / 2 + 3).ToArray()) };
            yield return new object[] { "bytes changed", (Func<byte[], byte[]>)(b => b.Select((x, i) => i < b.Length - 32 ? (byte)(x ^ 0x5A) : x).ToArray()) };
            yield return new object[] { "emptied", (Func<byte[], byte[]>)(b => new byte[0]) };
        }

        [Theory]
        [MemberData(nameof(Damages))]
        public void ADamagedSaveIsRefusedAndTheGameStillStarts(string damage, Func<byte[], byte[]> spoil)
        {
            SaveWithAutosave(new Dictionary<string, object> { { "cash", 500 } });
            game.Get<SaveGameManager>().ToggleSaving(false); // so that quitting doesn't save over the damage
            string path = SavedFile();
            File.WriteAllBytes(path, spoil(File.ReadAllBytes(path)));

            game.Restart();

            Assert.Null(game.Get<SaveGameManager>().GetSaveData(SaveId));
            Assert.True(game.Exceptions == 0, damage + ": the game threw while loading");
            Assert.Equal("PlayerSelect", game.Scene);
        }

        [Fact]
        public void VariableTableValuesSurviveSaveAndLoadAndLaterChangesAreSavedToo()
        {
            game.Get<VariableTable>().SetValue("gigs_done", 7);
            game.Get<VariableTable>().SetString("crew_name", "Night Owls");
            PlayUntilAutosave();

            game.Restart();
            VariableTable loaded = game.Get<VariableTable>();
            Assert.Equal(7, loaded.GetValue("gigs_done"));
            Assert.Equal("Night Owls", loaded.GetString("crew_name"));
            loaded.SetValue("gigs_done", 8);
            PlayUntilAutosave();

            game.Restart();
            Assert.Equal(8, game.Get<VariableTable>().GetValue("gigs_done"));
            Assert.Equal("Night Owls", game.Get<VariableTable>().GetString("crew_name"));
        }
    }

    /// <summary>The string table: lookups by id, and the table following a change of language.</summary>
    public class StringTableTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));

        public StringTableTests()
        {
            Directory.CreateDirectory(folder);
            Application.SetPersistentDataPath(folder);
            gtScriptableObject<gtStringManager>.Destroy();
            gtScriptableObject<gtLocalizationManager>.Destroy();
        }

        public void Dispose()
        {
            gtScriptableObject<gtStringManager>.Destroy();
            gtScriptableObject<gtLocalizationManager>.Destroy();
            Directory.Delete(folder, true);
        }

        static void CreateManagersWithFrench(string translationFolder)
        {
            gtScriptableObject<gtLocalizationManager>.Create();
            gtLocalizationManager localization = gtLocalizationManager.Instance;
            localization.supportedLanguages.languages.Add(new LanguageInfo { LanguageCode = "fr", Name = "French", NativeName = "Français" });
            localization.translationFolder = translationFolder;
            gtScriptableObject<gtStringManager>.Create();
        }

        [Fact]
        public void StringsAreFoundByIdAndFollowASwitchOfLanguage()
        {
            File.WriteAllText(Path.Combine(folder, "fr.json"), "{\"Loading...\": \"Chargement...\"}");
            CreateManagersWithFrench(folder);
            gtStringManager strings = gtStringManager.Instance;

            Assert.Equal("Loading...", strings["gt_loading_text"]);
            Assert.Null(strings["no_such_string"]);

            Assert.False(gtLocalizationManager.Instance.SetLanguage("xx", false));
            Assert.True(gtLocalizationManager.Instance.SetLanguage("fr", false));
            Assert.Equal("Chargement...", strings["gt_loading_text"]);
            Assert.Equal("Applying update...", strings["gt_apply_text"]);

            // A string table made anew (as a restart in the new language does) is built in the current language.
            gtScriptableObject<gtStringManager>.Destroy();
            gtScriptableObject<gtStringManager>.Create();
            Assert.Equal("Chargement...", gtStringManager.Instance["gt_loading_text"]);
        }
    }

    /// <summary>A request to the game's server when the server can't be reached.</summary>
    public class WebRequestTests : IDisposable
    {
        readonly GameSession game = new GameSession();

        public void Dispose() { game.Dispose(); }

        static string ClosedLoopbackAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port;
        }

        [Fact]
        public void TheCallbackGetsAFailureWithoutStatus()
        {
            NetworkManager network = game.Get<NetworkManager>();
            network.CurrentServer.hostServer = ClosedLoopbackAddress();

            gtResponse response = null;
            gtRequest request = gtRequest.GetRequestGameObject("test_request");
            request.Init(10f, true, true);
            Assert.Equal(gtErrorCode.Success, request.SetEndpoint("/save_get_multiple/"));
            request.Method = gtRequest.RequestMethod.Post;
            request.BodyData = "{}";
            request.CallOnComplete += r => response = r;
            Assert.Equal(gtErrorCode.Success, request.Send("salt"));

            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (response == null && clock.Elapsed.TotalSeconds < 10)
            {
                FrameDriver.Step();
                System.Threading.Thread.Sleep(5); // the answer comes from another thread: give it real time
            }
            Assert.True(response != null, "the callback was never called");
            Assert.Equal(0, response.StatusCode);
            Assert.False(response.Succeeded);
            Assert.Equal(WWW.CannotConnectError, response.GetStatusString());
        }
    }
}

namespace Game.Tests
{
    /// <summary>Uploads to S3 (headshots, selfies, saves): sent from the file, kept as pending until sent.</summary>
    public class UploadTests
    {
        [Fact]
        public void AFileIsSentUnderItsKeyAndAFailedUploadIsSentOnTheNextLaunch()
        {
            using (var game = new GameSession())
            {
                string sent = Path.Combine(game.DataFolder, "headshot.png"), later = Path.Combine(game.DataFolder, "selfie.png");
                File.WriteAllBytes(sent, new byte[] { 1, 2, 3 });
                var results = new List<bool>();

                game.Get<AWSManager>().UploadFile("headshots", "player/1x", sent, results.Add);
                game.Get<AWSManager>().UploadFile("selfies", "player/selfie", later, results.Add);

                Assert.Equal(new[] { true, false }, results);
                var s3 = new AWS.S3.S3Client(new AWS.Core.CognitoCredentials("test"));
                Assert.Equal(new byte[] { 1, 2, 3 }, s3.GetObject("headshots", "player/1x"));
                Assert.Null(s3.GetObject("selfies", "player/selfie"));

                File.WriteAllBytes(later, new byte[] { 4, 5 });
                game.Restart();
                Assert.Equal(new byte[] { 4, 5 }, s3.GetObject("selfies", "player/selfie"));
            }
        }
    }
}
