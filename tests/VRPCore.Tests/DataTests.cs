// Settings and YAML data: the config file, live reloads and synced text, the balance tables, recipes,
// coin costs, plants, container sizes and the mod list check.
using System.IO;
using System.Linq;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;
using VRPCore.Data;
using Xunit;

namespace VRPCore.Tests;

public class ConfigTests : GameTest
{
    public ConfigTests(GameFixture game) : base(game) { }

    [Fact]
    public void Settings_are_written_with_their_sync_tag()
    {
        string cfg = Path.Combine(Paths.ConfigPath, "Meldevia.VRPCore.cfg");
        // Saving writes the settings to the file. The assertions check both the value and the
        // "[Synced with Server]" tag appended to the description.
        VRPMod.Instance.Config.Save();
        string text = File.ReadAllText(cfg);
        Assert.Contains("Base Health = 25", text);
        Assert.Contains("Base health for players on an empty stomach. [Synced with Server]", text);
        // The configured values are expected to be applied to the player already, with 25 base
        // health and 15 perfect-block stamina drain.
        Assert.Equal(25f, Player.m_baseHP);
        Assert.Equal(15f, Player.m_perfectBlockStaminaDrain);
    }

    [Fact]
    public void Edits_on_disk_are_reloaded_after_a_full_collection()
    {
        // A full collection with finalizers runs before the edits. This checks that the watching
        // of the files still works after the collection.
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        string balance = Path.Combine(VRPMod.YamlConfigDirectory, "balance.yaml");
        string cfg = Path.Combine(Paths.ConfigPath, "Meldevia.VRPCore.cfg");
        string oldBalance = File.ReadAllText(balance);
        var sword = ObjectDB.instance.GetItemPrefab("SwordIron").GetComponent<ItemDrop>().m_itemData.m_shared;
        try
        {
            File.WriteAllText(balance, oldBalance.Replace("slash: 60", "slash: 77"));
            File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("Base Health = 25", "Base Health = 33"));
            // Reloading is not immediate, so the test polls for up to 5 seconds until both the
            // balance table and the config value show the edits.
            Assert.True(Within(5f, () => sword.m_damages.m_slash == 77f && VRPMod._baseHealth.Value == 33));
        }
        finally
        {
            // The balance file is restored and its reload awaited. The config value is set back in
            // memory rather than by rewriting the file.
            File.WriteAllText(balance, oldBalance);
            Within(5f, () => sword.m_damages.m_slash == 60f);
            VRPMod._baseHealth.Value = 25;
        }
    }

    /// <summary>
    /// This polls every 20 ms until the condition holds or the deadline passes. It evaluates the
    /// condition once more at the end, so a condition that turns true right at the deadline still
    /// counts. It returns false on timeout, and the cleanup above ignores that result.
    /// </summary>
    private static bool Within(float seconds, System.Func<bool> condition)
    {
        var end = System.DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && System.DateTime.UtcNow < end) System.Threading.Thread.Sleep(20);
        return condition();
    }

    [Fact]
    public void Every_yaml_file_is_written_and_its_text_synced()
    {
        foreach (var file in new[] { "balance.yaml", "recipes.yaml", "plants.yaml", "messages_and_commands.yaml", "modlist.yaml" })
            Assert.True(File.Exists(Path.Combine(VRPMod.YamlConfigDirectory, file)), file);
        // The synced value must match the file on disk exactly, character for character.
        Assert.Equal(File.ReadAllText(Path.Combine(VRPMod.YamlConfigDirectory, "plants.yaml")), VRPMod.SyncedPlantsYaml.Value);
        Assert.Contains("sapling_mushroom_r", VRPMod.SyncedPlantsYaml.Value);
    }

    [Fact]
    public void A_broken_yaml_file_keeps_the_tables_in_use()
    {
        var before = BalanceData.ActiveBalance;
        // A unique temp folder keeps the real balance.yaml untouched. The file is still named
        // balance.yaml so that it is reloaded as the balance table.
        string path = Path.Combine(Path.GetTempPath(), "broken-" + System.Guid.NewGuid().ToString("N"), "balance.yaml");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The flow sequence is never closed, so parsing fails.
        File.WriteAllText(path, "itemWeights: [not, a, map");
        YamlDataManager.ReloadServerFile(path);
        // Same checks the reference itself, so the tables in use were not replaced. The failure
        // only shows up as a log line.
        Assert.Same(before, BalanceData.ActiveBalance);
        Assert.Contains(BepInEx.Logging.Logger.Lines, l => l.Contains("Failed live reloading balance.yaml"));
    }
}

