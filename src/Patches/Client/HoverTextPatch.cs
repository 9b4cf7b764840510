/*
 * Adjusts hover text and map-table use. A bed owned by another player shows a fixed line unless
 * the viewer is an admin. Ship controls append the ship object's name and the creator name stored
 * in its ZDO. Both map-table prefixes skip the original read and write methods, so neither action
 * goes ahead.
 */
using HarmonyLib;

using System;
using VRPCore.Constants;

namespace VRPCore.Patches.Client
{
    class HoverTextPatch
    {
        [HarmonyPatch(typeof(Bed), nameof(Bed.GetHoverText))]
        class bedName
        {
            public static void Postfix(ref Bed __instance, ref string __result)
            {
                if (Player.m_localPlayer == null) return;

                long bedOwnerId = __instance.GetOwner();
                long localPlayerId = Player.m_localPlayer.GetPlayerID();
                // An owner id of 0 keeps the original text, and so does the viewer's own bed.
                if (bedOwnerId == 0 || bedOwnerId == localPlayerId || ClientState.isAdmin()) return;
                // Bed is owned by ANYONE that isn't you. If you are admin then we let you see owners.
                __result = "Someone else sleeps here.";

            }
        }

        [HarmonyPatch(typeof(ShipControlls), nameof(ShipControlls.GetHoverText))]
        class shipName
        {
            public static void Postfix(ref ShipControlls __instance, ref string __result)
            {
                var ship = __instance.GetControlledComponent() as Ship;

                if (ship != null)
                {
                    // GetString falls back to the empty string, so a ship with no stored creator
                    // shows just its object name followed by a space.
                    __result += Environment.NewLine + ship.gameObject.name + " " + ship.m_nview.GetZDO()
                        .GetString("creatorName", "");
                }
            }
        }


        [HarmonyPatch(typeof(MapTable), nameof(MapTable.OnRead), typeof(Switch), typeof(Humanoid),
            typeof(ItemDrop.ItemData), typeof(bool))]
        static class noaddmap
        {
            private static bool Prefix(Switch caller, Humanoid user, ItemDrop.ItemData item, bool __result)
            {
                __result = false;
                return false;
            }
        }

        [HarmonyPatch(typeof(MapTable), nameof(MapTable.OnWrite))]
        static class nogetmap
        {
            private static bool Prefix(Switch caller, Humanoid user, ItemDrop.ItemData item, bool __result)
            {
                __result = false;
                return false;
            }
        }
    }//class
}
