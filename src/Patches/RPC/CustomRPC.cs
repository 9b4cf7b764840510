/*
 * Registers the mod's routed RPC handlers each time a ZDOMan is built with an int argument,
 * linking each RPC name to a handler in another class. On a server it then refreshes server state.
 */
using System;
using HarmonyLib;
using VRPCore.Patches.Server;
using VRPCore.Constants;

namespace VRPCore.Patches.RPC;

internal class CustomRPC
{
    public CustomRPC()
    {
    }

    /// <summary>
    ///     This where we add the function for our RPC call.
    /// </summary>
    [HarmonyPatch(typeof(ZDOMan), MethodType.Constructor, new Type[] { typeof(int) })]
    public static class AddCustomRPCHere
    {
        private static void Postfix()
        {
            try
            {
                // Removes the entry keyed by the name's stable hash first, so the registration
                // below replaces one left from an earlier ZDOMan. If the removal fails, the
                // failure is only logged and registration goes on.
                ZRoutedRpc.instance.m_functions.Remove("ServerModerationLog".GetStableHashCode());
            }
            catch (Exception ex)
            {
                VRPMod.ValheimRoleplayLogger.LogWarning($"[VRP] Failed to remove old ServerModerationLog registration: {ex.Message}");
            }

            ZRoutedRpc.instance.Register<string>("ServerModerationLog", RoutedRpcManager.RPC_ServerModerationLog);
            VRPMod.ValheimRoleplayLogger.LogInfo("[VRP] Cleaned and Registered ServerModerationLog RPC.");
            ZRoutedRpc.instance.Register<string>("ServerGetClass", ProfessionInitialization.RPC_GetClass);
            ZRoutedRpc.instance.Register("ServerResetKeys", AdminCommands.RPC_ResetKeys);
            ZRoutedRpc.instance.Register<string>("ServerBroadcast", Communication.RPC_Broadcast);
            ZRoutedRpc.instance.Register<ZPackage>("VRPCoreRequestAdminSync", AdminCommands.RPC_AdminSync);
            ZRoutedRpc.instance.Register<string, string, string, string>(ProfessionInitialization.ClientSetClass, ProfessionsRPC.RPC_SetClass);

            // Only the server refreshes ServerState; clients skip this step.
            if (ZNet.instance != null && ZNet.instance.IsServer())
            {
                ServerState.Refresh();
            }
        }
    }
}
