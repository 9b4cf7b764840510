/*
 * Declares which saplings may be planted anywhere and which pickables can be grown from a planted
 * sapling, and registers both with the game through PlantableHelper. PlantConfig holds the
 * defaults that YAML replaces. PlantData reads the active config through properties, so
 * RegisterPlants uses whatever config was last assigned. Each entry is registered inside its own
 * try block, so one bad entry is logged and the rest still register. Registration ends by adding a
 * grass replant piece to the hoe's piece table.
 */
using System;
using System.Collections.Generic;
using VRPCore.Helpers;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;

namespace VRPCore.Data;

public class PlantConfig
{
    /// <summary>
    /// Maps a sapling prefab name to the display name passed as the second argument to
    /// AllowPlantEverywhere.
    /// </summary>
    public Dictionary<string, string> PlantAnywhere { get; set; } = new Dictionary<string, string>
    {
        { "Beech_Sapling", "Beech sapling" },
        { "Birch_Sapling", "Birch Sapling" },
        { "FirTree_Sapling", "Fir Sapling" },
        { "Oak_Sapling", "Oak Sapling" },
        { "PineTree_Sapling", "Pine Sapling" },
        { "sapling_barley", "Barley" },
        { "sapling_jotunpuffs", "Jotunpuffs" },
        { "sapling_magecap", "Magecap" },
    };

    /// <summary>
    /// Each entry names the source plant, the pickable it grows into, a new sapling prefab name,
    /// display text, the build cost and a yield. The yellow mushroom sets no Yield, so it keeps
    /// whatever default PlantablePickableConfig gives.
    /// </summary>
    public List<PlantableHelper.PlantablePickableConfig> PickablePlantConfigs { get; set; } = new List<PlantableHelper.PlantablePickableConfig>
    {
        new PlantableHelper.PlantablePickableConfig { PlantName = "Mushroom", PickableName = "Pickable_Mushroom", PrefabName="sapling_mushroom_r", DisplayName = "Mushroom", Description = "Grow mushrooms with this quick trick!", Yield = 6, Requirements = new RequirementConfig[] { new RequirementConfig { Item = "Mushroom", Amount = 2 }, new RequirementConfig { Item = "BoneFragments", Amount = 1 } } },
        new PlantableHelper.PlantablePickableConfig { PlantName = "MushroomYellow", PickableName = "Pickable_Mushroom_yellow", PrefabName="sapling_mushroom_y", DisplayName = "Yellow Mushroom", Description = "Grow yellow mushrooms", Requirements = new RequirementConfig[] { new RequirementConfig { Item = "Mushroom", Amount = 2 }, new RequirementConfig { Item = "BoneFragments", Amount = 1 } } },
        new PlantableHelper.PlantablePickableConfig { PlantName = "MushroomBlue", PickableName = "Pickable_Mushroom_blue", PrefabName="sapling_mushroom_blue", DisplayName = "Blue Mushroom", Description = "Grow blue mushrooms", Yield = 6, Requirements = new RequirementConfig[] { new RequirementConfig { Item = "MushroomBlue", Amount = 2 }, new RequirementConfig { Item = "BoneFragments", Amount = 1 } } },
        new PlantableHelper.PlantablePickableConfig { PlantName = "Thistle", PickableName = "Pickable_Thistle", PrefabName="sapling_thistle", DisplayName = "Thistle", Description = "Grow thistle with this quick trick!", Yield = 6, Requirements = new RequirementConfig[] { new RequirementConfig { Item = "Thistle", Amount = 2 }, new RequirementConfig { Item = "BoneFragments", Amount = 1 } } },
        new PlantableHelper.PlantablePickableConfig { PlantName = "StoneRock", PickableName = "Pickable_StoneRock", PrefabName="sapling_stonerock", DisplayName = "Rock", Description = "Everyone enjoys a happy rock garden!", Requirements = new RequirementConfig[] { new RequirementConfig { Item = "Stone", Amount = 20 } }, Yield = 1 },
        new PlantableHelper.PlantablePickableConfig { PlantName = "Dandelion", PickableName = "Pickable_Dandelion", PrefabName="sapling_dandelion", DisplayName = "Dandelion", Description = "Grow dandelion", Yield = 6, Requirements = new RequirementConfig[] { new RequirementConfig { Item = "Dandelion", Amount = 2 }, new RequirementConfig { Item = "BoneFragments", Amount = 1 } } },
        new PlantableHelper.PlantablePickableConfig { PlantName = "Fiddleheadfern", PickableName = "Pickable_Fiddlehead", PrefabName="sapling_fiddlehead", DisplayName = "Fiddlehead", Description = "Grow fiddlehead with this quick trick!", Yield = 6, Requirements = new RequirementConfig[] { new RequirementConfig { Item = "Fiddleheadfern", Amount = 2 }, new RequirementConfig { Item = "BoneFragments", Amount = 1 } } }
    };
}

public static class PlantData
{
    public static PlantConfig ActivePlants = new PlantConfig();

    public static Dictionary<string, string> PlantAnywhere => ActivePlants.PlantAnywhere;
    public static List<PlantableHelper.PlantablePickableConfig> PickablePlantConfigs => ActivePlants.PickablePlantConfigs;

    /// <summary>
    /// Reads PlantAnywhere and PickablePlantConfigs at call time, so ActivePlants must hold the
    /// wanted config before the call. OnPlantsReceived in YamlDataManager only swaps the config and
    /// does not call this method.
    /// </summary>
    public static void RegisterPlants()
    {
        foreach (var kvp in PlantAnywhere)
        {
            try
            {
                PlantableHelper.AllowPlantEverywhere(kvp.Key, kvp.Value);
            }
            catch (Exception ex)
            {
                // Logged per entry, so one sapling that fails does not stop the rest of the loop.
                ZLog.LogError($"[VRP] Error allowing plant '{kvp.Key}' everywhere: {ex}");
            }
        }

        foreach (var config in PickablePlantConfigs)
        {
            try
            {
                PlantableHelper.MakePlantablePickable(config);
            }
            catch (Exception ex)
            {
                // The null-conditional keeps the log line itself from throwing when the YAML list
                // holds a null entry.
                ZLog.LogError($"[VRP] Error registering plantable '{config?.PlantName}': {ex}");
            }
        }

        // Jotunn clones the replant_v2 prefab as replant_vrp and places it on the hoe's piece
        // table, shown as Grass.
        CustomPiece replantPiece = new CustomPiece("replant_vrp", "replant_v2", new PieceConfig
        {
            PieceTable = "_HoePieceTable",
            Name = "Grass",
            Description = "grass come back!"
        });
        // This runs after both loops and outside any try block, so a failure here propagates to
        // the caller.
        PieceManager.Instance.AddPiece(replantPiece);
    }
}
