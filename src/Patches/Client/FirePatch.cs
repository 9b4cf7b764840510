/*
 * Makes fireplaces burn longer and removes spent campfires. On Awake every fireplace gets three
 * times the seconds per fuel unit and twice the fuel capacity. On each fireplace update, the owner
 * of the network object destroys a fire_pit or rk_campfire once its stored fuel is zero or less
 * and it is not burning.
 */
using HarmonyLib;


namespace VRPCore.Patches.Client
{
    internal class FirePatch
    {
        [HarmonyPatch(typeof(Fireplace), nameof(Fireplace.Awake))]
        class fixfireplace
        {
            public static void Postfix(ref Fireplace __instance)
            {
                __instance.m_secPerFuel *= 3;
                __instance.m_maxFuel *= 2;
            }
        }

        [HarmonyPatch(typeof(Fireplace), nameof(Fireplace.UpdateFireplace))]
        class updatefireplace
        {
            private static readonly int s_fuelHash = "fuel".GetStableHashCode();
            public static void Postfix(ref Fireplace __instance)
            {
                // Only the owning instance goes on, so clients that don't own the network object
                // never issue the destroy.
                if (!__instance.m_nview || !__instance.m_nview.IsValid() || !__instance.m_nview.IsOwner())
                    return;  // cheap early-out

                string name = Utils.GetPrefabName(__instance.gameObject);
                if (name != "fire_pit" && name != "rk_campfire")
                    return;

                if (__instance.m_nview.GetZDO().GetFloat(s_fuelHash, 0f)
                    <= 0f &&
                    !__instance.IsBurning()
                    &&
                    __instance.TryGetComponent<WearNTear>(out var wnt))
                {
                    wnt.Destroy(null);
                }
            }
        }//class
    }
}
