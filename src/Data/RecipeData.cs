/*
 * Builds game recipes from the active recipe config and registers them with Jotunn's ItemManager.
 * Trophy conversions, merchant recipes and make-it-craftable recipes register together once. Magic
 * recipes register separately, and only for targets already in the prefab cache. Every recipe that
 * ItemManager accepts has its name recorded, so RefreshRecipes can remove them all, clear the
 * once-only flags and register again from a newly assigned ActiveRecipes.
 */
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;

namespace VRPCore.Data;

public class RecipeDataConfig
{
    /// <summary>
    /// The key is the number of coins the recipe yields, and the value is a comma-separated list of
    /// items that each cost 1; for example 50: "A, B" becomes recipe vrp_merchant_50, which gives
    /// 50 Coins for one A and one B.
    /// </summary>
    public Dictionary<int, string> TrophyConversion { get; set; } = new Dictionary<int, string>();
    public Dictionary<string, RecipeData.SimpleRecipe> MerchantRecipes { get; set; } = new Dictionary<string, RecipeData.SimpleRecipe>();
    public Dictionary<string, RecipeData.SimpleRecipe> MagicItems { get; set; } = new Dictionary<string, RecipeData.SimpleRecipe>();
    public Dictionary<string, RecipeData.SimpleRecipe> MakeItCraftableRecipes { get; set; } = new Dictionary<string, RecipeData.SimpleRecipe>();
}

public static class RecipeData
{
    /// <summary>
    /// Holds one recipe's output item and amount, an optional station and a map from ingredient to
    /// amount; the dictionary key that holds it becomes the recipe name.
    /// </summary>
    public class SimpleRecipe
    {
        public string Item { get; set; } = "";
        public int Amount { get; set; } = 1;
        /// <summary>
        /// An empty or whitespace value means CreateRecipeConfig leaves the station unset.
        /// </summary>
        public string CraftingStation { get; set; } = string.Empty;
        public Dictionary<string, int> Requirements { get; set; } = new Dictionary<string, int>();
    }

    public static RecipeDataConfig ActiveRecipes = new RecipeDataConfig();

    public static Dictionary<int, string> TrophyConversion => ActiveRecipes.TrophyConversion;
    public static Dictionary<string, SimpleRecipe> MerchantRecipes => ActiveRecipes.MerchantRecipes;
    public static Dictionary<string, SimpleRecipe> MagicItems => ActiveRecipes.MagicItems;
    public static Dictionary<string, SimpleRecipe> MakeItCraftableRecipes => ActiveRecipes.MakeItCraftableRecipes;

    /// <summary>
    /// Once-only flags; RefreshRecipes clears both of them.
    /// </summary>
    private static bool _standardRecipesRegistered;
    private static bool _magicRecipesRegistered;
    /// <summary>
    /// Names of the recipes ItemManager accepted, so RefreshRecipes removes exactly these.
    /// </summary>
    private static readonly HashSet<string> RegisteredRecipeNames = new HashSet<string>();

    /// <summary>
    /// Returns at once after one full pass. Each registrar below catches errors per recipe, so the
    /// flag is set even when some recipes failed, and those recipes are not retried until
    /// RefreshRecipes runs.
    /// </summary>
    public static void RegisterRecipes()
    {
        if (_standardRecipesRegistered) return;

        if (VRPMod.DebugMode())
            ZLog.Log($"[VRP] Registering recipes: {TrophyConversion.Count} trophy conversions, {MerchantRecipes.Count} merchant recipes, {MakeItCraftableRecipes.Count} craftable recipes.");

        RegisterTrophyConversionRecipes();
        RegisterMerchantRecipes();
        RegisterMakeItCraftableRecipes();

        _standardRecipesRegistered = true;
        if (VRPMod.DebugMode()) ZLog.Log("[VRP] Finished registering standard recipes.");
    }

