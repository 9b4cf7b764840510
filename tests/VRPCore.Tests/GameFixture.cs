// Starts the mod once for all tests the way example/Host does (plugins, Jotunn's events, a server
// and one connected client), with the backend replacement listening, and gives each test a fresh
// local player.
using System;
using System.IO;
using System.Linq;
using Backend;
using UnityEngine;
using VRPCore.Constants;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VRPCore.Tests;

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}

public class GameFixture : IDisposable
{
    public BackendServer Backend;
    public readonly Host.World World;

    public GameFixture()
    {
        StartBackend();
        World = Host.Program.Start(Path.Combine(Path.GetTempPath(), "VRPCoreTests-" + Guid.NewGuid().ToString("N"), "config"));
    }

    public void StartBackend() => Backend = new BackendServer(Path.Combine(AppContext.BaseDirectory, "seed.json")).Start();

    public void Dispose() => Backend.Dispose();
}

[Collection("game")]
public abstract class GameTest
{
    protected readonly GameFixture Game;
    protected Player Player => Game.World.Player;

    protected GameTest(GameFixture game)
    {
        Game = game;
        SetGroups();
        Game.World.Client.MakeCurrent();
        Player.m_localPlayer = null;
        Game.World.Run("spawn");
        Unity.RunUntilIdle(1f);
    }

    /// <summary>The groups the client believes it has; "admin" makes it an admin.</summary>
    protected static void SetGroups(params string[] groups)
    {
        ClientState.groupSet.Clear();
        ClientState.groupSet.UnionWith(groups);
    }

    protected static GameObject Spawn(string prefab, Vector3 position = default) =>
        UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab) ?? ObjectDB.instance.GetItemPrefab(prefab), position, Quaternion.identity);

    protected static ItemDrop.ItemData Item(string prefab, int stack = 1)
    {
        var item = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = stack;
        return item;
    }

    /// <summary>Lets the client send its queued log lines and the server post them.</summary>
    protected System.Text.Json.Nodes.JsonObject[] LogsAfterSend(string action)
    {
        Unity.RunUntilIdle(2f);
        return Game.Backend.Table("logs").OfType<System.Text.Json.Nodes.JsonObject>().Where(l => (string)l["a"] == action).ToArray();
    }
}
