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
                    var softDeath = ObjectDB.instance.GetStatusEffect("SoftDeath".GetStableHashCode());
                    if (softDeath)
                    {
                        
                        var woundedStats = ScriptableObject.CreateInstance<SE_Stats>();
                        woundedStats.m_icon = softDeath.m_icon;
                        woundedStats.m_name = "Wounded"; //Status effect display name
                        woundedStats.name = "Wounded"; //token
                        // 30 × 60 = 1800 seconds, i.e. half an hour at 10% slower movement.
                        woundedStats.m_ttl = 30f * 60f;//Time duration -- this is the length of the default new roleplay death status
                        woundedStats.m_repeatInterval = 0; //interval between applications while within items AOE
                        woundedStats.m_speedModifier = -0.1f;

                        CustomStatusEffect woundedEffect = new CustomStatusEffect(woundedStats, fixReference: false);
                        ItemManager.Instance.AddStatusEffect(woundedEffect);

                        // secondary panic status effect
                        var panicStats = ScriptableObject.CreateInstance<SE_Stats>();
                        panicStats.m_icon = softDeath.m_icon;
                        panicStats.m_name = "Panic"; //Status effect display name
                        panicStats.name = "Panic"; //token
                        // Panic lasts 30 seconds, ticking once a second for 5 health, and adds 300
                        // carry weight and VeryResistant modifiers against blunt, pierce and slash
                        // damage.
                        panicStats.m_ttl = 30f;//Time duration
                        panicStats.m_repeatInterval = 0; //interval between applications while within items AOE
                        panicStats.m_tickInterval = 1f;
                        panicStats.m_healthPerTick = 5;
                        panicStats.m_addMaxCarryWeight = 300f;

                        panicStats.m_mods.Add(new HitData.DamageModPair
                        {
                            m_modifier = HitData.DamageModifier.VeryResistant,
                            m_type = HitData.DamageType.Blunt
                        });
                        panicStats.m_mods.Add(new HitData.DamageModPair
                        {
                            m_modifier = HitData.DamageModifier.VeryResistant,
                            m_type = HitData.DamageType.Pierce
                        });
                        panicStats.m_mods.Add(new HitData.DamageModPair
                        {
                            m_modifier = HitData.DamageModifier.VeryResistant,
                            m_type = HitData.DamageType.Slash
                        });

                        CustomStatusEffect panicEffect = new CustomStatusEffect(panicStats, fixReference: false);
                        ItemManager.Instance.AddStatusEffect(panicEffect);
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
