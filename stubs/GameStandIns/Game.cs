// Stand-in for the game's own types (the assembly the mod patches): only the members the mod calls.
// Methods that the mod patches keep their names and parameters and are never inlined, so Harmony's
// patches run; their bodies do the plain part of the game's work that the mod's patches rely on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using NoInline = System.Runtime.CompilerServices.MethodImplAttribute;

/// <summary>
/// Imitates the game's classes with their fields and short bodies that keep state in memory or on
/// the network object's ZDO. Awake methods set static instance fields such as ObjectDB, Game,
/// Minimap, InventoryGui, MessageHud, ZoneSystem and EnvMan, and fetch sibling components. Lookups
/// through ObjectDB.instance, such as SEMan.AddStatusEffect by hash or Player.GetAvailableRecipes,
/// find nothing until ObjectDB.Awake has run. Status effects pass from ObjectDB templates into each
/// character's SEMan as copies. Crafting and picking clone an ItemData into the player's Inventory,
/// while wards, doors and pickables switch flags on the ZDO.
/// </summary>
public static class ZLog
{
    public static void Log(object o) => Debug.Log(o);
    public static void LogWarning(object o) => Debug.LogWarning(o);
    public static void LogError(object o) => Debug.LogError(o);
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public long m_creator;
    public ZNetView m_nview;
    public Heightmap.Biome m_onlyInBiome;
    public Requirement[] m_resources = Array.Empty<Requirement>();

    public void Awake() => m_nview = GetComponent<ZNetView>();

    [NoInline(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid) { m_creator = uid; m_nview?.GetZDO()?.Set("creator", uid); }

    /// <summary>
    /// Empty here, so nothing drops; the game's method spawns the piece's recoverable requirements
    /// as items when the piece is removed.
    /// </summary>
    [NoInline(MethodImplOptions.NoInlining)]
    public void DropResources() { }


    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;

        [NoInline(MethodImplOptions.NoInlining)]
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public Sprite m_icon;
    public float m_ttl;
    public float m_time;
    public Character m_character;
}

public class SE_Stats : StatusEffect
{
    public float m_repeatInterval;
    public float m_speedModifier;
    public float m_tickInterval;
    public float m_healthPerTick;
    public float m_addMaxCarryWeight;
    public float m_damageModifier = 1f;
    public float m_cooldown;
    public string m_repeatMessage = "";
    public List<HitData.DamageModPair> m_mods = new List<HitData.DamageModPair>();
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public int m_minStationLevel = 1;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = Array.Empty<Piece.Requirement>();
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public float m_durability = 100f;
        public string m_crafterName = "";
        public GameObject m_dropPrefab;

        public ItemData Clone() { var c = (ItemData)MemberwiseClone(); return c; }
        public Sprite GetIcon() => m_shared.m_icons.FirstOrDefault();
        public float GetMaxDurability() => m_shared.m_maxDurability + Math.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;

        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo = 9, Customization, Legs, Hands, Trophie, TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Attach_Atgeir, Fish, TwoHandedWeaponLeft, AmmoNonEquipable, Trinket }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public StatusEffect m_consumeStatusEffect;
            public Sprite[] m_icons = Array.Empty<Sprite>();
            public float m_armor;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public bool m_useDurability;
            public bool m_canBeReparied = true;
            public float m_food, m_foodStamina, m_foodEitr, m_foodBurnTime, m_foodRegen;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_blockPower, m_deflectionForce, m_timedBlockBonus, m_backstabBonus, m_movementModifier, m_eitrRegenModifier, m_equipDuration;
            public int m_toolTier;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public StatusEffect m_attackStatusEffect;
            public StatusEffect m_fullAdrenalineSE;
            public float m_maxAdrenaline;
            public string m_setName = "";
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
        }
    }
}

public class Attack { public float m_attackStamina = 10f; public GameObject m_attackProjectile; }

public class Projectile : MonoBehaviour { public bool m_respawnItemOnHit; }

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);
    public static string GetPrefabName(string name) { int i = name.IndexOf("(Clone)", StringComparison.Ordinal); return (i >= 0 ? name.Substring(0, i) : name).Trim(); }
}

public enum PlayerStatType { Deaths, DeathByUndefined, DeathByEnemyHit, DeathByPlayerHit, DeathByFall, DeathByDrowning, DeathByBurning, DeathByFreezing, DeathByPoisoned, DeathByWater, DeathBySmoke, DeathByEdgeOfWorld, DeathByImpact, DeathByCart, DeathByTree, DeathBySelf, DeathByStructural, DeathByTurret, DeathByBoat, DeathByStalagtite }

