// The client-side patches: console, exploring, fire, hover texts, tombstones, menus, spawning,
// dungeons, fall damage, status effects and the logs of vehicles, pieces, chests and the incinerator.
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using VRPCore.Constants;
using VRPCore.Patches.Combat;
using Xunit;

namespace VRPCore.Tests;

/// <summary>
/// Each test builds a new Console, makes it the singleton and registers three commands whose
/// actions only count their runs, so _ran shows which commands the console let through. Because
/// xUnit creates a new instance for every test, the count starts at zero each time.
/// </summary>
public class ConsoleTests : GameTest
{
    private readonly Console _console;
    /// <summary>
    /// Every registered command's action increments this counter.
    /// </summary>
    private int _ran;

    public ConsoleTests(GameFixture game) : base(game)
    {
        // Console.instance is assigned as well, so code that reaches the console through the
        // singleton sees this one.
        _console = Console.instance = new GameObject("Console").AddComponent<Console>();
        new Terminal.ConsoleCommand("bind", "bind a key", args => _ran++);
        // Only this command is flagged as a cheat. The test still expects the plain "bind" command
        // to be refused for non-admins.
        new Terminal.ConsoleCommand("spawn_cheat", "cheat", args => _ran++, isCheat: true);
        new Terminal.ConsoleCommand("wave", "emote", args => _ran++);
    }

    [Fact]
    public void Bind_and_cheats_are_for_admins_only()
    {
        // The leading space and upper case are expected to still be recognised as bind and
        // refused. Non-admin trace: bind is refused, spawn_cheat is refused and wave runs, so the
        // count is 1.
        _console.TryRunCommand(" BIND k dance");
        _console.TryRunCommand("spawn_cheat");
        _console.TryRunCommand("wave");
        Assert.Equal(1, _ran);

        // Once the admin group is set, both bind and spawn_cheat run, so the count goes from 1 to
        // 3.
        SetGroups(ClientState.AdminGroup);
        _console.TryRunCommand("bind k dance");
        _console.TryRunCommand("spawn_cheat");
        Assert.Equal(3, _ran);
    }
}

public class ClientPatchTests : GameTest
{
    public ClientPatchTests(GameFixture game) : base(game) { }

    [Fact]
    public void Exploring_uses_the_walking_or_sailing_radius()
    {
        var map = Minimap.instance;
        map.m_explored.Clear();
        map.m_exploreRadius = 50f;
        // With both passes stepping 0.02, the timer starts at interval - 0.03. It is 0.01 short
        // after the game's pass and 0.01 past after the second pass.
        Time.deltaTime = 0.02f;
        // The game's own pass stays just short of its interval; the mod's second pass reaches it.
        map.m_exploreTimer = map.m_exploreInterval - 0.03f;
        map.UpdateExplore(0.02f, Player);
        // The map's own radius is 50, but the single reveal is expected at 100. Single also shows
        // that only one reveal happens per update.
        Assert.Equal(100f, Assert.Single(map.m_explored).radius);

        // Controlling a ship switches to the sailing radius of 180. Last() is used because the
        // earlier walking entry is still in the list.
        Player.m_controlledShip = new GameObject("Karve").AddComponent<Ship>();
        map.m_exploreTimer = map.m_exploreInterval - 0.03f;
        map.UpdateExplore(0.02f, Player);
        Assert.Equal(180f, map.m_explored.Last().radius);
    }

