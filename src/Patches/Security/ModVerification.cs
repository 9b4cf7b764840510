/*
 * On a client, after the server's handshake, checks that the loaded BepInEx plugins agree with the
 * mod lists and disconnects if they do not. Every required mod must be loaded, and every loaded
 * plugin must be on the required or optional list, or on the admin list for admins. On a mismatch
 * the code logs the reasons, sends them as moderation logs, shows them in the kick message and
 * disconnects.
 */
#nullable enable
using System;
using HarmonyLib;
using VRPCore.Constants;
using VRPCore.Data;

namespace VRPCore.Patches.Security;

internal class ModVerification
{
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_ClientHandshake))]
    public static class checkforbadmods
    {
        static void Postfix()
        {
            // Servers skip the check. When both lists are empty the check is skipped too, so every
            // plugin is allowed.
            if (ZNet.instance == null || ZNet.instance.IsServer()) return;
            if (ModData.RequiredMods.Count == 0 && ModData.OptionalMods.Count == 0)
            {
                return;
            }
            
            ZLog.Log("[VRP] Running Mod Security Check...");

            var loadedPlugins = BepInEx.Bootstrap.Chainloader.PluginInfos;
            // Plugin GUIDs are compared without regard to case in both sets.
            var loadedGuids = new System.Collections.Generic.HashSet<string>(loadedPlugins.Keys, 
                StringComparer.OrdinalIgnoreCase);

            var allowedGuids = new System.Collections.Generic.HashSet<string>(ModData.RequiredMods, 
                StringComparer.OrdinalIgnoreCase);
            
            foreach (var opt in ModData.OptionalMods)
            {
                allowedGuids.Add(opt);
            }
            
            ModData.RequiredMods.ForEach(m => allowedGuids.Add(m.ToUpperInvariant()));
            ModData.OptionalMods.ForEach(m => allowedGuids.Add(m.ToUpperInvariant()));
            
            bool isLocalPlayerAdmin = ClientState.isAdmin();

            if (isLocalPlayerAdmin)
            {
                ModData.AdminMods.ForEach(m => allowedGuids.Add(m.ToUpperInvariant()));
            }

            bool kick = false;
            var missingRequired = new System.Collections.Generic.List<string>();
            var unauthorized = new System.Collections.Generic.List<string>();

            // Example: with required {A, B}, optional {C} and loaded {A, C, D}, B is reported
            // missing and D unauthorized. Because every loaded plugin must be listed, this mod's
            // own GUID has to be on one of the lists as well.
            foreach (var req in ModData.RequiredMods)
            {
                if (!loadedGuids.Contains(req))
                {
                    missingRequired.Add(req);
                    kick = true;
                }
            }

            foreach (var kvp in loadedPlugins)
            {
                var guid = kvp.Key;
                var info = kvp.Value;

                if (!allowedGuids.Contains(guid))
                {
                    string display = !string.IsNullOrEmpty(info?.Metadata?.Name)
                        ? $"{info.Metadata.Name} ({guid})"
                        : guid;
                    unauthorized.Add(display);
                    kick = true;
                }
            }

            if (kick)
            {
                // The player name falls back from the profile to the local player and then to
                // "unknown", since either may not exist yet during the handshake.
                string playerName = Game.instance?.GetPlayerProfile()?.GetName() ??
                                    Player.m_localPlayer?.GetPlayerName() ?? "unknown";

                var reasons = new System.Collections.Generic.List<string>();
                if (missingRequired.Count > 0)
                {
                    string msg = "Missing required mods: " + string.Join(", ", missingRequired);
                    ZLog.LogError(msg);
                    ServerState.ServerModerationLog(playerName, "", "", "modpack", playerName, msg, isLocalPlayerAdmin ? 1 : 0, "missing mods");
                    reasons.Add("<color=orange><b>Missing Required Mods:</b></color>\n• " + string.Join("\n• ", missingRequired));
                }

                if (unauthorized.Count > 0)
                {
                    string msg = "Unauthorized mods detected: " + string.Join(", ", unauthorized);
                    ZLog.LogError(msg);
                    ServerState.ServerModerationLog(playerName, "", "", "modpack", playerName, msg, isLocalPlayerAdmin ? 1 : 0, "unauthorized mods");
                    reasons.Add("<color=red><b>Unauthorized Mods Detected:</b></color>\n• " + string.Join("\n• ", unauthorized));
                }

                string fullDisconnectMessage =
                    "<size=20><b>Disconnected by Server</b></size>\n\n"
                    + string.Join("\n\n", reasons);

                // Overrides the "error_kicked" localization word with the collected reasons, then
                // sets the kicked status before disconnecting.
                if (Localization.instance != null)
                {
                    Localization.instance.AddWord("error_kicked", fullDisconnectMessage);
                }
                
                ZNet.m_connectionStatus = ZNet.ConnectionStatus.ErrorKicked;
                
                // When there is no server peer, logging out is the fallback way to leave the
                // session.
                var serverPeer = ZNet.instance.GetServerPeer();
                if (serverPeer != null)
                {
                    ZNet.instance.Disconnect(serverPeer);
                }
                else
                {
                    Game.instance?.Logout(true, true);
                }
            }
        }
    }
}
