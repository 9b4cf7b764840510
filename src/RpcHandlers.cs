/*
 * Handles the version handshake. On the server, a matching version from a peer adds its connection
 * to the validated list. A mismatch sets the connection error text, and on the server it also
 * sends an error to the peer.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace VRPCore;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public static class RpcHandlers
{
    /// <summary>
    /// Server-side list of connections that passed the version check; entries are removed when the
    /// peer disconnects.
    /// </summary>
    public static readonly List<ZRpc> ValidatedPeers = [];
    
    public static void RPC_ValheimRoleplay_Version(ZRpc rpc, ZPackage pkg)
    {
        string version = pkg.ReadString();
        VRPMod.ValheimRoleplayLogger.LogInfo("Version check, local: " + VRPMod.ModVersion + ",  remote: " + version);
        if (version != VRPMod.ModVersion)
        {
            VRPMod.ConnectionError = $"VRPCore Installed: {VRPMod.ModVersion}\n Needed: {version}";
            // Clients only record the error text.
            if (!ZNet.instance.IsServer())
                return;
            
            VRPMod.ValheimRoleplayLogger.LogWarning($"Peer ({rpc.m_socket.GetHostName()}) has incompatible version, disconnecting...");
            rpc.Invoke("Error", 3);
        }
        else
        {
            if (!ZNet.instance.IsServer())
            {
                VRPMod.ValheimRoleplayLogger.LogInfo("Received same version from server!");
                return;
            }
            VRPMod.ValheimRoleplayLogger.LogInfo($"Adding peer ({rpc.m_socket.GetHostName()}) to validated list");
            ValidatedPeers.Add(rpc);
        }
    }
}
