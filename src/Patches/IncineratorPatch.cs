/*
 * Before an incinerator burns its contents, sends one moderation log entry for each item in its
 * container, with the local player's hover name as the actor.
 */
using HarmonyLib;
using JetBrains.Annotations;

namespace VRPCore.Patches;

internal class IncineratorPatch
{
    [HarmonyPatch(typeof(Incinerator), "Incinerate")]
    private static class incinlog
    {
        [UsedImplicitly]
        private static void Prefix(ref Incinerator __instance, long uid)
        {
            foreach (ItemDrop.ItemData itemData in __instance.m_container.m_inventory.GetAllItems())
            {
                // The detail field is the item name, a space and the stack size.
                Constants.ClientState.SendModerationLog(Player.m_localPlayer.GetHoverName(), "", itemData.m_shared.m_name, "incinerator", itemData.m_crafterName, itemData.m_shared.m_name + " " + itemData.m_stack, "", 0);
            }
        }
    }
}
