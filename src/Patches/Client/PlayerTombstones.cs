/*
 * Hides who owns a tombstone and records when someone else touches one. The owner name stored in
 * the tombstone's ZDO drives everything. UpdateTombstoneText, called after Start and Setup, labels
 * the floating text as the viewer's own, as the owner's name for admins, or as a grey placeholder
 * for everyone else; Awake first clears that text and the loot status effect. Non-owners who
 * aren't admins see a warning as hover text, and the interact prefix sends a moderation log for
 * their touches but never blocks the game's own interaction.
 */
using HarmonyLib;

using VRPCore.Constants;

namespace VRPCore.Patches.Client
{
    internal class PlayerTombstones
    {
        /// <summary>
        ///  Globally updates the tombstone floating title text based on data in a ZDO
        /// </summary>
        /// <param name="tombstone"></param>
        public static void UpdateTombstoneText(TombStone tombstone)
        {
            // 1. Safety check
            if (tombstone == null || tombstone.m_worldText == null || tombstone.m_nview == null) return;

            // 2. Get the ZDO
            ZDO zdo = tombstone.m_nview.GetZDO();
            if (zdo == null) return;

            // Force the game to treat the fancy < and > symbols as HTML, not broken text
            tombstone.m_worldText.richText = true;

            var ownerName = zdo.GetString("ownerName");
            bool isOwner = false; // ownertombstone var
            if (Player.m_localPlayer != null)
            {
                // Ownership is decided by comparing the stored owner name with the local player's
                // name, not by player id.
                isOwner = Player.m_localPlayer.GetPlayerName() == ownerName;
            }

            // Order matters here. An empty owner name gives no label even for admins, and the
            // viewer's own tombstone reads Mine before the admin branch could show a name.
            if (string.IsNullOrEmpty(ownerName))
            {
                tombstone.m_worldText.text = "";
            }
            else if (isOwner)
            {
                tombstone.m_worldText.text = "<color=yellow>Mine</color>";
            }
            else if (ClientState.isAdmin())
            {
                tombstone.m_worldText.text = $"<color=white>{ownerName}</color>";
            }
            else
            {
                tombstone.m_worldText.text = "<color=#808080>???</color>";
            }


        }

        [HarmonyPatch(typeof(TombStone), "Awake")]
        static class nocorpserun {
            static void Postfix(ref TombStone __instance)
            {
                // Clearing the text here means no name shows before Start or Setup writes the
                // filtered label.
                __instance.m_lootStatusEffect = null;
                __instance.m_worldText.text = "";
            }
        }

        [HarmonyPatch(typeof(TombStone), "Start")]
        static class notombstonename
        {
            static void Postfix(ref TombStone __instance)
            {
                UpdateTombstoneText(__instance);
            }
        }


        [HarmonyPatch(typeof(TombStone), "Setup")]
        static class notombstonename2
        {
            static void Postfix(ref TombStone __instance)
            {
                UpdateTombstoneText(__instance);
            }
        }

        [HarmonyPatch(typeof(TombStone), "GetHoverText")]
        static class notombstonemessage
        {
            static void Postfix(ref TombStone __instance, ref string __result)
            {
                // 1. Safety check
                if (__instance == null || __instance.m_nview == null) return;

                // 2. Get the ZDO
                var zdo = __instance.m_nview.GetZDO();
                if (zdo == null) return;

                var owner = zdo.GetString("ownerName");

                // 3. Check ownership using the Player instance (m_localPlayer)
                bool isOwner = false;
                if (Player.m_localPlayer != null)
                {
                    isOwner = Player.m_localPlayer.GetPlayerName() == owner;
                }

                // 4. Update the hover text
                if (!isOwner && !ClientState.isAdmin())
                {
                    __result = "<color=red><<Do Not Touch>></color>";
                }
            }
        }

        [HarmonyPatch(typeof(TombStone), "Interact")]
        private static class Patch_TombStone_Interact
        {
            static bool Prefix(TombStone __instance, Humanoid character, bool hold, bool alt)
            {
                // 1. Safety checks & Ignore "Hold to Loot" because vanilla skips attacking if hold is true
                if (hold || character == null || __instance == null || __instance.m_nview == null)
                    return true; //run vanilla path (no logging yet)

                ZDO zdo = __instance.m_nview.GetZDO();
                if (zdo == null)
                    return true; //run vanilla path (no logging yet)

                // 2. Verify if actor is a valid player
                var player = character as Player;
                if (player == null) return true; // Let non-player interactions proceed normally

                // 3. Compare the tombstone owner name with the interacting player name
                var tombstoneOwnerName = zdo.GetString("ownerName");
                var localPlayerName = player.GetPlayerName();

                bool isOwner = localPlayerName == tombstoneOwnerName;

                // If it's someone else's tombstone and the local player isn't an Admin, flag it
                if (!string.IsNullOrEmpty(tombstoneOwnerName) &&
                    !isOwner &&
                    !ClientState.isAdmin())
                {
                    // Gather data for logging
                    long playerId = player.GetPlayerID();
                    string tombstoneCoords = VRPCore.Constants.MessageFormat.FormatPos(__instance.transform.position);

                    UnityEngine.Debug.LogWarning($"[Tombstone Security] {localPlayerName} (ID: {playerId}) attempted to touch {tombstoneOwnerName}'s tombstone at {tombstoneCoords}.");

                    // Send automated server log using ClientState
                    ClientState.SendModerationLog(
                        localPlayerName,
                        null,
                        null,
                        "Tombstone",
                        tombstoneOwnerName,
                        tombstoneCoords,
                        "UnauthorizedInteract",
                        0
                    );

                    // Vanilla execution still runs
                    return true;
                }
                // Run the original tombstone logic for owners or Admins
                return true;
            }
        }
    }
}
