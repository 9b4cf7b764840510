/*
 * Server side of the "ServerModerationLog" routed RPC: each line a client's ClientState queued is
 * a DbLog in JSON, posted to the local service with Api.LogInsert. A death with a streak of three
 * or more (the streak that ends in a vanilla death) also marks the character's whitelist entry as
 * permadead.
 */
using VRPCore.Constants;

namespace VRPCore.Patches.Server;

public static class RoutedRpcManager
{
    /// <summary>
    /// DeathPatch logs each death with the action "Died (streak)".
    /// </summary>
    public const int PermadeathStreak = 3;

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

        if (log.a.StartsWith("Died (") && int.TryParse(log.a.Substring(6).TrimEnd(')'), out int streak) &&
            streak >= PermadeathStreak && ServerState.FindWhitelist(log.p) is { } deadplayer)
        {
            VRPMod.Instance.StartCoroutine(Api.WhitelistPermadeath(deadplayer));
        }
    }
}
