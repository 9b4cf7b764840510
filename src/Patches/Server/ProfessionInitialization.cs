/*
 * Server side of "ServerGetClass": answers the asking peer with what ProfessionsRPC.RPC_SetClass
 * takes for that character, from ServerState: its groups (plus the admin group for an admin
 * character), the raw recipe and piece JSON, and its skill caps as "skill:cap" pairs. A new
 * whitelist entry is registered with the service the first time its character asks.
 */
using System.Linq;
using VRPCore.Constants;

namespace VRPCore.Patches.Server;

public static class ProfessionInitialization
{
    public const string ClientSetClass = "ClientSetClass";

    public static void RPC_GetClass(long sender, string charName)
    {
        if (ZNet.instance == null || !ZNet.instance.IsServer()) return;

        var groups = ServerState.groups
            .Where(g => !g.deleted && g.charactername == charName)
            .Select(g => g.craftgroup)
            .ToList();

        DbWhitelist? entry = ServerState.FindWhitelist(charName);
        if (entry != null && entry.admincharacter != 0)
        {
            groups.Add(ClientState.AdminGroup);
        }

        string skills = string.Join(",", ServerState.skills
            .Where(s => s.charactername == charName)
            .Select(s => $"{s.skill}:{s.cap}"));

        ZRoutedRpc.instance.InvokeRoutedRPC(sender, ClientSetClass, string.Join(",", groups), ServerState.recipesraw, ServerState.piecesraw, skills);

        if (entry != null && entry.isnew && !entry.isAuthenticating)
        {
            entry.isAuthenticating = true;
            VRPMod.Instance.StartCoroutine(Api.WhitelistAuth(entry.steamid, charName, entry.pid, entry.cid, entry));
        }
    }
}
