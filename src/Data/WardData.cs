/*
 * Maps ward prefab names to a radius; guard_stone gets 25.
 */
using System.Collections.Generic;

namespace VRPCore.Data;

public static class WardData
{
    public static readonly Dictionary<string, int> WardTypes = new Dictionary<string, int>
    {
        { "guard_stone", 25 }
    };
}
