// Stand-in for the game's world: Game and its world settings, ZoneSystem's global keys, EnvMan's
// weather, ObjectDB's items, recipes and effects, and the world's pieces: plants that grow by
// the game's rule, pickables, placed pieces, crafting stations, fires, traders, effect lists.
using System;
using System.Collections.Generic;
using UnityEngine;

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

/// <summary>
/// Only GetHoverText here; the game's Hoverable also requires GetHoverName.
/// </summary>
public interface Hoverable
{
    string GetHoverText();
}

public partial class Game : MonoBehaviour
{
    public static Game instance;

    /// <summary>The world's difficulty level, carried by the items made in it.</summary>
    public static int m_worldLevel;

    /// <summary>The world's skill gain multiplier.</summary>
    public static float m_skillGainRate = 1f;

    /// <summary>The world's resource rate multiplier, applied to drops.</summary>
    public float m_resourceRate = 1f;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>A drop amount scaled by the world's resource rate.</summary>
    public int ScaleDrops(GameObject drop, int amount)
    {
        if (Math.Abs(m_resourceRate - 1f) < 0.0001f) return amount;
        return Math.Max(1, Mathf.RoundToInt(amount * m_resourceRate));
    }
}

public partial class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>Keys are kept lower-case, as the game keeps them.</summary>
    public bool GetGlobalKey(string name) => !string.IsNullOrEmpty(name) && m_globalKeys.Contains(name.ToLowerInvariant());

    public void SetGlobalKey(string name)
    {
        if (!string.IsNullOrEmpty(name)) m_globalKeys.Add(name.ToLowerInvariant());
    }

    public void RemoveGlobalKey(string name)
    {
        if (!string.IsNullOrEmpty(name)) m_globalKeys.Remove(name.ToLowerInvariant());
    }

    public List<string> GetGlobalKeys() => new List<string>(m_globalKeys);

    public void ResetGlobalKeys() => m_globalKeys.Clear();
}

public partial class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    [Serializable]
    public class EnvSetup
    {
        public string m_name = "";
        public bool m_isWet;
    }

    public List<EnvSetup> m_environments = new List<EnvSetup>();

    /// <summary>The weather forced on the world, by name; empty for the default clear sky.</summary>
    public string m_forceEnv = "";

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void SetForceEnvironment(string env) => m_forceEnv = env ?? "";

    /// <summary>
    /// Wetness here comes only from the forced weather, matched by name, while the game reads its
    /// current environment, which a forced one merely overrides.
    /// </summary>
    public static bool IsWet()
    {
        if (instance == null) return false;
        foreach (EnvSetup env in instance.m_environments)
        {
            if (env.m_name == instance.m_forceEnv) return env.m_isWet;
        }
        return false;
    }
}

public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetItemPrefab(string name)
    {
        foreach (GameObject item in m_items)
        {
            if (item != null && item.name == name) return item;
        }
        return null;
    }

    public GameObject GetItemPrefab(int hash)
    {
        foreach (GameObject item in m_items)
        {
            if (item != null && item.name.GetStableHashCode() == hash) return item;
        }
        return null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect effect in m_StatusEffects)
        {
            if (effect != null && effect.NameHash() == nameHash) return effect;
        }
        return null;
    }
}

/// <summary>A game object's effects, instantiated together where something happens.</summary>
[Serializable]
public partial class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
        public bool m_attach;
        public bool m_scale;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    /// <summary>Instantiates each enabled entry of the variant (or of every variant for -1) at the place given.</summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID sourceZdo = default(ZDOID))
    {
        var made = new List<GameObject>();
        if (m_effectPrefabs == null) return made.ToArray();
        foreach (EffectData effect in m_effectPrefabs)
        {
            if (effect == null || !effect.m_enabled || effect.m_prefab == null) continue;
            if (variant >= 0 && effect.m_variant >= 0 && effect.m_variant != variant) continue;
            GameObject go = UnityEngine.Object.Instantiate(effect.m_prefab, basePos, baseRot);
            if (effect.m_scale) go.transform.localScale = Vector3.Scale(go.transform.localScale, new Vector3(scale, scale, scale));
            if (effect.m_attach && baseParent != null) go.transform.SetParent(baseParent, true);
            made.Add(go);
        }
        return made.ToArray();
    }
}

/// <summary>Removes its object after a while.</summary>
public partial class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 1f;
    public bool m_triggerOnAwake = true;

    private float m_age;

    private void Update()
    {
        if (!m_triggerOnAwake) return;
        m_age += Time.deltaTime;
        if (m_age >= m_timeout) DestroyNow();
    }

    public void DestroyNow()
    {
        ZNetView view = GetComponent<ZNetView>();
        if (view != null && view.IsValid() && ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }
}

/// <summary>A sound effect's settings.</summary>
public partial class ZSFX : MonoBehaviour
{
    public string m_closedCaptionToken = "";
    public float m_minVol = 1f;
    public float m_maxVol = 1f;
    public float m_minPitch = 1f;
    public float m_maxPitch = 1f;
}

