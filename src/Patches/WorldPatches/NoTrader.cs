using System.Security.Cryptography.X509Certificates;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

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
