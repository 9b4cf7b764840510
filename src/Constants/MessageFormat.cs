/*
 * Formats positions for log lines and console commands.
 */
using System.Globalization;
using UnityEngine;

namespace VRPCore.Constants;

public static class MessageFormat
{
    /// <summary>
    /// Whole metres in the order "x z y", the order the goto console command and the key log use.
    /// </summary>
    public static string FormatPos(Vector3 pos)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0:0} {1:0} {2:0}", pos.x, pos.z, pos.y);
    }
}