/// <summary>Objects updated now and then rather than every frame.</summary>
public partial class SlowUpdate : MonoBehaviour
{
    private static readonly List<SlowUpdate> s_allInstances = new List<SlowUpdate>();

    public static List<SlowUpdate> GetAllInstaces() => s_allInstances;

    protected virtual void OnEnable()
    {
        s_allInstances.Add(this);
    }

    protected virtual void OnDisable()
    {
        s_allInstances.Remove(this);
    }

    public virtual void SUpdate()
    {
    }
}

/// <summary>The world's pass over the SlowUpdate objects, once a frame here.</summary>
public partial class SlowUpdater : MonoBehaviour
{
    private void Update()
    {
        foreach (SlowUpdate update in SlowUpdate.GetAllInstaces().ToArray())
        {
            if (update != null) update.SUpdate();
        }
    }
}

public partial class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;

        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public bool m_cultivatedGroundOnly;
    public Requirement[] m_resources = new Requirement[0];
    public EffectList m_placeEffect = new EffectList();

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public void SetCreator(long uid)
    {
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner()) m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
    }
}

public partial class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public partial class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public partial class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public float m_useDistance = 2f;
    public int m_useAnimation;
    public EffectList m_craftItemEffects = new EffectList();
    public EffectList m_craftItemDoneEffects = new EffectList();
    public EffectList m_repairItemDoneEffects = new EffectList();

    /// <summary>One, plus one per extension built beside the station.</summary>
    [NonSerialized] public int m_extensions;

    /// <summary>
    /// The stub finds no extensions itself, so m_extensions must be set by hand, while the game
    /// counts the extensions built in range of the station.
    /// </summary>
    public int GetLevel() => 1 + m_extensions;
}

public partial class Fireplace : MonoBehaviour
{
    public EffectList m_fuelAddedEffects = new EffectList();
    public EffectList m_toggleOnEffects = new EffectList();
}

public partial class Fermenter : MonoBehaviour
{
    public EffectList m_addedEffects = new EffectList();
}

public partial class Destructible : MonoBehaviour
{
    public EffectList m_hitEffect = new EffectList();
}

/// <summary>
/// A sapling. Once the world time since its plant time passes its grow time (drawn between the
/// minimum and maximum from its ZDO), it grows: one of its grown prefabs takes its place.
/// </summary>
public partial class Plant : SlowUpdate, Hoverable
{
    public enum Status
    {
        Healthy,
        NotCultivated
    }

    public string m_name = "Plant";
    public float m_growTime = 10f;
    public float m_growTimeMax = 2000f;
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public float m_minScale = 1f;
    public float m_maxScale = 1f;
    public float m_growRadius = 1f;
    public bool m_needCultivatedGround;
    public bool m_destroyIfCantGrow;

    [SerializeField] private GameObject m_healthy;
    [SerializeField] private GameObject m_unhealthy;
    [SerializeField] private GameObject m_healthyGrown;
    [SerializeField] private GameObject m_unhealthyGrown;

    private ZNetView m_nview;
    private Status m_status;

    /// <summary>Stand-in setting: whether the ground where plants stand is cultivated.</summary>
    public static bool s_standInGroundCultivated = true;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || !m_nview.IsValid()) return;
        if (m_nview.IsOwner() && m_nview.GetZDO().GetLong(ZDOVars.s_plantTime, 0L) == 0L)
        {
            m_nview.GetZDO().Set(ZDOVars.s_plantTime, ZNet.instance.GetTime().Ticks);
        }
        UpdateHealth();
    }

    public Status GetStatus() => m_status;

    private void UpdateHealth()
    {
        // Only the static flag decides health in this stub, so a plant can only be Healthy or
        // NotCultivated; the game's plant also tests its biome, the free space around it and the
        // open sky above it, each with its own status.
        m_status = m_needCultivatedGround && !s_standInGroundCultivated ? Status.NotCultivated : Status.Healthy;
        bool healthy = m_status == Status.Healthy;
        bool grown = GetGrowth() >= 0.5f;
        SetVisual(m_healthy, healthy && !grown);
        SetVisual(m_unhealthy, !healthy && !grown);
        SetVisual(m_healthyGrown, healthy && grown);
        SetVisual(m_unhealthyGrown, !healthy && grown);
    }

    private static void SetVisual(GameObject visual, bool active)
    {
        if (visual != null && visual.activeSelf != active) visual.SetActive(active);
    }

    /// <summary>The share of the grow time passed, 0 to 1.</summary>
    private float GetGrowth()
    {
        double growTime = GetGrowTime();
        return growTime <= 0.0 ? 1f : (float)Math.Min(1.0, TimeSincePlanted() / growTime);
    }

    private double TimeSincePlanted()
    {
        long planted = m_nview.GetZDO().GetLong(ZDOVars.s_plantTime, ZNet.instance.GetTime().Ticks);
        return (ZNet.instance.GetTime() - new DateTime(planted)).TotalSeconds;
    }

    /// <summary>Between the minimum and maximum, drawn the same for a plant every time.</summary>
    private float GetGrowTime()
    {
        uint seed = m_nview.GetZDO().m_uid.ID * 2654435761u;
        float t = (seed >> 8) / (float)(1u << 24);
        return Mathf.Lerp(m_growTime, m_growTimeMax, t);
    }

    public override void SUpdate()
    {
        if (m_nview == null || !m_nview.IsValid() || ZNet.instance == null) return;
        UpdateHealth();
        if (!m_nview.IsOwner()) return;
        // m_destroyIfCantGrow is never read in this stub; in the game an owner's plant with that
        // flag is removed once its status is not healthy.
        if (m_status == Status.Healthy && TimeSincePlanted() > GetGrowTime())
        {
            Grow();
        }
    }

    private void Grow()
    {
        if (m_status != Status.Healthy || m_grownPrefabs.Length == 0) return;
        uint pick = m_nview.GetZDO().m_uid.ID;
        GameObject prefab = m_grownPrefabs[(int)(pick % (uint)m_grownPrefabs.Length)];
        GameObject grown = Instantiate(prefab, transform.position, transform.rotation);
        float scale = Mathf.Lerp(m_minScale, m_maxScale, (pick % 101u) / 100f);
        grown.transform.localScale = Vector3.Scale(grown.transform.localScale, new Vector3(scale, scale, scale));
        m_nview.Destroy();
    }

    public string GetHoverText()
    {
        string text = m_name + " ( $piece_plant_" + m_status.ToString().ToLowerInvariant() + " )";
        return Localization.instance != null ? Localization.instance.Localize(text) : text;
    }
}