    [Fact]
    public void Campfires_burn_longer_and_vanish_once_burnt_out()
    {
        var pit = new GameObject("fire_pit", typeof(ZNetView), typeof(WearNTear), typeof(Fireplace)).GetComponent<Fireplace>();
        var hearth = new GameObject("hearth", typeof(ZNetView), typeof(WearNTear), typeof(Fireplace)).GetComponent<Fireplace>();
        // The values are read straight after creation, so the fire_pit name alone must give 9
        // seconds per fuel and 20 maximum fuel.
        Assert.Equal((9f, 20f), (pit.m_secPerFuel, pit.m_maxFuel));
        // The hearth is updated without any fuel set. The check below expects it to survive, so
        // only the pit is removed when burnt out.
        hearth.UpdateFireplace();
        pit.m_nview.GetZDO().Set("fuel", 1f);
        pit.UpdateFireplace();
        Assert.True(pit.gameObject && hearth.gameObject);
        pit.m_nview.GetZDO().Set("fuel", 0f);
        pit.UpdateFireplace();
        // A destroyed Unity object converts to false, so this shows the pit's GameObject was
        // destroyed at zero fuel.
        Assert.False(pit.gameObject);
    }

    [Fact]
    public void Hover_texts_hide_other_beds_and_name_a_ships_builder()
    {
        var bed = new GameObject("bed").AddComponent<Bed>();
        // Owner 99 is not the local player's ID, so the bed counts as someone else's.
        bed.m_owner = 99;
        Assert.Equal("Someone else sleeps here.", bed.GetHoverText());
        bed.m_owner = Player.GetPlayerID();
        Assert.Equal("Bed", bed.GetHoverText());

        var ship = new GameObject("Karve", typeof(ZNetView), typeof(WearNTear), typeof(Ship)).GetComponent<Ship>();
        // OnPlaced is where the builder gets recorded. Both the helm's hover text and the "ship
        // created" log are expected to carry the builder's name.
        ship.GetComponent<WearNTear>().OnPlaced();
        var helm = new GameObject("helm").AddComponent<ShipControlls>();
        helm.m_ship = ship;
        Assert.EndsWith("Karve Astrid", helm.GetHoverText());
        Assert.Contains(LogsAfterSend("ship created"), l => (string)l["c"] == "Astrid");

        // The player takes the helm before the ship is destroyed, so both a "ship controlled" and
        // a "ship destroyed" line are expected.
        Player.StartDoodadControl(helm);
        ship.OnDestroyed();
        Assert.NotEmpty(LogsAfterSend("ship controlled"));
        Assert.Contains(LogsAfterSend("ship destroyed"), l => (string)l["i"] == "Karve");
    }

    [Fact]
    public void Map_tables_repairs_unlock_messages_and_the_player_list_are_closed_to_players()
    {
        var table = new GameObject("maptable").AddComponent<MapTable>();
        // A non-admin can neither read from nor write to a map table, and cannot repair.
        Assert.False(table.OnRead(null, Player, null, true));
        Assert.False(table.OnWrite(null, Player, null));
        Assert.False(InventoryGui.instance.HaveRepairableItems());
        MessageHud.instance.m_messages.Clear();
        // The message list was cleared just before, so the exact-match check below also proves
        // this unlock message was never queued.
        MessageHud.instance.QueueUnlockMsg(null, "topic", "text");
        new GameObject("menu").AddComponent<Menu>().OnCurrentPlayers();
        Assert.Equal(new[] { "Only Admins can view the Player List." }, MessageHud.instance.m_messages);

        SetGroups(ClientState.AdminGroup);
        // The same repair check succeeds once the client is in the admin group.
        Assert.True(InventoryGui.instance.HaveRepairableItems());
    }

    [Fact]
    public void Tombstones_name_only_their_owner_and_log_strangers()
    {
        var stone = new GameObject("Player_tombstone", typeof(ZNetView), typeof(Container), typeof(TombStone)).GetComponent<TombStone>();
        // A stone set up for the local player's name shows "Mine" in yellow. A stranger's stone
        // shows grey "???" and a red do-not-touch hover text.
        stone.Setup("Astrid", 1);
        Assert.Equal("<color=yellow>Mine</color>", stone.m_worldText.text);
        stone.Setup("Bjorn", 2);
        Assert.Equal("<color=#808080>???</color>", stone.m_worldText.text);
        Assert.Equal("<color=red><<Do Not Touch>></color>", stone.GetHoverText());
        // Interacting with a stranger's stone still succeeds. It is logged with the owner's name
        // in field c.
        Assert.True(stone.Interact(Player, false, false));
        Assert.Contains(LogsAfterSend("Tombstone"), l => (string)l["c"] == "Bjorn");

        SetGroups(ClientState.AdminGroup);
        // Start is run again so the label is rebuilt with admin rights, which then shows the
        // owner's real name.
        stone.Start();
        Assert.Equal("<color=white>Bjorn</color>", stone.m_worldText.text);
    }

