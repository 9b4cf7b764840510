/*
 * Exposes the current misc config's omitted-command set, re-read on every access.
 */
using System.Collections.Generic;

namespace VRPCore.Data;

public static class CommandData
{
    public static HashSet<string> OmitCommands => MessageData.ActiveMisc.OmitCommands;
}