/// <summary>Something picked by hand: it drops its item, then is gone unless it grows back.</summary>
public partial class Pickable : MonoBehaviour, Hoverable, Interactable
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public float m_respawnTimeMinutes;
    public string m_overrideName = "";
    public bool m_dontScale;
    public float m_maxLevelBonusChance = 0.25f;
    public GameObject m_hideWhenPicked;
    public EffectList m_pickEffector = new EffectList();

    private ZNetView m_nview;
    private bool m_picked;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public string GetHoverText()
    {
        string text = m_picked ? "" : GetHoverName() + "\n[<color=yellow><b>$KEY_Use</b></color>] $inventory_pickup";
        return Localization.instance != null ? Localization.instance.Localize(text) : text;
    }

    public string GetHoverName()
    {
        if (!string.IsNullOrEmpty(m_overrideName)) return m_overrideName;
        ItemDrop drop = m_itemPrefab == null ? null : m_itemPrefab.GetComponent<ItemDrop>();
        return drop == null ? name : drop.m_itemData.m_shared.m_name;
    }

    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (repeat || m_picked) return false;
        RPC_Pick(character);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    /// <summary>The drop goes to the picker; without a respawn time the pickable is removed.</summary>
    private void RPC_Pick(Humanoid picker)
    {
        // m_picked is only ever set, so a pickable with a respawn time stays hidden and unpickable
        // in this stub, while the game brings it back once that time has passed.
        m_picked = true;
        m_pickEffector.Create(transform.position, Quaternion.identity);
        int amount = m_dontScale || Game.instance == null ? m_amount : Game.instance.ScaleDrops(m_itemPrefab, m_amount);
        Drop(picker, m_itemPrefab, amount);
        if (m_respawnTimeMinutes <= 0f)
        {
            if (m_nview != null && m_nview.IsValid()) m_nview.Destroy();
            else Destroy(gameObject);
        }
        else if (m_hideWhenPicked != null)
        {
            m_hideWhenPicked.SetActive(false);
        }
    }

    /// <summary>The yield falls at the pickable and the picker picks up what the inventory takes.</summary>
    private void Drop(Humanoid picker, GameObject prefab, int amount)
    {
        if (prefab == null || amount <= 0 || picker == null) return;
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_worldLevel = Game.m_worldLevel;
        // The drop goes straight into the picker's inventory, and whatever does not fit stays on
        // the ground; in the game the drop is only spawned at the pickable.
        ItemDrop.DropItem(item, amount, transform.position, Quaternion.identity).Interact(picker, false, false);
    }
}

/// <summary>A trader and what it sells; items behind a global key show once the world has it.</summary>
public partial class Trader : MonoBehaviour, Hoverable, Interactable
{
    [Serializable]
    public class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack = 1;
        public int m_price = 100;
        public string m_requiredGlobalKey = "";
        public string m_name = "";
        public string m_tooltip = "";
        public string m_buyKey = "";
        public string m_incrementKey = "";
        public int m_incrementAmount;
        public bool m_levelUpEffect;
        public EffectList m_buyPlayerEffects = new EffectList();
    }

    public string m_name = "Trader";
    public List<TradeItem> m_items = new List<TradeItem>();

    public List<TradeItem> GetAvailableItems()
    {
        var available = new List<TradeItem>();
        foreach (TradeItem item in m_items)
        {
            if (string.IsNullOrEmpty(item.m_requiredGlobalKey)
                || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(item.m_requiredGlobalKey)))
            {
                available.Add(item);
            }
        }
        return available;
    }

    public string GetHoverText() => m_name;

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || StoreGui.instance == null) return false;
        StoreGui.instance.Show(this);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}
