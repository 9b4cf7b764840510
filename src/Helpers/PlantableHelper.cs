/*
 * Turns an existing item into a crop that can be planted with the cultivator. A clone of the
 * carrot sapling gets the pickable's mesh as its visual, and a cloned pickable with the configured
 * yield becomes what the sapling grows into. PlantablePickableConfig supplies the names, which
 * fall back to values derived from PlantName, along with growth, scale, ground and biome settings.
 * AllowPlantEverywhere separately lifts the biome limit on a plant piece that is already
 * registered. Both methods look prefabs up through the prefab manager, so the named prefabs must
 * be registered before either is called.
 */
using System;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Configs;
using UnityEngine;

namespace VRPCore.Helpers
{
    /// <summary>
    /// Provides helper methods for plants, including allowing a plant to be placed in all biomes
    /// and creating and registering plantable pickable pieces.
    /// </summary>
    public static class PlantableHelper
    {
        /// <summary>
        /// Configuration class for plantable pickable pieces.
        /// </summary>
        public class PlantablePickableConfig
        {
            /// <summary>
            /// Base for every derived default. With PlantName "Onion" and nothing else set,
            /// PickableName is "Pickable_Onion", PrefabName is "sapling_Onion", DisplayName is
            /// "Onion" and Description is "Plant Onion".
            /// </summary>
            public string PlantName;
            /// <summary>
            /// Written to the cloned pickable's m_amount.
            /// </summary>
            public int Yield = 3;
            public float GrowTime = 3000f;
            /// <summary>
            /// MinScale and MaxScale are written to the plant's m_minScale and m_maxScale.
            /// </summary>
            public float MinScale = 1f;
            public float MaxScale = 1.5f;
            public bool NeedCultivatedGround = true;
            /// <summary>
            /// The default BiomesMask allows every biome. The value is written to the sapling
            /// piece's m_onlyInBiome.
            /// </summary>
            public Heightmap.Biome AllowedBiomes = Heightmap.Biome.BiomesMask;

            private string _pickableName;
            public string PickableName
            {
                // A null or empty value falls back to the derived name, so assigning an empty
                // string restores the default rather than storing it.
                get => string.IsNullOrEmpty(_pickableName) ? "Pickable_" + PlantName : _pickableName;
                set => _pickableName = value;
            }

            private string _prefabName;
            public string PrefabName
            {
                get => string.IsNullOrEmpty(_prefabName) ? "sapling_" + PlantName : _prefabName;
                set => _prefabName = value;
            }

            private string _displayName;
            public string DisplayName
            {
                get => string.IsNullOrEmpty(_displayName) ? PlantName : _displayName;
                set => _displayName = value;
            }

            private string _description;
            public string Description
            {
                // Built from DisplayName, so the default follows a custom display name as well.
                get => string.IsNullOrEmpty(_description) ? $"Plant {DisplayName}" : _description;
                set => _description = value;
            }

            /// <summary>
            /// Passed unchanged to the sapling's PieceConfig as its build cost.
            /// </summary>
            public RequirementConfig[] Requirements;
        }

        /// <summary>
        /// Allows a plant to be planted on all biomes by replacing the onlyInBiome field of the target prefab
        /// with the BiomesMask value.
        /// </summary>
        /// <param name="plantName">Prefab name of the plant to patch.</param>
        /// <param name="displayName">Optional display name for logging.</param>
        public static void AllowPlantEverywhere(string plantName, string displayName)
        {
            // Only the biome limit on the prefab's Piece is changed here. displayName appears in
            // the warnings and nowhere else.
            var prefab = PrefabManager.Instance.GetPrefab(plantName);
            if (prefab == null)
            {
                ZLog.LogWarning($"[VRP] Cannot allow plant '{displayName}' everywhere because prefab '{plantName}' was not found.");
                return;
            }

            var piece = prefab.GetComponent<Piece>();
            if (piece == null)
            {
                ZLog.LogWarning($"[VRP] Cannot allow plant '{displayName}' everywhere because prefab '{plantName}' has no Piece component.");
                return;
            }

            // BiomesMask holds every biome flag, so this overwrites whatever restriction the
            // prefab had.
            piece.m_onlyInBiome = Heightmap.Biome.BiomesMask;
        }

