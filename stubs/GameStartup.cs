// Stand-in for the game's start-up and world load, which cannot be had here: the game's prefabs, the
// loader creating the plugin, Jotunn's events in the game's order, then a world with the local player
// and some creatures. The example and the tests both start the game through it.
using System.Collections.Generic;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;

public static class GameStartup
{
    /// <summary>The game's prefabs.</summary>
    public static readonly List<GameObject> Prefabs = new List<GameObject>();
    private static readonly List<GameObject> world = new List<GameObject>();
    private static long nextPeerId = 1;

    /// <summary>Starts the game in a language, with the plugin DLL in the loader's plugin folder.</summary>
    public static void Start(string pluginPath, string language)
    {
        PlayerPrefs.SetString("language", language);
        Prefabs.Add(Item("Club", "club_model"));
        Prefabs.Add(Item("TankardAnniversary", "tankard_model"));
        var ping = new GameObject("vfx_WishbonePing");
        ping.AddComponent<ZNetView>();
        Prefabs.Add(ping);

        Chainloader.LoadPlugins(pluginPath);

        PrefabManager.InvokeVanillaPrefabsAvailable();
        new GameObject("_GameMain").AddComponent<ObjectDB>();
        ItemManager.Instance.RegisterItems(ObjectDB.instance);
        EngineLoop.Frame(0.05f);
    }

    private static GameObject Item(string name, string model)
    {
        var prefab = new GameObject(name);
        prefab.AddComponent<ItemDrop>();
        var attach = new GameObject("attach");
        attach.transform.SetParent(prefab.transform);
        new GameObject(model).transform.SetParent(attach.transform);
        return prefab;
    }

    /// <summary>
    /// Loads a world, leaving the last one: the network, the scene, clear weather with wind 0.2,
    /// the local player at the origin facing +z with 100 stamina and a crafted horn at durability
    /// 100 in hand; an enemy at 20 m, a wild animal at 30 m, a tamed animal at 10 m and an enemy at 60 m.
    /// </summary>
    public static Player LoadWorld()
    {
        foreach (var go in world) Object.DestroyImmediate(go);
        world.Clear();
        Physics.ClearBoxes();

        new ZRoutedRpc(nextPeerId++);
        Spawn("_NetScene").AddComponent<ZNetScene>();
        Spawn("_Environment").AddComponent<EnvMan>().SetWeather("Clear", 0.2f);
        Spawn("Main Camera").AddComponent<GameCamera>();

        var playerObject = Spawn("Player");
        playerObject.AddComponent<VisEquipment>();
        var player = playerObject.AddComponent<Player>();
        player.m_name = "Player";
        Player.m_localPlayer = player;
        var horn = ObjectDB.instance.GetItemPrefab("SuperHorn").GetComponent<ItemDrop>().m_itemData.Clone();
        horn.m_durability = 100f;
        player.EquipItem(horn);

        Creature<BaseAI>("Greydwarf", 20f, false);
        Creature<AnimalAI>("Deer", 30f, false);
        Creature<AnimalAI>("Boar", 10f, true);
        Creature<BaseAI>("Troll", 60f, false);
        return player;
    }

    private static GameObject Spawn(string name)
    {
        var go = new GameObject(name);
        world.Add(go);
        return go;
    }

    /// <summary>A creature that far along +x from the origin.</summary>
    public static BaseAI Creature<T>(string name, float metres, bool tamed) where T : BaseAI
    {
        var go = Spawn(name);
        go.transform.position = new Vector3(metres, 0f, 0f);
        var character = go.AddComponent<Character>();
        character.m_name = name;
        character.m_tamed = tamed;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Another player, that far in front of the local player and facing it, blows a horn: the call
    /// the plugin on that player's side sends arrives from their peer, at head height.
    /// </summary>
    public static void OtherPlayerHorn(float metres, int signalType, bool reply)
    {
        var self = Player.m_localPlayer.transform;
        OtherPlayerHorn(self.position + self.forward * metres + Vector3.up * 1.8f, -self.forward, signalType, reply);
    }

    /// <summary>Another player's horn call, from a position and facing a direction.</summary>
    public static void OtherPlayerHorn(Vector3 position, Vector3 forward, int signalType, bool reply) =>
        ZRoutedRpc.instance.HandleRoutedRPC(nextPeerId + 100, "HornOfHeimdall_Signal", position, forward, signalType, reply);
}
