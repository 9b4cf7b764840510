/*
 * Forces HaveRepairableItems to report false for anyone who isn't an admin, so only admins are
 * told they have items to repair.
 */
using HarmonyLib;
using VRPCore.Constants;

namespace VRPCore.Patches.Client
{
    class RepairsPatch
    {
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.HaveRepairableItems))]
        static class norepairgui
        {
            static void Postfix(ref bool __result)
            {
                if (!ClientState.isAdmin()) __result = false;
            }
        }

    }
}
