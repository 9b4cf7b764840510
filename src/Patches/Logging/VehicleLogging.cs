/*
 * Logs ship and cart events for moderation: placement, ship destruction, ship steering and cart
 * attachment. Placement stores the local profile name as "creatorName" on the vehicle's ZDO, and
 * the later handlers read that key so each entry names the builder next to whoever acted.
 * Placement and the ship handlers log for admins too; only the cart-attach handler returns early
 * for them. Placement, steering and cart-attach entries carry no position, while ship destruction
 * sends coordinates in "x z y" order.
 */
using HarmonyLib;
using System.Linq;

namespace VRPCore.Patches.Logging
{
    internal class VehicleLogging
    {
        [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.OnPlaced))]
        class VehicleCreated
        {
            /// <summary>
            /// Runs after any WearNTear piece is placed; pieces that have neither a Ship nor a
            /// Vagon component pass through without logging.
            /// </summary>
            static void Postfix(ref WearNTear __instance)
            {
                if (!__instance) return;                          // Unity null check

                var nview = __instance.GetComponent<ZNetView>();     // ZNetView reference
                if (!nview || !nview.IsValid()) return;

                bool isShip = __instance.GetComponent<Ship>() != null;
                bool isVagon = __instance.GetComponent<Vagon>() != null;

                if (isShip)
                {
                    var ship = __instance.gameObject.GetComponent<Ship>();
                    if (ship && ship.m_nview && ship.m_nview.IsValid())
                    {
                        // shipDestroyed and shipControlled read this key back and get an empty
                        // string if it was never set.
                        ship.m_nview.GetZDO().Set("creatorName", Game.instance.GetPlayerProfile().GetName());

                        // sourceName stays empty; the builder appears only in the creator slot.
                        Constants.ClientState.SendModerationLog(
                            string.Empty,                         // sourceName
                            string.Empty,                         // targetName
                            ship.gameObject.name,                 // itemOrPiece
                            "ship created",                            // eventType
                            Game.instance.GetPlayerProfile().GetName(),           // creatorName
                            string.Empty,                         // pos
                            string.Empty,                         // prefabId
                            0                                     // logLevel
                        );
                    }
                }

                // Not an else branch, so the cart check runs even after the ship branch.
                if (isVagon)
                {
                    var vagon = __instance.gameObject.GetComponent<Vagon>();
                    if (vagon && vagon.m_nview && vagon.m_nview.IsValid())
                    {
                        // cartlogattach reads this key back through the same object's Piece
                        // component.
                        vagon.m_nview.GetZDO().Set("creatorName", Game.instance.GetPlayerProfile().GetName());

                        Constants.ClientState.SendModerationLog(
                            string.Empty,                         // sourceName
                            string.Empty,                         // targetName
                            vagon.gameObject.name,                // itemOrPiece
                            "cart created",                       // eventType
                            Game.instance.GetPlayerProfile().GetName(),           // creatorName
                            string.Empty,                         // pos
                            string.Empty,                         // prefabId
                            0                                     // logLevel
                        );
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Ship), nameof(Ship.OnDestroyed))]
        class shipDestroyed
        {
            static void Postfix(ref Ship __instance)
            {
                // Only the ship's owner logs, and only while its network object is still valid.
                if (__instance.IsOwner() && __instance.m_nview && __instance.m_nview.IsValid()) 
                {
                    var nearbyPlayers = new System.Collections.Generic.List<Player>();
                    // Everyone within 50 units is listed as a possible source, a wider radius than
                    // the 30 used for pieces.
                    Player.GetPlayersInRange(__instance.transform.position, 50f, nearbyPlayers);

                    // Height goes last: a ship at (100, 20, -40) logs "100 -40 20".
                    string pos = __instance.transform.position.x + " " +
                                 __instance.transform.position.z + " " +
                                 __instance.transform.position.y;

                    Constants.ClientState.SendModerationLog(
                        string.Join(",", nearbyPlayers.Select(p => p.GetPlayerName())), // playerName
                        string.Empty,                           // playerPrefabName
                        __instance.gameObject.name,             // shipPrefabName
                        "ship destroyed",                       // eventType
                        __instance.m_nview.GetZDO().GetString("creatorName", ""),      // creatorName
                        pos,                                    // pos
                        string.Empty,                           // prefabId
                        0                                       // logLevel
                    );
                }
            }
        }

        // will log if someone steers a ship

        [HarmonyPatch(typeof(Player), nameof(Player.StartDoodadControl))]
        class shipControlled
        {
            static void Postfix(ref ShipControlls shipControl)
            {
                // Controlled components that aren't a Ship make the cast null and are not logged.
                Ship ship = shipControl.GetControlledComponent() as Ship;
                if (ship != null)    // Unity null check
                {
                    // The steerer is taken from the local profile, and the builder from the ship's
                    // ZDO.
                    var profile = Game.instance.GetPlayerProfile();
                    var creatorName = ship.m_nview.GetZDO().GetString("creatorName", "");

                    Constants.ClientState.SendModerationLog(
                        profile.GetName(),            // playerName
                        string.Empty,                 // playerPrefabName
                        shipControl.GetControlledComponent().gameObject.name, // shipPrefabName
                        "ship controlled",                 // eventType
                        creatorName,                  // creatorName
                        string.Empty,                 // pos
                        string.Empty,                 // prefabId
                        0                             // logLevel
                    );
                }
            }
        }
        [HarmonyPatch(typeof(Vagon), nameof(Vagon.AttachTo))]
        static class cartlogattach
        {
            static void Postfix(Vagon __instance)
            {
                if (Constants.ClientState.isAdmin()) { return; }

                // The builder's name comes from this Piece's ZDO, which is written by the
                // placement handler above or by the SetCreator handler in PieceLogging.
                Piece piece = __instance.gameObject.GetComponent<Piece>();
                ZLog.Log("Player touched cart");

                // The source is always the local player, because the postfix receives no parameter
                // naming who attached.
                string playerName = Player.m_localPlayer.GetHoverName();
                string prefabName = __instance.gameObject.name;

                Constants.ClientState.SendModerationLog(
                    playerName,                             // sourceName
                    "",                                     // targetName
                    prefabName,                             // itemOrPiece
                    "cart control",                         // eventType
                    piece.m_nview.GetZDO().GetString("creatorName", ""),           // hasItemName
                    "",                                     // position
                    "",                                     // prefabId
                    0                                       // logLevel
                );
            }
        }
    }
}
