/*
 * Reshapes a player's first moments in the world. On Awake the hard-death cooldown drops to 1, and
 * base health comes from config with a default of 25. Around OnSpawned, the prefix records and
 * clears the spawn-Valkyrie flag. The postfix passes the recorded value to SetIntro, hides the
 * small minimap and starts two coroutines: one applies queued effects after 0.3 seconds, the other
 * shows a sync notice until skill caps arrive. The first-spawn flag and tutorials are also
 * suppressed, and the small minimap is hidden again on any frame it shows while the large map is
 * closed.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using ValheimRoleplay.Patches;
using VRPCore.Constants;

namespace VRPCore.Patches.Client
{
    class PlayerSpawn
    {
        /// <summary>
        /// Carries the spawnValkyrie value from the prefix to the postfix of the same OnSpawned
        /// call. Because it is static, it holds only the most recent call's value.
        /// </summary>
        private static bool showIntro = false;

        [HarmonyPatch(typeof(Player), nameof(Player.Awake))]
        static class playerawake
        {
            static void Postfix(ref Player __instance)
            {
                __instance.m_hardDeathCooldown = 1f;
                __instance.m_baseHP = VRPMod._baseHealth?.Value ?? 25f;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]

        private static class novalk_clean
        {
            /// <summary>
            /// Priority.First runs this ahead of other prefixes, so they and the original method
            /// all see spawnValkyrie already set to false.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPriority(Priority.First)]
            private static void Prefix(Player __instance, ref bool spawnValkyrie)
            {
                showIntro = spawnValkyrie;
                spawnValkyrie = false;

                if (VRPMod.DebugMode())
                    ZLog.Log("[VRP:NoValk] Prefix: forcing spawnValkyrie=false (vanilla OnSpawned will still run)");

            }

            /// <summary>
            /// Priority.Last places this after other postfixes. The owner check keeps non-owned
            /// player copies from changing the minimap or the intro state.
            /// </summary>
            [HarmonyPriority(Priority.Last)]
            [HarmonyPostfix]
            private static void Postfix(Player __instance)
            {
                // Only if the player is ownerbound
                if (!__instance || !__instance.IsOwner())
                    return;

                __instance.SetIntro(showIntro);

                // Hide minimap small-root once for vanilla flow
                if (Minimap.instance && Minimap.instance.m_smallRoot)
                {
                    Minimap.instance.m_smallRoot.SetActive(false);
                    var img = Minimap.instance.m_smallRoot.GetComponent<Image>();
                    if (img) img.enabled = false;
                }

                if (VRPMod.DebugMode())
                    ZLog.Log("[VRP:NoValk] Postfix: intro disabled and minimap hidden");

                // Apply pending effects after a short delay
                __instance.StartCoroutine(ApplyEffectsDelayed(__instance));

                // Ask the server for this character's groups, recipes, pieces and skill caps
                ZRoutedRpc.instance?.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "ServerGetClass", __instance.GetPlayerName());

                // Listen for skillcap updates to be loaded
                __instance.StartCoroutine(WaitForSkillCapsRoutine());
            }

            private static System.Collections.IEnumerator ApplyEffectsDelayed(Player p)
            {
                // The 0.3-second wait means DeathPatch applies its queued effects after OnSpawned
                // has returned rather than inside it; the returned count is only logged.
                yield return new WaitForSeconds(0.3f);

                int applied = DeathPatch.ApplyPendingOnSpawn(p);
                if (VRPMod.DebugMode())
                    ZLog.Log($"[VRP:Spawn] applied {applied} queued effect(s)");
            }

            private static System.Collections.IEnumerator WaitForSkillCapsRoutine()
            {
                // Skip if we are the server host, or if data is already loaded
                if ((ZNet.instance != null && ZNet.instance.IsServer()) || ClientState.IsSkillDataLoaded || ClientState.isAdmin())
                {
                    yield break;
                }

                ZLog.LogWarning("[VRP:Sync] Player spawned but skill caps aren't loaded yet. Monitoring data stream.");

                // Loop until the data is loaded or the player object disappears
                while (!ClientState.IsSkillDataLoaded && Player.m_localPlayer != null)
                {
                    // Show a temporary popup so the player knows why they can't interact yet
                    if (MessageHud.instance != null)
                    {
                        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center,
                            "<color=orange><b>Syncing server data... Please wait a moment before interacting!</b></color>",
                            0, null, false, true);
                    }

                    // Wait 2 seconds before checking again
                    yield return new WaitForSeconds(2f);
                }

                // Data arrived! Let the player know they can interact now
                if (Player.m_localPlayer != null && MessageHud.instance != null)
                {
                    MessageHud.instance.ShowMessage(MessageHud.MessageType.Center,
                        "<color=green><b>Data synced successfully!</b></color>",
                        0, null, false, true);

                    ZLog.Log("[VRP:Sync] Skill caps caught up. Monitoring routine stopped successfully.");
                }
            }

        }

        [HarmonyPatch(typeof(Game), nameof(Game.Awake))]
        static class noarrived
        {
            static void Postfix(ref Game __instance)
            {
                __instance.m_firstSpawn = false;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.HaveSeenTutorial))]
        static class notutorial
        {
            static void Postfix(string name, ref bool __result)
            {
                // Every tutorial name reports as already seen, whatever the original result was.
                __result = true;
            }
        }

        [HarmonyPatch(typeof(Minimap), nameof(Minimap.Update))]
        public static class ForceHideMinimapPatch
        {
            private static void Postfix(Minimap __instance)
            {
                // Hide the small map whenever it shows while the large map is closed.
                if (!__instance.m_largeRoot.activeSelf && __instance.m_smallRoot.activeSelf)
                {
                    __instance.m_smallRoot.SetActive(false);

                    Image img = __instance.m_smallRoot.GetComponent<Image>();
                    if (img) img.enabled = false;
                }
            }
        }
    }// class
}// ns
