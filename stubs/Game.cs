// Stand-in for the game's own classes (global namespace), which cannot be had here: only the members
// the plugin calls, each doing its work in a plain way. Not the game's code; written from the plugin's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name = "";
    public float m_health = 100f;
    public bool m_tamed;

    public bool IsDead() => m_health <= 0f;
    public bool IsTamed() => m_tamed;
    /// <summary>
    /// The raw name is returned here, while the game passes it through its localization first.
    /// </summary>
    public string GetHoverName() => m_name;
}

public class Player : Character
{
    public static Player m_localPlayer;
    public float m_stamina = 100f;
    private SEMan m_seman;
    private ItemDrop.ItemData m_rightItem;

    private void Awake() => m_seman = new SEMan(this);

    /// <summary>Status effects run out here.</summary>
    private void Update() => m_seman.Update();

    /// <summary>The animation poses the held item.</summary>
    private void LateUpdate() => GetComponent<VisEquipment>()?.AnimatePose();

    public bool HaveStamina(float amount) => m_stamina >= amount;
    public void UseStamina(float amount) => m_stamina = Mathf.Max(0f, m_stamina - amount);

    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine($"[{type}] {msg}");

    public bool StartEmote(string emote, bool oneshot = true)
    {
        Console.WriteLine($"[Emote] {m_name}: {emote}");
        return true;
    }

    public SEMan GetSEMan() => m_seman;
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem;

    /// <summary>Puts the item in the right hand and its model on the character.</summary>
    public void EquipItem(ItemDrop.ItemData item)
    {
        m_rightItem = item;
        GetComponent<VisEquipment>()?.SetRightItem(item.m_dropPrefab);
    }
}

public class VisEquipment : MonoBehaviour
{
    private GameObject m_rightItemInstance;

    internal void SetRightItem(GameObject itemPrefab)
    {
        if (m_rightItemInstance != null) Destroy(m_rightItemInstance);
        Transform attach = itemPrefab.transform.Find("attach");
        m_rightItemInstance = attach == null ? null : Instantiate(attach.gameObject, transform);
    }

    internal void AnimatePose()
    {
        if (m_rightItemInstance == null) return;
        m_rightItemInstance.transform.localPosition = Vector3.zero;
        m_rightItemInstance.transform.localRotation = Quaternion.identity;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public GameObject m_dropPrefab;
        public float m_durability = 100f;

        public ItemData Clone() => (ItemData)MemberwiseClone();
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    private float m_startTime;

    public virtual void Setup(Character character) => m_startTime = Time.time;

    public bool IsDone() => m_ttl > 0f && Time.time - m_startTime >= m_ttl;
}

public class SE_Stats : StatusEffect
{
    public float m_staminaRegenMultiplier = 1f;
    public float m_runStaminaDrainModifier;
    public float m_adrenalineUpFront;
    public float m_adrenalineModifier;
}

public class SEMan
{
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) => m_character = character;

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public StatusEffect AddStatusEffect(StatusEffect statusEffect)
    {
        // The given instance itself is added, and an effect with a name already present is added
        // beside it. The game adds a clone of the effect and does not stack one that is already
        // active.
        m_statusEffects.Add(statusEffect);
        statusEffect.Setup(m_character);
        Console.WriteLine($"[Status] {m_character.GetHoverName()}: {statusEffect.m_name} for {statusEffect.m_ttl:0} s");
        return statusEffect;
    }

    internal void Update()
    {
        foreach (var se in m_statusEffects.FindAll(se => se.IsDone()))
        {
            m_statusEffects.Remove(se);
            Console.WriteLine($"[Status] {m_character.GetHoverName()}: {se.m_name} ended");
        }
    }
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class ZNetView : MonoBehaviour
{
}

/// <summary>The world's network scene: every game prefab by name.</summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    private readonly Dictionary<string, GameObject> m_namedPrefabs = new Dictionary<string, GameObject>();

    private void Awake()
    {
        instance = this;
        foreach (var prefab in GameStartup.Prefabs) m_namedPrefabs[prefab.name] = prefab;
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name, out var prefab) ? prefab : null;
}

/// <summary>Calls between peers by name; a call to everybody reaches this peer's own handler too.</summary>
public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    internal readonly long m_id;
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    public ZRoutedRpc(long id)
    {
        m_id = id;
        instance = this;
    }

    /// <summary>A name can be registered once; a second registration throws.</summary>
    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) => m_functions.Add(name, f);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        // Only this peer's own handler is ever reached, and a call to another peer's id is
        // dropped. In the game, a call to everybody or to another peer also goes out over the
        // network.
        if (targetPeerID == Everybody || targetPeerID == m_id) HandleRoutedRPC(m_id, methodName, parameters);
    }

    /// <summary>A call arriving from a peer, this one included.</summary>
    public void HandleRoutedRPC(long sender, string methodName, params object[] parameters)
    {
        if (!m_functions.TryGetValue(methodName, out var f)) return;
        var args = new object[parameters.Length + 1];
        args[0] = sender;
        parameters.CopyTo(args, 1);
        f.DynamicInvoke(args);
    }
}

/// <summary>The network: this peer's id, the sender id its routed calls carry.</summary>
public class ZNet
{
    public static long GetUID() => ZRoutedRpc.instance.m_id;
}

/// <summary>The item database: the game's items, and the ones added to it.</summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake()
    {
        instance = this;
        foreach (var prefab in GameStartup.Prefabs)
        {
            var itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop == null) continue;
            itemDrop.m_itemData.m_dropPrefab = prefab;
            m_items.Add(prefab);
        }
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public class BaseAI : MonoBehaviour
{
    public enum AggravatedReason { Damage }

    private static readonly List<BaseAI> m_instances = new List<BaseAI>();
    public bool m_alerted;
    public bool m_aggravated;

    public static List<BaseAI> GetAllInstances() => m_instances;

    private void Awake() => m_instances.Add(this);
    private void OnDestroy() => m_instances.Remove(this);

    public void Alert()
    {
        m_alerted = true;
        Console.WriteLine($"[AI] {name} is alerted");
    }

    public void SetAggravated(bool aggro, AggravatedReason reason)
    {
        m_aggravated = aggro;
        Console.WriteLine($"[AI] {name} is aggravated ({reason})");
    }
}

public class AnimalAI : BaseAI
{
}

public class EnvSetup
{
    public string m_name;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    private EnvSetup m_currentEnv = new EnvSetup { m_name = "Clear" };
    private float m_wind;

    private void Awake() => instance = this;

    public float GetWindIntensity() => m_wind;
    public EnvSetup GetCurrentEnvironment() => m_currentEnv;

    public void SetWeather(string environment, float wind)
    {
        m_currentEnv = new EnvSetup { m_name = environment };
        m_wind = wind;
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;
}
