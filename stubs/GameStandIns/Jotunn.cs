// Stand-in for the Jotunn modding library (Jotunn.Managers, Jotunn.Entities, Jotunn.Configs): only the
// members the mod calls. Managers keep the prefabs, items, recipes, pieces and status effects they are given
// and hand them to the game stand-in's ObjectDB; the host raises OnPrefabsRegistered / OnItemsRegistered.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item;
        public int Amount = 1;
        public int AmountPerLevel;
        public bool Recover = true;

        public Piece.Requirement GetRequirement() => new Piece.Requirement
        {
            m_resItem = PrefabManager.Cache.GetPrefab<ItemDrop>(Item), m_amount = Amount, m_amountPerLevel = AmountPerLevel, m_recover = Recover
        };
    }

    public class RecipeConfig
    {
        public string Name;
        public string Item;
        public int Amount = 1;
        public string CraftingStation;
        public int MinStationLevel = 1;
        public RequirementConfig[] Requirements = Array.Empty<RequirementConfig>();

        public void AddRequirement(string item, int amount) =>
            Requirements = Requirements.Append(new RequirementConfig { Item = item, Amount = amount }).ToArray();

        /// <summary>
        /// References are resolved at once through PrefabManager.Cache, so an item or station that
        /// is not yet registered leaves a null field. Jotunn instead puts in placeholder references
        /// and swaps in the real prefabs later.
        /// </summary>
        public Recipe GetRecipe() => new Recipe
        {
            name = Name ?? "Recipe_" + Item,
            m_item = PrefabManager.Cache.GetPrefab<ItemDrop>(Item),
            m_amount = Amount,
            m_minStationLevel = MinStationLevel,
            m_craftingStation = PrefabManager.Cache.GetPrefab<CraftingStation>(CraftingStation),
            m_resources = Requirements.Select(r => r.GetRequirement()).ToArray()
        };
    }

    public class ItemConfig
    {
        public string Name;
        public string Description;
        public string CraftingStation;
        public int MinStationLevel = 1;
        public RequirementConfig[] Requirements = Array.Empty<RequirementConfig>();
    }

    public class PieceConfig
    {
        public string Name;
        public string Description;
        public string PieceTable;
        public Sprite Icon;
        public RequirementConfig[] Requirements = Array.Empty<RequirementConfig>();
    }
}

