// Biome gating: the BiomeGate effect in gated biomes and what it blocks.
using System.Collections.Generic;
using UnityEngine;
using VRPCore.Constants;
using VRPCore.Patches.Progression;
using Xunit;

namespace VRPCore.Tests;

public class ProgressionTests : GameTest
{
    /// <summary>
    /// Combines Plains and Mistlands as the gated biome flags before each test, so entering either
    /// of them applies the gate and Meadows does not.
    /// </summary>
    public ProgressionTests(GameFixture game) : base(game)
    {
        VRPMod.gatedBiomes.Value = Heightmap.Biome.Plains | Heightmap.Biome.Mistlands;
    }

    /// <summary>
    /// The tests take the presence of the BiomeGate status effect, looked up by its hash, as the
    /// only sign that the player is gated.
    /// </summary>
    private bool Gated => Player.GetSEMan().HaveStatusEffect(SE_BiomeGate.statusEffectBiomeGateHash);

    [Fact]
    public void A_gated_biome_blocks_building_interaction_and_exploring_until_left()
    {
        Player.m_currentBiome = Heightmap.Biome.Plains;
        // Setting the biome and then ticking UpdateBiome by 0.1 seconds is how every test drives
        // the biome check; the assert expects the effect right afterwards.
        Player.UpdateBiome(0.1f);
        Assert.True(Gated);
        // The progression log entry carries the entered biome's name in its "i" field.
        Assert.Contains(LogsAfterSend("progression"), l => (string)l["i"] == "Plains");

        Player.SetPlaceMode(new GameObject("hammer").AddComponent<PieceTable>());
        Assert.Null(Player.m_buildPieces);
        Assert.False(Player.InPlaceMode());
        var door = new GameObject("door", typeof(ZNetView), typeof(Door)).GetComponent<Door>();
        Assert.False(door.Interact(Player, false, false));
        Minimap.instance.m_exploreTimer = 5f;
        Minimap.instance.UpdateExplore(0.1f, Player);
        // Starting from 5 with a 0.1 step, the timer only has to end below 1 for the assert to
        // pass.
        Assert.True(Minimap.instance.m_exploreTimer < 1f);

        // Moving back to ungated Meadows must clear the effect, and the same door then opens
        // again.
        Player.m_currentBiome = Heightmap.Biome.Meadows;
        Player.UpdateBiome(0.1f);
        Assert.False(Gated);
        Assert.True(door.Interact(Player, false, false));
        UnityEngine.Object.Destroy(door.gameObject);
    }

    [Fact]
    public void Admins_are_never_gated()
    {
        // Mistlands is gated, so only the admin group keeps the effect from being applied here.
        SetGroups(ClientState.AdminGroup);
        Player.m_currentBiome = Heightmap.Biome.Mistlands;
        Player.UpdateBiome(0.1f);
        Assert.False(Gated);
    }

    [Fact]
    public void The_purge_command_removes_the_effect_for_good()
    {
        // Kept because the purge deletes the effect from ObjectDB, and it is restored at the end
        // so later tests can still find it.
        var template = ObjectDB.instance.GetStatusEffect(SE_BiomeGate.statusEffectBiomeGateHash);
        Player.m_currentBiome = Heightmap.Biome.Plains;
        Player.UpdateBiome(0.1f);
        Assert.True(Gated);
        var terminal = new GameObject("Console").AddComponent<Console>();
        Console.instance = terminal;
        // The console is made the global instance and initialised before the command is run
        // through it.
        terminal.InitTerminal();
        terminal.TryRunCommand("purge_biomegate");
        Assert.False(Gated);
        Assert.Null(ObjectDB.instance.GetStatusEffect(SE_BiomeGate.statusEffectBiomeGateHash));
        // Re-registering after the purge must still leave no effect, which is what makes the
        // removal permanent.
        SE_BiomeGate.AddBiomeGateSE();
        Assert.Null(ObjectDB.instance.GetStatusEffect(SE_BiomeGate.statusEffectBiomeGateHash));
        ObjectDB.instance.m_StatusEffects.Add(template);
    }
}
