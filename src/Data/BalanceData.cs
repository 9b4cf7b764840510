/*
 * Rewrites item stats in the game's object database from the active balance tables whenever that
 * database wakes or copies another one. Apply walks every item prefab, strips '$' from its shared
 * name and runs each adjustment in a fixed order. Each adjustment is wrapped, so a failure is
 * logged and skips only that step for that item. Most adjustments match table keys as substrings
 * of the cleaned name, so one key can hit many items and several keys can hit one item; where two
 * set the same field, the entry enumerated last wins. Trinket and durability rules go by item
 * type, regardless of the tables.
 */
using HarmonyLib;
using System.Collections.Generic;
using VRPCore.Helpers;

namespace VRPCore.Data
{
    /// <summary>
    /// Provides static data structures and methods for balancing game items by applying weight, food, weapon, and other overrides.
    /// Includes dictionaries for item weights, food stats, weapon damages, projectiles, and armor set removals.
    /// The Apply method iterates through all game items to modify their properties based on the defined overrides.
    /// </summary>
    public static class BalanceData
    {
        // Active balance state; the properties below read from it.
        public static BalanceConfig ActiveBalance = new BalanceConfig();

        /// <summary>
        /// Each table is read through ActiveBalance on every access, so replacing ActiveBalance
        /// takes effect on the next Apply. Apply expects every table it uses to be non-null.
        /// </summary>
        public static Dictionary<string, ItemWeight> ItemWeights => ActiveBalance.ItemWeights;

        public static Dictionary<string, FoodStats> FoodValues => ActiveBalance.FoodValues;

        public static Dictionary<string, WeaponStats> WeaponValues => ActiveBalance.WeaponValues;

        public static Dictionary<string, ProjectileStats> ProjectileValues => ActiveBalance.ProjectileValues;

        public static Dictionary<string, ItemOverride> ItemOverrides => ActiveBalance.ItemOverrides;

        public static Dictionary<string, WeaponOverride> WeaponOverrides => ActiveBalance.WeaponOverrides;

        public static HashSet<string> ArmorSetsToRemove => ActiveBalance.ArmorSetsToRemove;

        /// <summary>
        /// Applies balance overrides to game items in the database.
        /// Iterates through all items and adjusts weights, food stats, weapon damages, projectiles, set bonuses, and other properties
        /// based on the active overrides. Logs changes in debug mode.
        /// </summary>
        /// <param name="database">The game's item database to modify.</param>
        public static void Apply(ObjectDB database)
        {
            // An empty database is left alone. The patches below call Apply again on the next
            // Awake or CopyOtherDB.
            if (database == null || database.m_items == null || database.m_items.Count == 0)
            {
                if (VRPMod.DebugMode())
                    ZLog.LogWarning("[VRP] Balance application skipped because ObjectDB has no items.");
                return;
            }

            if (VRPMod.DebugMode())
                ZLog.Log($"[VRP] Applying balance data to {database.m_items.Count} items: {ItemWeights.Count} weights, {FoodValues.Count} foods, {ItemOverrides.Count} item overrides, {WeaponValues.Count} weapons, {ProjectileValues.Count} projectiles, {WeaponOverrides.Count} weapon overrides.");

            foreach (var item in database.m_items)
            {
                // Unity's bool conversion treats destroyed objects as null, so both null and
                // destroyed entries are skipped.
                var itemDrop = item ? item.GetComponent<ItemDrop>() : null;

                if (itemDrop)
                {
                    if (itemDrop.m_itemData?.m_shared != null)
                    {
                        // Keys are compared with the shared name after every '$' is removed, so
                        // "$item_axe_iron" becomes "item_axe_iron".
                        string cleanName = itemDrop.m_itemData.m_shared.m_name.Replace("$", "");
                        // Order matters where steps touch the same field. AdjustArmor runs after
                        // AdjustWeapons, so an item override's MovementSpeed replaces a weapon
                        // override's penalty. RemoveSetBonuses runs after AdjustArmor.
                        Run("AdjustWeights",     itemDrop, () => AdjustWeights(cleanName, itemDrop));
                        Run("AdjustFood",        itemDrop, () => AdjustFood(cleanName, itemDrop));
                        Run("AdjustTrinkets",    itemDrop, () => AdjustTrinkets(itemDrop));
                        Run("AdjustProjectiles", itemDrop, () => AdjustProjectiles(cleanName, itemDrop));
                        Run("AdjustWeapons",     itemDrop, () => AdjustWeapons(cleanName, itemDrop));
                        Run("AdjustArmor",       itemDrop, () => AdjustArmor(cleanName, itemDrop));
                        Run("AdjustDurability",  itemDrop, () => AdjustDurability(cleanName, itemDrop));
                        Run("RemoveSetBonuses",  itemDrop, () => RemoveSetBonuses(cleanName, itemDrop));
                    }
                }
            }

            if (VRPMod.DebugMode())
                ZLog.Log($"[VRP] Finished applying balance data.");
        }

