// The version handshake, the class sync from the server's backend data, and the moderation log
// that goes from the client through the server to the backend.
using System.Linq;
using UnityEngine;
using VRPCore.Constants;
using VRPCore.Patches.Server;
using Xunit;

namespace VRPCore.Tests;

public class HandshakeTests : GameTest
{
    public HandshakeTests(GameFixture game) : base(game) { }

    [Fact]
    public void Connected_client_is_validated_after_the_version_check()
    {
        // The server has exactly one peer, the fixture's client. It must be in the validated set
        // and have a non-zero UID.
        var serverSide = Game.World.Server.m_peers.Single();
        Assert.Contains(serverSide.m_rpc, RpcHandlers.ValidatedPeers);
        Assert.Equal(ZNet.ConnectionStatus.Connected, ZNet.m_connectionStatus);
        Assert.NotEqual(0, serverSide.m_uid);
    }

    [Fact]
    public void A_different_version_is_refused_and_shown_on_the_connect_error()
    {
        var other = new GameObject("Other").AddComponent<ZNet>();
        other.Setup(server: false);
        other.MakeCurrent();
        var pkg = new ZPackage();
        pkg.Write("0.0.1");
        // The position is rewound so that the handler reads the version string from the start.
        pkg.SetPos(0);
        RpcHandlers.RPC_ValheimRoleplay_Version(new ZRpc(null), pkg);

        var startup = new GameObject("Startup").AddComponent<FejdStartup>();
        startup.ShowConnectError();
        // The refused version is shown as "Needed: 0.0.1" with the font capped at 25.
        Assert.Contains("Needed: 0.0.1", startup.m_connectionFailedError.text);
        Assert.Equal(25f, startup.m_connectionFailedError.fontSizeMax);
        UnityEngine.Object.Destroy(other.gameObject);
    }

    [Fact]
    public void Peer_info_from_an_unvalidated_connection_is_refused_and_a_disconnect_unvalidates()
    {
        var server = Game.World.Server;
        var serverSide = server.m_peers.Single();
        // This peer shares the real socket but was never validated.
        var intruder = new ZNetPeer(serverSide.m_socket);
        var pkg = new ZPackage();
        pkg.Write(4242L);
        pkg.Write("Intruder");
        pkg.SetPos(0);
        server.MakeCurrent();
        // Peer info from an unvalidated connection is ignored, leaving the peer's UID at 0 and the
        // claimed 4242 out of the peer list.
        server.RPC_PeerInfo(intruder.m_rpc, pkg);
        Assert.Equal(0L, intruder.m_uid);
        Assert.DoesNotContain(server.m_peers, p => p.m_uid == 4242L);

        var leaving = new ZNetPeer(serverSide.m_socket);
        RpcHandlers.ValidatedPeers.Add(leaving.m_rpc);
        // Disconnecting removes only that peer's RPC from the validated set. The real client stays
        // validated.
        server.Disconnect(leaving);
        Assert.DoesNotContain(leaving.m_rpc, RpcHandlers.ValidatedPeers);
        Assert.Contains(serverSide.m_rpc, RpcHandlers.ValidatedPeers);
    }
}

public class ClassSyncTests : GameTest
{
    public ClassSyncTests(GameFixture game) : base(game) { }

    [Fact]
    public void Spawning_brings_the_characters_groups_skills_recipes_and_pieces_from_the_server()
    {
        Assert.Equal(new[] { "smith" }, ClientState.groupSet.ToArray());
        // After spawning, the skill level synced from the server reads 40 for swords.
        Assert.Equal(40, ClientState.playerskills["swords"]);
        Assert.True(ClientState.IsSkillDataLoaded && ClientState.IsRecipeDataLoaded && ClientState.IsPieceDataLoaded);
        // The armorer recipe needs a group Astrid lacks; the cake is off for everyone; the forge is hers.
        Assert.Contains("Recipe_ArmorIronChest", ClientState.disabledRecipesCache);
        Assert.Contains("Cake", ClientState.disabledRecipesCache);
        Assert.DoesNotContain("SwordIron", ClientState.disabledRecipesCache);
        Assert.Contains("portal_wood", ClientState.disabledPiecesCache);
        Assert.Contains("stone_wall_4x2", ClientState.disabledPiecesCache);
        Assert.DoesNotContain("forge", ClientState.disabledPiecesCache);
    }