    private static void RegisterTrophyConversionRecipes()
    {
        foreach (KeyValuePair<int, string> kvp in TrophyConversion)
        {
            try
            {
                RecipeConfig recipe = new RecipeConfig
                {
                    Name = $"vrp_merchant_{kvp.Key}",
                    Item = "Coins",
                    Amount = kvp.Key
                };

                // Empty pieces left by stray commas are dropped and the rest are trimmed, so "A,,B
                // " yields requirements A and B at 1 each. A null value throws, and only this
                // entry is skipped through the catch below.
                string[] items = kvp.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string itemName in items)
                {
                    recipe.AddRequirement(itemName.Trim(), 1);
                }

                AddRecipe(recipe);
                if (VRPMod.DebugMode()) ZLog.Log($"[VRP] Registered trophy conversion recipe '{recipe.Name}' for {kvp.Key} Coins.");
            }
            catch (Exception ex)
            {
                ZLog.LogError($"[VRP] Error registering trophy conversion recipe for {kvp.Key} Coins: {ex}");
            }
        }
    }

    private static void RegisterMerchantRecipes()
    {
        foreach (var recipePair in MerchantRecipes)
        {
            try
            {
                AddRecipe(CreateRecipeConfig(recipePair.Key, recipePair.Value));
                if (VRPMod.DebugMode()) ZLog.Log($"[VRP] Registered merchant recipe '{recipePair.Key}' for '{recipePair.Value.Item}'.");
            }
            catch (Exception ex)
            {
                ZLog.LogError($"[VRP] Error registering merchant recipe '{recipePair.Key}' for '{recipePair.Value.Item}': {ex}");
            }
        }
    }

    private static void RegisterMakeItCraftableRecipes()
    {
        foreach (var recipePair in MakeItCraftableRecipes)
        {
            try
            {
                AddRecipe(CreateRecipeConfig(recipePair.Key, recipePair.Value));
                if (VRPMod.DebugMode()) ZLog.Log($"[VRP] Registered craftable recipe '{recipePair.Key}' for '{recipePair.Value.Item}'.");
            }
            catch (Exception ex)
            {
                ZLog.LogError($"[VRP] Error registering craftable recipe '{recipePair.Key}' for '{recipePair.Value.Item}': {ex}");
            }
        }
    }

    /// <summary>
    /// Entries whose target ItemDrop is not yet in PrefabManager's cache are skipped with a
    /// warning. The flag then stays false, so a later call walks the whole list again.
    /// </summary>
    public static void RegisterMagicRecipes()
    {
        if (_magicRecipesRegistered) return;

        bool allTargetsPresent = true;

        try
        {
            if (VRPMod.DebugMode()) ZLog.Log($"[VRP] Registering {MagicItems.Count} magic item recipes.");
            foreach (var recipePair in MagicItems)
            {
                if (PrefabManager.Cache.GetPrefab<ItemDrop>(recipePair.Value.Item) == null)
                {
                    allTargetsPresent = false;
                    ZLog.LogWarning($"[VRP] Skipping magic recipe '{recipePair.Key}' because target item '{recipePair.Value.Item}' was not found.");
                    continue;
                }

                AddRecipe(CreateRecipeConfig(recipePair.Key, recipePair.Value));
                if (VRPMod.DebugMode()) ZLog.Log($"[VRP] Registered magic recipe '{recipePair.Key}' for '{recipePair.Value.Item}'.");
            }

            // The flag is set only when every target was found; an exception skips this line and
            // leaves the flag false.
            _magicRecipesRegistered = allTargetsPresent;
        }
        catch (Exception ex)
        {
            ZLog.LogError($"[VRP] Error registering magic item recipes: {ex}");
        }
        finally
        {
            if (VRPMod.DebugMode()) ZLog.Log("[VRP] Finished registering magic item recipes.");
        }
    }

    /// <summary>
    /// The order matters. Recorded recipes are removed and the flags cleared before registering,
    /// because otherwise the once-only checks would return early and the old recipes would stay
    /// alongside the new ones.
    /// </summary>
    public static void RefreshRecipes()
    {
        foreach (string name in RegisteredRecipeNames)
        {
            ItemManager.Instance.RemoveRecipe(name);
        }

        RegisteredRecipeNames.Clear();
        _standardRecipesRegistered = false;
        _magicRecipesRegistered = false;

        RegisterRecipes();
        RegisterMagicRecipes();
    }

    /// <summary>
    /// Copies the name, item and amount, sets the station only when one is given, and adds each
    /// requirement with its amount; for example, Requirements {Wood: 10} adds one requirement of 10
    /// Wood.
    /// </summary>
    private static RecipeConfig CreateRecipeConfig(string name, SimpleRecipe recipe)
    {
        RecipeConfig config = new RecipeConfig
        {
            Name = name,
            Item = recipe.Item,
            Amount = recipe.Amount
        };

        if (!string.IsNullOrWhiteSpace(recipe.CraftingStation))
            config.CraftingStation = recipe.CraftingStation;

        foreach (var req in recipe.Requirements)
        {
            config.AddRequirement(req.Key, req.Value);
        }

        return config;
    }

    private static void AddRecipe(RecipeConfig recipeConfig)
    {
        // The two Fix flags make Jotunn replace the recipe's name-based item and station
        // references with the game's prefabs at runtime. The name is recorded only when
        // ItemManager accepts the recipe.
        if (ItemManager.Instance.AddRecipe(new CustomRecipe(recipeConfig) { FixReference = true, FixRequirementReferences = true }))
        {
            RegisteredRecipeNames.Add(recipeConfig.Name);
        }
    }
}