public class EffectList
{
    public EffectData[] m_effectPrefabs = Array.Empty<EffectData>();
    public class EffectData { public GameObject m_prefab; }
}

public class CircleProjector : MonoBehaviour { public float m_radius; }
public class ZSyncAnimation : MonoBehaviour
{
    public void SetBool(string name, bool value) { }
}

public class Chat : Terminal
{
    public static Chat instance;
    /// <summary>
    /// Always false in this stub, whereas the game returns whether the chat input field has focus.
    /// </summary>
    public bool HasFocus() => false;
}

public class Console : Terminal
{
    public static Console instance;
    public void Print(string text) => AddString(text);
}

public static class TextInput
{
    /// <summary>
    /// Always false here; the game reports whether its text-entry dialog is open.
    /// </summary>
    public static bool IsVisible() => false;
}

public class CraftingStation : MonoBehaviour { public string m_name = ""; }

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    [NoInline(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;

    [NoInline(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = other.m_items.ToList();
        m_recipes = other.m_recipes.ToList();
        m_StatusEffects = other.m_StatusEffects.ToList();
    }

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i.name == name);
    public GameObject GetItemPrefab(int hash) => m_items.FirstOrDefault(i => i.name.GetStableHashCode() == hash);
    public StatusEffect GetStatusEffect(int hash) => m_StatusEffects.FirstOrDefault(s => s.name.GetStableHashCode() == hash);
}

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512, BiomesMask = 895 }
}

public class HitData
{
    public enum DamageType { Blunt = 1, Slash = 2, Pierce = 4, Chop = 8, Pickaxe = 16, Fire = 32, Frost = 64, Lightning = 128, Poison = 256, Spirit = 512 }
    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }
    public struct DamageModPair { public DamageType m_type; public DamageModifier m_modifier; }
    public struct DamageTypes { public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit; }
    public float m_damage;
    public HitType m_hitType;
    public enum HitType { Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Freezing, Poisoned, Water, Smoke, EdgeOfWorld, Impact, Cart, Tree, Self, Structural, Turret, Boat, Stalagtite, Catapult, CinderFire, AshlandsOcean }
}

public class Character : MonoBehaviour
{
    public ZNetView m_nview;
    public SEMan m_seman;
    public HitData m_lastHit;
    public float m_maxAirAltitude;
    public bool m_groundContact;
    public float m_fallDamage;

    public virtual void Awake() { m_nview = GetComponent<ZNetView>(); m_seman = new SEMan(this); }

    /// <summary>Landing: the fall height past 4 m, over 16 m, clamped to 0..1, is the share of max health lost.</summary>
    [NoInline(MethodImplOptions.NoInlining)]
    public void UpdateGroundContact(float dt)
    {
        if (!m_groundContact) return;
        float fall = m_maxAirAltitude - transform.position.y;
        m_fallDamage = fall > 4f ? Mathf.Clamp01((fall - 4f) / 16f) * 100f : 0f;
        m_maxAirAltitude = transform.position.y;
        m_groundContact = false;
    }

    [NoInline(MethodImplOptions.NoInlining)]
    public static bool InInterior(Transform me) => me.position.y > 3000f;

