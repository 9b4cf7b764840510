/*
 * Holds one set of balance tables that BalanceData reads through ActiveBalance. Keys of the tables
 * that BalanceData applies are matched as substrings of item names.
 */
using System.Collections.Generic;

namespace VRPCore.Data
{
    /// <summary>
    /// Holds a set of balance overrides for item weights, food, weapons, projectiles, items and armor sets.
    /// </summary>
    public class BalanceConfig
    {
        public Dictionary<string, ItemWeight> ItemWeights { get; set; }

        public Dictionary<string, FoodStats> FoodValues { get; set; }

        public Dictionary<string, WeaponStats> WeaponValues { get; set; }

        public Dictionary<string, ProjectileStats> ProjectileValues { get; set; }

        public Dictionary<string, ItemOverride> ItemOverrides { get; set; }

        public Dictionary<string, WeaponOverride> WeaponOverrides { get; set; }

        /// <summary>
        /// Holds set-name fragments. RemoveSetBonuses checks each one against both the item name
        /// and the item's set name.
        /// </summary>
        public HashSet<string> ArmorSetsToRemove { get; set; }
    }
}
