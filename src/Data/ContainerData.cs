/*
 * Maps prefab names of chests, barrels, pots, gifts, the cart and ships to a width and height in
 * inventory slots.
 */
using System.Collections.Generic;

namespace VRPCore.Data;

public static class ContainerData
{
    /// <summary>
    /// Keys are matched case-sensitively against the start of a container's name; for example
    /// piece_chest gives 6 by 5, which is 30 slots.
    /// </summary>
    public static readonly Dictionary<string, (int Width, int Height)> ContainerSizes = new Dictionary<string, (int, int)>
    {
        { "piece_chest_wood", (5, 2) },
        { "piece_chest", (6, 5) },
        { "piece_chest_blackmetal", (8, 5) },
        { "piece_chest_grausten", (8, 6) },
        { "piece_chest_private", (4, 2) },
        { "piece_chest_warderobe", (8, 6) },
        { "piece_barrel", (6, 4) },
        { "Cart", (6, 4) },
        { "Karve", (5, 2) },
        { "VikingShip", (6, 4) },
        { "DrakkarShip", (8, 5) },
        { "piece_pot3", (2, 2) },
        { "piece_pot1", (2, 3) },
        { "piece_pot2", (3, 3) },
        { "piece_gift1", (3, 1) },
        { "piece_gift2", (3, 2) },
        { "piece_gift3", (3, 3) }
    };
}