namespace Jotunn.Entities
{
    public class CustomStatusEffect
    {
        public StatusEffect StatusEffect { get; }
        public bool FixReference { get; set; }
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) { StatusEffect = statusEffect; FixReference = fixReference; }
    }

    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig Config { get; }

        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefabName);
            ItemDrop = ItemPrefab?.GetComponent<ItemDrop>();
            // Only the config's name and description reach the clone. Its crafting station and
            // requirements are stored but make no recipe here, while Jotunn builds the item's
            // recipe from them.
            Config = itemConfig;
            if (ItemDrop != null)
            {
                if (itemConfig.Name != null) ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
                if (itemConfig.Description != null) ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description;
            }
        }
    }

    public class CustomRecipe
    {
        public RecipeConfig Config { get; }
        public bool FixReference { get; set; }
        public bool FixRequirementReferences { get; set; }
        /// <summary>
        /// Both flags are only stored and change nothing here. In Jotunn they mark the recipe's
        /// references for replacement with real prefabs.
        /// </summary>
        public CustomRecipe(RecipeConfig config) { Config = config; }
    }

    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public PieceConfig Config { get; }

        public CustomPiece(string name, string baseName, PieceConfig pieceConfig)
        {
            PiecePrefab = PrefabManager.Instance.CreateClonedPrefab(name, baseName);
            Piece = PiecePrefab?.GetComponent<Piece>();
            Config = pieceConfig;
            if (Piece != null)
            {
                if (pieceConfig.Name != null) Piece.m_name = pieceConfig.Name;
                if (pieceConfig.Description != null) Piece.m_description = pieceConfig.Description;
            }
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnPrefabsRegistered;
        internal readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        public static void RaisePrefabsRegistered() => OnPrefabsRegistered?.Invoke();

        public GameObject GetPrefab(string name)
        {
            if (name == null) return null;
            if (Prefabs.TryGetValue(name, out var go)) return go;
            return ObjectDB.instance?.GetItemPrefab(name) ?? ZNetScene.instance?.GetPrefab(name);
        }

        public void AddPrefab(GameObject prefab)
        {
            Prefabs[prefab.name] = prefab;
            ZNetScene.instance?.m_prefabs.Add(prefab);
        }

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            var source = GetPrefab(baseName);
            if (source == null) return null;
            var clone = UnityEngine.Object.Instantiate(source);
            clone.name = name;
            return clone;
        }

        public static class Cache
        {
            public static T GetPrefab<T>(string name) where T : class
            {
                var go = Instance.GetPrefab(name);
                if (go == null) return null;
                return typeof(T) == typeof(GameObject) ? go as T : go.GetComponent<T>();
            }
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        public static event Action OnItemsRegistered;
        public readonly List<CustomItem> Items = new List<CustomItem>();
        public readonly List<CustomRecipe> Recipes = new List<CustomRecipe>();
        public readonly List<CustomStatusEffect> StatusEffects = new List<CustomStatusEffect>();

        public static void RaiseItemsRegistered() => OnItemsRegistered?.Invoke();

        public bool AddStatusEffect(CustomStatusEffect statusEffect)
        {
            if (statusEffect?.StatusEffect == null || StatusEffects.Any(s => s.StatusEffect.name == statusEffect.StatusEffect.name)) return false;
            StatusEffects.Add(statusEffect);
            ObjectDB.instance?.m_StatusEffects.Add(statusEffect.StatusEffect);
            return true;
        }

        public bool AddItem(CustomItem item)
        {
            if (item?.ItemPrefab == null || Items.Any(i => i.ItemPrefab.name == item.ItemPrefab.name)) return false;
            Items.Add(item);
            // The item joins ObjectDB only if one exists at this moment. Jotunn registers its
            // items whenever ObjectDB is set up.
            ObjectDB.instance?.m_items.Add(item.ItemPrefab);
            return true;
        }

        public CustomItem GetItem(string itemName) => Items.FirstOrDefault(i => i.ItemPrefab.name == itemName);

        public bool AddRecipe(CustomRecipe recipe)
        {
            if (recipe?.Config?.Name == null || Recipes.Any(r => r.Config.Name == recipe.Config.Name)) return false;
            Recipes.Add(recipe);
            ObjectDB.instance?.m_recipes.Add(recipe.Config.GetRecipe());
            return true;
        }

        public void RemoveRecipe(string recipeName)
        {
            Recipes.RemoveAll(r => r.Config.Name == recipeName);
            ObjectDB.instance?.m_recipes.RemoveAll(r => r.name == recipeName);
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();
        public readonly List<CustomPiece> Pieces = new List<CustomPiece>();

        public bool AddPiece(CustomPiece customPiece)
        {
            if (customPiece?.PiecePrefab == null || Pieces.Any(p => p.PiecePrefab.name == customPiece.PiecePrefab.name)) return false;
            Pieces.Add(customPiece);
            // The config's piece table, icon and requirements are ignored, so the piece is known
            // only as a prefab. Jotunn also sets its resources and adds it to the named piece
            // table.
            PrefabManager.Instance.AddPrefab(customPiece.PiecePrefab);
            return true;
        }
    }
}

namespace Jotunn
{
    /// <summary>Jotunn's plugin object, which the host loads before the mod as BepInEx would.</summary>
    [BepInEx.BepInPlugin("com.jotunn.jotunn", "Jotunn", "2.20.0")]
    public class Main : BepInEx.BaseUnityPlugin
    {
    }
}

// Namespaces the mod imports but takes no member from.
namespace Jotunn.Utils { internal static class NamespaceAnchor { } }
namespace Jotunn.Extensions { internal static class NamespaceAnchor { } }
