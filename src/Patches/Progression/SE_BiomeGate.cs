/*
 * The BiomeGate status effect that ProgressionPatch puts on players standing in a gated biome; while
 * it runs, building, exploring and interacting are refused. AddBiomeGateSE registers it with
 * Jotunn once prefabs are registered; RemoveBiomeGateFromObjectDB (the purge_biomegate command)
 * stops further registration, removes the template and takes the effect off every player.
 */
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace VRPCore.Patches.Progression
{
    public static class SE_BiomeGate
    {
        public const string BiomeGateName = "BiomeGate";
        public static readonly int statusEffectBiomeGateHash = BiomeGateName.GetStableHashCode();

        private static bool _disabled;

        public static void AddBiomeGateSE()
        {
            if (_disabled || ObjectDB.instance == null || ObjectDB.instance.GetStatusEffect(statusEffectBiomeGateHash)) return;

            var seStats = ScriptableObject.CreateInstance<SE_Stats>();
            seStats.name = BiomeGateName;
            seStats.m_name = BiomeGateName;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(seStats, fixReference: false));
        }

        public static void RemoveBiomeGateFromObjectDB(string name)
        {
            _disabled = true;
            int hash = name.GetStableHashCode();
            ObjectDB.instance?.m_StatusEffects.RemoveAll(se => se && se.name.GetStableHashCode() == hash);
            foreach (Player player in Player.GetAllPlayers())
            {
                player.GetSEMan()?.RemoveStatusEffect(hash);
            }
        }
    }
}
