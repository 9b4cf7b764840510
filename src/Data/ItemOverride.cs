/*
 * An armour override for items whose name contains the key; null keeps the item's value.
 */
namespace VRPCore.Data
{
    public struct ItemOverride
    {
        public float? Armor;
        public int? MaxQuality;
        public bool RemoveSetBonus;
        public float? EitrRegenModifier;
        public float? MovementSpeed;
    }
}
