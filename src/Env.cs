/*
 * True on a dedicated server or when Unity has no graphics device.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace VRPCore;

internal static class Env
{
    public static bool IsDedicated => ZNet.instance != null && ZNet.instance.IsDedicated() || SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;
}