        // Wrap a single per-item patch so an exception in any one adjustment skips that patch
        // for this item instead of aborting the whole balance application loop.
        private static void Run(string phase, ItemDrop id, System.Action action)
        {
            // The exception is logged and then swallowed. An item whose step fails keeps every
            // change made before the failing line.
            try { action(); }
            catch (System.Exception e)
            {
                // The log name falls back from the shared name to the object name, then to a
                // placeholder.
                var name = id?.m_itemData?.m_shared?.m_name ?? id?.name ?? "<null item>";
                ZLog.LogError($"[{phase}] failed on '{name}'");
                if (VRPMod.DebugMode()) ZLog.LogError(e.ToString());
            }
        }

        private static void AdjustWeights(string itemName, ItemDrop drop)
        {
            foreach (var entry in ItemWeights)
            {
                // This is a case-sensitive substring test. A key "arrow" applies to every cleaned
                // name containing "arrow", and each matching key is applied in turn.
                if (itemName.Contains(entry.Key))
                {
                    if (VRPMod.DebugMode())
                        ZLog.Log($"[VRP] Applying weight override '{entry.Key}' to '{itemName}'.");

                    // On a match the weight is always overwritten, while the stack size changes
                    // only when MaxStack has a value.
                    drop.m_itemData.m_shared.m_weight = entry.Value.Weight;
                    if (entry.Value.MaxStack.HasValue)
                        drop.m_itemData.m_shared.m_maxStackSize = entry.Value.MaxStack.Value;
                }
            }
        }

        private static void AdjustProjectiles(string itemName, ItemDrop drop)
        {
            foreach (var entry in ProjectileValues)
            {
                if (itemName.Contains(entry.Key))
                {
                    if (VRPMod.DebugMode())
                        ZLog.Log($"[VRP] Applying projectile override '{entry.Key}' to '{itemName}'.");

                    // Only the secondary attack's projectile prefab is edited, and only when
                    // RespawnItemOnHit is set. Matching items without such a projectile are left
                    // unchanged.
                    var projectile = drop.m_itemData.m_shared.m_secondaryAttack.m_attackProjectile?.GetComponent<Projectile>();
                    if (projectile != null && entry.Value.RespawnItemOnHit.HasValue)
                        projectile.m_respawnItemOnHit = entry.Value.RespawnItemOnHit.Value;
                }
            }
        }

        private static void AdjustFood(string itemName, ItemDrop drop)
        {
            foreach (var entry in FoodValues)
            {
                if (itemName.Contains(entry.Key))
                {
                    if (VRPMod.DebugMode())
                        ZLog.Log($"[VRP] Applying food override '{entry.Key}' to '{itemName}'.");

                    var shared = drop.m_itemData.m_shared;
                    // Each stat is overwritten only when its nullable has a value, so an entry can
                    // change one value and keep the rest.
                    if (entry.Value.Food.HasValue)       shared.m_food            = entry.Value.Food.Value;
                    if (entry.Value.Stamina.HasValue)    shared.m_foodStamina     = entry.Value.Stamina.Value;
                    if (entry.Value.Eitr.HasValue)        shared.m_foodEitr        = entry.Value.Eitr.Value;
                    if (entry.Value.BurnTime.HasValue)    shared.m_foodBurnTime    = entry.Value.BurnTime.Value;
                    if (entry.Value.Regen.HasValue)       shared.m_foodRegen       = entry.Value.Regen.Value;
                }
            }
        }

        private static void AdjustTrinkets(ItemDrop drop)
        {
            var shared = drop.m_itemData.m_shared;

            // This applies to every trinket, whatever the tables hold.
            if (shared.m_itemType == ItemDrop.ItemData.ItemType.Trinket)
            {
                // Remove adrenaline for trinkets
                shared.m_fullAdrenalineSE = null;
                shared.m_maxAdrenaline = 0;
            }
        }

