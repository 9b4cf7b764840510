/*
 * Hooks the player's biome update twice: a postfix calls ProgressionPatch.ApplySE for the local
 * player only, and a finalizer logs any NullReferenceException the update throws.
 */
using HarmonyLib;
using System;

namespace VRPCore.Patches.Progression
{
    internal class UpdateBiome
    {
        [HarmonyPatch(typeof(Player), nameof(Player.UpdateBiome))]
        public static class Patch_Player_UpdateBiome_ProgressionGate
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer) return;
                ProgressionPatch.ApplySE();
            }
        }
        [HarmonyPatch(typeof(Player), nameof(Player.UpdateBiome))]
        public class Patch_Player_UpdateBiome
        {
            /// <summary>
            /// Because this finalizer returns void, Harmony still rethrows the exception after it
            /// is logged, and other exception types pass through unlogged.
            /// </summary>
            private static void Finalizer(Player __instance, Exception __exception)
            {
                if (__exception is NullReferenceException)
                {
                    ZLog.LogError($"[Patch_Player_UpdateBiome] Finalizer caught NullReferenceException:\n{__exception}");
                }
            }
        }
    }
}