public class BalanceTests : GameTest
{
    public BalanceTests(GameFixture game) : base(game) { }

    /// <summary>
    /// Test items are added to ObjectDB so the balance rules can find them. The test removes them
    /// again at the end.
    /// </summary>
    private static ItemDrop AddItem(string prefab, string name, ItemDrop.ItemData.ItemType type)
    {
        var drop = new GameObject(prefab).AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = name;
        drop.m_itemData.m_shared.m_itemType = type;
        ObjectDB.instance.m_items.Add(drop.gameObject);
        return drop;
    }

    [Fact]
    public void Synced_balance_text_rewrites_the_matching_items()
    {
        var axe = AddItem("AxeIron", "$item_axe_iron", ItemDrop.ItemData.ItemType.OneHandedWeapon);
        var cape = AddItem("CapeTest", "$item_cape_test", ItemDrop.ItemData.ItemType.Shoulder);
        cape.m_itemData.m_shared.m_setName = "CapeSet";
        cape.m_itemData.m_shared.m_setSize = 3;
        var pick = AddItem("PickaxeTest", "$item_pickaxe_test", ItemDrop.ItemData.ItemType.Tool);
        pick.m_itemData.m_shared.m_maxDurability = 2000f;
        var trinket = AddItem("TrinketTest", "$item_trinket_test", ItemDrop.ItemData.ItemType.Trinket);
        trinket.m_itemData.m_shared.m_maxAdrenaline = 10f;
        var spear = AddItem("SpearTest", "$item_spear_test", ItemDrop.ItemData.ItemType.OneHandedWeapon);
        spear.m_itemData.m_shared.m_secondaryAttack.m_attackProjectile = new GameObject("proj", typeof(Projectile));

        // Setting the synced text applies it at once, since the assertions follow without waiting.
        // The keys are lowercase names such as axe_iron, expected to match the item named
        // $item_axe_iron.
        VRPMod.SyncedBalanceYaml.Value =
            "itemWeights:\n  axe_iron: { weight: 4, maxStack: 2 }\nfoodValues: {}\nweaponValues: {}\n" +
            "projectileValues:\n  spear_test: { respawnItemOnHit: true }\n" +
            "itemOverrides:\n  cape_test: { armor: 7, movementSpeed: -0.05 }\n" +
            "weaponOverrides:\n  axe_iron: { slash: 50, slashPerLevel: 5, movementSpeedPenalty: 0.1 }\n" +
            "armorSetsToRemove: [cape]\n";

        var shared = axe.m_itemData.m_shared;
        Assert.Equal((4f, 2), (shared.m_weight, shared.m_maxStackSize));
        // A movementSpeedPenalty of 0.1 ends up as a movement modifier of -0.1.
        Assert.Equal((50f, 5f, -0.1f), (shared.m_damages.m_slash, shared.m_damagesPerLevel.m_slash, shared.m_movementModifier));
        // The axe's durability and repair flag are not in the text, yet it is expected at 1000 and
        // not repairable. The tool's 2000 becomes 15000.
        Assert.Equal(1000f, shared.m_maxDurability);
        Assert.False(shared.m_canBeReparied);
        Assert.Equal(15000f, pick.m_itemData.m_shared.m_maxDurability);
        Assert.Equal((7f, -0.05f, 3f), (cape.m_itemData.m_shared.m_armor, cape.m_itemData.m_shared.m_movementModifier, cape.m_itemData.m_shared.m_equipDuration));
        // Listing "cape" under armorSetsToRemove clears the cape's set name and size.
        Assert.Equal(("", 0), (cape.m_itemData.m_shared.m_setName, cape.m_itemData.m_shared.m_setSize));
        Assert.Equal(0f, trinket.m_itemData.m_shared.m_maxAdrenaline);
        Assert.True(spear.m_itemData.m_shared.m_secondaryAttack.m_attackProjectile.GetComponent<Projectile>().m_respawnItemOnHit);

        // A second application does not multiply durability again.
        BalanceData.Apply(ObjectDB.instance);
        // The durability stays at 1000 after a second Apply, rather than being multiplied again.
        Assert.Equal(1000f, shared.m_maxDurability);
        foreach (var drop in new[] { axe, cape, pick, trinket, spear }) ObjectDB.instance.m_items.Remove(drop.gameObject);
    }

