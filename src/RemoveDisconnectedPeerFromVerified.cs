/*
 * On the server, logs a disconnecting peer's host name and drops its connection from the
 * version-validated list in RpcHandlers.
 */
using HarmonyLib;

namespace VRPCore;

[HarmonyPatch(typeof(ZNet), nameof(ZNet.Disconnect))]
public static class RemoveDisconnectedPeerFromVerified
{
    private static void Prefix(ZNetPeer peer, ref ZNet __instance)
    {
        if (!__instance.IsServer()) return;

        VRPMod.ValheimRoleplayLogger.LogInfo(
            $"Peer ({peer.m_rpc.m_socket.GetHostName()}) disconnected, removing from validated list");
        RpcHandlers.ValidatedPeers.Remove(peer.m_rpc);
    }
}