        private static void AdjustWeapons(string itemName, ItemDrop drop)
        {
            foreach (var entry in WeaponOverrides)
            {
                if (itemName.Contains(entry.Key))
                {
                    if (VRPMod.DebugMode())
                        ZLog.Log($"[VRP] Applying weapon damage override '{entry.Key}' to '{itemName}'.");

                    var shared = drop.m_itemData.m_shared;
                    var damage = entry.Value;

                    // The damage sets are edited as local copies and assigned back after all
                    // fields are set. That write-back is what keeps the changes if these types are
                    // structs.
                    var damages = shared.m_damages;
                    var damagesPerLevel = shared.m_damagesPerLevel;

                    if (damage.Slash.HasValue) damages.m_slash = damage.Slash.Value;
                    if (damage.Pierce.HasValue) damages.m_pierce = damage.Pierce.Value;
                    if (damage.Blunt.HasValue) damages.m_blunt = damage.Blunt.Value;
                    if (damage.Chop.HasValue) damages.m_chop = damage.Chop.Value;
                    if (damage.Fire.HasValue) damages.m_fire = damage.Fire.Value;
                    if (damage.Frost.HasValue) damages.m_frost = damage.Frost.Value;
                    if (damage.Lightning.HasValue) damages.m_lightning = damage.Lightning.Value;
                    if (damage.Poison.HasValue) damages.m_poison = damage.Poison.Value;
                    if (damage.Spirit.HasValue) damages.m_spirit = damage.Spirit.Value;

                    // Only slash, pierce, blunt and chop have per-level overrides. Elemental and
                    // spirit per-level values stay as they are.
                    if (damage.SlashPerLevel.HasValue) damagesPerLevel.m_slash = damage.SlashPerLevel.Value;
                    if (damage.PiercePerLevel.HasValue) damagesPerLevel.m_pierce = damage.PiercePerLevel.Value;
                    if (damage.BluntPerLevel.HasValue) damagesPerLevel.m_blunt = damage.BluntPerLevel.Value;
                    if (damage.ChopPerLevel.HasValue) damagesPerLevel.m_chop = damage.ChopPerLevel.Value;

                    shared.m_damages = damages;
                    shared.m_damagesPerLevel = damagesPerLevel;

                    if (damage.BlockArmor.HasValue) shared.m_blockPower = damage.BlockArmor.Value;
                    if (damage.BlockForce.HasValue) shared.m_deflectionForce = damage.BlockForce.Value;
                    if (damage.ParryBonus.HasValue) shared.m_timedBlockBonus = damage.ParryBonus.Value;
                    if (damage.Backstab.HasValue) shared.m_backstabBonus = damage.Backstab.Value;
                    // The penalty is forced to be zero or negative, so 0.1 and -0.1 both become
                    // -0.1.
                    if (damage.MovementSpeedPenalty.HasValue)
                        shared.m_movementModifier = damage.MovementSpeedPenalty.Value <= 0 ? damage.MovementSpeedPenalty.Value : -System.Math.Abs(damage.MovementSpeedPenalty.Value);

                    // These two names, matched without regard to case, lose their attack status
                    // effect and get tool tier 2 whenever any weapon override key matches them.
                    // This happens once per matching key.
                    if (itemName.ContainsIgnoreCase("item_axe_silver2") || itemName.ContainsIgnoreCase("item_axe_iron2"))
                    {
                        shared.m_attackStatusEffect = null;
                        shared.m_toolTier = 2;
                    }
                    // Attack stamina is written only when the corresponding attack object exists.
                    if (damage.PrimaryUseStamina.HasValue && shared.m_attack != null) shared.m_attack.m_attackStamina = damage.PrimaryUseStamina.Value;
                    if (damage.SecondaryUseStamina.HasValue && shared.m_secondaryAttack != null) shared.m_secondaryAttack.m_attackStamina = damage.SecondaryUseStamina.Value;
                }
            }
        }

