using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using pellaNo;
using pellaNo.GameSystems;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's server, as the start points the game at it: the update check at the load, and a server that can't be reached.</summary>
    public class ServerTests
    {
        [Fact]
        public void TheUpdateCheckSetsTheGamesClockFromTheServersAnswer()
        {
            using (var game = new GameSession())
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // The server time that the answer gave, kept for the next session.
                Assert.InRange(PlayerPrefs.GetInt("lastServerLog"), now - 60, now + 1);
                Assert.InRange(gtTime.SecondsSince1970(), now - 60, now + 60);
            }
        }

        [Fact]
        public void AnUnreachableServerStopsTheLoadAtCantConnectUntilTryAgainReachesIt()
        {
            string folder = Path.Combine(Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Application.SetPersistentDataPath(folder);
            try
            {
                GameManager manager = Program.StartGame();
                NetworkManager network = manager.GetGtComponent<NetworkManager>();
                string address = network.liveServer.hostServer;
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                network.liveServer.hostServer = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();

                RunRealFrames(manager, 200);
                Assert.True(manager.IsLoading);
                Assert.Equal(pellaNo.Objects.gtScriptableObject<pellaNo.Manager.gtStringManager>.Instance["gt_connect_text"], manager.GetLoadingMessage());
                Assert.Equal(0, PlayerPrefs.GetInt("lastServerLog"));

                // The server is back; the alert's "Try Again" button calls the game manager, as the native alert does.
                network.liveServer.hostServer = address;
                manager.SendMessage("HandleCantConnectClick", "Try Again");
                RunRealFrames(manager, 600);
                Assert.False(manager.IsLoading);
                Assert.NotEqual(0, PlayerPrefs.GetInt("lastServerLog"));
            }
            finally
            {
                FrameDriver.Quit();
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        /// <summary>Runs frames while the game loads, giving the answers (from another thread) real time.</summary>
        static void RunRealFrames(GameManager manager, int frames)
        {
            for (int i = 0; i < frames && (manager.IsLoading || gtLocation.CurrentLocation == null); i++)
            {
                FrameDriver.Step();
                System.Threading.Thread.Sleep(2);
            }
        }
    }
}
