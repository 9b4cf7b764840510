/*
 * Replaces Valheim's player death with a three-step ladder and registers the effects and medical
 * kit it needs. AddDeathStatuses must run once after ObjectDB is loaded. It builds the SE_Stats
 * effects, keeps them in static fields and ends by registering the kit, whose consume effect needs
 * Mended to exist. On death, the ReworkDeath prefix picks a streak from the active marker effects,
 * logs it and damages armour. It then either respawns the player in place or lets vanilla OnDeath
 * run, and in both cases queues effect hashes in PendingSE for ApplyPendingOnSpawn. The MedConsume
 * postfix turns bandage and kit use into effects and resets the stored streak.
 */
using System;
using Jotunn.Configs;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using static VRPCore.VRPMod;
using VRPCore.Constants;


namespace ValheimRoleplay.Patches
{
    public class DeathPatch
    {
        /// <summary>
        /// These stay null until AddDeathStatuses runs; MedConsume and AddMedKit dereference
        /// _bandaged, _goodbandaged and _recenthealed directly.
        /// </summary>
        private static CustomStatusEffect? _winded;
        private static CustomStatusEffect? _dazed;
        private static CustomStatusEffect? _wounded;
        private static CustomStatusEffect? _panic;
        private static CustomStatusEffect? _bandaged;
        private static CustomStatusEffect? _goodbandaged;
        private static CustomStatusEffect? _pvploss;
        private static CustomStatusEffect? _recenthealed;

        // ──────────────────────────────── ZDO Keys
        private const string Z_DeathStreak = "vrp_death_streak";
        private const string Z_PendingSE = "vrp_pending_se";

        // cache so we don’t hit ZDO every assignment
        private static readonly Dictionary<long, int> DeathStreak = new Dictionary<long, int>();

