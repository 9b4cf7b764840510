/*
 * RPC handlers that recharge a ward or change its permitted-player list, writing state only on the
 * peer that owns the ward's network view. Each change ends with a MarkDirty RPC sent to everyone,
 * and membership changes also send a moderation log.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using VRPCore.Constants;
using VRPCore.Patches.Wards;

namespace VRPCore.Patches.RPC;

public abstract class RechargeWardRPC
{
    public static void RPC_RechargeWard(PrivateArea instance, long sender, long playerID)
    {
        if (instance == null ||
            instance.m_nview == null ||
            !instance.m_nview.IsValid())
        {
            return;
        }

        // A non-owner calls the same RPC again through the view, so the owner's handler makes the
        // write.
        if (!instance.m_nview.IsOwner())
        {
            instance.m_nview.InvokeRPC("RPC_RechargeWard", playerID);
            return;
        }

        // The decay timer is stored as the current UTC ticks, and the ward is turned on both in
        // its ZDO and on the component.
        long ticks = DateTime.UtcNow.Ticks;
        ZDO zdo = instance.m_nview.GetZDO();

        zdo.Set("decaytimer", ticks);
        zdo.Set(ZDOVars.s_enabled, true);

        instance.SetEnabled(true);
        instance.m_nview.InvokeRPC(ZNetView.Everybody, "FlashShield", false);
        instance.m_nview.InvokeRPC(ZNetView.Everybody, nameof(WardHarmony.RPC_MarkDirty));
    }

    public static void RPC_AddPermitted(PrivateArea ward, long sender, long playerID, string playerName)
    {
        if (!ward || ward.m_nview == null || !ward.m_nview.IsOwner()) return;
        // Membership cannot be edited while the ward is enabled, and adding an ID that is already
        // listed does nothing.
        if (ward.IsEnabled()) return;
        
        var permittedPlayers = ward.GetPermittedPlayers();

        if (permittedPlayers.Any(p => p.Key == playerID)) return;

        permittedPlayers.Add(new KeyValuePair<long, string>(playerID, playerName));
        
        ward.SetPermittedPlayers(permittedPlayers);
        ward.m_nview.InvokeRPC(ZNetView.Everybody, nameof(WardHarmony.RPC_MarkDirty));
        
        SendWardMembershipLog(ward, playerName, "join ward");
    }

    public static void RPC_RemovePermitted(PrivateArea ward, long sender, long playerID, string playerName)
    {
        if (!ward || ward.m_nview == null || !ward.m_nview.IsOwner()) return;
        if (ward.IsEnabled()) return;
        
        var permittedPlayers = ward.GetPermittedPlayers();

        // Saving, syncing and logging happen only when at least one entry with that ID was
        // removed.
        if (permittedPlayers.RemoveAll(p => p.Key == playerID) > 0)
        {
            ward.SetPermittedPlayers(permittedPlayers);
            ward.m_nview.InvokeRPC(ZNetView.Everybody, nameof(WardHarmony.RPC_MarkDirty));

            SendWardMembershipLog(ward, playerName,  "leave ward");
        }
    }

    private static void SendWardMembershipLog(PrivateArea ward, string playerName, string action)
    {
        try
        {
            if (ward == null || ward.m_nview == null || !ward.m_nview.IsValid()) return;

            ZDO zdo = ward.m_nview.GetZDO();
            if (zdo == null) return;

            // Uses the live transform position when there is one, otherwise the position stored in
            // the ZDO.
            string wardPos = ward.transform != null ? MessageFormat.FormatPos(ward.transform.position) : MessageFormat.FormatPos(zdo.GetPosition());
            string wardName = ward.gameObject.name.Replace("(Clone)", "").Trim();
            string creator  = WardHarmony.SafeGetCreatorName(ward);
            
            string ownerName = "";
            int isAdmin = ClientState.isAdmin() ? 1 : 0;

            ClientState.SendModerationLog(playerName, ownerName, wardName, action, creator, wardPos, "", isAdmin);

            if (VRPMod.DebugMode())
            {
                ZLog.Log($"[Ward Log] {playerName} | {action} | Ward ZDOID: {wardPos}");
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and swallowed, so a failed log never undoes the membership
            // change already saved.
            ZLog.LogError("Failed to send ward membership log: " + ex.Message);
        }
    }
}
