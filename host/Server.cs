// The game's server: the stand-in in stubs/GameServer, started in this process, whose address the network manager's
// server setting gets as the scene would set it. The two outside services that the code names by a fixed address and
// that get a plain stand-in here (the sister game's crossover service, receipt validation) are answered by it too: the
// engine stand-in's host table points their host names, read from the code's constants, at it, as a device's hosts
// file would. Every other outside name (the analytics identity service) stays unreachable.
using System;
using System.Reflection;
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
        {
            var sisterGame = new Uri((string)typeof(CrossoverManager).GetField("KKH_Url", BindingFlags.Static | BindingFlags.NonPublic).GetRawConstantValue());
            string receiptUrl = AndroidIAPModule<IAPProduct>.BaseURL;
            var receipts = new Uri(receiptUrl.Substring(0, receiptUrl.IndexOf("{0}", StringComparison.Ordinal)));
            gameServer = GameServer.Server.Start(sisterGame.AbsolutePath, receipts.AbsolutePath);
            string address = new Uri(gameServer.Address).Authority;
            WWW.HostTable[sisterGame.Host] = address;
            WWW.HostTable[receipts.Host] = address;
        }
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
