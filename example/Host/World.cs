// The game objects the steps need (prefabs, the local player) and the steps themselves.
using System.Linq;
using UnityEngine;

namespace Host;

/// <summary>
/// Holds the one local Player, which stays null until the first "spawn" step, and the server and
/// client ZNet that Program.Start assigns after Create returns.
/// </summary>
public class World
{
    public Player Player;
    public ZNet Server;
    public ZNet Client;

    /// <summary>
    /// Program.Start calls this before it adds the plugins, so the game singletons and prefabs
    /// below already exist when the mod starts; the World it returns has no player and no ZNets
    /// yet.
    /// </summary>
    public static World Create()
    {
        new GameObject("Game").AddComponent<Game>().m_playerProfile = new PlayerProfile("Astrid", 1);
        new GameObject("ObjectDB").AddComponent<ObjectDB>();
        new GameObject("ZNetScene").AddComponent<ZNetScene>();
        new GameObject("Minimap").AddComponent<Minimap>();
        new GameObject("InventoryGui").AddComponent<InventoryGui>();
        foreach (var effect in new[] { "SoftDeath", "WindRun", "Staff_shield" })
        {
            // Each of these effects is a bare SE_Stats whose only set field is its name.
            var se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = effect;
            ObjectDB.instance.m_StatusEffects.Add(se);
        }
        // The item names are "$item_..." tokens; the host's balance.yaml keys item_coins and
        // item_sword_iron, which these Coins and SwordIron names contain, so those two are the
        // items its tables rewrite.
        ObjectDB.instance.m_items.Add(Item("Coins", "$item_coins", ItemDrop.ItemData.ItemType.Material));
        ObjectDB.instance.m_items.Add(Item("DeerHide", "$item_deerhide", ItemDrop.ItemData.ItemType.Material));
        ObjectDB.instance.m_items.Add(Item("Amber", "$item_amber", ItemDrop.ItemData.ItemType.Material));
        ObjectDB.instance.m_items.Add(Item("BarberKit", "$item_barberkit", ItemDrop.ItemData.ItemType.Consumable));
        ObjectDB.instance.m_items.Add(Item("SwordIron", "$item_sword_iron", ItemDrop.ItemData.ItemType.OneHandedWeapon));
        ObjectDB.instance.m_items.Add(Item("Mushroom", "$item_mushroom", ItemDrop.ItemData.ItemType.Consumable));
        ObjectDB.instance.m_items.Add(Item("BoneFragments", "$item_bonefragments", ItemDrop.ItemData.ItemType.Material));
        // Pickable_Mushroom and the pieces below get a ZNetView, so each is a networked prefab in
        // ZNetScene.
        ZNetScene.instance.m_prefabs.Add(new GameObject("Pickable_Mushroom", typeof(ZNetView), typeof(Pickable)));
        foreach (var piece in new[] { "replant_v2", "sapling_carrot", "guard_stone", "piece_workbench" })
            ZNetScene.instance.m_prefabs.Add(new GameObject(piece, typeof(ZNetView), typeof(Piece)));
        // The carrot sapling becomes a Plant and the guard stone a PrivateArea; the ward step
        // instantiates guard_stone and relies on that PrivateArea.
        ZNetScene.instance.GetPrefab("sapling_carrot").AddComponent<Plant>();
        ZNetScene.instance.GetPrefab("guard_stone").AddComponent<PrivateArea>();
        return new World();
    }

    private static GameObject Item(string prefab, string name, ItemDrop.ItemData.ItemType type)
    {
        var go = new GameObject(prefab);
        var drop = go.AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = name;
        drop.m_itemData.m_shared.m_itemType = type;
        // The balance file gives item_coins maxStack 500, so after the rewrite Coins shows 500
        // instead of this 999.
        drop.m_itemData.m_shared.m_maxStackSize = 999;
        return go;
    }

    public void Run(string step)
    {
        // Only spawn and broadcast work without a player, since broadcast needs just the routed
        // RPC; any other text, an unknown step included, prints "spawn first" here rather than the
        // help line.
        if (Player == null && step != "spawn" && step != "broadcast")
        {
            System.Console.WriteLine("spawn first");
            return;
        }
        switch (step)
        {
            case "spawn":
                // The MessageHud is made by the first spawn, and its Start is called by hand.
                if (MessageHud.instance == null) new GameObject("MessageHud").AddComponent<MessageHud>().Start();
                // A repeated spawn destroys the old player first, so only one Player exists and
                // m_localPlayer points at the new one.
                if (Player) Object.Destroy(Player.gameObject);
                Player = new GameObject("Player", typeof(ZNetView)).AddComponent<Player>();
                Player.m_playerName = "Astrid";
                Player.m_playerID = 1;
                Player.m_localPlayer = Player;
                // true marks a first spawn; the die step respawns with OnSpawned(false).
                Player.OnSpawned(true);
                break;
            case "craft":
                // Takes the first recipe that has an item; if none does, a recipe for the iron
                // sword is built here and used without being added to ObjectDB.
                InventoryGui.instance.m_craftRecipe = ObjectDB.instance.m_recipes.FirstOrDefault(r => r.m_item) ??
                    new Recipe { m_item = ObjectDB.instance.GetItemPrefab("SwordIron").GetComponent<ItemDrop>() };
                InventoryGui.instance.DoCrafting(Player);
                System.Console.WriteLine($"Crafted {InventoryGui.instance.m_craftRecipe.m_item.m_itemData.m_shared.m_name}");
                break;
            case "ward":
                var ward = Object.Instantiate(ZNetScene.instance.GetPrefab("guard_stone"), Player.transform.position, Quaternion.identity);
                // The ward is created at the player's position and credited to the player's id
                // before UpdateStatus and Interact run on it.
                ward.GetComponent<Piece>().SetCreator(Player.GetPlayerID());
                ward.GetComponent<PrivateArea>().UpdateStatus();
                ward.GetComponent<PrivateArea>().Interact(Player, false, false);
                System.Console.WriteLine($"Ward enabled: {ward.GetComponent<PrivateArea>().IsEnabled()}");
                break;
            case "die":
                // A fall is set as the last hit so OnDeath has a cause to report; frames then run
                // between death and the respawn and again before the status effects are listed.
                Player.m_lastHit = new HitData { m_hitType = HitData.HitType.Fall };
                Player.OnDeath();
                Unity.RunUntilIdle(2f);
                Player.OnSpawned(false);
                Unity.RunUntilIdle(2f);
                System.Console.WriteLine($"Status effects: {string.Join(", ", Player.GetSEMan().m_statusEffects.Select(s => s.name))}");
                break;
            case "broadcast":
                // Routed to the server peer, whose Communication.RPC_Broadcast sends ShowMessage
                // to every player; the text shows up among the [screen] lines below.
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "ServerBroadcast", "Hello from the host");
                break;
            default:
                System.Console.WriteLine("steps: spawn, craft, ward, die, broadcast; an empty line stops");
                break;
        }
        // Frames run after every step that reaches this point, so the routed RPCs a step sends can
        // arrive before the screen messages are read.
        Unity.RunUntilIdle(2f);
        // If no MessageHud exists yet, as with a broadcast before the first spawn, nothing is
        // printed; otherwise the messages are cleared after printing, so each step shows only its
        // own.
        foreach (var message in MessageHud.instance?.m_messages ?? new System.Collections.Generic.List<string>())
            System.Console.WriteLine($"[screen] {message}");
        MessageHud.instance?.m_messages.Clear();
    }
}
