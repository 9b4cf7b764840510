/*
 * Server side of the "ServerModerationLog" routed RPC: each line a client's ClientState queued is
 * a DbLog in JSON, posted to the local service with Api.LogInsert. A third death in a row (the
 * streak that ends in a vanilla death) also marks the character's whitelist entry as permadead.
 */
using VRPCore.Constants;

namespace VRPCore.Patches.Server;

public static class RoutedRpcManager
{
    public const string PermadeathAction = "Died (3)";

    public static void RPC_ServerModerationLog(long sender, string line)
    {
        if (ZNet.instance == null || !ZNet.instance.IsServer()) return;

        DbLog? log = SimpleJson.SimpleJson.DeserializeObject<DbLog>(line);
        if (log == null)
        {
            VRPMod.ValheimRoleplayLogger.LogWarning($"[VRP] Unreadable moderation log line from {sender}: {line}");
            return;
        }

        VRPMod.Instance.StartCoroutine(Api.LogInsert(log));

        if (log.a == PermadeathAction && ServerState.FindWhitelist(log.p) is { } deadplayer)
        {
            VRPMod.Instance.StartCoroutine(Api.WhitelistPermadeath(deadplayer));
        }
    }
}