        /// <summary>
        /// Creates a plantable pickable piece by cloning an existing sapling and using a copy of
        /// the pickable as its visual. Registers both the pickable and plant pieces.
        /// </summary>
        /// <param name="cfg">Configuration defining the plant and pickable parameters.</param>
        /// <returns>Always null; the piece is registered with the piece manager.</returns>
        public static CustomPiece MakePlantablePickable(PlantablePickableConfig cfg)
        {
            // Any failure is logged with the plant name and rethrown. Work finished before the
            // failure stays in place, for example a pickable clone that was already registered.
            try
            {
                // Cloning "sapling_carrot" gives the new piece a working Plant component. The icon
                // comes from the item prefab named exactly PlantName, so that prefab must exist
                // and carry an ItemDrop, otherwise this chained call throws and the catch below
                // logs it.
                CustomPiece sapling = new CustomPiece(cfg.PrefabName, "sapling_carrot", new PieceConfig
                {
                    PieceTable = "_CultivatorPieceTable",
                    Name = cfg.DisplayName,
                    Description = cfg.Description,
                    Icon = PrefabManager.Instance.GetPrefab(cfg.PlantName).GetComponent<ItemDrop>().m_itemData.GetIcon(),
                    Requirements = cfg.Requirements
                });

                // Remove default visual and replace it with a copy of the pickable
                Transform defaultVisual = sapling.PiecePrefab.transform.Find("Visual");
                // DestroyImmediate is used because this edits a prefab. A deferred destroy would
                // leave the old "Visual" child in place next to the new one.
                if (defaultVisual != null)
                {
                    UnityEngine.Object.DestroyImmediate(defaultVisual.gameObject);
                }

                // Clone the pickable's visual
                GameObject plantVisual = UnityEngine.Object.Instantiate(
                    PrefabManager.Instance.GetPrefab(cfg.PickableName),
                    sapling.PiecePrefab.transform
                );
                // The copy takes the old child's name, sits at the parent's origin and is scaled
                // to 60 percent of the pickable's size.
                plantVisual.name = "Visual";
                plantVisual.transform.localPosition = Vector3.zero;
                plantVisual.transform.localRotation = Quaternion.identity;
                plantVisual.transform.localScale = Vector3.one * 0.6f;

                // Strip unnecessary components from the visual
                foreach (var component in plantVisual.GetComponents<Component>())
                {
                    // Only Transform, MeshFilter and MeshRenderer survive on the copy's root
                    // object, so the visual keeps its mesh but loses the pickable's behaviour and
                    // colliders. Components on child objects are not touched.
                    if (!(component is Transform) && !(component is MeshFilter) && !(component is MeshRenderer))
                    {
                        UnityEngine.Object.DestroyImmediate(component);
                    }
                }

                // Ensure visual is on piece layer
                plantVisual.layer = LayerMask.NameToLayer("piece");

                // Create and register pickable item - use cloned pickable name, not plant name
                string clonedPickableName = $"cultivated_{cfg.PlantName}";
                // A separate clone named cultivated_<PlantName> is used so that the yield and
                // respawn changes leave the wild pickable prefab named by PickableName unchanged.
                GameObject pickable = PrefabManager.Instance.CreateClonedPrefab(clonedPickableName, cfg.PickableName);
                if (pickable != null)
                {
                    var pickableComponent = pickable.GetComponent<Pickable>();
                    if (pickableComponent != null)
                    {
                        pickableComponent.m_amount = cfg.Yield;
                        pickableComponent.m_respawnTimeMinutes = 0;
                        pickableComponent.m_hideWhenPicked = null;
                    }
                    PrefabManager.Instance.AddPrefab(pickable);
                }

                // Modify plant behavior
                var plant = sapling.PiecePrefab.GetComponent<Plant>();
                if (plant != null)
                {
                    plant.m_name = cfg.PlantName;
                    plant.m_minScale = cfg.MinScale;
                    plant.m_maxScale = cfg.MaxScale;
                    plant.m_needCultivatedGround = cfg.NeedCultivatedGround;
                    plant.m_growTime = cfg.GrowTime;
                    plant.m_grownPrefabs = null;
                    // The grown stage becomes the cultivated pickable clone instead of the carrot
                    // sapling's original crop.
                    plant.m_grownPrefabs = new GameObject[] { pickable };
                }

                var piece = sapling.PiecePrefab.GetComponent<Piece>();
                if (piece != null)
                {
                    piece.m_onlyInBiome = cfg.AllowedBiomes;
                }

                // Registered last, so the piece manager receives the sapling with all prefab edits
                // already made.
                PieceManager.Instance.AddPiece(sapling);
            }
            catch (Exception ex)
            {
                // cfg is accessed null-conditionally because a null cfg makes the first line of
                // the try throw.
                ZLog.LogError($"[VRP] Error creating plantable '{cfg?.PlantName}': {ex}");
                throw;
            }

            return null;
        }
    }
}
