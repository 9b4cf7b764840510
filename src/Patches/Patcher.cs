using HarmonyLib;
using Jotunn.Managers;
using JetBrains.Annotations;
using Jotunn.Entities;
using UnityEngine;
using ValheimRoleplay.Patches;
using VRPCore.Data;
using VRPCore.Constants;
using VRPCore.Patches.Wards;
using VRPCore.Patches.Progression;
using Logger = UnityEngine.Logger;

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