        /// <summary>
        /// Uses the vanilla SoftDeath effect only for its icon; if that effect is missing, nothing
        /// is registered. Other code finds these effects by the stable hash of their name string,
        /// so each name here must match the strings hashed in ReworkDeath and MedConsume.
        /// </summary>
        public static void AddDeathStatuses()
        {
            ValheimRoleplayLogger.LogInfo($"VRP invoking death...");
            var statusEffect = ObjectDB.instance.GetStatusEffect("SoftDeath".GetStableHashCode());
            if (!statusEffect)
            {
                ValheimRoleplayLogger.LogError($"Soft Death not found.");
                return;
            }
            // Winded and Dazed set no stat changes. They last 600 seconds and act as markers:
            // ReworkDeath reads their presence at death to raise the streak to 2 or 3.
            var _winded_seData = ScriptableObject.CreateInstance<SE_Stats>();
            _winded_seData.m_icon = statusEffect.m_icon;
            _winded_seData.name = "Winded";
            _winded_seData.m_name = "Winded";
            _winded_seData.m_ttl = 600;
            _winded_seData.m_repeatInterval = 0;
            _winded = new CustomStatusEffect(_winded_seData, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_winded);

            var _dazed_seData = ScriptableObject.CreateInstance<SE_Stats>();
            _dazed_seData.m_icon = statusEffect.m_icon;
            _dazed_seData.name = "Dazed";
            _dazed_seData.m_name = "Dazed";
            _dazed_seData.m_ttl = 600;
            _dazed_seData.m_repeatInterval = 0;
            _dazed = new CustomStatusEffect(_dazed_seData, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_dazed);

            var _wounded_seData = ScriptableObject.CreateInstance<SE_Stats>();
            _wounded_seData.m_icon = statusEffect.m_icon;
            _wounded_seData.name = "Wounded";
            _wounded_seData.m_name = "Wounded";
            // A ttl of 0 gives Wounded no time limit, so its speed and damage modifiers of -0.8
            // stay until a medical kit removes it.
            _wounded_seData.m_ttl = 0;
            _wounded_seData.m_repeatInterval = 0;

            _wounded_seData.m_speedModifier = -0.8f;
            _wounded_seData.m_damageModifier = -0.8f;
            _wounded = new CustomStatusEffect(_wounded_seData, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_wounded);

            // PVPLoss takes the WindRun icon and lasts 300 seconds with a damage modifier of -1,
            // repeating its message every 10 seconds. If it is still active at the next death,
            // ReworkDeath uses the PvP armour rates.
            var windRun = ObjectDB.instance.GetStatusEffect("WindRun".GetStableHashCode());
            var _pvploss_seData = ScriptableObject.CreateInstance<SE_Stats>();
            _pvploss_seData.m_icon = windRun.m_icon;
            _pvploss_seData.name = "PVPLoss";
            _pvploss_seData.m_name = "PVPLoss";
            _pvploss_seData.m_ttl = 300;
            _pvploss_seData.m_tickInterval = 5;
            _pvploss_seData.m_speedModifier = 0;
            _pvploss_seData.m_damageModifier = -1;
            _pvploss_seData.m_repeatMessage = "You lost the fight and better sit down.";
            _pvploss_seData.m_repeatInterval = 10f;
            _pvploss = new CustomStatusEffect(_pvploss_seData, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_pvploss);

            // PANIC lasts 30 seconds and heals 5 health on each 1-second tick. It adds 300 carry
            // weight and makes the player very resistant to blunt, pierce, slash, fire and poison
            // damage.
            var _panic_seData = ScriptableObject.CreateInstance<SE_Stats>();
            _panic_seData.m_icon = statusEffect.m_icon;
            _panic_seData.name = "PANIC";
            _panic_seData.m_name = "PANIC";
            _panic_seData.m_ttl = 30;
            _panic_seData.m_repeatInterval = 0;
            _panic_seData.m_tickInterval = 1;
            _panic_seData.m_healthPerTick = 5;
            _panic_seData.m_addMaxCarryWeight = 300f;
            _panic_seData.m_mods.Add(new HitData.DamageModPair
            {
                m_modifier = HitData.DamageModifier.VeryResistant,
                m_type = HitData.DamageType.Blunt,
            });
            _panic_seData.m_mods.Add(new HitData.DamageModPair
            {
                m_modifier = HitData.DamageModifier.VeryResistant,
                m_type = HitData.DamageType.Pierce
            });
            _panic_seData.m_mods.Add(new HitData.DamageModPair
            {
                m_modifier = HitData.DamageModifier.VeryResistant,
                m_type = HitData.DamageType.Slash
            });
            _panic_seData.m_mods.Add(new HitData.DamageModPair
            {
                m_modifier = HitData.DamageModifier.VeryResistant,
                m_type = HitData.DamageType.Fire
            });
            _panic_seData.m_mods.Add(new HitData.DamageModPair
            {
                m_modifier = HitData.DamageModifier.VeryResistant,
                m_type = HitData.DamageType.Poison
            });
            _panic = new CustomStatusEffect(_panic_seData, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_panic);

            // new SE for bandaged
            var seBandaged = ObjectDB.instance.GetStatusEffect("Staff_shield".GetStableHashCode());

            // If Staff_shield is missing, the five effects built above stay registered, but
            // Bandaged, WellBandaged, Mended and the medical kit are not created.
            if (!seBandaged)
            {
                ValheimRoleplayLogger.LogError(
                    "SE Staff_shield not found.");
                return;
            }

            // Bandaged and WellBandaged differ only in duration, 60 against 180 seconds.
            // MedConsume adds them only while Wounded is active, and neither removes Wounded.
            var _bandaged_seData = ScriptableObject.CreateInstance<SE_Stats>();
            _bandaged_seData.m_icon = seBandaged.m_icon;
            _bandaged_seData.name = "Bandaged";
            _bandaged_seData.m_name = "Bandaged";
            _bandaged_seData.m_ttl = 60;
            _bandaged_seData.m_cooldown = 30;
            _bandaged_seData.m_speedModifier = 0.8f;
            _bandaged_seData.m_damageModifier = 1f;
            _bandaged = new CustomStatusEffect(_bandaged_seData, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_bandaged);

            // 2) Create our custom SE
            var _goodbandaged_seData = ScriptableObject.CreateInstance<SE_Stats>();
            _goodbandaged_seData.m_icon = seBandaged.m_icon;
            _goodbandaged_seData.name = "WellBandaged";
            _goodbandaged_seData.m_name = "WellBandaged";
            _goodbandaged_seData.m_ttl = 180;
            _goodbandaged_seData.m_cooldown = 30;
            _goodbandaged_seData.m_speedModifier = 0.8f;
            _goodbandaged_seData.m_damageModifier = 1f;
            _goodbandaged = new CustomStatusEffect(_goodbandaged_seData, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_goodbandaged);

            // 2) Create our recently healed SE
            var _recenthealed_seData = ScriptableObject.CreateInstance<SE_Stats>();
            _recenthealed_seData.m_icon = seBandaged.m_icon;
            _recenthealed_seData.name = "Mended";
            _recenthealed_seData.m_name = "Mended";
            _recenthealed_seData.m_ttl = 150;
            _recenthealed_seData.m_repeatInterval = 0;
            _recenthealed_seData.m_speedModifier = -0.1f;
            _recenthealed_seData.m_addMaxCarryWeight = -100f;
            _recenthealed = new CustomStatusEffect(_recenthealed_seData, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_recenthealed);

            // Must stay last, because AddMedKit reads _recenthealed, which exists only once Mended
            // is built above.
            AddMedicalItems();
        }

