/*
 * What the server holds from the local HTTP service (filled by Api): the whitelist, the groups and
 * skill caps of each character, and the raw recipe, piece and skill JSON. Refresh starts the
 * fetches; ServerModerationLog posts one log line to the service.
 */
using System.Collections.Generic;

namespace VRPCore.Constants;

public static class ServerState
{
    public static List<DbWhitelist> whitelist = new();
    public static List<DbGroup> groups = new();
    public static List<DbSkills> skills = new();
    public static string recipesraw = "";
    public static string piecesraw = "";
    public static string skillsraw = "";

    /// <summary>
    /// Starts every fetch from the service; each one replaces its part of ServerState when it
    /// succeeds.
    /// </summary>
    public static void Refresh()
    {
        VRPMod.Instance.StartCoroutine(Api.ServerGetWhitelist());
        VRPMod.Instance.StartCoroutine(Api.ServerGetGroups());
        VRPMod.Instance.StartCoroutine(Api.ServerGetRecipes());
        VRPMod.Instance.StartCoroutine(Api.ServerGetPieces());
        VRPMod.Instance.StartCoroutine(Api.ServerGetSkillcaps());
    }

    /// <summary>
    /// The callers' slots in DbLog's letters: player, steamid, item (or character), action,
    /// creator (or reason), raw input (or position), by (last hit or prefab id) and level.
    /// </summary>
    public static DbLog CreateLog(string steamname, string steamid, string charactername, string action,
        string reason, string inputdata, int level, string lasthit)
    {
        return new DbLog { p = steamname, s = steamid, i = charactername, a = action, c = reason, r = inputdata, b = lasthit, m = level };
    }

    public static void ServerModerationLog(string steamname, string steamid, string charactername, string action,
        string reason, string inputdata, int level, string lasthit)
    {
        VRPMod.Instance.StartCoroutine(Api.LogInsert(CreateLog(steamname, steamid, charactername, action, reason, inputdata, level, lasthit)));
    }

    public static DbWhitelist? FindWhitelist(string charactername)
    {
        return whitelist.Find(w => w.charactername == charactername);
    }
}
