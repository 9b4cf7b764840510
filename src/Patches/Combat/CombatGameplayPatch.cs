/*
 * Sets each player's perfect-block stamina drain to a fixed 15 whenever a Player object wakes,
 * replacing its prefab value.
 */
using HarmonyLib;

namespace VRPCore.Patches.Combat
{
    internal class CombatGameplayPatch
    {
        [HarmonyPatch(typeof(Player), nameof(Player.Awake))]
        public static class Player_ParryCost_Patch
        {
            public static void Postfix(Player __instance)
            {
                __instance.m_perfectBlockStaminaDrain = 15f; // higher cost to block too much
            }
        }
    }
}