        private static void AddMedicalItems()
        {
            // querying our custom item
            AddMedKit();
        }

        /// <summary>
        /// Clones the BarberKit prefab as a consumable named MedKit. It is craftable at a level 2
        /// workbench from one deer hide, one coin and one amber.
        /// </summary>
        public static void AddMedKit()
        {
            // check if item is already in game
            if (ItemManager.Instance
                    .GetItem("VRP_MedKit") != null)
                return;

            CustomItem medKit;

            // instantiate new item config
            ItemConfig medKitConfig = new ItemConfig();

            // assign a translatable name to show ingame
            medKitConfig.Name = "Medical Kit";

            // assign a translatable description to be used for tooltip and extended item descriptions
            medKitConfig.Description =
                "a medical kit with everything you need to cure wounds";

            // assign it to a crafting station
            medKitConfig.CraftingStation = "piece_workbench";

            // set minimum station level for crafting
            medKitConfig.MinStationLevel = 2;

            // set requirements for it
            medKitConfig.Requirements = new[]
            {
                new RequirementConfig { Item = "DeerHide", Amount = 1 },
                new RequirementConfig { Item = "Coins", Amount = 1 },
                new RequirementConfig { Item = "Amber", Amount = 1 }
            };

            // create the custom item with the config made above! Yay!
            medKit = new CustomItem("MedKit", "BarberKit", medKitConfig);

            // assign item data
            medKit.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            // MedConsume.IsItem recognises the kit by this display name or by its prefab name MedKit,
            // so both must keep matching the strings there.
            medKit.ItemDrop.m_itemData.m_shared.m_name = "Medical Kit";
            medKit.ItemDrop.m_itemData.m_shared.m_maxStackSize = 20;
            medKit.ItemDrop.m_itemData.m_shared.m_weight = 50f;
            // Consuming the kit applies Mended through vanilla consumption. The null-forgiving
            // operator relies on AddDeathStatuses having built Mended first.
            medKit.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = _recenthealed!.StatusEffect;

            // add item to jotunn itemmanager
            ItemManager.Instance.AddItem(medKit);
        }

        /// <summary>
        /// Reads the per-player cache first, then the player's ZDO, and caches what the ZDO holds.
        /// With neither, it returns 0 without caching. A cached value wins over the ZDO, so
        /// SetStreak and ClearStreak keep both in step.
        /// </summary>
        private static int GetStreak(Player p)
        {
            long id = p.GetPlayerID();
            if (DeathStreak.TryGetValue(id, out var cached)) return cached;

            var zdo = p?.m_nview?.GetZDO();
            if (zdo != null)
            {
                int s = zdo.GetInt(Z_DeathStreak, 0);
                DeathStreak[id] = s;
                return s;
            }

            return 0;
        }

