/*
 * Holds the required, optional and admin mod identifier lists and replaces them from YAML text.
 * ModData exposes the lists through properties that re-read ActiveMods on every access, so a
 * successful load takes effect at once.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace VRPCore.Data;

public class ModListConfig
{
    public List<string> Required { get; set; } = new List<string>
    {
        "COM.JOTUNN.JOTUNN",
        "MELDEVIA.VRPCORE"
    };

    public List<string> Optional { get; set; } = new List<string>
    {
        "BRUCE.VALHEIM.COMFYMODS.GIZMO",
        "MELDEVIA.MOREMAPPINS",
        "MELDEVIA.RPCHATTER"
    };

    public List<string> Admin { get; set; } = new List<string>
    {
        "UPGRADE_WORLD",
        "SERVER_DEVCOMMANDS"
    };
}

internal static class ModData
{
    public static ModListConfig ActiveMods = new ModListConfig();

    public static List<string> RequiredMods => ActiveMods.Required;
    public static List<string> OptionalMods => ActiveMods.Optional;
    public static List<string> AdminMods => ActiveMods.Admin;

    /// <summary>
    /// Blank input returns early and keeps the current lists. Camel-case naming maps keys such as
    /// required onto Required, and unknown keys are ignored. A null result from deserializing
    /// becomes a fresh default config.
    /// </summary>
    public static void LoadFromYaml(string yamlContent)
    {
        if (string.IsNullOrWhiteSpace(yamlContent)) return;

        try
        {
            IDeserializer deserializer = new DeserializerBuilder()
                .WithNamingConvention(CamelCaseNamingConvention.Instance)
                .IgnoreUnmatchedProperties()
                .Build();

            ActiveMods = deserializer.Deserialize<ModListConfig>(yamlContent) ?? new ModListConfig();
            VRPMod.ValheimRoleplayLogger.LogInfo($"[VRP] Parsed Mod List: {ActiveMods.Required.Count} required, " +
                $"{ActiveMods.Optional.Count} optional, {ActiveMods.Admin.Count} admin.");
        }
        catch (Exception ex)
        {
            // A deserializing exception is thrown before ActiveMods is assigned, so the previous
            // lists stay in place and the error is only logged.
            VRPMod.ValheimRoleplayLogger.LogError($"[VRP] Error parsing modlist YAML: {ex}");
        }
    }
}
