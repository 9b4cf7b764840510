/*
 * Coroutines that talk to a local HTTP service. They post log entries, fetch the whitelist, group
 * and skill-cap lists and swap them into ServerState collections, keep recipe and piece data as
 * raw text in ServerState, and post whitelist registrations and permadeath flags. Each method is
 * an IEnumerator, so nothing is sent until a caller runs it as a coroutine or iterates it. Each
 * one yields once on SendWebRequest and does its work after the response arrives. A failed fetch
 * leaves ServerState as it was and writes an error log.
 */
using System.Collections;
using System.Text;
using UnityEngine.Networking;
using VRPCore.Constants;
using static SimpleJson.SimpleJson;

namespace VRPCore;

internal class Api
{
    /// <summary>
    /// Serializes the entry to JSON with SimpleJson and returns the string overload's enumerator,
    /// so the caller still has to run it as a coroutine before anything is sent.
    /// </summary>
    public static IEnumerator LogInsert(DbLog logEntry)
    {
        var serializedJson = SerializeObject(logEntry);
        return LogInsert(serializedJson);
    }

    public static IEnumerator LogInsert(string json)
    {
        // The using declaration disposes the request when the enumerator finishes, after the
        // response has been read below.
        using var request = UnityWebRequest.Post("http://127.0.0.1:3333/logs/add", json, "application/json");

        // Suspends the coroutine until the request completes; the result check below runs on a
        // later frame.
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            // A failed log post is only reported as a warning, with its status code and body text,
            // and is not retried.
            VRPMod.ValheimRoleplayLogger.LogWarning(
                $"[LogInsert Error]: {request.error} | HTTP {request.responseCode} | Response: {request.downloadHandler?.text}");
        }
    }

    public static IEnumerator ServerGetWhitelist()
    {
        using UnityWebRequest request = UnityWebRequest.Get("http://127.0.0.1:3333/whitelist/");
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            DbWhitelist[]? responseObj = DeserializeObject<DbWhitelist[]>(Encoding.UTF8.GetString(request.downloadHandler.data));
            if (responseObj != null)
            {
                // The list is cleared only after the body has parsed to a non-null array, so a
                // failed request or a null parse keeps the previous entries.
                ServerState.whitelist.Clear();
                foreach (DbWhitelist serverWhitelist in responseObj)
                {
                    ServerState.whitelist.Add(serverWhitelist);
                }
            }
            else
            {
                VRPMod.ValheimRoleplayLogger.LogError("error whitelist json");
            }
        }
        else
        {
            VRPMod.ValheimRoleplayLogger.LogError("error in whitelist request");
        }
    }

    public static IEnumerator ServerGetGroups()
    {
        using UnityWebRequest request = UnityWebRequest.Get("http://127.0.0.1:3333/groups/");
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            DbGroup[]? responseObj = DeserializeObject<DbGroup[]>(Encoding.UTF8.GetString(request.downloadHandler.data));
            if (responseObj != null)
            {
                ServerState.groups.Clear();
                foreach (DbGroup serverGroups in responseObj)
                {
                    ServerState.groups.Add(serverGroups);
                }
                VRPMod.ValheimRoleplayLogger.LogInfo($"[VRP] Server now has {ServerState.groups.Count} groups in memory.");
            }
            else
            {
                VRPMod.ValheimRoleplayLogger.LogError("error groups json");
            }
        }
        else
        {
            VRPMod.ValheimRoleplayLogger.LogError("error in groups request");
        }
    }

    public static IEnumerator ServerGetRecipes()
    {
        using UnityWebRequest request = UnityWebRequest.Get("http://127.0.0.1:3333/recipes");
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            // Stored as the raw response text; no parsing happens here.
            ServerState.recipesraw = Encoding.UTF8.GetString(request.downloadHandler.data);
        }
        else
        {
            VRPMod.ValheimRoleplayLogger.LogError("error in recipes request");
        }
    }

    public static IEnumerator ServerGetPieces()
    {
        using UnityWebRequest request = UnityWebRequest.Get("http://127.0.0.1:3333/pieces");
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            ServerState.piecesraw = Encoding.UTF8.GetString(request.downloadHandler.data);
        }
        else
        {
            VRPMod.ValheimRoleplayLogger.LogError("error in pieces request");
        }
    }

    public static IEnumerator ServerGetSkillcaps()
    {
        using UnityWebRequest request = UnityWebRequest.Get("http://127.0.0.1:3333/skills");
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            // The assignment inside the argument stores the raw text in skillsraw before parsing,
            // so skillsraw is updated even when the parsed array comes back null.
            DbSkills[]? responseObj = DeserializeObject<DbSkills[]>(ServerState.skillsraw = Encoding.UTF8.GetString(request.downloadHandler.data));
            if (responseObj != null)
            {
                ServerState.skills.Clear();
                foreach (DbSkills serverSkills in responseObj)
                {
                    ServerState.skills.Add(serverSkills);
                }
                VRPMod.ValheimRoleplayLogger.LogInfo($"[VRP] Server now has {ServerState.skills.Count} skill groups in memory.");
            }
            else
            {
                VRPMod.ValheimRoleplayLogger.LogError("error skills json");
            }
        }
        else
        {
            VRPMod.ValheimRoleplayLogger.LogError("error in skills request");
        }
    }

    public static IEnumerator WhitelistAuth(
        string steamid,
        string charName,
        int pid,
        int cid,
        DbWhitelist originalObj
    )
    {
        string json = SerializeObject(new DbWhitelistNew
        {
            steamid = steamid,
            charName = charName,
            cid = cid,
            pid = pid
        });

        using UnityWebRequest request = new("http://127.0.0.1:3333/whitelist/new", "POST");

        // Body, buffer and Content-Type are set by hand on a plain POST request, which sends the
        // JSON as UTF-8 bytes.
        byte[]? jsonToSend = Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(jsonToSend);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
            VRPMod.ValheimRoleplayLogger.LogError($"[WhitelistAuth Error]: {request.error} | HTTP {request.responseCode} | Response: {request.downloadHandler?.text}");
        else
            VRPMod.ValheimRoleplayLogger.LogInfo("api whitelist sent " + charName + " " + steamid);

        // Cleared once the request has finished, whatever its result, so a failed registration is
        // sent again on the character's next class request.
        originalObj.isAuthenticating = false;
    }

    public static IEnumerator WhitelistPermadeath(DbWhitelist deadplayer)
    {
        // Set on the passed object before serializing, so the posted JSON carries permadeath true;
        // the caller's object is set back if the post fails.
        deadplayer.permadeath = true;
        string json = SerializeObject(deadplayer);

        using UnityWebRequest request = new("http://127.0.0.1:3333/whitelist/dead", "POST");

        byte[]? jsonToSend = Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(jsonToSend);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            deadplayer.permadeath = false;
            VRPMod.ValheimRoleplayLogger.LogError($"[WhitelistPermadeath Error]: {request.error} | HTTP {request.responseCode} | Response: {request.downloadHandler?.text}");
        }
        else
            VRPMod.ValheimRoleplayLogger.LogInfo("api permadeath sent " + deadplayer.charactername + " " + deadplayer.steamid);
    }
}