    [Fact]
    public void An_admin_character_gets_the_admin_group_and_nothing_disabled()
    {
        // Requesting the class of an admin character fills the admin group. It adds "[admin]" to
        // the name and leaves nothing disabled.
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "ServerGetClass", "Bjorn");
        Unity.RunUntilIdle(1f);
        Assert.True(ClientState.isAdmin());
        Assert.Equal("Bjorn [admin]", ClientState.GetDisplayName("Bjorn"));
        Assert.Empty(ClientState.disabledPiecesCache);
        Assert.Empty(ClientState.disabledRecipesCache);
    }

    [Fact]
    public void A_new_whitelist_entry_is_registered_once()
    {
        var entry = ServerState.FindWhitelist("Astrid");
        Assert.False(entry.isAuthenticating);
        Assert.False((bool)Game.Backend.Table("whitelist").Single(w => (string)w["charactername"] == "Astrid")["isnew"]);

        // The entry is marked new and already authenticating. The test expects the call to leave
        // it marked rather than start again, and the flags are reset afterwards.
        entry.isnew = true;
        entry.isAuthenticating = true;
        Game.World.Server.MakeCurrent();
        ProfessionInitialization.RPC_GetClass(Game.World.Client.GetUID(), "Astrid");
        Unity.RunUntilIdle(1f);
        Assert.True(entry.isAuthenticating);
        entry.isnew = false;
        entry.isAuthenticating = false;
    }

    [Fact]
    public void The_admin_sync_after_peer_info_resends_the_class()
    {
        // Groups are cleared first, so finding "smith" again proves the sync resent the class.
        ClientState.groupSet.Clear();
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "VRPCoreRequestAdminSync", new ZPackage());
        Unity.RunUntilIdle(1f);
        Assert.Contains("smith", ClientState.groupSet);
    }

    [Fact]
    public void A_failed_fetch_keeps_what_the_server_had()
    {
        // With the backend stopped, a refresh is expected to log an error and keep the groups,
        // recipes and pieces already held. The finally block restarts the backend for later tests.
        Game.Backend.Dispose();
        try
        {
            ServerState.Refresh();
            Unity.RunUntilIdle(3f);
            Assert.Equal(3, ServerState.groups.Count);
            Assert.Contains("Recipe_SwordIron", ServerState.recipesraw);
            Assert.Contains(BepInEx.Logging.Logger.Lines, l => l.Contains("error in groups request"));
        }
        finally
        {
            Game.StartBackend();
        }
    }

    [Fact]
    public void Server_state_holds_the_backend_tables()
    {
        Assert.Equal(3, ServerState.groups.Count);
        Assert.Contains("Recipe_SwordIron", ServerState.recipesraw);
        Assert.Contains("portal_wood", ServerState.piecesraw);
        Assert.Contains(ServerState.whitelist, w => w.charactername == "Bjorn" && w.admincharacter == 1);
    }
}

public class ModerationLogTests : GameTest
{
    public ModerationLogTests(GameFixture game) : base(game) { }

    [Fact]
    public void A_queued_line_reaches_the_backend_through_the_server()
    {
        // Quotes and backslashes must come through the JSON round trip unchanged.
        ClientState.SendModerationLog("Astrid \"Oak\"", "", "SwordIron", "test line", "Astrid", "say \"hi\" \\o/", "prefab", 1);
        ClientState.SendModerationLog("Astrid", "", "SwordIron", "test position", "Astrid", new Vector3(1, 2, 3));
        var log = Assert.Single(LogsAfterSend("test line"));
        Assert.Equal("Astrid \"Oak\"", (string)log["p"]);
        Assert.Equal("say \"hi\" \\o/", (string)log["r"]);
        Assert.Equal(1, (int)log["m"]);
        Assert.Equal("SwordIron", (string)log["i"]);
        // The position (1, 2, 3) is logged as "1 3 2", in x, z, y order.
        Assert.Equal("1 3 2", (string)Assert.Single(LogsAfterSend("test position"))["r"]);
    }

    [Fact]
    public void Lines_wait_for_the_interval_and_unreadable_lines_are_dropped()
    {
        // Pumping a full interval first makes the next short pump of 0.1 fall inside a new
        // interval.
        ClientState.PumpModerationLog(ClientState.ModerationLogInterval);
        ClientState.SendModerationLog("Astrid", "", "", "early", "", "", "", 0);
        ClientState.PumpModerationLog(0.1f);
        Unity.Tick(0f);
        Game.World.Server.MakeCurrent();
        // A line that is not JSON is dropped by the server handler without posting anything.
        RoutedRpcManager.RPC_ServerModerationLog(0L, "not json");
        Game.World.Client.MakeCurrent();
        // Right after the short pump, the early line has not reached the backend. It only arrives
        // once LogsAfterSend runs the loop for 2 seconds.
        Assert.DoesNotContain(Game.Backend.Table("logs"), l => (string)l["a"] == "early");
        Assert.Single(LogsAfterSend("early"));
    }

    [Fact]
    public void A_third_death_in_a_row_marks_the_whitelist_entry_permadead()
    {
        Game.World.Server.MakeCurrent();
        RoutedRpcManager.RPC_ServerModerationLog(0L, ServerState.CreateLog("Bjorn", "", "", "Died (2)", "2 death", "", 0, "Fall").ToJson());
        Unity.RunUntilIdle(1f);
        Assert.False(ServerState.FindWhitelist("Bjorn").permadeath);
        // A "Died (2)" line leaves the entry unchanged, while "Died (4)" sets permadeath in the
        // backend's whitelist table. The flag is cleared in memory afterwards.
        RoutedRpcManager.RPC_ServerModerationLog(0L, ServerState.CreateLog("Bjorn", "", "", "Died (4)", "4 death", "", 0, "Fall").ToJson());
        Unity.RunUntilIdle(1f);
        Assert.True((bool)Game.Backend.Table("whitelist").Single(w => (string)w["charactername"] == "Bjorn")["permadeath"]);
        ServerState.FindWhitelist("Bjorn").permadeath = false;
    }

    [Fact]
    public void Mod_check_failure_is_posted_directly()
    {
        // The server posts this line itself, so the last argument appears as field b.
        ServerState.ServerModerationLog("Astrid", "", "", "modpack", "Astrid", "Missing required mods: X", 0, "missing mods");
        Assert.Single(LogsAfterSend("modpack"), l => (string)l["b"] == "missing mods");
    }
}
