/*
 * Keeps a biome-gate status effect on the local player while they stand in a configured gated
 * biome, and the patches below read that effect to block interaction, building and map
 * exploration. ApplySE works out the current biome, admin and playable flags, adds or removes the
 * effect, and saves those values in static fields so a later call with nothing changed returns
 * early. IsGated is the shared test every patch uses. The Terminal patch also adds two console
 * commands, one that purges the effect and one that looks up an item's name token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using VRPCore.Constants;

namespace VRPCore.Patches.Progression;

public static class ProgressionPatch
{
    
    /// <summary>
    /// These five fields hold the inputs from the last ApplySE call and decide whether the next
    /// call can skip all work. They start at their type defaults, so a first call whose values all
    /// equal those defaults is skipped as well.
    /// </summary>
    private static Heightmap.Biome _lastBiome;
    private static bool _lastIsAdmin;
    private static bool _lastHadEffect;
    private static bool _lastPlayable;
    private static bool _lastInGated;
    
    // -------------------- Public entry --------------------
    public static void ApplySE()
    {
        Player player = Player.m_localPlayer;
        if (player == null)
            return;

        bool playerIsAdmin    = ClientState.isAdmin();
        Heightmap.Biome currBiome = player.m_currentBiome;

        // The None check stops an unset biome from matching. Enum.HasFlag returns true whenever
        // its argument is zero, so a zero-valued biome would otherwise match every mask.
        bool inGatedBiome =
            currBiome != Heightmap.Biome.None &&
            VRPMod.gatedBiomes.Value.HasFlag(currBiome);

        // Cutscenes and teleports count as not playable, so the effect is lifted while they last.
        bool isPlayable =
            !player.InCutscene() &&
            !player.IsTeleporting();

        SEMan seMan = player.GetSEMan();
        bool haveEffect = seMan.HaveStatusEffect(SE_BiomeGate.statusEffectBiomeGateHash);

        // Admins are never gated: any existing effect is removed and the fields are refreshed, and
        // the change check below never runs for them.
        if (playerIsAdmin)
        {
            if (haveEffect)
            {
                if (VRPMod.DebugMode())
                {
                    VRPMod.ValheimRoleplayLogger.LogInfo("Admin detected; removing biome-gate effect");
                }
                seMan.RemoveStatusEffect(SE_BiomeGate.statusEffectBiomeGateHash);
                haveEffect = false;
            }

            _lastBiome     = currBiome;
            _lastIsAdmin   = playerIsAdmin;
            _lastHadEffect = haveEffect;
            _lastPlayable  = isPlayable;
            _lastInGated   = inGatedBiome;
            return;
        }
        
        // Change detection: if all five values match the last call, the earlier decision still
        // holds, so the method returns without touching the effect or logging.
        if (currBiome == _lastBiome &&
            haveEffect == _lastHadEffect &&
            playerIsAdmin == _lastIsAdmin &&
            isPlayable == _lastPlayable &&
            inGatedBiome == _lastInGated)
        {
            return;
        }

        // Example: a non-admin who is not in a cutscene walks into a biome whose flag is set in
        // gatedBiomes. The effect is added once and a moderation log is sent, and the next
        // identical call returns at the check above.
        if (!playerIsAdmin && isPlayable && inGatedBiome)
        {
            if (!haveEffect)
            {
                if (VRPMod.DebugMode())
                {
                    VRPMod.ValheimRoleplayLogger.LogInfo($"Applying biome-gate effect (biome: {currBiome})");
                }
                seMan.AddStatusEffect(SE_BiomeGate.statusEffectBiomeGateHash);
                // The log carries a "goto <position>" command string built from the player's
                // position, together with the biome and the "progression" category.
                string formattedPos = MessageFormat.FormatPos(Player.m_localPlayer.transform.position);
                string command = "goto " + formattedPos;
                ClientState.SendModerationLog(ClientState.GetDisplayName(player.GetPlayerName()), "", currBiome.ToString(), "progression", player.GetPlayerName(), command, "", 0);
                haveEffect = true;
            }
        }
        else
        {
            if (haveEffect)
            {
                if (VRPMod.DebugMode())
                {
                    VRPMod.ValheimRoleplayLogger.LogInfo("Removing biome-gate effect (left gated biome or not playable)");
                }
                seMan.RemoveStatusEffect(SE_BiomeGate.statusEffectBiomeGateHash);
                haveEffect = false;
            }
        }

        if (VRPMod.DebugMode())
        {
            VRPMod.ValheimRoleplayLogger.LogInfo(
                $"[BiomeGate] biome={currBiome} admin={playerIsAdmin} gated={inGatedBiome} playable={isPlayable} haveEffect={haveEffect}"
            );
        }

        _lastBiome    = currBiome;
        _lastIsAdmin  = playerIsAdmin;
        _lastHadEffect= haveEffect;
        _lastPlayable = isPlayable;
        _lastInGated  = inGatedBiome;
    }
    
    /// <summary>
    /// A humanoid that is not a Player is never gated. Being on a local ship suspends every
    /// restriction even while the effect is active.
    /// </summary>
    private static bool IsGated(Humanoid human)
    {
        if (human is not Player player) return false;
        var se = player.GetSEMan();
        return se.HaveStatusEffect(SE_BiomeGate.statusEffectBiomeGateHash) &&
               Ship.GetLocalShip() == null;
    }
    
    [HarmonyPatch]
    public static class PreventInteractions
    {

        /// <summary>
        /// Builds the patch targets by reflection: every type in Player's assembly that implements
        /// Interactable, minus the interface itself and the types named Ladder, ShipControlls,
        /// Sadle, Chair and TombStone. Each type contributes both its Interact and its UseItem
        /// method.
        /// </summary>
        private static IEnumerable<MethodBase> TargetMethods()
        {
            return typeof(Player).Assembly.GetTypes()
                .Where(p => typeof(Interactable).IsAssignableFrom(p))
                .Where(p => p.Name != "Interactable")
                .Where(p => p.Name != "Ladder")
                .Where(p => p.Name != "ShipControlls")
                .Where(p => p.Name != "Sadle")
                .Where(p => p.Name != "Chair")
                .Where(p => p.Name != "TombStone")
                .SelectMany<Type, MethodBase>(t => new List<MethodBase>
                {
                    AccessTools.Method(t, "Interact"),
                    AccessTools.Method(t, "UseItem")
                });
        }

        /// <summary>
        /// __0 is the first argument of whichever method is patched, taken as the acting Humanoid.
        /// Returning false skips the original method and shows the centered no-build message. The
        /// config switch turns the check off.
        /// </summary>
        private static bool Prefix(Humanoid __0)
        {
            if (!VRPMod.preventInteraction.Value) return true;
            if (__0 != null && IsGated(__0))
            {
                __0.Message(MessageHud.MessageType.Center, "$msg_nobuildzone");
                return false;
            }
            return true;
        }
    }
    
    [HarmonyPatch(typeof(Player), nameof(Player.SetPlaceMode))]
    public static class Player_SetPlaceMode_PreventBuilding
    {

        /// <summary>
        /// While the player is gated, the original SetPlaceMode receives a null piece table. The
        /// requested table is kept in __state.
        /// </summary>
        private static void Prefix(Player __instance, ref PieceTable buildPieces, ref PieceTable __state)
        {
            if (!VRPMod.preventBuilding.Value) return;
            if (!IsGated(__instance)) return;
            __state = buildPieces;
            buildPieces = null;
        }
    }
    
    [HarmonyPatch(typeof(Player), nameof(Player.InPlaceMode))]
    public static class Player_InPlaceMode_PreventBuilding
    {
        /// <summary>
        /// Reports "not in place mode" and skips the original method, so code that depends on place
        /// mode sees it as off.
        /// </summary>
        private static bool Prefix(Player __instance, ref bool __result)
        {
            if (!VRPMod.preventBuilding.Value) return true;
            if (!IsGated(__instance)) return true;
            __result = false;
            return false;
        }
    }
    
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdateExplore))]
    public static class Minimap_UpdateExplore_PreventExplore
    {
        /// <summary>
        /// Zeroing the explore timer before the original runs throws away the time that has built
        /// up.
        /// </summary>
        private static void Prefix(Minimap __instance, Player player)
        {
            if (!VRPMod.preventExploring.Value) return;
            if (!IsGated(player)) return;
            __instance.m_exploreTimer = 0;
        }
    }
    
    [HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
    public static class Terminal_Init_PurgeBiomeGate
    {
        private static void Postfix(Terminal __instance)
        {
            new Terminal.ConsoleCommand(
                "purge_biomegate",
                "Disable and remove BiomeGate status effect",
                args =>
                {
                    SE_BiomeGate.RemoveBiomeGateFromObjectDB(SE_BiomeGate.BiomeGateName);
                    Console.instance?.AddString("Purged BiomeGate status effect (disabled adds, removed template, cleared players).");
                }
            );

            new Terminal.ConsoleCommand(
                "getid",
                "getid <prefab or token or localized name> — exact match only (case-sensitive)",
                args =>
                {
                    // args.Context may be null, so output falls back to the terminal captured when
                    // the command was created.
                    Terminal ctx = args.Context ?? __instance;

                    if (args.Args.Length < 2)
                    {
                        ctx.AddString("usage: getid <name>");
                        ctx.AddString("  - exact, case-sensitive match");
                        ctx.AddString("  - try prefab name (e.g. AmberPearl)");
                        return;
                    }

                    if (!ObjectDB.instance || ObjectDB.instance.m_items == null)
                    {
                        ctx.AddString("ObjectDB not ready");
                        return;
                    }

                    // Everything after the command word is joined with single spaces, so "getid
                    // Amber Pearl" searches for "Amber Pearl".
                    string want = string.Join(" ", args.Args, 1, args.Args.Length - 1);

                    // Prints the token of the first item, in ObjectDB order, whose prefab name,
                    // raw token or localized name matches exactly. Entries without an ItemDrop or
                    // shared data are skipped.
                    foreach (var go in ObjectDB.instance.m_items)
                    {
                        if (!go) continue;
                        var drop = go.GetComponent<ItemDrop>();
                        if (!drop) continue;
                        if (drop.m_itemData?.m_shared == null) continue;

                        var prefab   = go.name;                                 
                        var token    = drop.m_itemData.m_shared.m_name;         
                        var localized = Localization.instance?.Localize(token) ?? token;

                        if (prefab == want || token == want || localized == want)
                        {
                            ctx.AddString(token);
                            return;
                        }
                    }

                    ctx.AddString("no exact match for '" + want + "'");
                    ctx.AddString("tip: prefab names are case-sensitive (e.g., AmberPearl)");
                }
            );
        }
    }
}
