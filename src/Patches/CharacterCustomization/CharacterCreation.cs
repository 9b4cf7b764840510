/*
 * Replaces the beard left and right buttons on the character customization screen. Each prefix
 * moves the beard index by one through SetBeard and returns false, so the game's own handler never
 * runs. Any limit on the index is left to SetBeard.
 */
using HarmonyLib;


namespace VRPCore.Patches.CharacterCustomization
{
    internal class CharacterCreation
    {
        [HarmonyPatch(typeof(PlayerCustomizaton), nameof(PlayerCustomizaton.OnBeardLeft))]
        static class beardpatchleft
        {
            static bool Prefix(ref PlayerCustomizaton __instance)
            {
                __instance.SetBeard(__instance.GetBeardIndex() - 1);
                return false;
            }
        }

        [HarmonyPatch(typeof(PlayerCustomizaton), nameof(PlayerCustomizaton.OnBeardRight))]
        static class beardpatchright
        {
            static bool Prefix(ref PlayerCustomizaton __instance)
            {
                __instance.SetBeard(__instance.GetBeardIndex() + 1);
                return false;
            }
        }

    }//
}//
