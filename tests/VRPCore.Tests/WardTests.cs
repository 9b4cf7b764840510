// Wards: creation and decay logs, recharging, permitted players, hover text and admin-ward access.
using System;
using System.Linq;
using UnityEngine;
using VRPCore.Constants;
using VRPCore.Patches.Wards;
using Xunit;

namespace VRPCore.Tests;

public class WardTests : GameTest
{
    public WardTests(GameFixture game) : base(game) { }

    /// <summary>
    /// "guard_stone" is spawned from its prefab, while any other name gets a bare object with
    /// ZNetView, Piece and PrivateArea. Both kinds end up at (100, 0, 100) with the given creator
    /// id, which defaults to 1.
    /// </summary>
    private PrivateArea PlaceWard(string name = "guard_stone", long creator = 1)
    {
        var go = name == "guard_stone" ? Spawn(name, new Vector3(100, 0, 100)) : new GameObject(name, typeof(ZNetView), typeof(Piece), typeof(PrivateArea));
        go.transform.position = new Vector3(100, 0, 100);
        var ward = go.GetComponent<PrivateArea>();
        ward.GetComponent<Piece>().SetCreator(creator);
        return ward;
    }

    [Fact]
    public void A_placed_ward_is_logged_and_its_decay_timer_starts()
    {
        var ward = PlaceWard();
        ward.UpdateStatus();
        Assert.NotEqual(0L, ward.m_nview.GetZDO().GetLong("decaytimer"));
        // "Astrid" is also the player name used in the join message of the F test.
        Assert.Equal("Astrid", ward.m_nview.GetZDO().GetString("creatorName"));
        Assert.NotEmpty(LogsAfterSend("ward created"));
        Assert.NotEmpty(LogsAfterSend("new ward"));
        UnityEngine.Object.Destroy(ward.gameObject);
    }

    [Fact]
    public void Marking_an_expired_ward_dirty_switches_it_off_and_logs_once()
    {
        var ward = PlaceWard();
        ward.SetEnabled(true);
        // The stored tick value lies DefaultDecayDays + 1 days in the past, so the ward is a full
        // day beyond its decay period.
        ward.m_nview.GetZDO().Set("decaytimer", DateTime.UtcNow.AddDays(-(WardConfig.DefaultDecayDays + 1)).Ticks);
        ward.m_nview.InvokeRPC(ZNetView.Everybody, "RPC_MarkDirty");
        Assert.False(ward.IsEnabled());
        ward.UpdateStatus();
        // The dirty RPC and UpdateStatus both see the expired ward, yet exactly one "ward expired"
        // entry must be logged.
        Assert.Single(LogsAfterSend("ward expired"));
        UnityEngine.Object.Destroy(ward.gameObject);
    }

    [Fact]
    public void Five_coins_recharge_a_ward_and_fewer_are_refused()
    {
        var ward = PlaceWard();
        // The server owns the ward, so the recharge goes to it by RPC.
        ward.m_nview.GetZDO().SetOwner(Game.World.Server.GetUID());
        // Four coins fall one short of the five-coin price, so the attempt is refused and the
        // stack stays at 4.
        var coins = Item("Coins", 4);
        Player.GetInventory().AddItem(coins);
        Assert.False(ward.UseItem(Player, coins));
        Assert.Equal(4, coins.m_stack);
        Assert.Contains("need 5 $item_coins to recharge this ward", MessageHud.instance.m_messages);

        // With 7 coins, 5 are taken and 2 are left. The ward turns on and its decay timer is reset
        // to about now.
        coins.m_stack = 7;
        Assert.True(ward.UseItem(Player, coins));
        Assert.Equal(2, coins.m_stack);
        Assert.True(ward.IsEnabled());
        Assert.True(new DateTime(ward.m_nview.GetZDO().GetLong("decaytimer")) > DateTime.UtcNow.AddMinutes(-1));
        UnityEngine.Object.Destroy(ward.gameObject);
    }