        private static void AdjustArmor(string itemName, ItemDrop drop)
        {
            foreach (var entry in ItemOverrides)
            {
                if (itemName.Contains(entry.Key))
                {
                    if (VRPMod.DebugMode())
                        ZLog.Log($"[VRP] Applying item override '{entry.Key}' to '{itemName}'.");

                    var shared = drop.m_itemData.m_shared;
                    var o = entry.Value;
                    if (o.Armor.HasValue)             shared.m_armor             = o.Armor.Value;
                    if (o.MaxQuality.HasValue)         shared.m_maxQuality        = o.MaxQuality.Value;
                    // RemoveSetBonus can only clear the set name. Unlike RemoveSetBonuses, it
                    // leaves the set size and the set status effect as they were.
                    if (o.RemoveSetBonus)             shared.m_setName           = string.Empty;
                    if (o.EitrRegenModifier.HasValue)  shared.m_eitrRegenModifier  = o.EitrRegenModifier.Value;
                    // Written as given, without the sign forcing that AdjustWeapons applies to its
                    // penalty.
                    if (o.MovementSpeed.HasValue)      shared.m_movementModifier  = o.MovementSpeed.Value;
                }
            }
        }

        private static void AdjustDurability(string itemName, ItemDrop drop)
        {
            var sharedData = drop.m_itemData.m_shared;
            var type = sharedData.m_itemType;

            // Only repairable items of the patch types are changed, and the repair flag is turned
            // off below. A second Apply on the same data therefore skips these items instead of
            // multiplying their durability again.
            if (ItemTypeHash.DurabilityPatchTypes.Contains(type) && sharedData.m_canBeReparied)
            {
                // Bring weapons to 200
                if (ItemTypeHash.WeaponTypes.Contains(type))
                    sharedData.m_maxDurability = 200f;
                // Cap durability at 1500
                if (sharedData.m_maxDurability > 1500f)
                    sharedData.m_maxDurability = 1500f;

                sharedData.m_canBeReparied = false;
                // Traces: a weapon type other than Tool goes to 200, then 1000. A Tool outside
                // WeaponTypes at 2000 is capped to 1500, then becomes 15000. Any other patch type
                // at 400 becomes 2000.
                float multiplier = (type == ItemDrop.ItemData.ItemType.Tool) ? 10f : 5f;
                sharedData.m_maxDurability *= multiplier;

                if (VRPMod.DebugMode())
                    ZLog.Log($"Adjusted durability: {sharedData.m_name} to {sharedData.m_maxDurability} (type {type})");
            }

            // Applies to every armor type, whether or not it was repairable.
            if (ItemTypeHash.ArmorTypes.Contains(type))
                sharedData.m_equipDuration = 3f;
        }

        private static void RemoveSetBonuses(string itemName, ItemDrop drop)
        {
            foreach (var setArmorMatch in ArmorSetsToRemove)
            {
                // Both tests must pass: the cleaned item name contains the key, and the item's set
                // name contains it ignoring case. The first key that passes both clears the set
                // and stops the loop.
                if (itemName.Contains(setArmorMatch))
                {
                    var sharedData = drop.m_itemData.m_shared;

                    if (sharedData.m_setName.ContainsIgnoreCase(setArmorMatch))
                    {
                        sharedData.m_setName = string.Empty;
                        sharedData.m_setSize = 0;
                        sharedData.m_setStatusEffect = null;

                        if (VRPMod.DebugMode())
                            ZLog.Log($"Set bonus removed from item: {sharedData.m_name} (matched: {setArmorMatch})");
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Harmony patch for the ObjectDB.Awake postfix method, applying balance data to game items whenever the ObjectDB is loaded.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
    public static class ObjectDB_Awake_Patch
    {
        /// <summary>
        /// Runs after the original Awake, so it sees the item list Awake leaves behind.
        /// </summary>
        public static void Postfix(ObjectDB __instance)
        {
            BalanceData.Apply(__instance);
        }
    }

    /// <summary>
    /// Harmony patch for the ObjectDB.CopyOtherDB postfix method, applying balance data to game items whenever the ObjectDB is copied.
    /// Ensures balance data is applied when the ObjectDB is updated or copied during runtime.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
    public static class ObjectDB_CopyOtherDB_Patch
    {
        /// <summary>
        /// Apply runs again after every copy. The table writes repeat the same values, and the
        /// cleared repair flag keeps durability from being multiplied a second time.
        /// </summary>
        public static void Postfix(ObjectDB __instance)
        {
            BalanceData.Apply(__instance);
        }
    }
}
