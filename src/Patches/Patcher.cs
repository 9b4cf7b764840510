/*
 * Hooks the mod's data setup into Jotunn's registration events. Death statuses, plants, magic
 * recipes and the biome-gate effect are added once prefabs are registered, and ordinary recipes
 * once items are registered. Ward state is then initialised.
 */
using Jotunn.Managers;
using ValheimRoleplay.Patches;
using VRPCore.Data;
using VRPCore.Patches.Wards;
using VRPCore.Patches.Progression;

namespace VRPCore.Patches;

class Patcher
{

    public static void Loader()
    {
        PrefabManager.OnPrefabsRegistered += DeathPatch.AddDeathStatuses;
        PrefabManager.OnPrefabsRegistered += PlantData.RegisterPlants;
        PrefabManager.OnPrefabsRegistered += RecipeData.RegisterMagicRecipes;
        PrefabManager.OnPrefabsRegistered += SE_BiomeGate.AddBiomeGateSE;
        ItemManager.OnItemsRegistered += RecipeData.RegisterRecipes;
        WardHarmony.Init();
    }
}
