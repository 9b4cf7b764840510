/*
 * Server-side admin RPCs: resetting the world's global keys, and the admin sync that every client
 * asks for after its peer info, which sends that peer its class data (and so its admin group) again.
 */
namespace VRPCore.Patches.Server;

public static class AdminCommands
{
    public static void RPC_ResetKeys(long sender)
    {
        if (ZNet.instance == null || !ZNet.instance.IsServer() || ZoneSystem.instance == null) return;

        ZoneSystem.instance.ResetGlobalKeys();
        VRPMod.ValheimRoleplayLogger.LogInfo($"[VRP] Global keys reset by {sender}.");
    }

    public static void RPC_AdminSync(long sender, ZPackage pkg)
    {
        if (ZNet.instance == null || !ZNet.instance.IsServer()) return;

        ZNetPeer peer = ZNet.instance.GetPeer(sender);
        if (peer != null && !string.IsNullOrEmpty(peer.m_playerName))
        {
            ProfessionInitialization.RPC_GetClass(sender, peer.m_playerName);
        }
    }
}
