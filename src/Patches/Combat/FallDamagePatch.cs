/*
 * Rewrites Character.UpdateGroundContact at the IL level so that every call it makes to
 * Mathf.Clamp01 goes to CalculateFallDamage instead, turning that clamped value into a curved one
 * that can reach 5. The transpiler runs once, when Harmony patches the method; CalculateFallDamage
 * then runs each time the patched code reaches that call.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace VRPCore.Patches.Combat
{
    /// <summary>
    /// This mod changes the fall damage behaviour.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.UpdateGroundContact))]
    public class FallDamagePatch
    {
        /// <summary>
        /// Both signatures take one float and return one float, so swapping the call target leaves
        /// the evaluation stack as the original code expects.
        /// </summary>
        private static readonly MethodInfo ClampMethod = AccessTools.Method(typeof(Mathf), nameof(Mathf.Clamp01));
        private static readonly MethodInfo NewDamageMethod = AccessTools
            .Method(typeof(FallDamagePatch), nameof(CalculateFallDamage));

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // Iterate over each IL-code instruction
            foreach (var code in instructions)
            {
                // If the given method is called ...
                if (code.Calls(ClampMethod))
                {
                    // ... Replace it with own method
                    yield return new CodeInstruction(OpCodes.Call, NewDamageMethod);
                }
                else
                {
                    // Return non-replaced instructions as they are
                    yield return code;
                }
            }
        }

        public static float CalculateFallDamage(float t)
        {
            // Example: t = 1 gives 20, so (20 − 4) / 52 ≈ 0.308, raised to 1.5 ≈ 0.171, times 5 ≈
            // 0.85. Any t of 0 or less returns 0, and t of 3.25 or more hits the cap of 5.
            float timeInSeconds = t * 16f + 4f;

            if (timeInSeconds <= 4f) return 0f;
            else
            {
                float damagePercent = Mathf.Clamp01((timeInSeconds - 4f) / (56f - 4f));

                damagePercent = Mathf.Pow(damagePercent, 1.5f);

                return damagePercent * 5f;
            }

        }
    }
}