    [Fact]
    public void F_joins_and_leaves_a_deactivated_ward_but_not_an_active_one()
    {
        // Creator 99 makes the player a stranger. Each Update with F held over the deactivated
        // ward toggles membership: the first call adds and the second removes.
        var ward = PlaceWard(creator: 99);
        Player.m_hovering = ward.gameObject;
        Input.Held.Add(KeyCode.F);
        try
        {
            Player.Update();
            Assert.True(ward.IsPermitted(Player.GetPlayerID()));
            Assert.Contains("Added Astrid to ward.", MessageHud.instance.m_messages);
            Player.Update();
            Assert.False(ward.IsPermitted(Player.GetPlayerID()));

            // While the ward is active, F changes nothing and only shows the warning.
            ward.SetEnabled(true);
            Player.Update();
            Assert.False(ward.IsPermitted(Player.GetPlayerID()));
            Assert.Contains("Ward must be deactivated to edit permitted players.", MessageHud.instance.m_messages);
        }
        finally
        {
            // Runs even if an assert fails, so the held F key and the ward do not leak into other
            // tests.
            Input.Held.Clear();
            UnityEngine.Object.Destroy(ward.gameObject);
        }
    }

    [Fact]
    public void Hover_text_tells_strangers_whether_raiding_is_allowed()
    {
        var ward = PlaceWard(creator: 99);
        ward.m_nview.GetZDO().Set("creatorName", "Bjorn");
        ward.SetEnabled(true);
        // For a stranger the text is exact while the ward is active, but only its prefix is
        // checked once it is deactivated.
        Assert.Equal("unauthorized - active", ward.GetHoverText());
        ward.SetEnabled(false);
        Assert.StartsWith("unauthorized - deactivated", ward.GetHoverText());
        // A timer 30 days old makes the ward count as dead, and the creator's name is shown in
        // upper case.
        ward.m_nview.GetZDO().Set("decaytimer", DateTime.UtcNow.AddDays(-30).Ticks);
        Assert.Contains("BJORN's ward is dead", ward.GetHoverText());
        Assert.Contains("RAID ALLOWED", ward.GetHoverText());
        // After the switch to admin, the same ward also offers activation and a coin recharge.
        SetGroups(ClientState.AdminGroup);
        Assert.Contains("Activate ward", ward.GetHoverText());
        Assert.Contains("use 5 coins to recharge this ward!", ward.GetHoverText());
        UnityEngine.Object.Destroy(ward.gameObject);
    }

    [Fact]
    public void An_admin_ward_opens_its_doors_and_containers_but_not_its_building()
    {
        var ward = PlaceWard("WardAdmin", creator: 99);
        ward.SetEnabled(true);
        Assert.StartsWith("ADMIN WARD", ward.GetHoverText());
        // CheckAccess at the ward's own position fails for a non-admin, which is why building is
        // blocked.
        Assert.False(PrivateArea.CheckAccess(ward.transform.position));

        var door = new GameObject("door", typeof(ZNetView), typeof(Door)).GetComponent<Door>();
        door.transform.position = ward.transform.position;
        Assert.True(door.Interact(Player, false, false));

        var chest = new GameObject("piece_chest", typeof(ZNetView), typeof(Piece), typeof(Container)).GetComponent<Container>();
        // The chest also belongs to 99. It opens while the admin ward is on and is refused once
        // the ward is off.
        chest.m_piece.m_creator = 99;
        chest.transform.position = ward.transform.position;
        Assert.True(chest.CheckAccess(Player.GetPlayerID()));
        ward.SetEnabled(false);
        Assert.False(chest.CheckAccess(Player.GetPlayerID()));

        SetGroups(ClientState.AdminGroup);
        ward.SetEnabled(true);
        // Admins pass the area check of the active admin ward.
        Assert.True(PrivateArea.CheckAccess(ward.transform.position));
        foreach (var go in new Component[] { ward, door, chest }) UnityEngine.Object.Destroy(go.gameObject);
    }

    [Fact]
    public void A_farmer_ward_keeps_strangers_from_picking()
    {
        var ward = PlaceWard("WardFarmer", creator: 99);
        // A 60 radius covers the mushroom, which is spawned at the ward's centre.
        ward.m_radius = 60f;
        ward.SetEnabled(true);
        var pickable = Spawn("Pickable_Mushroom", ward.transform.position).GetComponent<Pickable>();
        Assert.False(pickable.Interact(Player, false, false));
        // Interaction is refused and the "picked" flag stays false, so nothing was harvested.
        Assert.False(pickable.m_nview.GetZDO().GetBool("picked"));

        ward.SetEnabled(false);
        Assert.True(pickable.Interact(Player, false, false));
        UnityEngine.Object.Destroy(ward.gameObject);
        UnityEngine.Object.Destroy(pickable.gameObject);
    }
}
