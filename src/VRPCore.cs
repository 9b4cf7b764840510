/*
 * Boots the plugin. Awake binds each setting in the BepInEx config file and registers it with
 * ServerSync so the server's values reach clients. It also wires the five synced YAML strings to
 * YamlDataManager handlers, initializes YamlDataManager with the YAML directory, applies the
 * assembly's Harmony patches and starts watchers that reload settings and YAML files when they
 * change. The patch classes enforce a version handshake: each new connection registers and fires
 * VRPCore_VersionCheck, and the server refuses peer info from connections not in
 * RpcHandlers.ValidatedPeers. Whenever the connection-failed panel shows, ConnectionError is
 * appended to its message.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ServerSync;
using VRPCore.Data;
using VRPCore.Patches;
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace VRPCore;

[BepInPlugin(ModGUID, ModName, ModVersion)]
[BepInDependency("com.jotunn.jotunn")]
public class VRPMod : BaseUnityPlugin
{
    internal const string ModName = "VRPCore";
    internal const string ModVersion = "3.0.2";
    internal const string Author = "Meldevia";
    private const string ModGUID = Author + "." + ModName;
    private static readonly string ConfigFileName = ModGUID + ".cfg";
    /// <summary>
    /// Full path of the plugin's own cfg file, checked by ReadConfigValues before each reload.
    /// </summary>
    private static readonly string ConfigFileFullPath = Paths.ConfigPath + Path.DirectorySeparatorChar + ConfigFileName;
    public static readonly string YamlConfigDirectory = Path.Combine(Paths.ConfigPath, "ValheimRoleplay");
    /// <summary>
    /// Set at the start of Awake; the null! initializer only silences nullability warnings until
    /// then.
    /// </summary>
    public static VRPMod Instance = null!;

    /// <summary>
    /// Keyed by ModGUID, so UnpatchSelf in OnDestroy removes only the patches made under this id.
    /// </summary>
    private readonly Harmony _harmony = new(ModGUID);

    /// <summary>
    /// Held for the plugin's life: a watcher nothing references is collected and raises no more
    /// events.
    /// </summary>
    private FileSystemWatcher _configWatcher = null!;
    private FileSystemWatcher _yamlWatcher = null!;

    /// <summary>
    /// The minimum required version and the current version are the same value, so a peer on an
    /// older version fails ServerSync's check.
    /// </summary>
    private static readonly ConfigSync ConfigSync = new(ModGUID) { DisplayName = ModName, CurrentVersion = ModVersion, MinimumRequiredVersion = ModVersion };
    /// <summary>
    /// Each synced string starts empty and is identified by its key, which must match on server and
    /// client; Awake routes its ValueChanged event to the matching YamlDataManager handler.
    /// </summary>
    public static CustomSyncedValue<string> SyncedBalanceYaml = new(ConfigSync, "VRP_Balance_Yaml", "");
    public static CustomSyncedValue<string> SyncedRecipesYaml = new(ConfigSync, "VRP_Recipes_Yaml", "");
    public static CustomSyncedValue<string> SyncedPlantsYaml = new(ConfigSync, "VRP_Plants_Yaml", "");
    public static CustomSyncedValue<string> SyncedMiscYaml = new(ConfigSync, "VRP_Misc_Yaml", "");
    public static CustomSyncedValue<string> SyncedModListYaml = new(ConfigSync, "VRP_ModList_Yaml", "");

    public static ConfigEntry<string> _vrpLore = null!;
    public static ConfigEntry<float> _exploreRadius_OnFoot = null!;
    public static ConfigEntry<float> _exploreRadius_Sailing = null!;
    public static ConfigEntry<Heightmap.Biome> gatedBiomes = null!;
    public static ConfigEntry<bool> preventBuilding = null!;
    public static ConfigEntry<bool> preventExploring = null!;
    public static ConfigEntry<bool> preventInteraction = null!;

    public static ConfigEntry<int> _coinCostLevel2 = null!;
    public static ConfigEntry<int> _coinCostLevel3 = null!;
    public static ConfigEntry<int> _coinCostLevel4 = null!;
    public static ConfigEntry<int> _baseHealth = null!;
    public static ConfigEntry<bool> _limitWardBuilding = null!;
    public static ConfigEntry<float> _distanceFromSpawnLimitForWards = null!;
    public static ConfigEntry<float> _smallWardRadius = null!;
    public static ConfigEntry<float> _largeWardRadius = null!;
    public static ConfigEntry<float> _adminWardRadius = null!;
    public static ConfigEntry<float> _farmerWardRadius = null!;
    public static ConfigEntry<int> _wardDecayDays = null!;
    public static ConfigEntry<float> _eventZoneRadius = null!;
    public static ConfigEntry<bool> _eventZone_NoHammer = null!;
    public static ConfigEntry<bool> _eventZone_NoSpawns = null!;
    /// <summary>
    /// Appended by the ShowConnectionError patch to the connection-failed message; an empty value
    /// adds only a line break.
    /// </summary>
    internal static string ConnectionError = "";

    public static readonly ManualLogSource ValheimRoleplayLogger = BepInEx.Logging.Logger.CreateLogSource(ModName);
    private static ConfigEntry<Toggle> _serverConfigLocked = null!;
    internal static ConfigEntry<Toggle> _debugMode = null!;

    public static bool DebugMode()
    {
        return _debugMode.Value == Toggle.On;
    }

    /// <summary>
    /// Instance is set first, every config entry is bound before Harmony patches go live, and the
    /// YAML change handlers are attached before YamlDataManager.Initialize and the YAML watcher
    /// run, so any synced value set from then on reaches them.
    /// </summary>
    public void Awake()
    {
        Instance = this;

        // While this locking entry is On, ServerSync ignores local edits to synced entries, so
        // only admins can change them.
        _serverConfigLocked = config("1 - General", "Lock Configuration", Toggle.On, "If on, the configuration is locked and can be changed by server admins only.");
        ConfigSync.AddLockingConfigEntry(_serverConfigLocked);

        _vrpLore = config("2 - VRP", "Season Lore", "Hello World", "Intro text for new players.");
        ConfigSync.AddConfigEntry(_vrpLore);

        _debugMode = config("2 - VRP", "Debug Mode", Toggle.Off, "If on, will write extra logs. May cause performance issues.");
        ConfigSync.AddConfigEntry(_debugMode);

        _baseHealth = config("3 - Custom", "Base Health", 25, "Base health for players on an empty stomach.");
        ConfigSync.AddConfigEntry(_baseHealth);

        // Heightmap.Biome is a flags enum, so one entry can name several biomes; the default None
        // names none.
        gatedBiomes = config("4 - Progression", "Gated Biomes", Heightmap.Biome.None, "Biome list.");
        ConfigSync.AddConfigEntry(gatedBiomes);

        preventBuilding = config("4 - Progression", "No Build", true, "Prevent usage of hammers, hoe, cultivator.");
        ConfigSync.AddConfigEntry(preventBuilding);

        preventExploring = config("4 - Progression", "No Explore", true, "Prevent minimap from exploring.");
        ConfigSync.AddConfigEntry(preventExploring);

        preventInteraction = config("4 - Progression", "No Interaction", true, "Prevent interaction with any interactable object.");
        ConfigSync.AddConfigEntry(preventInteraction);

        _coinCostLevel2 = config("5 - Coin Costs", "Level 2 Cost", 10, "Coin cost for Quality level 2 gear.");
        ConfigSync.AddConfigEntry(_coinCostLevel2);

        _coinCostLevel3 = config("5 - Coin Costs", "Level 3 Cost", 50, "Coin cost for Quality level 3 gear.");
        ConfigSync.AddConfigEntry(_coinCostLevel3);

        _coinCostLevel4 = config("5 - Coin Costs", "Level 4 Cost", 200, "Coin cost for Quality level 4 gear.");
        ConfigSync.AddConfigEntry(_coinCostLevel4);

        _exploreRadius_OnFoot = config("6 - Explore", "On Foot Radius", 100f, "Explore radius when on foot.");
        ConfigSync.AddConfigEntry(_exploreRadius_OnFoot);

        _exploreRadius_Sailing = config("6 - Explore", "Sailing Radius", 180f, "Explore radius when sailing.");
        ConfigSync.AddConfigEntry(_exploreRadius_Sailing);

        _limitWardBuilding = config("7 - Wards", "Limit Ward Building", true, "Limit the building of wards.");
        ConfigSync.AddConfigEntry(_limitWardBuilding);

        _distanceFromSpawnLimitForWards = config("7 - Wards", "Distance from Spawn Limit", 4000f, "Maximum distance from spawn for ward building.");
        ConfigSync.AddConfigEntry(_distanceFromSpawnLimitForWards);

        _wardDecayDays = config("7 - Wards", "Ward Decay Days", 10, "Number of days before a ward decays.");
        ConfigSync.AddConfigEntry(_wardDecayDays);

        _smallWardRadius = config("7 - Wards", "Small Ward Radius", 10f, "Radius for small wards.");
        ConfigSync.AddConfigEntry(_smallWardRadius);

        _largeWardRadius = config("7 - Wards", "Large Ward Radius", 45f, "Radius for large wards.");
        ConfigSync.AddConfigEntry(_largeWardRadius);

        _adminWardRadius = config("7 - Wards", "Admin Ward Radius", 25f, "Radius for admin wards.");
        ConfigSync.AddConfigEntry(_adminWardRadius);

        _farmerWardRadius = config("7 - Wards", "Farmer Ward Radius", 60f, "Radius for farmer wards.");
        ConfigSync.AddConfigEntry(_farmerWardRadius);

        _eventZoneRadius = config("8 - Event Zones", "Event Zone Radius", 45f, "Radius for event zones.");
        ConfigSync.AddConfigEntry(_eventZoneRadius);

        _eventZone_NoHammer = config("8 - Event Zones", "Event Zone No Hammer", true, "Prevent hammer usage in event zones.");
        ConfigSync.AddConfigEntry(_eventZone_NoHammer);

        _eventZone_NoSpawns = config("8 - Event Zones", "Event Zone No Spawns", true, "Prevent mob spawns in event zones.");
        ConfigSync.AddConfigEntry(_eventZone_NoSpawns);

        Application.logMessageReceived += SuppressMissingScriptLogs;

        SyncedBalanceYaml.ValueChanged += YamlDataManager.OnBalanceReceived;
        SyncedRecipesYaml.ValueChanged += YamlDataManager.OnRecipesReceived;
        SyncedPlantsYaml.ValueChanged += YamlDataManager.OnPlantsReceived;
        SyncedMiscYaml.ValueChanged += YamlDataManager.OnMiscReceived;
        SyncedModListYaml.ValueChanged += YamlDataManager.OnModListReceived;

        YamlDataManager.Initialize(YamlConfigDirectory);
        SetupYamlWatcher();

        // PatchAll applies every [HarmonyPatch] class in this assembly, including the three
        // connection patches below.
        _harmony.PatchAll();
        Patcher.Loader();

        SetupWatcher();
    }

    private void SuppressMissingScriptLogs(string condition, string stackTrace, LogType type)
    {
        if (type != LogType.Warning) return;
        if (condition.Contains("The referenced script on this Behaviour")){
             return;
        }
    }

    /// <summary>
    /// Writes the current config to disk and removes this plugin's Harmony patches when the plugin
    /// object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        Config.Save();
        _harmony?.UnpatchSelf();
    }

    private void SetupWatcher()
    {
        // Watches only the plugin's cfg file; SynchronizingObject makes the events run on Unity's
        // main thread rather than a thread-pool thread.
        FileSystemWatcher watcher = _configWatcher = new(Paths.ConfigPath, ConfigFileName);
        watcher.Changed += ReadConfigValues;
        watcher.Created += ReadConfigValues;
        watcher.Renamed += ReadConfigValues;
        watcher.IncludeSubdirectories = true;
        watcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
        watcher.EnableRaisingEvents = true;
    }

    private void SetupYamlWatcher()
    {
        // Skipped when the directory does not exist at startup, so a directory created later is
        // not watched until the next start.
        if (!Directory.Exists(YamlConfigDirectory)) return;

        FileSystemWatcher watcher = _yamlWatcher = new(YamlConfigDirectory, "*.yaml");
        // Each event passes the changed file's full path; for a rename that is the new name.
        watcher.Changed += (s, e) => YamlDataManager.ReloadServerFile(e.FullPath);
        watcher.Created += (s, e) => YamlDataManager.ReloadServerFile(e.FullPath);
        watcher.Renamed += (s, e) => YamlDataManager.ReloadServerFile(e.FullPath);
        watcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
        watcher.EnableRaisingEvents = true;
    }

    private void ReadConfigValues(object sender, FileSystemEventArgs e)
    {
        // Returns quietly when the file is absent, so an event for a moved or deleted file
        // triggers no reload.
        if (!File.Exists(ConfigFileFullPath)) return;
        try
        {
            ValheimRoleplayLogger.LogDebug("ReadConfigValues called");
            // Any exception from reloading is caught and turned into two error lines.
            Config.Reload();
        }
        catch
        {
            ValheimRoleplayLogger.LogError($"There was an issue loading your {ConfigFileName}");
            ValheimRoleplayLogger.LogError("Please check your config entries for spelling and format!");
        }
    }

    #region ConfigOptions

    /// <summary>
    /// Binds the entry in the BepInEx file, where a value already saved there wins over the
    /// default, and registers it with ServerSync. The description gets a sync tag: "Base health for
    /// players on an empty stomach." becomes "... [Synced with Server]". With synchronizedSetting
    /// false, the entry stays local and the server does not overwrite it.
    /// </summary>
    private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedSetting = true)
    {
        ConfigDescription extendedDescription =
                new(
                    description.Description +
                    (synchronizedSetting ? " [Synced with Server]" : " [Not Synced with Server]"),
                    description.AcceptableValues, description.Tags);
        ConfigEntry<T> configEntry = Config.Bind(group, name, value, extendedDescription);

        SyncedConfigEntry<T> syncedConfigEntry = ConfigSync.AddConfigEntry(configEntry);
        syncedConfigEntry.SynchronizedConfig = synchronizedSetting;

        return configEntry;
    }

    private ConfigEntry<T> config<T>(string group, string name, T value, string description, bool synchronizedSetting = true)
    {
        return config(group, name, value, new ConfigDescription(description), synchronizedSetting);
    }

    #endregion

    private class ConfigurationManagerAttributes
    {
        [JetBrains.Annotations.UsedImplicitly]
        public int? Order;

        [JetBrains.Annotations.UsedImplicitly]
        public bool? Browsable;

        [JetBrains.Annotations.UsedImplicitly]
        public string? Category;

        [JetBrains.Annotations.UsedImplicitly]
        public Action<ConfigEntryBase>? CustomDrawer;
    }

    /// <summary>
    /// The explicit values matter because ServerSync treats a locking entry as locked when its
    /// value converts to a non-zero number, so On is 1.
    /// </summary>
    public enum Toggle
    {
        On = 1,
        Off = 0
    }
}

public static class KeyboardExtensions
{
    /// <summary>
    /// True only on the frame the main key goes down while every modifier is held. A shortcut with
    /// no main key never fires, and an empty modifier list passes because All is true on an empty
    /// sequence.
    /// </summary>
    public static bool IsKeyDown(this KeyboardShortcut shortcut)
    {
        return shortcut.MainKey != KeyCode.None && Input.GetKeyDown(shortcut.MainKey) && shortcut.Modifiers.All(Input.GetKey);
    }

    /// <summary>
    /// Like IsKeyDown, but true on every frame the main key stays held, not just the first.
    /// </summary>
    public static bool IsKeyHeld(this KeyboardShortcut shortcut)
    {
        return shortcut.MainKey != KeyCode.None && Input.GetKey(shortcut.MainKey) && shortcut.Modifiers.All(Input.GetKey);
    }
}

[HarmonyPatch(typeof(ZNet), "OnNewConnection")]
public static class RegisterAndCheckVersion
{
    /// <summary>
    /// Runs before the game's own handling on both sides of each new connection. It registers the
    /// handler on this peer's RPC channel before anything can call it, then sends this side's mod
    /// version to the other end for RpcHandlers.RPC_ValheimRoleplay_Version to check.
    /// </summary>
    private static void Prefix(ZNetPeer peer, ref ZNet __instance)
    {
        VRPMod.ValheimRoleplayLogger.LogDebug($"Registering version RPC handler");
        peer.m_rpc.Register<ZPackage>("VRPCore_VersionCheck", RpcHandlers.RPC_ValheimRoleplay_Version);
        VRPMod.ValheimRoleplayLogger.LogInfo($"Invoking version check");
        ZPackage zpackage = new ZPackage();
        zpackage.Write(VRPMod.ModVersion);
        peer.m_rpc.Invoke("VRPCore_VersionCheck", zpackage);
    }
}

[HarmonyPatch(typeof(ZNet), "RPC_PeerInfo")]
public static class VerifyClient
{
    /// <summary>
    /// On a client every call passes through. On the server, peer info from a connection not in
    /// RpcHandlers.ValidatedPeers is refused: the peer gets an Error RPC with code 3, and returning
    /// false skips the game's RPC_PeerInfo. The version handshake must therefore finish before peer
    /// info arrives.
    /// </summary>
    private static bool Prefix(ZRpc rpc, ZPackage pkg, ref ZNet __instance)
    {
        if (!__instance.IsServer() || RpcHandlers.ValidatedPeers.Contains(rpc))
        {
            return true;
        }
        VRPMod.ValheimRoleplayLogger.LogWarning("Peer (" + rpc.m_socket.GetHostName() + ") never sent version or couldn't due to previous disconnect, disconnecting");
        rpc.Invoke("Error", new object[]
        {
            3
        });
        return false;
    }

    /// <summary>
    /// Harmony runs a postfix even when the prefix skipped the original, so VRPCoreRequestAdminSync
    /// goes to the server peer, with an empty package, after every peer-info message.
    /// </summary>
    private static void Postfix(ZNet __instance)
    {
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "VRPCoreRequestAdminSync", new object[]
        {
            new ZPackage()
        });
    }
}

[HarmonyPatch(typeof(FejdStartup), "ShowConnectError")]
public class ShowConnectionError
{
    private static void Postfix(FejdStartup __instance)
    {
        // Only acts while the failure panel is visible; it sets the text's font size range to 15
        // to 25 and adds ConnectionError on a new line under the game's text.
        if (__instance.m_connectionFailedPanel.activeSelf)
        {
            __instance.m_connectionFailedError.fontSizeMax = 25f;
            __instance.m_connectionFailedError.fontSizeMin = 15f;
            __instance.m_connectionFailedError.text = __instance.m_connectionFailedError.text + "\n" + VRPMod.ConnectionError;
        }
    }
}