    [Fact]
    public void Food_values_are_the_totals_of_what_was_eaten()
    {
        var bread = Item("Mushroom");
        bread.m_shared.m_food = 30f;
        bread.m_shared.m_foodStamina = 10f;
        Player.m_foods.Add(new Player.Food { m_item = bread });
        Player.GetTotalFoodValue(out float hp, out float stamina, out float eitr);
        // Hit points are 25 base health plus the mushroom's 30, giving 55.
        Assert.Equal((55f, 60f, 0f), (hp, stamina, eitr));
    }
}

public class CraftingTests : GameTest
{
    public CraftingTests(GameFixture game) : base(game) { }

    [Fact]
    public void Synced_recipes_replace_the_registered_ones()
    {
        VRPMod.SyncedRecipesYaml.Value =
            "trophyConversion:\n  5: TrophyDeer, TrophyBoar\nmerchantRecipes:\n  vrp_buy_amber: { item: Amber, amount: 2, requirements: { Coins: 10 } }\n" +
            "magicItems:\n  vrp_magic_missing: { item: NoSuchItem }\nmakeItCraftableRecipes: {}\n";
        var amber = ObjectDB.instance.m_recipes.Single(r => r.name == "vrp_buy_amber");
        Assert.Equal(2, amber.m_amount);
        Assert.Equal(10, amber.m_resources.Single().m_amount);
        // The trophyConversion entry under key 5 lists two trophies. It becomes the recipe
        // vrp_merchant_5 with two resources.
        Assert.Equal(2, ObjectDB.instance.m_recipes.Single(r => r.name == "vrp_merchant_5").m_resources.Length);
        // A magic item whose prefab does not exist is skipped rather than registered.
        Assert.DoesNotContain(ObjectDB.instance.m_recipes, r => r.name == "vrp_magic_missing");

        // Empty tables remove the recipes registered from the earlier text.
        VRPMod.SyncedRecipesYaml.Value = "trophyConversion: {}\nmerchantRecipes: {}\nmagicItems: {}\nmakeItCraftableRecipes: {}\n";
        Assert.DoesNotContain(ObjectDB.instance.m_recipes, r => r.name == "vrp_buy_amber" || r.name == "vrp_merchant_5");
    }

    [Fact]
    public void Gear_recipes_cost_coins_by_upgrade_quality()
    {
        var sword = new Recipe { name = "Recipe_SwordIron", m_item = ObjectDB.instance.GetItemPrefab("SwordIron").GetComponent<ItemDrop>() };
        var amber = new Recipe { name = "Recipe_Amber", m_item = ObjectDB.instance.GetItemPrefab("Amber").GetComponent<ItemDrop>() };
        var available = new System.Collections.Generic.List<Recipe> { sword, amber };
        Player.GetAvailableRecipes(ref available);
        // The method runs twice, yet the sword must end with a single coin requirement. Amber,
        // which is not gear, gets none.
        Player.GetAvailableRecipes(ref available);
        var coins = Assert.Single(sword.m_resources);
        Assert.Empty(amber.m_resources);
        // The cost by quality is 0 at 1, 10 at 2, 50 at 3, then 200 at both 4 and 5.
        Assert.Equal(new[] { 0, 10, 50, 200, 200 }, new[] { 1, 2, 3, 4, 5 }.Select(coins.GetAmount).ToArray());
    }

