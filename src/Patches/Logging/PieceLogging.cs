/*
 * Sends moderation log entries for piece placement, piece removal, chest opening and crafting, and
 * stores on each placed piece's ZDO the data that later entries read back. Placement writes the
 * creator's name and, for pieces listed in ContainerData.ContainerSizes, a persistent GUID under
 * "prefabId". Removal and chest opening read both keys to tie the event to the original builder.
 * The first three handlers return early for admins, so admin-placed pieces get no creatorName and
 * later entries for them report an empty creator. Crafting is logged for everyone, with admins
 * marked by log level 1.
 */
using HarmonyLib;
using System.Linq;
using VRPCore.Constants;
using VRPCore.Data;

namespace VRPCore.Patches.Logging
{
    internal class PieceLogging
    {
        [HarmonyPatch(typeof(Piece), nameof(Piece.SetCreator))]
        static class piecelog
        {
            /// <summary>
            /// The player is looked up from the creator ID, so nothing is logged or stored when
            /// that player isn't loaded or the piece has no network object or ZDO.
            /// </summary>
            static void Postfix(long uid, ref Piece __instance)
            {
                if (ClientState.isAdmin()) { return; }
                Player p = Player.GetPlayer(uid);
                if (p && __instance.m_nview && __instance.m_nview.GetZDO() != null)
                {
                    // compute context up front
                    string pos = MessageFormat.FormatPos(__instance.transform.position);
                    // The prefab name (the GameObject name without its "(Clone)" suffix) is the
                    // key looked up in both ContainerData.ContainerSizes and WardData.WardTypes.
                    string pieceName = Utils.GetPrefabName(__instance.gameObject);
                    string prefabId = string.Empty;
                    string creatorName = p.GetPlayerName();
                    // Only container pieces get a prefabId; for every other piece the entry
                    // carries an empty string.
                    bool isContainer = ContainerData.ContainerSizes.ContainsKey(pieceName);

                    if (isContainer)
                    {
                        ZDO zdo = __instance.m_nview.GetZDO();
                        prefabId = zdo.GetString("prefabId", "");
                        // An existing ID is kept, so a second SetCreator call on the same
                        // container doesn't change the ID that chest-open entries are linked to.
                        if (string.IsNullOrEmpty(prefabId))
                        {
                            prefabId = System.Guid.NewGuid().ToString();
                            zdo.Set("prefabId", prefabId);
                        }
                    }

                    // The creator's name goes in the hasItemName slot, as in the other handlers
                    // here.
                    ClientState.SendModerationLog(
                        creatorName,               // sourceName
                        "",                        // targetName
                        pieceName,                 // itemOrPiece
                        "piece created",           // eventType
                        creatorName,               // hasItemName
                        pos,                       // position
                        prefabId,                  // prefabId
                        0                          // logLevel
                    );

                    // Written after logging so that the removal and chest-open handlers can read
                    // the builder's name back from the ZDO.
                    __instance.m_nview.GetZDO().Set("creatorName", creatorName);

                    if (VRPMod.DebugMode())
                    {
                        VRPMod.ValheimRoleplayLogger.LogInfo(
                            "[DEBUG] PieceLogging: " + creatorName + " created " + pieceName +
                            " at " + pos + " with prefabId " + prefabId
                        );
                    }

                    // Ward pieces get a second, separate entry in addition to the generic piece
                    // entry above, sent without a prefabId.
                    if (WardData.WardTypes.ContainsKey(pieceName)) {
                        ClientState.SendModerationLog(
                            creatorName,           // sourceName
                            "",                    // targetName
                            pieceName,             // itemOrPiece
                            "ward created",        // eventType
                            creatorName,           // hasItemName
                            pos,                   // position
                            "",                    // prefabId (empty for ward)
                            0                      // logLevel
                        );
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Piece), nameof(Piece.DropResources))]
        static class piecelogd
        {
            /// <summary>
            /// Logs the piece as destroyed once it has dropped its resources.
            /// </summary>
            static void Postfix(ref Piece __instance)
            {
                if (ClientState.isAdmin() ) { return; }

                // Restricted to the owner of the piece's network object, so clients that don't own
                // it send nothing.
                if (__instance.m_nview && __instance.m_nview.IsOwner())
                {
                    // build context up front
                    string pos = MessageFormat.FormatPos(__instance.transform.position);

                    var nearbyPlayers = new System.Collections.Generic.List<Player>();
                    // No single destroyer is known here, so every player within 30 units is
                    // listed; two nearby players give "A,B", and nobody nearby gives an empty
                    // sourceName.
                    Player.GetPlayersInRange(__instance.transform.position, 30f, nearbyPlayers);

                    // Empty when the piece was placed by an admin or never went through the
                    // SetCreator handler.
                    string creatorName = __instance.m_nview.GetZDO().GetString("creatorName", "");
                    string prefabId = __instance.m_nview.GetZDO().GetString("prefabId", "");

                    string playerName = string.Join(",", nearbyPlayers.Select(p => p.GetPlayerName()));
                    string pieceName = Utils.GetPrefabName(__instance.gameObject);

                    ClientState.SendModerationLog(
                        playerName,    // sourceName
                        "",            // targetName
                        pieceName,     // itemOrPiece
                        "piece destroyed", // eventType
                        creatorName,   // hasItemName
                        pos,           // position
                        prefabId,      // prefabId
                        0              // logLevel
                    );

                    if (VRPMod.DebugMode())
                    {
                        VRPMod.ValheimRoleplayLogger.LogInfo(
                            "[DEBUG] PieceLogging: " + creatorName + " destroyed " + pieceName +
                            " at " + pos + " with prefabId " + prefabId
                        );
                    }

                    // Ward removals get a second entry that mirrors the ward-created entry.
                    if (WardData.WardTypes.ContainsKey(pieceName)) { 
                        ClientState.SendModerationLog(
                            playerName,        // sourceName
                            "",                // targetName
                            pieceName,         // itemOrPiece
                            "ward destroyed",  // eventType
                            creatorName,       // hasItemName
                            pos,               // position
                            "",                // prefabId (empty for ward)
                            0                  // logLevel
                        );
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Container), nameof(Container.RPC_RequestOpen))]
        static class chestlog
        {
            /// <summary>
            /// playerID identifies who asked to open the container; the opener must be a loaded
            /// player with a valid network object, or nothing is logged.
            /// </summary>
            static void Postfix(ref Container __instance, long uid, long playerID)
            {
                if (ClientState.isAdmin()) { return; }

                Player player = Player.GetPlayer(playerID);
                if (player != null && player.m_nview.IsValid() && __instance.m_nview != null && __instance.m_nview.IsValid())
                {
                    // fetch piece stuff outside emit
                    string creatorName = "";
                    string prefabId = "";
                    // Containers without a Piece or a valid ZDO are still logged, with an empty
                    // creator and prefabId.
                    if (__instance.m_piece != null)
                    {
                        ZDO zdo = __instance.m_piece.m_nview.GetZDO();
                        if (zdo != null && zdo.IsValid())
                        {
                            creatorName = zdo.GetString("creatorName", "");
                            prefabId = zdo.GetString("prefabId", "");
                        }
                    }

                    string pos = MessageFormat.FormatPos(__instance.transform.position);

                    ClientState.SendModerationLog(
                        player.GetHoverName(),          // sourceName
                        "",                             // targetName
                        __instance.gameObject.name,     // itemOrPiece
                        "chest open",                   // eventType
                        creatorName,                    // hasItemName
                        pos,                            // position
                        prefabId,                       // prefabId
                        0                               // logLevel
                    );

                    if (VRPMod.DebugMode())
                    {
                        VRPMod.ValheimRoleplayLogger.LogInfo(
                            "[DEBUG] PieceLogging: " + player.GetHoverName() + " opened " +
                            __instance.gameObject.name + " at " + pos +
                            " with prefabId " + prefabId + " created by " + creatorName
                        );
                    }
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting))]
        static class craftlog
        {
            /// <summary>
            /// Admins are not skipped here, unlike the other handlers; their crafts are logged with
            /// logLevel 1 instead of 0.
            /// </summary>
            static void Postfix(Player player, ref InventoryGui __instance)
            {
                // precompute flags/strings
                int logLevel = ClientState.isAdmin() ? 1 : 0;
                string itemName = __instance.m_craftRecipe.m_item.m_itemData.m_shared.m_name;

                ClientState.SendModerationLog(
                    player.GetHoverName(),   // sourceName
                    "",                      // targetName
                    itemName,                // itemOrPiece
                    "item created",          // eventType
                    "",                      // hasItemName
                    "",                      // position (not needed here)
                    "",                      // prefabId
                    logLevel                 // logLevel
                );
            }
        }
    }
}