    public bool IsOwner() => m_nview == null || m_nview.IsOwner();
    public SEMan GetSEMan() => m_seman;
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) => MessageHud.instance?.ShowMessage(type, msg, amount, icon);
    public virtual string GetHoverName() => name;
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory("Inventory", 8, 4);
    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new List<Player>();
    public string m_playerName = "";
    public long m_playerID;
    public Heightmap.Biome m_currentBiome;
    public PieceTable m_buildPieces;
    public bool m_placeMode;
    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;
    public float m_hardDeathCooldown = 10f;
    public float m_perfectBlockStaminaDrain;
    public float m_swimDepth = 1.5f;
    public float m_timeSinceDeath = 999f;
    public bool m_intro;
    public bool m_pvp;
    public ZSyncAnimation m_zanim;
    public GameObject m_hovering;
    public Ship m_controlledShip;
    public ItemDrop.ItemData m_chestItem, m_legItem, m_helmetItem, m_shoulderItem;
    public readonly List<string> m_deathEffects = new List<string>();
    public readonly List<Food> m_foods = new List<Food>();
    public readonly HashSet<string> m_shownTutorials = new HashSet<string>();

    public class Food
    {
        public string m_name;
        public ItemDrop.ItemData m_item;
        public float m_health;
        public float m_stamina;
        public float m_eitr;
    }

    [NoInline(MethodImplOptions.NoInlining)]
    public override void Awake() { base.Awake(); m_zanim = GetComponent<ZSyncAnimation>(); s_players.Add(this); }

    /// <summary>
    /// Empty here, as are FixedUpdate, OnSpawned and UpdateBiome below, so none of the game's
    /// per-frame player logic, spawn handling or biome tracking runs unless a patch adds it.
    /// </summary>
    [NoInline(MethodImplOptions.NoInlining)]
    public void Update() { }

    [NoInline(MethodImplOptions.NoInlining)]
    public void FixedUpdate() { }

    [NoInline(MethodImplOptions.NoInlining)]
    public void OnSpawned(bool spawnValkyrie) { }

    [NoInline(MethodImplOptions.NoInlining)]
    public bool HaveSeenTutorial(string name) => m_shownTutorials.Contains(name);

    [NoInline(MethodImplOptions.NoInlining)]
    public void UpdateBiome(float dt) { }

    [NoInline(MethodImplOptions.NoInlining)]
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP; stamina = 50f; eitr = 0f;
        foreach (var food in m_foods) { hp += food.m_health; stamina += food.m_stamina; eitr += food.m_eitr; }
    }

    [NoInline(MethodImplOptions.NoInlining)]
    public void SetPlaceMode(PieceTable buildPieces) { m_buildPieces = buildPieces; m_placeMode = buildPieces != null; }

    [NoInline(MethodImplOptions.NoInlining)]
    public bool InPlaceMode() => m_placeMode;

    [NoInline(MethodImplOptions.NoInlining)]
    public void GetAvailableRecipes(ref List<Recipe> available)
    {
        available.AddRange(ObjectDB.instance?.m_recipes.Where(r => r.m_enabled) ?? Enumerable.Empty<Recipe>());
    }

    [NoInline(MethodImplOptions.NoInlining)]
    public void StartDoodadControl(ShipControlls shipControl) { }

    /// <summary>Uses the item up: consumables leave the inventory one at a time.</summary>
    [NoInline(MethodImplOptions.NoInlining)]
    public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) return false;
        inventory.RemoveOneItem(item);
        return true;
    }

    [NoInline(MethodImplOptions.NoInlining)]
    public void OnDeath() { m_nview?.GetZDO()?.Set("dead", true); }

    public void CreateDeathEffects() => m_deathEffects.Add(MessageFormatPos(transform.position));
    private static string MessageFormatPos(Vector3 p) => $"{p.x} {p.y} {p.z}";
    /// <summary>
    /// Fixed false here, like IsTeleporting, and StartEmote always returns true; the game's
    /// versions read the player's actual state.
    /// </summary>
    public bool InCutscene() => false;
    public bool IsTeleporting() => false;
    public bool IsPVPEnabled() => m_pvp;
    public void SetPVP(bool enabled) => m_pvp = enabled;
    public void SetIntro(bool intro) => m_intro = intro;
    public bool StartEmote(string emote, bool oneshot = true) => true;
    public GameObject GetHoverObject() => m_hovering;
    public Ship GetControlledShip() => m_controlledShip;
    public static void GetPlayersInRange(Vector3 point, float range, List<Player> players) =>
        players.AddRange(GetAllPlayers().Where(p => Vector3.Distance(p.transform.position, point) < range));
    public long GetPlayerID() => m_playerID;
    public string GetPlayerName() => m_playerName;
    public override string GetHoverName() => m_playerName;
    public static Player GetPlayer(long playerID) => GetAllPlayers().FirstOrDefault(p => p.m_playerID == playerID);
    public static List<Player> GetAllPlayers() { s_players.RemoveAll(p => !p); return s_players; }
}

