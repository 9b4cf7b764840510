using HarmonyLib;
using Jotunn.Managers;
using JetBrains.Annotations;
using Jotunn.Entities;
using UnityEngine;
using ValheimRoleplay.Patches;
using VRPCore.Data;
using VRPCore.Constants;
using VRPCore.Patches.Wards;
using Logger = UnityEngine.Logger;

namespace VRPCore.Patches;

class Patcher
{

    public static void Loader()
    {
        PrefabManager.OnPrefabsRegistered += DeathPatch.AddDeathStatuses;
        PrefabManager.OnPrefabsRegistered += PlantData.RegisterPlants;
        PrefabManager.OnPrefabsRegistered += RecipeData.RegisterMagicRecipes;
        ItemManager.OnItemsRegistered += RecipeData.RegisterRecipes;
        WardsPatch.Init();
    }
}
