// The death rework: streaks, queued effects, armour wear and the medical kit.
using System.Linq;
using UnityEngine;
using Xunit;

namespace VRPCore.Tests;

public class DeathTests : GameTest
{
    /// <summary>
    /// Each test instance gets a new player ID starting at 500. This keeps streaks from earlier
    /// tests from carrying over, and each test expects to start at the first death step.
    /// </summary>
    private static long _nextId = 500;

    public DeathTests(GameFixture game) : base(game)
    {
        Player.m_playerID = _nextId++;
    }

    /// <summary>
    /// Only the hit type of the last hit is set. The player dies, respawns at once, and the loop
    /// runs so that queued effects and log lines are processed.
    /// </summary>
    private void Die(HitData.HitType hit = HitData.HitType.Fall)
    {
        Player.m_lastHit = new HitData { m_hitType = hit };
        Player.OnDeath();
        Player.OnSpawned(false);
        Unity.RunUntilIdle(1f);
    }

    private bool Has(string effect) => Player.GetSEMan().HaveStatusEffect(effect.GetStableHashCode());

    [Fact]
    public void Each_death_goes_one_step_further_until_the_vanilla_death()
    {
        var chest = Item("SwordIron");
        chest.m_shared.m_useDurability = true;
        chest.m_durability = chest.GetMaxDurability();
        Player.m_chestItem = chest;

        float max = chest.GetMaxDurability();
        Die();
        Assert.True(Has("Winded") && Has("PANIC"));
        Assert.Equal(2f, global::Game.instance.m_respawnIn);
        // Wear accumulates on the maximum durability: 3% after the first death, another 5% after
        // the second (92%) and 5% after the third (87%).
        Assert.Equal(max * 0.97f, chest.m_durability, 2);
        Assert.Contains("0 0 0", Player.m_deathEffects);
        Assert.Contains(LogsAfterSend("Died (1)"), l => (string)l["p"] == "Astrid");

        Die();
        Assert.True(Has("Dazed"));
        Assert.Equal(max * 0.92f, chest.m_durability, 2);

        Die();
        Assert.True(Has("Wounded"));
        Assert.Equal(max * 0.87f, chest.m_durability, 2);
        Assert.NotEmpty(LogsAfterSend("Died (3)"));
    }

    [Fact]
    public void A_player_kill_queues_pvp_loss_and_spares_the_armour_next_time()
    {
        var chest = Item("SwordIron");
        chest.m_shared.m_useDurability = true;
        float max = chest.m_durability = chest.GetMaxDurability();
        Player.m_chestItem = chest;

        Die(HitData.HitType.PlayerHit);
        Assert.True(Has("PVPLoss"));
        // The first death from a player wears 3%. The second leaves durability at 97%.
        Assert.Equal(max * 0.97f, chest.m_durability, 2);
        // Winded is removed before the second death, as a step-one leftover.
        Player.GetSEMan().RemoveStatusEffect("Winded".GetStableHashCode());
        Die(HitData.HitType.PlayerHit);
        Assert.Equal(max * 0.97f, chest.m_durability, 2);
    }

    [Fact]
    public void The_medical_kit_heals_the_death_effects_and_resets_the_streak()
    {
        Die();
        Die();
        var kit = Jotunn.Managers.ItemManager.Instance.GetItem("MedKit").ItemDrop.m_itemData.Clone();
        Assert.Equal("Medical Kit", kit.m_shared.m_name);
        Player.GetInventory().AddItem(kit);
        Assert.True(Player.ConsumeItem(Player.GetInventory(), kit));
        // The kit clears the effects of the first two deaths and applies Mended.
        Assert.False(Has("Winded") || Has("Dazed") || Has("PANIC"));
        Assert.True(Has("Mended"));

        Player.GetSEMan().m_statusEffects.Clear();
        // With the effects cleared, the next death starts again at Winded, showing the streak was
        // reset.
        Die();
        Assert.True(Has("Winded"));
    }
}