/// <summary>A character's running status effects: copies of the templates that ObjectDB holds.</summary>
public class SEMan
{
    private readonly Character _character;
    public readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    public SEMan(Character character) { _character = character; }
    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;
    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.FirstOrDefault(s => s.name.GetStableHashCode() == nameHash);

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, int worldLevel = -1)
    {
        var template = ObjectDB.instance?.GetStatusEffect(nameHash);
        return template == null ? null : AddStatusEffect(template, resetTime);
    }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        var running = GetStatusEffect(statusEffect.name.GetStableHashCode());
        if (running != null) { if (resetTime) running.m_time = 0f; return running; }
        var copy = (StatusEffect)statusEffect.MemberwiseCopy();
        copy.m_character = _character;
        m_statusEffects.Add(copy);
        return copy;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => m_statusEffects.RemoveAll(s => s.name.GetStableHashCode() == nameHash) > 0;
}

public class Inventory
{
    private readonly string _name;
    public int m_width;
    public int m_height;
    public readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, int w, int h) { _name = name; m_width = w; m_height = h; }
    /// <summary>
    /// Empty here; the game's method reacts to the change, for example by recomputing the
    /// inventory's weight and invoking its change callback.
    /// </summary>
    public void Changed() { }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public string GetName() => _name;

    /// <summary>Adds to a stack of the same name first, then to a new slot while one is free.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        var stack = m_inventory.FirstOrDefault(i => i.m_shared.m_name == item.m_shared.m_name && i.m_stack + item.m_stack <= i.m_shared.m_maxStackSize);
        if (stack != null) { stack.m_stack += item.m_stack; return true; }
        if (m_inventory.Count >= m_width * m_height) return false;
        m_inventory.Add(item);
        return true;
    }

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true) =>
        m_inventory.Where(i => i.m_shared.m_name == name && (quality < 0 || i.m_quality == quality)).Sum(i => i.m_stack);

    public bool HaveItem(string name, bool matchWorldLevel = true) => CountItems(name) > 0;

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (var item in m_inventory.Where(i => i.m_shared.m_name == name && (itemQuality < 0 || i.m_quality == itemQuality)).ToList())
        {
            int take = Math.Min(item.m_stack, amount);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) m_inventory.Remove(item);
            if (amount <= 0) return;
        }
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Contains(item)) return false;
        if (--item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }
}

public class PlayerProfile
{
    private readonly string _name;
    private readonly long _playerID;
    public PlayerProfile(string name, long playerID) { _name = name; _playerID = playerID; }
    public string GetName() => _name;
    public long GetPlayerID() => _playerID;
    public void SetLogoutPoint(Vector3 point) { }
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public PlayerProfile m_playerProfile;
    public bool m_firstSpawn = true;
    public float m_respawnIn = -1f;
    public void IncrementPlayerStat(PlayerStatType stat, float amount = 1f) { }
    public void RequestRespawn(float delay, bool afterDeath = false) => m_respawnIn = delay;