        /// <summary>
        /// Updates the cache on every call, but writes the ZDO only as the network owner of a valid
        /// view, so on other peers the value lives only in memory.
        /// </summary>
        private static void SetStreak(Player p, int s)
        {
            long id = p.GetPlayerID();
            DeathStreak[id] = s;

            // cache & persist on ZDO
            var nview = p?.m_nview;
            if (nview != null && nview.IsValid() && nview.IsOwner())
                nview.GetZDO().Set(Z_DeathStreak, s);
        }

        /// <summary>
        /// Drops the cached value and writes 0 to the ZDO, so the owner's next GetStreak rereads 0
        /// from the ZDO.
        /// </summary>
        private static void ClearStreak(Player p)
        {
            DeathStreak.Remove(p.GetPlayerID());
            var nview = p?.m_nview;
            if (nview != null && nview.IsValid() && nview.IsOwner())
                nview.GetZDO().Set(Z_DeathStreak, 0);
        }

        /// Queue an SE to be applied after respawn:
        private static void QueueEffects(Player p, params string[] effectNames)
        {
            // Effects are stored as stable name hashes, the keys SEMan lookups use, and are keyed
            // by player ID rather than by the Player object.
            long pid = p.GetPlayerID();

            // grab the list (or create it)
            if (!PendingSE.TryGetValue(pid, out var list))
            {
                // The list object stays in PendingSE and is reused, so the clear below replaces
                // the previous queue. A second death before respawn keeps only the newest effects.
                list = new List<int>();
                PendingSE[pid] = list;
            }

            // **replace** all old entries
            list.Clear();

            // now enqueue the new ones
            foreach (var name in effectNames)
                list.Add(name.GetStableHashCode());

            if (DebugMode())
                ValheimRoleplayLogger.LogInfo($"[VRP:Death] Stored pending effects: {string.Join(",", list)}");
        }

        /// <summary>
        ///     Returns the HitType value of a passed player as string.
        /// </summary>
        /// <param name="t"></param>
        private static string GetHitTypeAsString(HitData.HitType t)
        {
            // Hit types not listed fall back to Unknown, and Poisoned is reported as Poison. The
            // result goes into the death log line and the moderation record.
            var lastHit = "Unknown";

            switch (t)
            {
                case HitData.HitType.Undefined:
                    lastHit = "Undefined";
                    break;
                case HitData.HitType.EnemyHit:
                    lastHit = "EnemyHit";
                    break;
                case HitData.HitType.PlayerHit:
                    lastHit = "PlayerHit";
                    break;
                case HitData.HitType.Fall:
                    lastHit = "Fall";
                    break;
                case HitData.HitType.Drowning:
                    lastHit = "Drowning";
                    break;
                case HitData.HitType.Burning:
                    lastHit = "Burning";
                    break;
                case HitData.HitType.Freezing:
                    lastHit = "Freezing";
                    break;
                case HitData.HitType.Poisoned:
                    lastHit = "Poison";
                    break;
                case HitData.HitType.Water:
                    lastHit = "Water";
                    break;
                case HitData.HitType.Smoke:
                    lastHit = "Smoke";
                    break;
                case HitData.HitType.EdgeOfWorld:
                    lastHit = "EdgeOfWorld";
                    break;
                case HitData.HitType.Impact:
                    lastHit = "Impact";
                    break;
                case HitData.HitType.Cart:
                    lastHit = "Cart";
                    break;
                case HitData.HitType.Tree:
                    lastHit = "Tree";
                    break;
                case HitData.HitType.Self:
                    lastHit = "Self";
                    break;
                case HitData.HitType.Structural:
                    lastHit = "Structural";
                    break;
                case HitData.HitType.Turret:
                    lastHit = "Turret";
                    break;
                case HitData.HitType.Boat:
                    lastHit = "Boat";
                    break;
                case HitData.HitType.Stalagtite:
                    lastHit = "Stalagtite";
                    break;
            }

            return lastHit;
        }

