/*
 * Switches off each trader's game object right after its Start runs, so traders do not stay
 * active.
 */
using HarmonyLib;
using JetBrains.Annotations;

namespace VRPCore.Patches.WorldPatches;

internal class NoTrader
{
    [HarmonyPatch(typeof(Trader), "Start")]
    private static class traderbye
    {
        [UsedImplicitly]
        private static void Postfix(ref Trader __instance)
        {
            __instance.gameObject.SetActive(false);
        }
    }
}
