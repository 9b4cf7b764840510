/*
 * Holds two client restrictions. Unlock messages for new discoveries are written to the log as
 * "unlocked:topic:description" and never queued for display. The menu's current-player list opens
 * only for admins; anyone else who has a local player sees a centered refusal instead.
 */
using HarmonyLib;
using VRPCore.Constants;


namespace VRPCore.Patches.Client
{
    public class HiddenDiscoveriesPatch
    {
        [HarmonyPatch(typeof(MessageHud), "QueueUnlockMsg")]
        private class MessageHud_QueueUnlockMsg_Patch
        {
            // log the unlock instead of showing it
            private static bool Prefix(string topic, string description)
            {
                ZLog.Log("unlocked:" + topic + ":" + description);

                return false;
            }
        }

        [HarmonyPatch(typeof(Menu), nameof(Menu.OnCurrentPlayers))]
        class Menu_OnCurrentPlayers_Patch
        {
            static bool Prefix()
            {
                // If we are an admin, allow it
                if (ZNet.instance != null && ClientState.isAdmin())
                {
                    return true;
                }

                // Otherwise, block it
                if (Player.m_localPlayer != null)
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center,
                        "Only Admins can view the Player List.");
                }
                // Returning false skips the original menu handler, so for non-admins the list
                // never opens.
                return false;
            }
        }
    }
}