        /// <summary>
        /// pct is a fraction of each item's maximum durability, clamped to 0..1. Example: a chest
        /// piece with max 1200 and pct 0.05 loses 60 durability; with only 40 left, it stops at 0.
        /// </summary>
        private static void DamageEquippedArmorByPercent(Player p, float pct)
        {
            // Skips empty slots, items that do not use durability and items whose maximum is not
            // positive.
            void Hit(ItemDrop.ItemData it)
            {
                if (it == null || it.m_shared == null || !it.m_shared.m_useDurability) return;
                float max = it.GetMaxDurability();
                if (max <= 0f) return;
                float amt = max * pct;
                it.m_durability = Mathf.Max(0f, it.m_durability - amt);
                // no need to touch m_quality
            }

            // ensure local owner
            var nview = p?.m_nview;
            // Runs only on the owning client and only when the player has an inventory; otherwise
            // nothing is damaged.
            if (nview == null || !nview.IsOwner() || p.m_inventory == null) return;

            pct = Mathf.Clamp01(pct);
            if (pct <= 0f) return; // nothing to do

            // chest, legs, head (helmet) plus back
            Hit(p.m_chestItem);
            Hit(p.m_legItem);
            Hit(p.m_helmetItem);
            Hit(p.m_shoulderItem); // back

            // ensure UI updates and clients get the change
            p.m_inventory.Changed();
        }


        /// Call this from your Player.Awake/Spawn patch,
        /// after the player’s GameObject is instantiated.
        public static int ApplyPendingOnSpawn(Player p)
        {
            // Returns 0 if nothing was ever queued for this player. Each queued hash is added with
            // its timer reset, unless that effect is already active, in which case it is skipped
            // and not counted. Example: queued Winded and PANIC while PANIC is still running
            // returns 1.
            long pid = p.GetPlayerID();
            if (!PendingSE.TryGetValue(pid, out var list))
                return 0;

            int applied = 0;
            // apply each one
            foreach (var hash in list)
            {
                if (!p.m_seman.HaveStatusEffect(hash))
                {
                    p.m_seman.AddStatusEffect(hash, true, 0, 0f, -1);
                    if (DebugMode())
                        ValheimRoleplayLogger.LogInfo($"[VRP:Death] Applied pending SE {hash} to player {pid}");
                    applied++;
                }
            }

            // clear so we don’t reapply a second time
            list.Clear();

            // The list is now empty but stays in PendingSE, so a later call for the same player
            // returns 0 until QueueEffects fills it again.
            return applied;
        }


        private static bool PVP_ONLY = false;

        // Keep one list per player: player ID → list of raw SE-hashes
        private static readonly Dictionary<long, List<int>> PendingSE = new Dictionary<long, List<int>>();

        /// <summary>
        /// Shared by all players: each death overwrites it with the dying player's position before
        /// it becomes that player's logout point for an in-place respawn.
        /// </summary>
        static Vector3 deathpoint = Vector3.zero;
        private static Vector3 lumbyspawn = new Vector3(0, 35, -4);

        /* ───────────────────────────────────────── 03 – MED-KIT ───────────────────────────────── */

