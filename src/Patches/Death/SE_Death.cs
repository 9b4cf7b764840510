/*
 * Registers two custom status effects, Wounded and Panic, with Jotunn's item manager, using the
 * icon of the game's SoftDeath effect. AddDeathSE removes itself from
 * PrefabManager.OnPrefabsRegistered when it finishes, whether it registered, skipped or threw, so
 * that event doesn't run it again. Nothing is added if Wounded already exists or SoftDeath can't
 * be found, and Panic is only created together with Wounded.
 */
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using UnityEngine;

namespace VRPCore.Patches.Death
{
    /// <summary>
    /// Death status effects setup
    /// </summary>
    public static class SE_Death
    {
        /// <summary>
        /// Adds the Wounded and Panic status effects, based on the SoftDeath icon
        /// </summary>
        public static void AddDeathSE()
        {
            VRPMod.ValheimRoleplayLogger.LogInfo($"VRP CUSTOM DEATH STATUS");
            try
            {
                // The check on Wounded guards both effects, so repeated calls don't register
                // duplicates.
                if (!ObjectDB.instance.GetStatusEffect("Wounded".GetStableHashCode()))
                {
                    var seDeathNow = ObjectDB.instance.GetStatusEffect("SoftDeath".GetStableHashCode());
                    if (seDeathNow)
                    {
                        
                        var seStats = ScriptableObject.CreateInstance<SE_Stats>();
                        seStats.m_icon = seDeathNow.m_icon;
                        seStats.m_name = "Wounded"; //Status effect display name
                        seStats.name = "Wounded"; //token
                        // 30 × 60 = 1800 seconds, i.e. half an hour at 10% slower movement.
                        seStats.m_ttl = 30f * 60f;//Time duration -- this is the length of the default new roleplay death status
                        seStats.m_repeatInterval = 0; //interval between applications while within items AOE
                        seStats.m_speedModifier = -0.1f;

                        CustomStatusEffect VRPDeathNow = new CustomStatusEffect(seStats, fixReference: false);
                        ItemManager.Instance.AddStatusEffect(VRPDeathNow);

                        // secondary panic status effect
                        var seStats2 = ScriptableObject.CreateInstance<SE_Stats>();
                        seStats2.m_icon = seDeathNow.m_icon;
                        seStats2.m_name = "Panic"; //Status effect display name
                        seStats2.name = "Panic"; //token
                        // Panic lasts 30 seconds, ticking once a second for 5 health, and adds 300
                        // carry weight and VeryResistant modifiers against blunt, pierce and slash
                        // damage.
                        seStats2.m_ttl = 30f;//Time duration
                        seStats2.m_repeatInterval = 0; //interval between applications while within items AOE
                        seStats2.m_tickInterval = 1f;
                        seStats2.m_healthPerTick = 5;
                        seStats2.m_addMaxCarryWeight = 300f;

                        seStats2.m_mods.Add(new HitData.DamageModPair
                        {
                            m_modifier = HitData.DamageModifier.VeryResistant,
                            m_type = HitData.DamageType.Blunt
                        });
                        seStats2.m_mods.Add(new HitData.DamageModPair
                        {
                            m_modifier = HitData.DamageModifier.VeryResistant,
                            m_type = HitData.DamageType.Pierce
                        });
                        seStats2.m_mods.Add(new HitData.DamageModPair
                        {
                            m_modifier = HitData.DamageModifier.VeryResistant,
                            m_type = HitData.DamageType.Slash
                        });

                        CustomStatusEffect VRPPanic = new CustomStatusEffect(seStats2, fixReference: false);
                        ItemManager.Instance.AddStatusEffect(VRPPanic);
                    }
                }
            }
            catch (Exception ex)
            {
                // Normally only a generic line is logged; the exception message appears only in
                // debug mode.
                VRPMod.ValheimRoleplayLogger.LogError("error vrp custom statuses");
                if (VRPMod.DebugMode())
                {
                    VRPMod.ValheimRoleplayLogger.LogError(ex.Message);
                }
            }
            finally
            {
                // Placed in finally so the handler unsubscribes even after an exception.
                PrefabManager.OnPrefabsRegistered -= AddDeathSE;
            }
        }
    }
}
