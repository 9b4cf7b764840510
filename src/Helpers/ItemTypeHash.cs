/*
 * Holds three sets of item types for fast membership tests. The durability set covers four armour
 * slots, shields, tools, one-handed, two-handed, left-hand two-handed and bow. The weapon set
 * holds only one-handed, two-handed and bow. The armour set is the same four slots plus Utility.
 */
using System.Collections.Generic;

namespace VRPCore.Helpers
{
    public static class ItemTypeHash
    {
        public static readonly HashSet<ItemDrop.ItemData.ItemType> DurabilityPatchTypes = new HashSet<ItemDrop.ItemData.ItemType>
        {
            ItemDrop.ItemData.ItemType.Chest,
            ItemDrop.ItemData.ItemType.Legs,
            ItemDrop.ItemData.ItemType.Helmet,
            ItemDrop.ItemData.ItemType.Shoulder,
            ItemDrop.ItemData.ItemType.Shield,
            ItemDrop.ItemData.ItemType.OneHandedWeapon,
            ItemDrop.ItemData.ItemType.TwoHandedWeapon,
            ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft,
            ItemDrop.ItemData.ItemType.Tool,
            ItemDrop.ItemData.ItemType.Bow
        };

        /// <summary>
        /// A type can belong to more than one set. For example, Bow is in both DurabilityPatchTypes
        /// and WeaponTypes, and Chest is in both DurabilityPatchTypes and ArmorTypes.
        /// </summary>
        public static readonly HashSet<ItemDrop.ItemData.ItemType> WeaponTypes = new HashSet<ItemDrop.ItemData.ItemType>
        {
            ItemDrop.ItemData.ItemType.OneHandedWeapon,
            ItemDrop.ItemData.ItemType.TwoHandedWeapon,
            ItemDrop.ItemData.ItemType.Bow
        };

        public static readonly HashSet<ItemDrop.ItemData.ItemType> ArmorTypes = new HashSet<ItemDrop.ItemData.ItemType>
        {
            ItemDrop.ItemData.ItemType.Chest,
            ItemDrop.ItemData.ItemType.Legs,
            ItemDrop.ItemData.ItemType.Helmet,
            ItemDrop.ItemData.ItemType.Shoulder,
            ItemDrop.ItemData.ItemType.Utility
        };
    }
}
