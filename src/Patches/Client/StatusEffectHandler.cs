/*
 * Runs every physics step for each player and, for the local player only, keeps PvP on and turns
 * active status effects into screen overlays and drunk behaviour. The first player's step first
 * advances the moderation-log pump. It then forces the PvP toggle and flag on and sets swim depth
 * from the Poozy effect. Finally it walks a fixed priority list of effects: the first one present decides
 * the overlay and any DrunkMath call, and with none present the overlay is cleared and Wishbone
 * removed.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using VRPCore.Constants;
using VRPCore.Handlers;
using VRPCore.Patches.Drunk;

namespace VRPCore.Patches.Client
{
    public class StatusEffectHandler
    {
        [HarmonyPatch(typeof(Player), nameof(Player.FixedUpdate))]
        class playerposty
        {
            public static void Postfix(Player __instance)
            {
                // This runs before the guards below, for the first player in the scene only, so the
                // pump advances once per physics step however many players are loaded. Inside
                // FixedUpdate, Time.deltaTime returns the fixed step length.
                if (__instance == Player.GetAllPlayers()[0])
                    ClientState.PumpModerationLog(UnityEngine.Time.deltaTime);

                if (__instance == null || __instance.m_nview == null || !__instance.m_nview.IsValid())
                    return;

                // Only apply to the local player's controller
                if (!__instance.m_nview.IsOwner())
                    return;

                if (Player.m_localPlayer == null || __instance != Player.m_localPlayer)
                    return;

                // Force PvP on for the local player.
                if (InventoryGui.instance != null && InventoryGui.instance.m_pvp != null)
                {
                    InventoryGui.instance.m_pvp.isOn = true;
                }

                // Both the UI toggle and the player's flag are set on every step, so turning PvP
                // off is undone on the next physics tick.
                if (!__instance.IsPVPEnabled())
                {
                    __instance.SetPVP(true);
                }

                if (__instance.m_seman == null)
                    return;

                int poozyHash = "Poozy".GetStableHashCode();
                // The depth is written on every step, so any other change to m_swimDepth is
                // overwritten within one tick.
                __instance.m_swimDepth = __instance.m_seman.HaveStatusEffect(poozyHash) ? 30f : 1.5f;

                // Check for hurt status effects
                StatusEffect woundedEffect = __instance.m_seman.GetStatusEffect("Wounded".GetStableHashCode());
                StatusEffect verydrunkEffect = __instance.m_seman.GetStatusEffect("se_verydrunk".GetStableHashCode());
                StatusEffect drunkEffect = __instance.m_seman.GetStatusEffect("se_drunk".GetStableHashCode());
                StatusEffect thistledEffect = __instance.m_seman.GetStatusEffect("Thistled".GetStableHashCode());
                StatusEffect danceFeverEffect = __instance.m_seman.GetStatusEffect("DanceFever".GetStableHashCode());
                StatusEffect wishboneEffect = __instance.m_seman.GetStatusEffect("se_wishbone".GetStableHashCode());

                // Only one branch runs per step, in this order: Wounded, Thistled, very drunk,
                // drunk, DanceFever, wishbone. For example, a player who is both Wounded and drunk
                // gets only the dark red overlay and no drunk behaviour that step.
                if (woundedEffect != null)
                {
                    StatusOverlayManager.Instance.UpdateOverlay(new Color(0.5f, 0f, 0f), 0.8f, true, 1.2f);
                }
                else if (thistledEffect != null)
                {
                    StatusOverlayManager.Instance.UpdateOverlay(new Color(0f, 0.5f, 0.5f), 0.3f, true, 0.8f);
                }
                
                else if (verydrunkEffect != null)
                {
                    // Each dictionary maps an action name to a chance value and is built anew on
                    // every step. It is passed to DrunkMath.HandleAlcoholProc together with the
                    // hash of the effect that chose this branch and a final number.
                    StatusOverlayManager.Instance.UpdateOverlay(new Color(1f, 0.5f, 0f, 0.6f), 0.3f, true, 1f);

                    // For very drunk players, prioritize VeryDrunk activities
                    Dictionary<string, float> veryDrunkChances = new Dictionary<string, float>
            {
                { "Puke", 0.1f },       // Not likely to puke intentionally
                { "rest", 0.2f },        // More likely to explicitly rest
                { "sit", 0.3f },        // More likely to explicitly sit
                { "despair", 0.35f },    // More likely to experience despair
                { "cry", 0.3f },        // More likely to cry
                { "blowkiss", 0.4f },   // More likely to blow kiss
                { "headbang", 0.6f },    // More likely to headbang even if very drunk
                { "challenge", 0.7f }    // More likely to challenge even when very drunk
            };

                    // Pass the VeryDrunk effect as the ID to prioritize VeryDrunk activities
                    DrunkMath.HandleAlcoholProc(__instance, "se_verydrunk".GetStableHashCode(), veryDrunkChances, 10f);
                }
                else if (drunkEffect)
                {

                    // For just drunk players, sit and headbang are dominant
                    Dictionary<string, float> drunkChances = new Dictionary<string, float>
            {
                { "sit", 0.05f },      // Most likely action when just drunk
                { "headbang", 0.2f },  // Also relatively common
                { "toast", 0.3f }      // Sometimes participates in toasts
            };

                    // This branch makes no UpdateOverlay call of its own.
                    DrunkMath.HandleAlcoholProc(__instance, "se_drunk".GetStableHashCode(), drunkChances, 20f);
                }
                else if (danceFeverEffect)
                { // Highlight color when DanceFever is triggered
                    StatusOverlayManager.Instance.UpdateOverlay(new Color(1f, 0.3f, 0.7f), 0.4f, true, 0.5f);

                    Dictionary<string, float> danceFeverChances = new Dictionary<string, float>
            {
                { "dance", 0.15f },    // More likely to explicitly dance
                { "headbang", 0.45f }, // Moderately likely to headbang to music
                { "vibe", 0.95f }      // Often wants to vibe along
            };

                    DrunkMath.HandleAlcoholProc(__instance, "DanceFever".GetStableHashCode(), danceFeverChances, 10f);
                }
                else if (wishboneEffect != null)
                {
                    // While se_wishbone is present, the separate Wishbone effect is added once and
                    // then left alone. It is removed only in the final branch, and only when an
                    // overlay manager instance exists.
                    if (!__instance.m_seman.HaveStatusEffect("Wishbone".GetStableHashCode()))
                    {
                    __instance.m_seman.AddStatusEffect("Wishbone".GetStableHashCode(), false);
                    }
                }
                else
                {
                    // No drunk effects, clear highlight
                    if (StatusOverlayManager.Instance != null)
                    {
                        StatusOverlayManager.Instance.UpdateOverlay(Color.clear, 0f, false);
                    if (__instance.m_seman.HaveStatusEffect("Wishbone".GetStableHashCode()))
                    {
                        __instance.m_seman.RemoveStatusEffect("Wishbone".GetStableHashCode(),false);
                    }
                    }
                }
            }
        }//class

    }
}
