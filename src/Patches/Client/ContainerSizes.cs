/*
 * Resizes containers from a table keyed by prefab name before Container.Awake runs. The prefix
 * hands each instance to a helper that scans ContainerData.ContainerSizes for the longest key the
 * object's name starts with. On a match it overwrites m_width and m_height; containers with no
 * match keep their prefab size.
 */
using HarmonyLib;
using System;
using VRPCore.Data;

namespace VRPCore.Patches.Client
{
    internal class ContainerSizes
    {
        [HarmonyPatch(typeof(Container), nameof(Container.Awake))]
        public static class ApplyContainerSizeChanges
        {
            /// <summary>
            /// Prepares container sizes before the Container.Awake() method is called because that's when
            /// the sizes are actually used to create the instances.
            /// </summary>
            /// <remarks>Extra comments below to explain the system, as it's pretty complex.</remarks>
            /// <param name="__instance"></param>
            private static void Prefix(ref Container __instance)
            {
                ApplyContainerSizes(__instance);
            }

            private static void ApplyContainerSizes(Container instance)
            {
                // The container prefab name (like "piece_chest").
                var containerName = instance.name;
                // The entry key of the matching container name in the list of container sizes,
                // if there is a match, otherwise it's empty.
                var containerBaseName = string.Empty;
                // The container width and height for the chosen base-name, if there is one. (0, 0)
                // if there is no match.
                (int Width, int Height) newSize = default;

                // Look at each container name and size in the dictionary and pick the longest
                // key that the container name starts with.
                foreach (var containerSize in ContainerData.ContainerSizes)
                {
                    // OrdinalIgnoreCase may be better suited when checking against hebrew characters (mentioned in
                    // the GitHub readme as a possible issue), but this should be fine in English.
                    if (containerName.StartsWith(containerSize.Key, StringComparison.Ordinal)
                        && containerSize.Key.Length > containerBaseName.Length
                    )
                    {
                        // Instances carry the "(Clone)" suffix, so the name is matched by prefix,
                        // and the length check keeps the longest key. For example,
                        // "piece_chest_wood(Clone)" starts with both "piece_chest" and
                        // "piece_chest_wood", and takes the size of "piece_chest_wood".
                        containerBaseName = containerSize.Key;
                        newSize = containerSize.Value;
                    }
                }

                // Use the new sizes because we found a match and the current base name is not empty.
                if (containerBaseName.Length > 0)
                {
                    // Now that we know that there's a match, set the instance to the configured size.
                    instance.m_width = newSize.Width;
                    // A match is signalled by the base-name length, not by the size, so a
                    // configured size of (0, 0) is still applied.
                    instance.m_height = newSize.Height;
                }
            }
        }
    }
}
