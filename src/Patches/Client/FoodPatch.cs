/*
 * After Player.GetTotalFoodValue returns, recomputes its three out values from scratch, so the
 * original method's results are discarded. Health and stamina start from the player's base values
 * and eitr starts at zero; each eaten food then adds its full listed amounts.
 */
using HarmonyLib;

namespace VRPCore.Patches.Client
{
    class FoodPatch
    {
        [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
        static class foodburntime
        {
            static void Postfix(ref float hp, ref float stamina, ref float eitr, Player __instance)
            {
                hp = __instance.m_baseHP;
                stamina = __instance.m_baseStamina;
                eitr = 0;
                foreach (Player.Food food in __instance.m_foods)
                {
                    hp += food.m_item.m_shared.m_food;
                    stamina += food.m_item.m_shared.m_foodStamina;
                    eitr += food.m_item.m_shared.m_foodEitr;
                }
            }
        }


    }
}