    [Fact]
    public void Crafting_is_logged()
    {
        Game.World.Run("craft");
        Assert.Contains(LogsAfterSend("item created"), l => (string)l["i"] == "$item_sword_iron");
        Assert.True(Player.GetInventory().HaveItem("$item_sword_iron"));
    }

    [Fact]
    public void Pickables_become_saplings_that_grow_a_bigger_harvest()
    {
        var sapling = PieceManager.Instance.Pieces.Single(p => p.PiecePrefab.name == "sapling_mushroom_r");
        Assert.Equal("Mushroom", sapling.Piece.m_name);
        Assert.Equal("Visual", sapling.PiecePrefab.transform.Find("Visual").gameObject.name);
        var plant = sapling.PiecePrefab.GetComponent<Plant>();
        Assert.Equal("cultivated_Mushroom", Assert.Single(plant.m_grownPrefabs).name);
        // A cultivated mushroom yields 6. A replant_vrp piece is registered as well.
        Assert.Equal(6, plant.m_grownPrefabs[0].GetComponent<Pickable>().m_amount);
        Assert.Contains(PieceManager.Instance.Pieces, p => p.PiecePrefab.name == "replant_vrp");

        VRPCore.Helpers.PlantableHelper.AllowPlantEverywhere("sapling_carrot", "Carrot");
        // After the call, the carrot sapling may be planted in every biome.
        Assert.Equal(Heightmap.Biome.BiomesMask, ZNetScene.instance.GetPrefab("sapling_carrot").GetComponent<Piece>().m_onlyInBiome);
    }

    [Fact]
    public void Containers_take_the_size_of_their_prefab_name()
    {
        // "piece_chest" is a prefix too; the longest key wins.
        var chest = new GameObject("piece_chest_wood(Clone)", typeof(ZNetView), typeof(Container)).GetComponent<Container>();
        Assert.Equal((5, 2), (chest.m_width, chest.m_height));
        var other = new GameObject("treasure_chest(Clone)", typeof(ZNetView), typeof(Container)).GetComponent<Container>();
        // A name matching only treasure_chest gets 3 by 2.
        Assert.Equal((3, 2), (other.m_width, other.m_height));
    }
}

public class ModListTests : GameTest
{
    public ModListTests(GameFixture game) : base(game) { }

    [Fact]
    public void A_client_with_an_unlisted_mod_is_logged_and_disconnected()
    {
        // A second ZNet is set up as a client and made current, so the kick happens on it and not
        // on the fixture's connection.
        var client = new GameObject("Other").AddComponent<ZNet>();
        client.Setup(server: false);
        client.MakeCurrent();
        // A placeholder peer is added so that the kick shows as the peer list emptying.
        client.m_peers.Add(new ZNetPeer(null));
        // A plugin ID missing from the mod list is injected. The finally block removes it and
        // restores the connection status.
        BepInEx.Bootstrap.Chainloader.PluginInfos["some.cheat"] = null;
        try
        {
            client.RPC_ClientHandshake(new ZRpc(null));
            Assert.Empty(client.m_peers);
            Assert.Equal(ZNet.ConnectionStatus.ErrorKicked, ZNet.m_connectionStatus);
            // The kick reason is written into the error_kicked translation. The modpack log names
            // the offending plugin.
            Assert.Contains("Unauthorized Mods Detected", Localization.instance.m_translations["error_kicked"]);
            Assert.Contains(LogsAfterSend("modpack"), l => ((string)l["r"]).Contains("some.cheat"));
        }
        finally
        {
            BepInEx.Bootstrap.Chainloader.PluginInfos.Remove("some.cheat");
            ZNet.m_connectionStatus = ZNet.ConnectionStatus.Connected;
            UnityEngine.Object.Destroy(client.gameObject);
        }
    }
}