    [Fact]
    public void Spawning_skips_the_valkyrie_intro_tutorials_and_first_spawn()
    {
        Assert.True(Player.m_intro);
        Assert.False(Minimap.instance.m_smallRoot.activeSelf);
        Assert.True(Player.HaveSeenTutorial("hammer"));
        Assert.Equal(1f, Player.m_hardDeathCooldown);
        // Creating a Game component replaces global::Game.instance. The previous instance is put
        // back so later tests keep the fixture's game.
        var previous = global::Game.instance;
        var game = new GameObject("Game2").AddComponent<global::Game>();
        Assert.False(game.m_firstSpawn);
        global::Game.instance = previous;
    }

    [Fact]
    public void Beard_buttons_traders_day_length_and_the_intro_lore()
    {
        var custom = new GameObject("custom").AddComponent<PlayerCustomizaton>();
        custom.OnBeardRight();
        custom.OnBeardRight();
        custom.OnBeardLeft();
        // The index goes 0, 1, 2 and back to 1.
        Assert.Equal(1, custom.GetBeardIndex());

        var trader = new GameObject("Haldor").AddComponent<Trader>();
        trader.Start();
        // A trader is expected to deactivate itself as soon as it starts.
        Assert.False(trader.gameObject.activeSelf);

        new GameObject("EnvMan").AddComponent<EnvMan>();
        Assert.Equal(3600, EnvMan.instance.m_dayLengthSec);

        // The lore text is expected to turn <br> into a newline, decode &amp; and drop tags such
        // as <b>.
        VRPMod._vrpLore.Value = "Hail<br>traveller &amp; <b>friend</b>";
        var viewer = new GameObject("viewer").AddComponent<TextViewer>();
        viewer.ShowText(TextViewer.Style.Intro, "intro", "$lore_intro", true);
        Assert.Equal("Hail" + System.Environment.NewLine + "traveller & friend", viewer.m_shownText);
        // Only the intro style with $lore_intro is replaced. A rune keeps its own text.
        viewer.ShowText(TextViewer.Style.Rune, "rune", "$rune_text", true);
        Assert.Equal("$rune_text", viewer.m_shownText);
    }

    [Fact]
    public void A_dungeon_key_is_used_up_and_logged_and_admins_may_build_inside()
    {
        var door = new GameObject("dungeon_door", typeof(ZNetView), typeof(Door)).GetComponent<Door>();
        // With no key item set, the door counts as opened by anyone.
        Assert.True(door.HaveKey(Player));
        door.m_keyItem = ObjectDB.instance.GetItemPrefab("Amber").GetComponent<ItemDrop>();
        Assert.False(door.Interact(Player, false, false));
        Player.GetInventory().AddItem(Item("Amber", 2));
        // With two Amber in the inventory, the door opens and takes one, leaving 1. The key use is
        // logged with the item's name.
        Assert.True(door.Interact(Player, false, false));
        Assert.Equal(1, Player.GetInventory().CountItems("$item_amber"));
        Assert.Contains(LogsAfterSend("Key"), l => (string)l["i"] == "$item_amber");

        Player.transform.position = new Vector3(0, 5000, 0);
        // A height of 5000 counts as inside a dungeon for a player. Once the player is an admin it
        // no longer does, which is what lets admins build there.
        Assert.True(Character.InInterior(Player.transform));
        SetGroups(ClientState.AdminGroup);
        Assert.False(Character.InInterior(Player.transform));
    }