        [HarmonyPatch(typeof(Player), "ConsumeItem")]
        [HarmonyPriority(Priority.Low)]
        public static class MedConsume
        {
            /// <summary>
            /// Runs after Player.ConsumeItem and only when it reported success, so a refused
            /// consumption triggers nothing here. Low priority places it after higher-priority
            /// postfixes.
            /// </summary>
            private static void Postfix(Inventory inventory, ItemDrop.ItemData item,
                                        ref bool __result, ref Player __instance)
            {
                if (!__result || __instance == null || item?.m_shared == null ||
                    __instance.m_nview == null || !__instance.m_nview.IsValid()) return;

                // only run on the owner so you don’t double-execute the patch/vfx/sfx:
                if (!__instance.IsOwner()) return;

                // 1) Bandage items
                if (IsItem(item, "Bandage") || IsItem(item, "Crude Bandage"))
                {
                    // Bandages only add an effect while Wounded is active; used without it, they
                    // are consumed with nothing added here.
                    if (__instance.m_seman.HaveStatusEffect("Wounded".GetStableHashCode()))
                    {
                        __instance.m_seman.AddStatusEffect(_bandaged.StatusEffect);
                    }
                }

                // Quality bandages give WellBandaged, which lasts three times as long as Bandaged.
                if (IsItem(item, "BandageShiny") || IsItem(item, "Quality Bandage"))
                {
                    if (__instance.m_seman.HaveStatusEffect("Wounded".GetStableHashCode()))
                    {
                        __instance.m_seman.AddStatusEffect(_goodbandaged.StatusEffect);
                    }
                }
                // 2) Med-Kit / our custom item
                if (IsItem(item, "MedKit") || IsItem(item, "Medical Kit"))
                {
                    // Removes the six death and bandage effects and counts how many were active
                    // for the debug log; for example, Wounded plus Bandaged gives 2. PVPLoss is
                    // left in place.
                    int removed = 0;

                    removed += __instance.m_seman.RemoveStatusEffect(
                                   "Wounded".GetStableHashCode(), false) ? 1 : 0;
                    removed += __instance.m_seman.RemoveStatusEffect(
                                   "Dazed".GetStableHashCode(), false) ? 1 : 0;
                    removed += __instance.m_seman.RemoveStatusEffect(
                                   "Winded".GetStableHashCode(), false) ? 1 : 0;
                    removed += __instance.m_seman.RemoveStatusEffect(
                                   "PANIC".GetStableHashCode(), false) ? 1 : 0;
                    removed += __instance.m_seman.RemoveStatusEffect(
                                   "Bandaged".GetStableHashCode(), false) ? 1 : 0;
                    removed += __instance.m_seman.RemoveStatusEffect(
                                   "WellBandaged".GetStableHashCode(), false) ? 1 : 0;
                    // Mended is added without resetting its time, and ClearStreak sets to 0 the
                    // stored count that a later Wounded death adds one to.
                    __instance.m_seman.AddStatusEffect("Mended".GetStableHashCode(), false);
                    ClearStreak(__instance);
                    if (DebugMode()) ValheimRoleplayLogger.LogInfo($"[VRP:Item] MedKit → removed {removed} effect(s).");
                }
            }


            // tiny helper that handles null problems so you don't always check every time
            internal static bool IsItem(ItemDrop.ItemData? it, string prefabOrDisplay) =>
                (it?.m_dropPrefab != null && it.m_dropPrefab.name == prefabOrDisplay) ||
                string.Equals(it?.m_shared?.m_name, prefabOrDisplay, StringComparison.Ordinal);
        }

