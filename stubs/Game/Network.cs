// Stand-in for the game's network layer, reduced to one peer: ZDOs hold an object's saved values
// by stable hash, ZNetView gives an instantiated prefab its ZDO, ZNetScene knows the prefabs and
// removes objects, ZNet keeps the world clock and answers who is host or admin.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class StringExtensionMethods
{
    /// <summary>A hash that stays the same across runs and machines, unlike string.GetHashCode: 32-bit FNV-1a over the characters.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261u;
            foreach (char c in str)
            {
                hash ^= c;
                hash *= 16777619u;
            }
            return (int)hash;
        }
    }
}

[Serializable]
public struct ZDOID : IEquatable<ZDOID>
{
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID;
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
}

/// <summary>The game's shared keys of ZDO values, as hashes.</summary>
public static partial class ZDOVars
{
    public static readonly int s_plantTime = "plantTime".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
}

/// <summary>A networked object's data: its prefab, owner, position and values by key hash.</summary>
public partial class ZDO
{
    private static uint s_nextId;

    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
    private int m_prefab;
    private long m_owner;

    public ZDOID m_uid;
    public Vector3 m_position;

    public ZDO(int prefab, long owner)
    {
        m_prefab = prefab;
        m_owner = owner;
        m_uid = new ZDOID(owner, ++s_nextId);
    }

    public int GetPrefab() => m_prefab;
    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 position) => m_position = position;

    public void SetOwner(long owner) => m_owner = owner;
    public bool IsOwner() => ZNet.instance != null && m_owner == ZNet.instance.GetUID();

    private T Get<T>(int hash, T defaultValue) => m_values.TryGetValue(hash, out object value) && value is T typed ? typed : defaultValue;

    public void Set(string name, string value) => m_values[name.GetStableHashCode()] = value;
    public void Set(string name, int value) => m_values[name.GetStableHashCode()] = value;
    public void Set(string name, long value) => m_values[name.GetStableHashCode()] = value;
    public void Set(int hash, long value) => m_values[hash] = value;

    public string GetString(string name, string defaultValue = "") => Get(name.GetStableHashCode(), defaultValue);
    public int GetInt(string name, int defaultValue = 0) => Get(name.GetStableHashCode(), defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => Get(name.GetStableHashCode(), defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);
}

/// <summary>Gives its object a ZDO: a new one of its prefab when the object is spawned in the world.</summary>
public partial class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    public bool m_persistent = true;

    private void Awake()
    {
        if (ZNetScene.instance == null) return;
        m_zdo = ZNetScene.instance.TakeSpawnZDO() ?? ZNetScene.instance.CreateZDO(GetPrefabName(gameObject), transform.position);
    }

    /// <summary>An object's prefab name is its own name without the clone suffix.</summary>
    public static string GetPrefabName(GameObject go)
    {
        string name = go.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();

    public void ClaimOwnership()
    {
        if (m_zdo != null && ZNet.instance != null) m_zdo.SetOwner(ZNet.instance.GetUID());
    }

    public void Destroy()
    {
        ZNetScene.instance.Destroy(gameObject);
    }

    internal void ResetZDO() => m_zdo = null;
}

/// <summary>The scene's registry of prefabs; it recreates saved objects and removes objects from the world.</summary>
public partial class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();

    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    private ZDO m_spawnZDO;

    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        foreach (GameObject prefab in m_nonNetViewPrefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash)
    {
        if (m_namedPrefabs.TryGetValue(hash, out GameObject prefab) && prefab != null) return prefab;
        // Prefabs added to the list after Awake, as mods do, are found too.
        foreach (GameObject candidate in m_prefabs)
        {
            if (candidate != null && candidate.name.GetStableHashCode() == hash)
            {
                m_namedPrefabs[hash] = candidate;
                return candidate;
            }
        }
        return null;
    }

    internal ZDO CreateZDO(string prefabName, Vector3 position)
    {
        var zdo = new ZDO(prefabName.GetStableHashCode(), ZNet.instance != null ? ZNet.instance.GetUID() : 1L);
        zdo.SetPosition(position);
        return zdo;
    }

    /// <summary>The ZDO an object being created from saved data takes instead of a new one.</summary>
    internal ZDO TakeSpawnZDO()
    {
        ZDO zdo = m_spawnZDO;
        m_spawnZDO = null;
        return zdo;
    }

    /// <summary>Recreates a saved object with its own ZDO, as the game does when a zone loads.</summary>
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.GetPrefab());
        if (prefab == null) return null;
        m_spawnZDO = zdo;
        GameObject go = UnityEngine.Object.Instantiate(prefab, zdo.GetPosition(), Quaternion.identity);
        m_spawnZDO = null;
        return go;
    }

    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        if (view != null && view.GetZDO() != null)
        {
            view.ResetZDO();
        }
        UnityEngine.Object.Destroy(go);
    }
}

/// <summary>This peer: the world clock, and whether it is the server or an admin.</summary>
public partial class ZNet : MonoBehaviour
{
    public static ZNet instance;

    /// <summary>Stand-in setting: false makes the local peer a plain client of someone else's server.</summary>
    public static bool s_standInIsServer = true;

    /// <summary>Stand-in setting: the local peer is on the server's admin list.</summary>
    public static bool s_standInIsAdmin;

    private double m_netTime = 2040.0 * 3600.0;
    private readonly long m_uid = 1L + (long)(uint)Environment.TickCount;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        m_netTime += Time.deltaTime;
    }

    public long GetUID() => m_uid;
    public bool LocalPlayerIsAdminOrHost() => s_standInIsServer || s_standInIsAdmin;

    public DateTime GetTime() => new DateTime((long)(m_netTime * TimeSpan.TicksPerSecond));
    public double GetTimeSeconds() => m_netTime;

    /// <summary>Moves the world clock, as when the world skips time (sleeping, a time cheat).</summary>
    public void SetNetTime(double seconds) => m_netTime = seconds;
}

/// <summary>Synchronises an object's animator parameters; keeps the triggers so they can be read back.</summary>
public partial class ZSyncAnimation : MonoBehaviour
{
    private readonly List<string> m_triggers = new List<string>();

    /// <summary>Nothing here reads an animator's ints back, so the value is not kept.</summary>
    public void SetInt(string name, int value)
    {
    }

    public void SetTrigger(string name) => m_triggers.Add(name);

    /// <summary>The triggers set so far, oldest first.</summary>
    public IReadOnlyList<string> Triggers => m_triggers;
}

public partial class ZSyncTransform : MonoBehaviour
{
    public bool m_syncPosition = true;
    public bool m_syncRotation = true;
    public bool m_characterParentSync;
}

/// <summary>The game's input layer: no touch screen here.</summary>
public static partial class ZInput
{
    public static bool IsTouchActive() => false;
}
