/*
 * Holds optional food overrides. AdjustFood writes only the fields that hold a value, so null
 * keeps the item's current stat.
 */
namespace VRPCore.Data
{
    /// <summary>
    /// Represents stat modifiers for food items, with nullable fields for optional overrides.
    /// </summary>
    public struct FoodStats
    {
        public float? Food;
        public float? Stamina;
        public float? Eitr;
        public float? BurnTime;
        public float? Regen;

        /// <summary>
        /// Every parameter defaults to null, so named arguments can set any subset.
        /// </summary>
        public FoodStats(float? food = null, float? stamina = null, float? eitr = null, float? burnTime = null, float? regen = null)
        {
            Food = food;
            Stamina = stamina;
            Eitr = eitr;
            BurnTime = burnTime;
            Regen = regen;
        }
    }
}
