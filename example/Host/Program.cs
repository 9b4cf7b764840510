// Plays the game's part for the mod, with the stand-ins of stubs/: loads VRPMod the way BepInEx does,
// raises Jotunn's registration events, starts a server ZNet and connects one client in this process,
// then runs the frames. Start stubs/Backend first. Each line on stdin runs one step
// (spawn, craft, ward, die, broadcast); Enter on an empty line or end of input stops.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;
using VRPCore;

namespace Host;

public static class Program
{
    public static void Main()
    {
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "VRPCoreHost", "config");
        Directory.CreateDirectory(Paths.ConfigPath);
        // The balance tables the game's items are rewritten from; the mod writes its other YAML files.
        string yaml = Path.Combine(Paths.ConfigPath, "ValheimRoleplay");
        Directory.CreateDirectory(yaml);
        File.WriteAllText(Path.Combine(yaml, "balance.yaml"),
            "itemWeights:\n  item_coins: { weight: 0.01, maxStack: 500 }\nfoodValues: {}\nweaponValues: {}\nprojectileValues: {}\n" +
            "itemOverrides: {}\nweaponOverrides:\n  item_sword_iron: { slash: 60 }\narmorSetsToRemove: []\n");

        var world = World.Create();
        new GameObject("BepInEx_Manager").AddComponent<Jotunn.Main>();
        new GameObject("BepInEx_Manager").AddComponent<VRPMod>();
        PrefabManager.RaisePrefabsRegistered();
        ItemManager.RaiseItemsRegistered();

        var server = new GameObject("Server").AddComponent<ZNet>();
        server.Setup(server: true);
        var client = new GameObject("Client").AddComponent<ZNet>();
        client.Setup(server: false);
        ZNet.Connect(server, client);
        Unity.RunUntilIdle(2f);
        System.Console.WriteLine($"Client connection: {ZNet.m_connectionStatus}; server peers: {server.m_peers.Count(p => p.m_uid != 0)}");

        string line;
        while (!string.IsNullOrWhiteSpace(line = System.Console.ReadLine()))
        {
            world.Run(line.Trim());
        }
    }
}
