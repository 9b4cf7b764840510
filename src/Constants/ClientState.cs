/*
 * What a client knows about its own character: the groups, recipes, pieces and skill caps the
 * server sent through ProfessionsRPC.RPC_SetClass, and the moderation log lines waiting to go to
 * the server. Lines are queued by SendModerationLog and sent over the "ServerModerationLog" routed
 * RPC by PumpModerationLog, which the first player's FixedUpdate drives once per physics step.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRPCore.Constants;

public static class ClientState
{
    /// <summary>
    /// The group that the server adds for admin characters.
    /// </summary>
    public const string AdminGroup = "admin";

    /// <summary>
    /// Seconds between two sends of the queued log lines.
    /// </summary>
    public const float ModerationLogInterval = 1f;

    public static List<string> groups = new();
    public static HashSet<string> groupSet = new(System.StringComparer.OrdinalIgnoreCase);
    public static List<DbRecipe> recipes = new();
    public static List<DbPieces> pieces = new();
    public static Dictionary<string, int> playerskills = new();
    public static bool IsRecipeDataLoaded;
    public static bool IsPieceDataLoaded;
    public static bool IsSkillDataLoaded;
    public static HashSet<string> disabledPiecesCache = new();
    public static HashSet<string> disabledRecipesCache = new();

    private static readonly Queue<string> PendingLogs = new();
    private static float _sinceLastSend;

    public static bool isAdmin()
    {
        return groupSet.Contains(AdminGroup);
    }

    /// <summary>
    /// The name a log line shows for a character; admins are marked so moderators can tell them apart.
    /// </summary>
    public static string GetDisplayName(string name)
    {
        return isAdmin() ? $"{name} [{AdminGroup}]" : name;
    }

    public static void SendModerationLog(string steamname, string steamid, string charactername, string action,
        string reason, Vector3 inputdata, string lasthit = "", int level = 0)
    {
        SendModerationLog(steamname, steamid, charactername, action, reason, MessageFormat.FormatPos(inputdata), lasthit, level);
    }

    /// <summary>
    /// Queues one line; it reaches the server on the next PumpModerationLog that is due.
    /// </summary>
    public static void SendModerationLog(string steamname, string steamid, string charactername, string action,
        string reason, string inputdata, string lasthit = "", int level = 0)
    {
        PendingLogs.Enqueue(ServerState.CreateLog(steamname, steamid, charactername, action, reason, inputdata, level, lasthit).ToJson());
    }

    /// <summary>
    /// Sends every queued line to the server once ModerationLogInterval has passed since the last
    /// send. Lines stay queued while there is no routed RPC connection.
    /// </summary>
    public static void PumpModerationLog(float deltaTime)
    {
        _sinceLastSend += deltaTime;
        if (_sinceLastSend < ModerationLogInterval || ZRoutedRpc.instance == null) return;
        _sinceLastSend = 0f;

        while (PendingLogs.Count > 0)
        {
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "ServerModerationLog", PendingLogs.Dequeue());
        }
    }
}
