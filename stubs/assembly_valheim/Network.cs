// Stand-in for the game's networking and scene classes: one local peer hosting its own world.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    /// <summary>
    /// This peer's id; the ZDOs it makes or claims are owned by it.
    /// </summary>
    public long m_uid = new System.Random().Next(1, int.MaxValue);
    public bool m_isServer = true;

    private void Awake()
    {
        instance = this;
    }

    public bool IsServer()
    {
        return m_isServer;
    }

    public static long GetUID()
    {
        return instance != null ? instance.m_uid : 0L;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    /// <summary>
    /// The game's named prefabs; Jotunn adds the registered ones.
    /// </summary>
    public List<GameObject> m_prefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
    }

    public GameObject GetPrefab(string name)
    {
        return m_prefabs.Find(prefab => prefab != null && prefab.name == name);
    }

    public void Destroy(GameObject go)
    {
        Object.Destroy(go);
    }
}

public class ZNetView : MonoBehaviour
{
    public bool m_persistent;
    public bool m_syncInitialScale;
    private ZDO m_zdo;

    /// <summary>
    /// A scene object gets its ZDO, owned by this peer, once the world's ZNetScene exists.
    /// </summary>
    private void Awake()
    {
        if (ZNetScene.instance != null)
        {
            m_zdo = new ZDO { m_owner = ZNet.GetUID() };
        }
    }

    public bool IsValid()
    {
        return m_zdo != null;
    }

    public ZDO GetZDO()
    {
        return m_zdo;
    }

    public bool IsOwner()
    {
        return m_zdo != null && m_zdo.m_owner == ZNet.GetUID();
    }

    public void ClaimOwnership()
    {
        if (m_zdo != null)
        {
            m_zdo.m_owner = ZNet.GetUID();
        }
    }
}

public class ZDO
{
    private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
    public long m_owner;

    public void Set(string name, int value)
    {
        m_ints[name] = value;
    }

    public int GetInt(string name, int defaultValue = 0)
    {
        return m_ints.TryGetValue(name, out int value) ? value : defaultValue;
    }
}

/// <summary>
/// This stub's body is empty; the game's ZSyncTransform synchronizes the object's transform over
/// the network.
/// </summary>
public class ZSyncTransform : MonoBehaviour
{
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name)
    {
        return m_items.Find(item => item != null && item.name == name);
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake()
    {
        instance = this;
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

public interface Hoverable
{
    string GetHoverText();

    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);

    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}