    [NoInline(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;

    public PlayerProfile GetPlayerProfile() => m_playerProfile;
    /// <summary>
    /// Only sets the connection status here and ignores both arguments; the game's Logout also
    /// saves when asked and returns to the start scene.
    /// </summary>
    public void Logout(bool save = true, bool changeToStartScene = true) => ZNet.m_connectionStatus = ZNet.ConnectionStatus.ErrorDisconnected;
}

public class Localization
{
    public static Localization instance = new Localization();
    public readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    public void AddWord(string key, string value) => m_translations[key] = value;
    /// <summary>
    /// Returns text unchanged and never reads m_translations, unlike the game, which replaces
    /// $-prefixed tokens with their translations.
    /// </summary>
    public string Localize(string text) => text;
}

public class PrivateArea : MonoBehaviour, Interactable
{
    public static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();
    public ZNetView m_nview;
    public Piece m_piece;
    public string m_name = "Ward";
    public float m_radius = 10f;
    public bool m_useInteractAnimation;
    public EffectList m_flashEffect = new EffectList();
    public CircleProjector m_areaMarker;
    private List<KeyValuePair<long, string>> _permitted = new List<KeyValuePair<long, string>>();

    public List<KeyValuePair<long, string>> GetPermittedPlayers() => _permitted;
    public void SetPermittedPlayers(List<KeyValuePair<long, string>> players) => _permitted = players;
    public string GetCreatorName() => m_nview?.GetZDO()?.GetString("creatorName");
    public void FlashShield(bool flashShield) { }

    [NoInline(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        m_allAreas.Add(this);
        m_nview?.Register<long>("ToggleEnabled", (sender, playerID) => m_nview.GetZDO().Set(ZDOVars.s_enabled, !IsEnabled()));
        m_nview?.Register<bool>("FlashShield", (sender, flashShield) => { });
    }

    [NoInline(MethodImplOptions.NoInlining)]
    public string GetHoverText() => m_name + (IsEnabled() ? " (active)" : " (inactive)");

    [NoInline(MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    [NoInline(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid human, bool hold, bool alt)
    {
        if (hold) return false;
        m_nview.InvokeRPC("ToggleEnabled", m_piece?.m_creator ?? 0L);
        return true;
    }

    /// <summary>True unless an enabled ward covering the point does not permit the local player.</summary>
    [NoInline(MethodImplOptions.NoInlining)]
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long id = Player.m_localPlayer?.GetPlayerID() ?? 0L;
        return !m_allAreas.Any(a => a && a.IsEnabled() && a.IsInside(point, radius) && !a.IsPermitted(id));
    }

    [NoInline(MethodImplOptions.NoInlining)]
    public void UpdateStatus() { }

    public bool IsEnabled() => m_nview != null && m_nview.GetZDO().GetBool(ZDOVars.s_enabled);
    public void SetEnabled(bool enabled) => m_nview.GetZDO().Set(ZDOVars.s_enabled, enabled);
    public bool IsInside(Vector3 point, float radius) => Vector3.Distance(transform.position, point) < m_radius + radius;
    public bool IsPermitted(long playerID) => (m_piece != null && m_piece.m_creator == playerID) || _permitted.Any(p => p.Key == playerID);
}

public class TombStone : MonoBehaviour
{
    public ZNetView m_nview;
    public Container m_container;
    public string m_text = "";
    public TMP_Text m_worldText = new TextMeshProUGUI();
    public StatusEffect m_lootStatusEffect;

    [NoInline(MethodImplOptions.NoInlining)]
    public void Awake() { m_nview = GetComponent<ZNetView>(); m_container = GetComponent<Container>(); }

    [NoInline(MethodImplOptions.NoInlining)]
    public void Start() { }

    [NoInline(MethodImplOptions.NoInlining)]
    public void Setup(string ownerName, long ownerUID)
    {
        m_nview.GetZDO().Set("ownerName", ownerName);
        m_nview.GetZDO().Set("owner", ownerUID);
    }

    [NoInline(MethodImplOptions.NoInlining)]
    public string GetHoverText() => m_text + " " + m_nview.GetZDO().GetString("ownerName");

    [NoInline(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt) => !hold;
}

public class Container : MonoBehaviour
{
    public ZNetView m_nview;
    public Piece m_piece;
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public Inventory m_inventory;

    [NoInline(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        m_inventory = new Inventory(m_name, m_width, m_height);
    }

    [NoInline(MethodImplOptions.NoInlining)]
    public bool CheckAccess(long playerID) => m_piece == null || m_piece.m_creator == 0 || m_piece.m_creator == playerID;

    [NoInline(MethodImplOptions.NoInlining)]
    public void RPC_RequestOpen(long uid, long playerID) { }

    public Inventory GetInventory() => m_inventory;
}

public class Terminal : MonoBehaviour
{
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleEventArgs
    {
        public string[] Args;
        public Terminal Context;
        public ConsoleEventArgs(string line, Terminal context) { Args = line.Split(' '); Context = context; }
        public int Length => Args.Length;
        public string this[int i] => Args[i];
    }

    public class ConsoleCommand
    {
        public string Command;
        public string Description;
        public bool IsCheat;
        private readonly ConsoleEvent _action;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            Command = command; Description = description; _action = action; IsCheat = isCheat;
            commands[command.ToLower()] = this;
        }

        /// <summary>
        /// Always true here and skipAllowedCheck is ignored; the game's check rejects cheat
        /// commands while cheats are off.
        /// </summary>
        [NoInline(MethodImplOptions.NoInlining)]
        public bool IsValid(Terminal context, bool skipAllowedCheck = false) => true;

        public void RunAction(ConsoleEventArgs args) => _action?.Invoke(args);
    }

    [NoInline(MethodImplOptions.NoInlining)]
    public void InitTerminal() { }

    [NoInline(MethodImplOptions.NoInlining)]
    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        var parts = text.Split(' ');
        if (commands.TryGetValue(parts[0].ToLower(), out var command) && command.IsValid(this, skipAllowedCheck))
            command.RunAction(new ConsoleEventArgs(text, this));
    }

    /// <summary>
    /// Writes to the Unity log here, not to the terminal's on-screen output as the game does.
    /// </summary>
    public void AddString(string text) => Debug.Log(text);
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public float m_exploreRadius = 100f;
    public float m_exploreTimer;
    public float m_exploreInterval = 2f;
    public GameObject m_smallRoot = new GameObject("small");
    public GameObject m_largeRoot = new GameObject("large");
    public void Explore(Vector3 p, float radius) => m_explored.Add((p, radius));
    public readonly List<(Vector3 position, float radius)> m_explored = new List<(Vector3 position, float radius)>();

    public void Awake() => instance = this;

    [NoInline(MethodImplOptions.NoInlining)]
    public void Update() { }

    [NoInline(MethodImplOptions.NoInlining)]
    public void UpdateExplore(float dt, Player player)
    {
        m_exploreTimer += dt;
        if (m_exploreTimer < m_exploreInterval) return;
        m_exploreTimer = 0f;
        Explore(player.transform.position, m_exploreRadius);
    }
}

public class PlayerCustomizaton : MonoBehaviour
{
    public int m_beardIndex;
    public int GetBeardIndex() => m_beardIndex;
    public void SetBeard(int index) => m_beardIndex = index;

    [NoInline(MethodImplOptions.NoInlining)]
    public void OnBeardLeft() => m_beardIndex--;

    [NoInline(MethodImplOptions.NoInlining)]
    public void OnBeardRight() => m_beardIndex++;
}

public class Fireplace : MonoBehaviour
{
    public ZNetView m_nview;
    public float m_maxFuel = 10f;
    public float m_secPerFuel = 3f;

    [NoInline(MethodImplOptions.NoInlining)]
    public void Awake() => m_nview = GetComponent<ZNetView>();

    [NoInline(MethodImplOptions.NoInlining)]
    public void UpdateFireplace() { }

    public bool IsBurning() => m_nview.GetZDO().GetFloat("fuel") > 0f;
}

public class Door : MonoBehaviour, Interactable
{
    public ZNetView m_nview;
    public ItemDrop m_keyItem;

    [NoInline(MethodImplOptions.NoInlining)]
    public void Awake() => m_nview = GetComponent<ZNetView>();

    [NoInline(MethodImplOptions.NoInlining)]
    public bool HaveKey(Humanoid player, bool message = true) =>
        m_keyItem == null || player.GetInventory().HaveItem(m_keyItem.m_itemData.m_shared.m_name);

    [NoInline(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || !PrivateArea.CheckAccess(transform.position) || (m_keyItem != null && !HaveKey(character))) return false;
        m_nview.GetZDO().Set("state", m_nview.GetZDO().GetInt("state") == 0 ? 1 : 0);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public class Switch : MonoBehaviour { }

public class ShipControlls : MonoBehaviour
{
    public Ship m_ship;

    [NoInline(MethodImplOptions.NoInlining)]
    public string GetHoverText() => "Steer";

    public Component GetControlledComponent() => m_ship;
}

public class Ship : MonoBehaviour
{
    public ZNetView m_nview;
    public void Awake() => m_nview = GetComponent<ZNetView>();

    [NoInline(MethodImplOptions.NoInlining)]
    public void OnDestroyed() { }

    public static Ship s_localShip;
    public static Ship GetLocalShip() => s_localShip;
    public bool IsOwner() => m_nview == null || m_nview.IsOwner();
}

public class Vagon : MonoBehaviour
{
    public ZNetView m_nview;
    public void Awake() => m_nview = GetComponent<ZNetView>();

    [NoInline(MethodImplOptions.NoInlining)]
    public void AttachTo(GameObject go) { }
}

public class WearNTear : MonoBehaviour
{
    public ZNetView m_nview;
    public void Awake() => m_nview = GetComponent<ZNetView>();

    [NoInline(MethodImplOptions.NoInlining)]
    public void OnPlaced() { }

    public bool Destroy(HitData hitData = null, bool blockDrop = false) { UnityEngine.Object.Destroy(gameObject); return true; }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Recipe m_craftRecipe;
    public UnityEngine.UI.Toggle m_pvp;
    public void Awake() => instance = this;

    /// <summary>
    /// Fixed true here; the game checks the inventory for damaged items that the nearby station can
    /// repair.
    /// </summary>
    [NoInline(MethodImplOptions.NoInlining)]
    public bool HaveRepairableItems() => true;

    [NoInline(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        if (m_craftRecipe?.m_item == null) return;
        var item = m_craftRecipe.m_item.m_itemData.Clone();
        item.m_stack = m_craftRecipe.m_amount;
        item.m_crafterName = player.GetPlayerName();
        player.GetInventory().AddItem(item);
    }
}

public class Trader : MonoBehaviour
{
    [NoInline(MethodImplOptions.NoInlining)]
    public void Start() { }
}

public class TextViewer : MonoBehaviour
{
    public enum Style { Rune, Intro, Raven }
    public string m_shownText;

    [NoInline(MethodImplOptions.NoInlining)]
    public void ShowText(Style style, string topic, string textId, bool autoHide) => m_shownText = textId;
}

public class PieceTable : MonoBehaviour
{
}

public class Pickable : MonoBehaviour, Interactable
{
    public ZNetView m_nview;
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public float m_respawnTimeMinutes;
    public GameObject m_hideWhenPicked;
    public bool m_useInteractAnimation;
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
    public void Awake() => m_nview = GetComponent<ZNetView>();

    [NoInline(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (repeat || m_nview.GetZDO().GetBool("picked")) return false;
        m_nview.GetZDO().Set("picked", true);
        var drop = m_itemPrefab?.GetComponent<ItemDrop>();
        if (drop != null) { var item = drop.m_itemData.Clone(); item.m_stack = m_amount; character.GetInventory().AddItem(item); }
        return true;
    }
}

public class Plant : MonoBehaviour
{
    public string m_name = "";
    public float m_minScale = 1f;
    public float m_maxScale = 1f;
    public bool m_needCultivatedGround;
    public float m_growTime = 10f;
    public GameObject[] m_grownPrefabs = Array.Empty<GameObject>();
}

public class MapTable : MonoBehaviour
{
    /// <summary>
    /// Both return true without touching the map; the game's versions read the table's stored map
    /// into the minimap or write explored areas to it.
    /// </summary>
    [NoInline(MethodImplOptions.NoInlining)]
    public bool OnRead(Switch caller, Humanoid user, ItemDrop.ItemData item, bool showMessage) => true;

    [NoInline(MethodImplOptions.NoInlining)]
    public bool OnWrite(Switch caller, Humanoid user, ItemDrop.ItemData item) => true;
}

public class Incinerator : MonoBehaviour
{
    public Container m_container;
    public void Awake() => m_container = GetComponent<Container>();

    [NoInline(MethodImplOptions.NoInlining)]
    public void Incinerate(long uid) => m_container?.GetInventory().GetAllItems().Clear();
}

public class FejdStartup : MonoBehaviour
{
    public GameObject m_connectionFailedPanel = new GameObject("ConnectionFailed");
    public TMP_Text m_connectionFailedError = new TextMeshProUGUI();

    [NoInline(MethodImplOptions.NoInlining)]
    public void ShowConnectError() { m_connectionFailedPanel.SetActive(true); m_connectionFailedError.text = ZNet.m_connectionStatus.ToString(); }
}

public class Bed : MonoBehaviour
{
    public long m_owner;
    public long GetOwner() => m_owner;

    [NoInline(MethodImplOptions.NoInlining)]
    public string GetHoverText() => "Bed";
}

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;
    public readonly List<string> m_messages = new List<string>();
    public enum MessageType { TopLeft = 1, Center }
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool showTime = false, bool addLineBreak = false) => m_messages.Add(text);

    public void Start() => ZRoutedRpc.instance?.Register<int, string>("ShowMessage", (sender, type, text) => ShowMessage((MessageType)type, text));
    public void Awake() => instance = this;

    [NoInline(MethodImplOptions.NoInlining)]
    public void QueueUnlockMsg(Sprite icon, string topic, string description) => m_messages.Add(topic + ": " + description);
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    /// <summary>
    /// Always false here; the game returns whether its in-game menu is open.
    /// </summary>
    public static bool IsVisible() => false;

    [NoInline(MethodImplOptions.NoInlining)]
    public void OnCurrentPlayers() { }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public readonly HashSet<string> m_globalKeys = new HashSet<string>();
    public void Awake() => instance = this;
    public void SetGlobalKey(string name) => m_globalKeys.Add(name);
    public void ResetGlobalKeys() => m_globalKeys.Clear();
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public long m_dayLengthSec = 1200;

    [NoInline(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;
}
