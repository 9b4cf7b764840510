/*
 * Adds a coin requirement to recipes for weapons, armour, bows and shields, and prices it by
 * upgrade quality. Each time the player's available recipes are gathered, matching recipes get one
 * Coins requirement with zero amounts. The GetAmount postfix then replaces the amount of any coin
 * requirement at quality 2 and above with configured values.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VRPCore.Patches.Crafting
{
    internal class CraftingWithCoins
    {
        /// <summary>
        /// Changes each Recipe object in place, so the added requirement stays on the recipe after
        /// this call returns.
        /// </summary>
        static void AddCoinCost(ref List<Recipe> recipes)
        {
            GameObject coinsObj = ObjectDB.instance.GetItemPrefab("Coins");
            // Without a Coins prefab in ObjectDB, no recipe is changed.
            if (coinsObj == null) return;
            ItemDrop coins = coinsObj.GetComponent<ItemDrop>();

            foreach (var recipe in recipes)
            {
                if (recipe.m_item == null) continue;

                var itemType = recipe.m_item.m_itemData.m_shared.m_itemType;
                if (itemType == ItemDrop.ItemData.ItemType.Bow ||
                    itemType == ItemDrop.ItemData.ItemType.Chest ||
                    itemType == ItemDrop.ItemData.ItemType.Legs ||
                    itemType == ItemDrop.ItemData.ItemType.Shoulder ||
                    itemType == ItemDrop.ItemData.ItemType.Helmet ||
                    itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon ||
                    itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon ||
                    itemType == ItemDrop.ItemData.ItemType.Shield
                    )
                {
                    // Checking for an existing coin entry stops repeated calls from stacking
                    // duplicates.
                    if (!recipe.m_resources.Any(r => r.m_resItem == coins))
                    {
                        // Nothing here sets a nonzero coin amount, so quality 1 crafting has no
                        // coin cost; only the GetAmount postfix prices upgrades.
                        var coinReq = new Piece.Requirement
                        {
                            m_resItem = coins,
                            m_amount = 0,              // optional: base amount
                            m_amountPerLevel = 0,      // optional: per upgrade level
                            m_recover = true           // defines whether this is returned when lost
                        };

                        // The array is copied to a list and back because arrays can't grow.
                        var list = recipe.m_resources.ToList();
                        list.Add(coinReq);
                        recipe.m_resources = list.ToArray();
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Player), nameof(Player.GetAvailableRecipes))]
        static class Player_GetAvailableRecipes_Patch
        {
            static void Postfix(ref List<Recipe> available)
            {
                AddCoinCost(ref available);
            }
        }
        [HarmonyPatch(typeof(Piece.Requirement), nameof(Piece.Requirement.GetAmount))]
        class Requirement_GetAmount_Patch
        {
            static void Postfix(Piece.Requirement __instance, int qualityLevel, ref int __result)
            {
                if (qualityLevel <= 1)
                {
                    return; // base amount already fine
                }

                // Matches any requirement whose item name is $item_coins, including coin costs
                // that a recipe already had.
                if (__instance.m_resItem != null && __instance.m_resItem.m_itemData.m_shared.m_name == "$item_coins")
                {
                    // Quality 2 uses _coinCostLevel2, 3 uses _coinCostLevel3, and 4, 5 or any
                    // higher level uses _coinCostLevel4.
                    switch (qualityLevel)
                    {
                        case 2:
                            __result = VRPMod._coinCostLevel2.Value;
                            break;
                        case 3:
                            __result = VRPMod._coinCostLevel3.Value;
                            break;
                        default:
                            if (qualityLevel >= 4)
                                __result = VRPMod._coinCostLevel4.Value;
                            break;
                    }
                }
            }
        }
    }
}
