/*
 * Loads each config file from disk into its static holder and publishes the raw YAML through a
 * ServerSync value, so the receiving side gets the same text. Initialize must run first to set the
 * directory, and it creates any missing file from the holder's current defaults. ReloadServerFile
 * chooses the target by file name, and the On...Received handlers parse synced text back into the
 * holders. Balance is applied to the game in both paths, while recipes are refreshed only when
 * received through sync; plants, messages and mod lists only replace their holders.
 */
using System;
using System.IO;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using ServerSync;

namespace VRPCore.Data;

public static class YamlDataManager
{
    /// <summary>
    /// Camel-case keys map onto the config properties, and unknown keys are ignored, so extra YAML
    /// keys do not fail a load.
    /// </summary>
    private static readonly IDeserializer Deserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    /// <summary>
    /// Uses the same camel-case naming as the deserializer, so written defaults read back
    /// unchanged.
    /// </summary>
    private static readonly ISerializer Serializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .Build();

    private static string _configDir = "";

    public static void Initialize(string configDir)
    {
        _configDir = configDir;
        if (!Directory.Exists(_configDir))
        {
            Directory.CreateDirectory(_configDir);
        }

        // Passing by ref lets InitFile replace each static holder with the parsed config.
        InitFile<BalanceConfig>("balance.yaml", ref BalanceData.ActiveBalance, VRPMod.SyncedBalanceYaml);
        InitFile<RecipeDataConfig>("recipes.yaml", ref RecipeData.ActiveRecipes, VRPMod.SyncedRecipesYaml);
        InitFile<PlantConfig>("plants.yaml", ref PlantData.ActivePlants, VRPMod.SyncedPlantsYaml);
        InitFile<MiscConfig>("messages_and_commands.yaml", ref MessageData.ActiveMisc, VRPMod.SyncedMiscYaml);
        InitFile<ModListConfig>("modlist.yaml", ref ModData.ActiveMods, VRPMod.SyncedModListYaml);
    }

    private static void InitFile<T>(string fileName, ref T targetInstance, CustomSyncedValue<string> syncedValue) where T : new()
    {
        string fullPath = Path.Combine(_configDir, fileName);

        // A missing file is written from the holder's current values, which are the class defaults
        // on a first run, and that same text is synced.
        if (!File.Exists(fullPath))
        {
            string defaultYaml = Serializer.Serialize(targetInstance);
            File.WriteAllText(fullPath, defaultYaml);
            syncedValue.AssignLocalValue(defaultYaml);
        }
        else
        {
            string yaml = File.ReadAllText(fullPath);
            try
            {
                // On a parse error this line throws before either assignment, so the holder and
                // the synced value stay as they were and the error is only logged.
                targetInstance = Deserializer.Deserialize<T>(yaml);
                syncedValue.AssignLocalValue(yaml);
            }
            catch (Exception ex)
            {
                VRPMod.ValheimRoleplayLogger.LogError($"Error parsing {fileName}: {ex.Message}");
            }
        }
    }

    public static void ReloadServerFile(string fullPath)
    {
        if (!File.Exists(fullPath)) return;

        // Lower-casing the name means BALANCE.yaml also matches; any other file name falls through
        // the switch and does nothing.
        string fileName = Path.GetFileName(fullPath).ToLower();
        try
        {
            string yaml = File.ReadAllText(fullPath);
            switch (fileName)
            {
                case "balance.yaml":
                    BalanceData.ActiveBalance = Deserializer.Deserialize<BalanceConfig>(yaml);
                    VRPMod.SyncedBalanceYaml.AssignLocalValue(yaml);
                    BalanceData.Apply(ObjectDB.instance);
                    break;
                case "recipes.yaml":
                    // Here recipes are only swapped and synced; RefreshRecipes is not called on
                    // this path.
                    RecipeData.ActiveRecipes = Deserializer.Deserialize<RecipeDataConfig>(yaml);
                    VRPMod.SyncedRecipesYaml.AssignLocalValue(yaml);
                    break;
                case "plants.yaml":
                    PlantData.ActivePlants = Deserializer.Deserialize<PlantConfig>(yaml);
                    VRPMod.SyncedPlantsYaml.AssignLocalValue(yaml);
                    break;
                case "messages_and_commands.yaml":
                    MessageData.ActiveMisc = Deserializer.Deserialize<MiscConfig>(yaml);
                    VRPMod.SyncedMiscYaml.AssignLocalValue(yaml);
                    break;
                case "modlist.yaml":
                    // LoadFromYaml catches its own errors, so the raw text is synced even when it
                    // failed to parse.
                    ModData.LoadFromYaml(yaml);
                    VRPMod.SyncedModListYaml.AssignLocalValue(yaml);
                    break;
            }
        }
        catch (Exception ex)
        {
            VRPMod.ValheimRoleplayLogger.LogError($"Failed live reloading {fileName}: {ex.Message}");
        }
    }

    public static void OnBalanceReceived()
    {
        // Blank synced text returns early and keeps the current balance.
        if (string.IsNullOrWhiteSpace(VRPMod.SyncedBalanceYaml.Value)) return;
        try
        {
            BalanceData.ActiveBalance = Deserializer.Deserialize<BalanceConfig>(VRPMod.SyncedBalanceYaml.Value);
            BalanceData.Apply(ObjectDB.instance);
        }
        catch (Exception ex)
        {
            VRPMod.ValheimRoleplayLogger.LogError($"Error parsing synced balance config: {ex.Message}");
        }
    }

    public static void OnRecipesReceived()
    {
        if (string.IsNullOrWhiteSpace(VRPMod.SyncedRecipesYaml.Value)) return;
        try
        {
            RecipeData.ActiveRecipes = Deserializer.Deserialize<RecipeDataConfig>(VRPMod.SyncedRecipesYaml.Value);
            // RefreshRecipes removes the previous config's recipes before registering from the new
            // one.
            RecipeData.RefreshRecipes();
        }
        catch (Exception ex)
        {
            VRPMod.ValheimRoleplayLogger.LogError($"Error parsing synced recipes config: {ex.Message}");
        }
    }

    public static void OnPlantsReceived()
    {
        if (string.IsNullOrWhiteSpace(VRPMod.SyncedPlantsYaml.Value)) return;
        try
        {
            // Only the holder is replaced; plants change in the game only on the next call to
            // RegisterPlants.
            PlantData.ActivePlants = Deserializer.Deserialize<PlantConfig>(VRPMod.SyncedPlantsYaml.Value);
        }
        catch (Exception ex)
        {
            VRPMod.ValheimRoleplayLogger.LogError($"Error parsing synced plants config: {ex.Message}");
        }
    }

    public static void OnMiscReceived()
    {
        if (string.IsNullOrWhiteSpace(VRPMod.SyncedMiscYaml.Value)) return;
        try
        {
            MessageData.ActiveMisc = Deserializer.Deserialize<MiscConfig>(VRPMod.SyncedMiscYaml.Value);
        }
        catch (Exception ex)
        {
            VRPMod.ValheimRoleplayLogger.LogError($"Error parsing synced misc config: {ex.Message}");
        }
    }

    public static void OnModListReceived()
    {
        if (string.IsNullOrWhiteSpace(VRPMod.SyncedModListYaml.Value)) return;
        try
        {
            // LoadFromYaml logs its own parse errors, so this catch sees only exceptions that
            // escape it.
            ModData.LoadFromYaml(VRPMod.SyncedModListYaml.Value);
        }
        catch (Exception ex)
        {
            VRPMod.ValheimRoleplayLogger.LogError($"Error parsing synced mod list config: {ex.Message}");
        }
    }
}