    [Fact]
    public void Falls_hurt_on_a_curve_instead_of_a_clamped_line()
    {
        Assert.Equal(0f, FallDamagePatch.CalculateFallDamage(0f));
        Assert.Equal(5f, FallDamagePatch.CalculateFallDamage(4f));
        Player.m_maxAirAltitude = 20f;
        Player.m_groundContact = true;
        Player.UpdateGroundContact(0.02f);
        // The last argument rounds both values to 3 decimal places. The expected damage is the
        // curve's value at 1 scaled by 100.
        Assert.Equal(FallDamagePatch.CalculateFallDamage(1f) * 100f, Player.m_fallDamage, 3);
    }

    [Fact]
    public void Each_physics_step_forces_pvp_and_shows_the_wounded_overlay()
    {
        Player.SetPVP(false);
        var wounded = ObjectDB.instance.GetStatusEffect("Wounded".GetStableHashCode());
        Player.GetSEMan().AddStatusEffect(wounded);
        Player.FixedUpdate();
        // PvP was switched off just before, so a single FixedUpdate is enough to turn it back on.
        Assert.True(Player.IsPVPEnabled());
        Assert.Equal(1.5f, Player.m_swimDepth);
        // The Wounded effect added above is expected to make the overlay object active.
        Assert.True(GameObject.Find("MasterStatusOverlay").activeSelf);
    }

    [Fact]
    public void Pieces_chests_and_burnt_items_are_logged()
    {
        var chest = new GameObject("piece_chest", typeof(ZNetView), typeof(Piece), typeof(Container)).GetComponent<Container>();
        chest.m_piece.SetCreator(Player.GetPlayerID());
        // After the creator is set, the chest's ZDO is expected to hold a prefab ID. The "piece
        // destroyed" log must then carry that ID in field b.
        string prefabId = chest.m_nview.GetZDO().GetString("prefabId");
        Assert.NotEmpty(prefabId);
        chest.RPC_RequestOpen(0, Player.GetPlayerID());
        chest.m_piece.DropResources();
        Assert.Contains(LogsAfterSend("piece destroyed"), l => (string)l["b"] == prefabId);

        var incinerator = new GameObject("incinerator", typeof(ZNetView), typeof(Container), typeof(Incinerator)).GetComponent<Incinerator>();
        incinerator.m_container.GetInventory().AddItem(Item("SwordIron"));
        incinerator.Incinerate(0);
        // The burnt item is logged by name and stack count.
        Assert.Contains(LogsAfterSend("incinerator"), l => (string)l["r"] == "$item_sword_iron 1");
    }

    [Fact]
    public void Shortcuts_need_their_modifiers()
    {
        var shortcut = new KeyboardShortcut(KeyCode.F, KeyCode.LeftShift);
        Input.Held.Add(KeyCode.F);
        // Holding F alone is not enough while the shortcut needs LeftShift.
        Assert.False(shortcut.IsKeyDown());
        Input.Held.Add(KeyCode.LeftShift);
        Assert.True(shortcut.IsKeyDown() && shortcut.IsKeyHeld());
        // Held keys are cleared so that later tests start with no keys pressed.
        Input.Held.Clear();
        // A shortcut bound to KeyCode.None never counts as held.
        Assert.False(new KeyboardShortcut(KeyCode.None).IsKeyHeld());
    }
}

public class AdminCommandTests : GameTest
{
    public AdminCommandTests(GameFixture game) : base(game) { }

    [Fact]
    public void The_server_broadcasts_and_resets_the_global_keys()
    {
        var zones = new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
        // A key is set first so that the reset has something to clear.
        zones.SetGlobalKey("defeated_eikthyr");
        MessageHud.instance.m_messages.Clear();
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "ServerBroadcast", "Storm tonight");
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "ServerResetKeys");
        // Routed RPCs are only delivered while the loop runs, so both assertions must wait for
        // this.
        Unity.RunUntilIdle(1f);
        Assert.Contains("Storm tonight", MessageHud.instance.m_messages);
        Assert.Empty(zones.m_globalKeys);
    }
}
