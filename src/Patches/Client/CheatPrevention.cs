/*
 * Replaces the game's console-command validity check. A command is valid only when a network
 * instance and a local player exist, and it is either not a cheat or the client is an admin.
 */
using HarmonyLib;
using VRPCore.Constants;

namespace VRPCore.Patches.Client
{
    internal class CheatPrevention
    {
        [HarmonyPatch(typeof(Terminal.ConsoleCommand), nameof(Terminal.ConsoleCommand.IsValid))]
        private static class cheatfix
        {
            private static bool Prefix(ref bool __result, ref Terminal context, ref Terminal.ConsoleCommand __instance)
            {
                __result = ZNet.instance && Player.m_localPlayer && (!__instance.IsCheat || ClientState.isAdmin());
                return false;
            }
        }
    }
}
