// Plays the game's part for the mod, with the stand-ins of stubs/: loads VRPMod the way BepInEx does,
// raises Jotunn's registration events, starts a server ZNet and connects one client in this process,
// then runs the frames. Start stubs/Backend first. Each line on stdin runs one step
// (spawn, craft, ward, die, broadcast); an empty line or the end of input stops.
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
        var world = Start(Path.Combine(Path.GetTempPath(), "VRPCoreHost", "config"));
        System.Console.WriteLine($"Client connection: {ZNet.m_connectionStatus}; server peers: {world.Server.m_peers.Count(p => p.m_uid != 0)}");

        string line;
        while (!string.IsNullOrWhiteSpace(line = System.Console.ReadLine()))
        {
            world.Run(line.Trim());
        }
    }

    /// <summary>
    /// The host's start: config folder, plugins, Jotunn's events, then a server and one connected client.
    /// </summary>
    public static World Start(string configPath)
    {
        Paths.ConfigPath = configPath;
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

        world.Server = new GameObject("Server").AddComponent<ZNet>();
        world.Server.Setup(server: true);
        world.Client = new GameObject("Client").AddComponent<ZNet>();
        world.Client.Setup(server: false);
        ZNet.Connect(world.Server, world.Client);
        Unity.RunUntilIdle(2f);
        return world;
    }
}
