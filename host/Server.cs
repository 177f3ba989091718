// The game's server: the stand-in in stubs/GameServer, started in this process, whose address the network manager's
// server setting gets as the scene would set it.
using UnityEngine;

public static partial class Program
{
    /// <summary>The game's server stand-in, started once per process.</summary>
    static GameServer.Server gameServer;
    /// <summary>The data folder of the last start: a start on another folder (a new player's device) gets a fresh server.</summary>
    static string gameServerDataPath;

    static partial void RegisterServer()
    {
        if (gameServer == null)
            gameServer = GameServer.Server.Start();
        else if (gameServerDataPath != Application.persistentDataPath)
            gameServer.Reset();
        gameServerDataPath = Application.persistentDataPath;
        // The network manager's live and debug servers, as the scene sets them.
        PrefabSetups.Add(component =>
        {
            var network = component as pellaNo.Manager.gtNetworkManager;
            if (network == null) return;
            network.liveServer.hostServer = gameServer.Address;
            network.debugServer.hostServer = gameServer.Address;
        });
    }
}