        /// <summary>
        ///     Mimics the vanilla Player.OnDeath up to the respawn decision,
        ///     then either:
        ///     • Performs an in-place “soft respawn” (streak 1–2): the player keeps
        ///     all items, gets Winded/Dazed/PANIC (and PVPLoss when killed by a player)
        ///     and the armor takes extra damage; no tombstone appears.
        ///     • Or passes through to vanilla OnDeath with Wounded queued for the respawn.
        ///     </summary>
        [HarmonyPatch(typeof(Player), "OnDeath")]
        static class ReworkDeath
        {
            /// <summary>
            /// Returning false skips vanilla OnDeath entirely. Returning true lets it run after the
            /// streak and queued effects are stored.
            /// </summary>
            static bool Prefix(ref Player __instance)
            {
                long pid = __instance.GetPlayerID();
                int streak = 1;          // remember: 1 == softest hit, 3 == vanilla

                bool pvp_death = false;

                // pvp_death looks at a PVPLoss left from an earlier lost fight and only changes
                // armour wear. killedByOtherPlayer below looks at the last hit and decides whether
                // PVPLoss is queued.
                if (__instance.m_seman.HaveStatusEffect("PVPLoss".GetStableHashCode()))
                {
                    pvp_death = true;
                }

                // 1) determine streak depth & queue debuffs
                if (__instance.m_seman.HaveStatusEffect("Winded".GetStableHashCode()))
                {
                    streak = 2;
                }
                // Each check overwrites the one before, so the strongest marker wins. Dazed gives
                // 3 even if Winded is also active, and Wounded gives the stored streak plus one.
                // Example: stored 3 with Wounded gives 4, while a stored 0 with Wounded gives 1
                // and takes the in-place branch.
                if (__instance.m_seman.HaveStatusEffect("Dazed".GetStableHashCode()))
                {
                    streak = 3;
                }

                if (__instance.m_seman.HaveStatusEffect("Wounded".GetStableHashCode()))
                {
                    streak = GetStreak(__instance) + 1;
                }

                deathpoint = __instance.transform.position;
                string posString = MessageFormat.FormatPos(deathpoint);
                // Self hits count here as well, so they also queue PVPLoss and take the 50% armour
                // wear on the vanilla branch.
                bool killedByOtherPlayer =
                    __instance.m_lastHit.m_hitType == HitData.HitType.PlayerHit
                 || __instance.m_lastHit.m_hitType == HitData.HitType.Self;

                if (DebugMode())
                    ValheimRoleplayLogger.LogInfo($"[VRP:Death] Player {pid} died. " +
                                                  $"streak={streak}, pos={posString}, lastHit={__instance.m_lastHit.m_hitType}");

                string player = __instance.GetPlayerName();
                string lastHit = GetHitTypeAsString(__instance.m_lastHit.m_hitType);

                // Pipe-separated fields: name, the word died, streak, hit type and position. The
                // same text goes to the moderation log, which receives empty steamid and
                // charactername.
                string inputText = $"{player} | died | {streak} | {lastHit} | {posString}";
                ValheimRoleplayLogger.LogInfo(inputText);
                ClientState.SendModerationLog(
                    steamname: player,
                    steamid: "",
                    charactername: "",
                    action: $"Died ({streak})",
                    reason: $"{streak} death",
                    inputdata: inputText,
                    lasthit: lastHit);


                // ─────────────────────────────── 2) 1st or 2nd death:  no hole, keep all items
                if (streak == 1 || streak == 2)
                {
                    // Streak 1 or 2 never reaches vanilla OnDeath, so this branch repeats the
                    // parts of a death it still needs.
                    if (DebugMode())
                        ValheimRoleplayLogger.LogInfo($"[VRP:Death] Branch=InPlaceRespawn  (#{streak})");

                    // ------ 2a) Jotunn/vanilla hook so other scripts still run
                    __instance.m_nview.GetZDO().Set("dead", true);
                    // Marks the ZDO as dead and broadcasts the OnDeath RPC, so every peer's
                    // handler runs as for a normal death.
                    __instance.m_nview.InvokeRPC(ZNetView.Everybody, "OnDeath", Array.Empty<object>());

                    // ------ 2b) minimal vanilla message/stat bookkeeping:

                    Game.instance.IncrementPlayerStat(PlayerStatType.Deaths);
                    // Mirrors the vanilla per-cause death statistic; a hit type not listed only
                    // logs a warning.
                    switch (__instance.m_lastHit.m_hitType)
                    {
                        case HitData.HitType.Undefined:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByUndefined);
                            break;
                        case HitData.HitType.EnemyHit:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByEnemyHit);
                            break;
                        case HitData.HitType.PlayerHit:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByPlayerHit);
                            break;
                        case HitData.HitType.Fall:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByFall);
                            break;
                        case HitData.HitType.Drowning:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByDrowning);
                            break;
                        case HitData.HitType.Burning:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByBurning);
                            break;
                        case HitData.HitType.Freezing:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByFreezing);
                            break;
                        case HitData.HitType.Poisoned:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByPoisoned);
                            break;
                        case HitData.HitType.Water:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByWater);
                            break;
                        case HitData.HitType.Smoke:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathBySmoke);
                            break;
                        case HitData.HitType.EdgeOfWorld:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByEdgeOfWorld);
                            break;
                        case HitData.HitType.Impact:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByImpact);
                            break;
                        case HitData.HitType.Cart:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByCart);
                            break;
                        case HitData.HitType.Tree:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByTree);
                            break;
                        case HitData.HitType.Self:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathBySelf);
                            break;
                        case HitData.HitType.Structural:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByStructural);
                            break;
                        case HitData.HitType.Turret:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByTurret);
                            break;
                        case HitData.HitType.Boat:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByBoat);
                            break;
                        case HitData.HitType.Stalagtite:
                            Game.instance.IncrementPlayerStat(PlayerStatType.DeathByStalagtite);
                            break;
                        default:
                            ValheimRoleplayLogger.LogWarning("Not implemented death type " + __instance.m_lastHit.m_hitType);
                            break;
                    }

                    // vanilla VFX (green flash + clank)
                    __instance.CreateDeathEffects();

                    // ensure nothing can drop: only 3rd+ death creates the “hole”
                    if (DebugMode())
                        ValheimRoleplayLogger.LogInfo($"[VRP:Death] Skipping tombstone; keeping all inventory.");

                    // Armour wear by streak: the first death costs 3%, or 0% if PVPLoss was
                    // active; the second costs 5%, or 20% with PVPLoss.
                    var armorPct = (streak == 1)
                        ? (pvp_death ? 0.00f : 0.03f)   // 0% for PVP, 3% for env
                        : (pvp_death ? 0.20f : 0.05f);  // 20% for PVP, 5% for env
                    DamageEquippedArmorByPercent(__instance, armorPct);

                    // 2e) own the respawn – don’t let vanilla run it
                    __instance.m_timeSinceDeath = 0f;
                    // Setting the logout point to the death position makes the requested respawn
                    // place the player where they died.
                    Game.instance.GetPlayerProfile().SetLogoutPoint(deathpoint);
                    // respawn after a 2s wait
                    Game.instance.RequestRespawn(2f);

                    // queue the lasting debuffs; they’re applied after respawn, not ticked now
                    var effects = new List<string>(streak == 1
                        ? new[] { "Winded", "PANIC" }
                        : new[] { "Dazed", "PANIC" });
                    // Streak 1 queues Winded and PANIC, and streak 2 queues Dazed and PANIC, so
                    // the marker still active at the next death moves the player one step up.
                    if (killedByOtherPlayer)
                        effects.Add("PVPLoss");
                    if (DebugMode())
                        ValheimRoleplayLogger.LogInfo($"[VRP:Death] Queuing effects: {string.Join(", ", effects)}");

                    // QueueEffects replaces anything still queued, and SetStreak records 1 or 2
                    // for a later Wounded death to build on.
                    QueueEffects(__instance, effects.ToArray());
                    SetStreak(__instance, streak);

                    if (DebugMode()) ValheimRoleplayLogger.LogInfo($"[VRP:Death] In-place respawn scheduled; new streak={streak}");
                    return false;  // skip the original method
                }

                // ─────────────────────────────── 3) Wounded death: lose stuff and roll spawn
                if (DebugMode())
                    ValheimRoleplayLogger.LogInfo($"[VRP:Death] Branch=VanillaRespawn (3rd+) + Wounded on spawn");
                // 1) First, enqueue the “Wounded” effect so ApplyPending... kicks it in:
                QueueEffects(__instance, "Wounded");
                // Armour wear on the vanilla branch is 50% when the last hit was PlayerHit or Self
                // and 5% otherwise; it is applied before vanilla death handling runs.
                var armorPct3 = killedByOtherPlayer ? 0.50f : 0.05f;
                DamageEquippedArmorByPercent(__instance, armorPct3);

                // 2) Now store the streak and let vanilla take over:
                SetStreak(__instance, streak);
                if (DebugMode())
                    ValheimRoleplayLogger.LogInfo($"[VRP:Death] Passing through to vanilla OnDeath; streak now {streak}");

                // ApplyPendingOnSpawn applies Wounded after the vanilla respawn, and the stored
                // streak keeps growing by one with each Wounded death.
                return true;
            }
        }
    }
}
