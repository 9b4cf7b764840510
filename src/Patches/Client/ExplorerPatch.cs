/*
 * Adds a second map-reveal pass after the game's own Minimap.UpdateExplore. It uses one configured
 * radius while walking and another while controlling a ship, each defaulting to 100 when its
 * setting is absent. It counts time in the minimap's own m_exploreTimer and m_exploreInterval
 * fields rather than in a timer of its own.
 */
using HarmonyLib;

using UnityEngine;

namespace VRPCore.Patches.Client
{
    /// <summary>
    /// Modifies how fast the player reveals sections of the map as
    /// they explore new territory.
    /// </summary>
    class ExplorerPatch
    {
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdateExplore))]
        class fixexplore
        {
            [HarmonyPostfix]
            private static void Postfix(ref Minimap __instance, float dt, Player player)
            {
                float charRadius = VRPMod._exploreRadius_OnFoot?.Value ?? 100f;
                float vehicleRadius = VRPMod._exploreRadius_Sailing?.Value ?? 100f;

                // Determine which radius to use this frame
                float currentRadius = player.GetControlledShip() == null ? charRadius : vehicleRadius;

                // Run your custom explore loop
                __instance.m_exploreTimer += Time.deltaTime;
                // Once the summed time passes the interval, the timer drops to zero and a single
                // Explore call reveals the chosen radius around the player's position.
                if (__instance.m_exploreTimer > __instance.m_exploreInterval)
                {
                    __instance.m_exploreTimer = 0f;
                    __instance.Explore(player.transform.position, currentRadius);
                }
            }
        }

    }// class
}// ns
