/*
 * Turns the class data a client receives into client-side state: group names, recipe and piece
 * rules, and skill levels. RPC_SetClass fills those ClientState collections and then calls
 * RebuildDisabledCache. That method derives from them the piece and recipe names this player may
 * not use, and must run again after any change to groups, pieces or recipes.
 */
using System.Linq;
using System.Collections.Generic;
using VRPCore.Constants;

namespace VRPCore.Patches.RPC;

public abstract class ProfessionsRPC
{
    public static void RPC_SetClass(long sender, string groups, string recipesraw, string piecesraw,
        string skillsraw)
    {
        // Runs only on a client; on the server, or when ZNet.instance is null, the call does
        // nothing.
        if (ZNet.instance != null && !ZNet.instance.IsServer())
        {
            ZLog.LogWarning("got groups from server " + groups);
            ClientState.groups = groups.Split(',').ToList();
            // groupSet is the lookup RebuildDisabledCache uses. Entries are trimmed, empty ones
            // are dropped and matching ignores case, so " Smith" matches a rule of "SMITH".
            ClientState.groupSet = new HashSet<string>(
                groups.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                      .Select(g => g.Trim()),
                System.StringComparer.OrdinalIgnoreCase
            );
            
            // If the JSON does not deserialize, the previous recipe list and its loaded flag are
            // left as they were. Deleted recipes are dropped while loading.
            DbRecipe[] recipesData = SimpleJson.SimpleJson.DeserializeObject<DbRecipe[]>(recipesraw);
            if (recipesData != null)
            {
                ClientState.recipes.Clear();
                foreach (var recipe in recipesData)
                {
                    if (!recipe.deleted)
                    {
                        ClientState.recipes.Add(recipe);
                    }
                }
                ClientState.IsRecipeDataLoaded = true;
            }
            else ZLog.LogError("error recipes json");
            
            DbPieces[] piecesData = SimpleJson.SimpleJson.DeserializeObject<DbPieces[]>(piecesraw);
            if (piecesData != null)
            {
                ClientState.pieces.Clear();
                foreach (var piece in piecesData)
                {
                    ClientState.pieces.Add(piece);
                }
                ClientState.IsPieceDataLoaded = true;
            }
            else ZLog.LogError("error pieces json");
            
            // Skills are cleared on every call, but the loaded flag is set only for a non-empty
            // string. Each "name:value" pair is stored under its trimmed lower-case name, so
            // "Mining:3,Bad,Smith:x" stores only mining=3.
            ClientState.playerskills.Clear();
            if (!string.IsNullOrEmpty(skillsraw))
            {
                var skillPairs = skillsraw.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                
                string debugSkills = "";
        
                foreach (var pair in skillPairs)
                {
                    var parts = pair.Split(':');
                    if (parts.Length != 2) continue;

                    string skillName = parts[0].Trim().ToLower();
                    if (int.TryParse(parts[1].Trim(), out int value))
                    {
                        ClientState.playerskills[skillName] = value;
                        debugSkills += $"{skillName}:{value};";
                    }
                }
                ZLog.LogWarning($"got skills from server {debugSkills}");
            
                ClientState.IsSkillDataLoaded = true;
            }
            RebuildDisabledCache();
        }
    }
    
    public static void RebuildDisabledCache()
    {
        ClientState.disabledPiecesCache.Clear();
        ClientState.disabledRecipesCache.Clear();

        // Admins get empty caches, so nothing is disabled for them.
        if (ClientState.isAdmin()) return;
        
        // A piece is disabled when is_enabled is 0, or when it lists groups and the player belongs
        // to none of them. A piece with no groups stays enabled.
        foreach (var piece in ClientState.pieces)
        {
            if (piece.is_enabled == 0)
            {
                ClientState.disabledPiecesCache.Add(piece.itemName);
                if(VRPMod.DebugMode() ) ZLog.Log("Piece disabled globally: " + piece.itemName);
                continue;
            }
            
            if (!string.IsNullOrWhiteSpace(piece.groups))
            {
                var requiredGroups = piece.groups
                    .Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                    .Select(g => g.Trim());

                bool anyMatch = requiredGroups.Any(req => ClientState.groupSet.Contains(req));

                if (!anyMatch)
                {
                    ClientState.disabledPiecesCache.Add(piece.itemName);
                    if(VRPMod.DebugMode() ) ZLog.Log("Piece disabled for player: " + piece.itemName);
                }
            }
        }

        // Recipes follow the same rule but add both recipeName and itemName, so a lookup by either
        // one blocks the recipe. Example: a recipe that is enabled with groups "smith,cook" is
        // allowed for a player in "cook", but one with is_enabled 0 is disabled whatever its
        // groups.
        foreach (var recipe in ClientState.recipes)
        {
            if (recipe.is_enabled != 0)
            {
                if (string.IsNullOrWhiteSpace(recipe.groups))
                {
                    continue;
                }

                var requiredGroups = recipe.groups
                    .Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                    .Select(g => g.Trim());

                bool anyMatch = requiredGroups.Any(g => (ClientState.groupSet.Contains(g)));

                if (anyMatch)
                {
                    continue;
                }
            }

            if (!string.IsNullOrEmpty(recipe.recipeName))
            {
                ClientState.disabledRecipesCache.Add(recipe.recipeName);
            }

            if (!string.IsNullOrEmpty(recipe.itemName))
            {
                ClientState.disabledRecipesCache.Add(recipe.itemName);
            }
        }
    }
}
