/*
 * Makes each successful door key check a logged use that consumes the key, and lets admins build
 * where the game reports an interior. Each time a key check succeeds, the holder loses one
 * matching key and an entry with the door's position is sent.
 */
using HarmonyLib;
using System;
using VRPCore.Constants;

namespace VRPCore.Patches.Dungeon
{
    internal class DungeonPatch
    {
        // Log keys on use and consume them
        [HarmonyPatch(typeof(Door), nameof(Door.HaveKey))]
        static class consumekeys
        {
            /// <summary>
            /// Nothing happens when the check fails, so a missing key neither logs nor removes
            /// anything; a door that needs no key passes the check and is left alone too.
            /// </summary>
            static void Postfix(ref Humanoid player, ref Door __instance, ref bool __result)
            {
                if (__result == true && __instance.m_keyItem != null)
                {
                    // Format position as "x z y"
                    string pos = __instance.transform.position.x + " "
                                 + __instance.transform.position.z + " "
                                 + __instance.transform.position.y;

                    ClientState.SendModerationLog(
                        player.GetHoverName(),             // sourceName
                        "",                                 // targetName (unused)
                        __instance.m_keyItem.m_itemData.m_shared.m_name, // itemOrPiece
                        "Key",                              // eventType
                        "",                                 // creatorName (unused)
                        pos,                                // position
                        "",                                 // prefabId (unused)
                        0                                   // logLevel
                    );

                    // consume the key
                    player.GetInventory().RemoveItem(__instance.m_keyItem.m_itemData.m_shared.m_name, 1, -1, true);
                }
            }
        }
        /// <summary>
        /// For admins this overload of the interior check always reports false; for everyone else
        /// the game's own result is kept.
        /// </summary>
        [HarmonyPatch(typeof(Character), nameof(Character.InInterior), new Type[] { typeof(UnityEngine.Transform) })]
        static class buildindungeonlol
        {
            static void Postfix(UnityEngine.Transform me, ref bool __result)
            {
                if (ClientState.isAdmin())
                {
                    __result = false;
                }
            }
        }
    }
}
