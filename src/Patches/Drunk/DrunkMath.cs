/*
 * Throttles and rolls random drunk reactions for players who carry a given status effect. Each
 * player ID has its own next-check time. While the effect is active, one random roll per interval
 * is compared against a table of emote chances, and the smallest chance above the roll fires. When
 * the effect is gone the player's timer is removed, so the first check after the effect returns
 * rolls at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VRPCore.Patches.Drunk
{
    public static class DrunkMath
    {
        /// <summary>
        /// Keyed by player ID; holds the Time.time at which the next roll is allowed.
        /// </summary>
        private static readonly Dictionary<long, float> _nextDrunkCheckAt = new Dictionary<long, float>();
        private static readonly Dictionary<long, float> _nextDanceCheckAt = new Dictionary<long, float>();

        // culture-invariant, case-insensitive emote names
        private static readonly System.StringComparer EmoteCmp =
            System.StringComparer.OrdinalIgnoreCase;

        public static void HandleAlcoholProc(
            Player p,
            int statusHash,
            Dictionary<string, float> emoteChance = null,
            float cadenceSeconds = 10f)
        {
            var se = p.m_seman.GetStatusEffect(statusHash);

            long cadenceKey = p.GetPlayerID();

            if (se != null)
            {
                float now = Time.time;

                // A missing entry counts as due, so the first call with the effect active rolls
                // immediately.
                if (!_nextDrunkCheckAt.TryGetValue(cadenceKey, out var nextAt) || now >= nextAt)
                {
                    // advance cadence regardless of trigger outcome
                    _nextDrunkCheckAt[cadenceKey] = now + cadenceSeconds;

                    // single roll per cadence
                    float roll = Random.value;

                    if (VRPMod.DebugMode())
                        ZLog.Log($"[VRP] {se.m_name} proc roll {roll:0.000}");

                    if (emoteChance != null)
                    {
                        // order ascending by probability
                        foreach (var kv in emoteChance
                                 .Where(kv => kv.Value > 0f)                               // ignore 0-chance rows
                                 .Select(kv => new KeyValuePair<string, float>(kv.Key, Mathf.Clamp01(kv.Value)))
                                 .OrderBy(kv => kv.Value)) // stable sort
                        {
                            // Entries act as thresholds on one roll, checked lowest first: with
                            // Puke 0.05 and sit 0.2, a roll of 0.03 pukes, 0.1 sits and 0.5 does
                            // nothing, so sit's real chance is 0.15.
                            if (roll < kv.Value)
                            {
                                // The Puke key, in any letter case, adds a status effect instead
                                // of playing an emote; every other key goes straight to
                                // StartEmote.
                                if (EmoteCmp.Equals(kv.Key, "Puke"))
                                    TryPuke(p);
                                else
                                    TryEmote(p, kv.Key);

                                if (VRPMod.DebugMode())
                                    ZLog.Log($"[VRP] {se.m_name} -> triggered '{kv.Key}' @ p={kv.Value:0.000}");

                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // cleanup when effect is gone
                _nextDrunkCheckAt.Remove(cadenceKey);
            }
        }

        private static void TryPuke(Player p)
        {
            p.m_seman.AddStatusEffect("Puke".GetStableHashCode(), false, 0, 0f, -1);
            if (VRPMod.DebugMode()) ZLog.Log("Puke!");
        }

        private static void TrySleepers(Player p)
        {
            p.m_zanim.SetBool("attach_bed", true);
            if (VRPMod.DebugMode()) ZLog.Log("Sleepers!");
        }

        private static void TrySit(Player p)
        {
            p.StartEmote("sit", false);
            if (VRPMod.DebugMode()) ZLog.Log("Sit!");
        }

        private static void TryEmote(Player p, string emote)
        {
            p.StartEmote(emote, false);
            if (VRPMod.DebugMode()) ZLog.Log($"{emote}!");
        }
    }
}
