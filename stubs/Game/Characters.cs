// Stand-in for the game's characters: Character (status effects, death, messages), Humanoid
// (inventory, using and consuming items), Player (the local player, what it knows, its saved
// custom data, skills) and Skills with the game's levelling rule. Also HitData's damage enums.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class HitData
{
    [Flags]
    public enum DamageType
    {
        Blunt = 1,
        Fire = 32,
        Frost = 64,
        Poison = 256
    }

    public enum DamageModifier
    {
        Normal,
        Resistant,
        Ignore,
        SlightlyResistant,
        SlightlyWeak
    }

    [Serializable]
    public struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    [Serializable]
    public struct DamageTypes
    {
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
    }
}

public partial class Character : MonoBehaviour
{
    public string m_name = "";
    public string m_defeatSetGlobalKey = "";
    public float m_health = 100f;

    protected ZNetView m_nview;
    protected ZSyncAnimation m_zanim;
    protected SEMan m_seman;
    private bool m_dead;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_seman = new SEMan(this, m_nview);
    }

    protected virtual void FixedUpdate()
    {
        m_seman.Update(Time.deltaTime);
    }

    public SEMan GetSEMan() => m_seman;
    public bool IsDead() => m_dead;
    public float GetHealth() => m_health;
    public bool IsOwner() => m_nview == null || m_nview.IsOwner();
    /// <summary>
    /// This is always false in this stub, and this stub's Player does not override it. In the game,
    /// Player overrides it to report a teleport under way.
    /// </summary>
    public virtual bool IsTeleporting() => false;
    public virtual string GetHoverName() => m_name;

    /// <summary>
    /// Here the head point is a fixed 1.6 units above the root; the game takes it from the
    /// character's head transform.
    /// </summary>
    public Vector3 GetHeadPoint() => transform.position + Vector3.up * 1.6f;

    /// <summary>
    /// Here hp is added with no cap and showText is ignored. The game caps a heal at the
    /// character's max health and can show the healed amount.
    /// </summary>
    public void Heal(float hp, bool showText = true) => m_health += hp;

    /// <summary>Damage that brings health to zero kills the character.</summary>
    public void Damage(float damage)
    {
        if (m_dead) return;
        // Health drops by the bare amount here, whereas the game's Character.Damage takes a
        // HitData rather than a float.
        m_health -= damage;
        if (m_health <= 0f) OnDeath();
    }

    /// <summary>The game's death: a boss sets its defeat key for the world, and the body is removed.</summary>
    protected virtual void OnDeath()
    {
        m_dead = true;
        if (!string.IsNullOrEmpty(m_defeatSetGlobalKey) && ZoneSystem.instance != null)
        {
            ZoneSystem.instance.SetGlobalKey(m_defeatSetGlobalKey);
        }
        if (m_nview != null && ZNetScene.instance != null && m_nview.IsValid())
        {
            ZNetScene.instance.Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool repeat = false)
    {
    }

    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
    }

    public virtual float GetSkillLevel(Skills.SkillType skill) => 0f;
}

public partial class Humanoid : Character
{
    public EffectList m_consumeItemEffects = new EffectList();
    public int m_inventoryWidth = 8;
    public int m_inventoryHeight = 4;

    protected Inventory m_inventory;

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, m_inventoryWidth, m_inventoryHeight);
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>
    /// The game's use of an item: on a hovered object first when not from the inventory, then a
    /// consumable is consumed, with the eating effects and gesture.
    /// </summary>
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (inventory == null) inventory = m_inventory;
        if (!inventory.ContainsItem(item)) return;
        GameObject hovered = GetHoverObject();
        if (!fromInventoryGui && hovered != null)
        {
            Interactable interactable = hovered.GetComponentInParent<Interactable>();
            if (interactable != null && interactable.UseItem(this, item))
            {
                DoInteractAnimation(hovered);
                return;
            }
        }
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            if (ConsumeItem(inventory, item))
            {
                m_consumeItemEffects.Create(transform.position, Quaternion.identity);
                if (m_zanim != null) m_zanim.SetTrigger("eat");
            }
            return;
        }
        Message(MessageHud.MessageType.Center, "$msg_cantuseon");
    }

    public virtual GameObject GetHoverObject() => null;

    protected virtual bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false) => false;

    /// <summary>Turns toward the object and plays the interact gesture.</summary>
    protected void DoInteractAnimation(GameObject target)
    {
        Vector3 toward = target.transform.position - transform.position;
        toward.y = 0f;
        if (toward.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.AngleAxis((float)(Math.Atan2(toward.x, toward.z) * 180.0 / Math.PI), Vector3.up);
        }
        if (m_zanim != null) m_zanim.SetTrigger("interact");
    }
}

public partial class Player : Humanoid
{
    public static Player m_localPlayer;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();

    private readonly HashSet<string> m_knownMaterial = new HashSet<string>();
    private Skills m_skills;
    private GameObject m_hovering;
    private CraftingStation m_currentStation;

    protected override void Awake()
    {
        base.Awake();
        m_skills = GetComponent<Skills>();
        m_inventory.m_onChanged += OnInventoryChanged;
    }

    private void OnDestroy()
    {
        if (m_localPlayer == this) m_localPlayer = null;
    }

    /// <summary>The game calls it once the player stands in the world.</summary>
    public void OnSpawned(bool spawnValley)
    {
        m_localPlayer = this;
    }

    public Skills GetSkills() => m_skills;
    public override float GetSkillLevel(Skills.SkillType skill) => m_skills.GetSkillLevel(skill);

    /// <summary>The points are multiplied by the active effects' modifiers, then the skill's step and the world's rate.</summary>
    public override void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        if (skill == Skills.SkillType.None) return;
        float multiplier = 1f;
        m_seman.ModifyRaiseSkill(skill, ref multiplier);
        m_skills.RaiseSkill(skill, value * multiplier);
    }

    public bool IsMaterialKnown(string name) => m_knownMaterial.Contains(name);

    public void AddKnownItem(ItemDrop.ItemData item)
    {
        // This only records the name; the game also announces a material or trophy the first time
        // it is seen.
        m_knownMaterial.Add(item.m_shared.m_name);
    }

    private void OnInventoryChanged()
    {
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems()) AddKnownItem(item);
        UpdateKnownRecipesList();
    }

    public override GameObject GetHoverObject() => m_hovering;

    /// <summary>Stand-in control: what the crosshair rests on.</summary>
    public void StandInSetHover(GameObject hovering) => m_hovering = hovering;

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public void SetCraftingStation(CraftingStation station) => m_currentStation = station;

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool repeat = false)
    {
        if (MessageHud.instance != null && m_localPlayer == this)
        {
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
        }
    }

    /// <summary>Interacting with the hovered object: its first Interactable found upwards.</summary>
    public bool Interact(GameObject go, bool hold, bool alt)
    {
        if (go == null) return false;
        Interactable interactable = go.GetComponentInParent<Interactable>();
        if (interactable == null || !interactable.Interact(this, hold, alt)) return false;
        DoInteractAnimation(go);
        return true;
    }

    /// <summary>Refuses an item whose effect, or an effect of its category, is already active.</summary>
    public bool CanConsumeItem(ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) return false;
        if (checkWorldLevel && item.m_worldLevel < Game.m_worldLevel)
        {
            Message(MessageHud.MessageType.Center, "$msg_olditem");
            return false;
        }
        StatusEffect effect = item.m_shared.m_consumeStatusEffect;
        if (effect != null)
        {
            if (m_seman.HaveStatusEffect(effect.NameHash()))
            {
                Message(MessageHud.MessageType.Center, "$msg_cantconsume");
                return false;
            }
            if (!string.IsNullOrEmpty(effect.m_category) && m_seman.HaveStatusEffectCategory(effect.m_category))
            {
                Message(MessageHud.MessageType.Center, "$msg_cantconsume");
                return false;
            }
        }
        return true;
    }

    /// <summary>The effect starts with the item's quality as its level, then one item is gone.</summary>
    protected override bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (!CanConsumeItem(item, checkWorldLevel)) return false;
        StatusEffect effect = item.m_shared.m_consumeStatusEffect;
        if (effect != null)
        {
            m_seman.AddStatusEffect(effect, true, item.m_quality, 0f);
        }
        // Food heals its value at once in this stub; the game instead puts the food into the
        // player's food slots.
        if (item.m_shared.m_food > 0f) Heal(item.m_shared.m_food);
        inventory.RemoveItem(item, 1);
        return true;
    }
}

public partial class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0,
        Swords = 1,
        All = 999
    }

    [Serializable]
    public class SkillDef
    {
        public SkillType m_skill = SkillType.Swords;
        public Sprite m_icon;
        public string m_description = "";
        public float m_increseStep = 1f;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info)
        {
            m_info = info;
        }

        /// <summary>Adds the points; a level is reached when they cover the next level's requirement.</summary>
        public bool Raise(float factor)
        {
            if (m_level >= 100f) return false;
            m_accumulator += m_info.m_increseStep * factor * Game.m_skillGainRate;
            float next = Mathf.Pow(Mathf.Floor(m_level + 1f), 1.5f) * 0.5f + 0.5f;
            if (m_accumulator < next) return false;
            m_level = Mathf.Clamp(m_level + 1f, 0f, 100f);
            m_accumulator = 0f;
            return true;
        }
    }

    /// <summary>Skills the mods added, known to every character.</summary>
    internal static readonly List<SkillDef> s_customSkills = new List<SkillDef>();

    public List<SkillDef> m_skills = new List<SkillDef>();

    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    private SkillDef GetSkillDef(SkillType type)
    {
        foreach (SkillDef def in m_skills)
        {
            if (def.m_skill == type) return def;
        }
        foreach (SkillDef def in s_customSkills)
        {
            if (def.m_skill == type) return def;
        }
        return null;
    }

    private Skill GetSkill(SkillType type)
    {
        if (m_skillData.TryGetValue(type, out Skill skill)) return skill;
        SkillDef def = GetSkillDef(type);
        if (def == null) return null;
        skill = new Skill(def);
        m_skillData[type] = skill;
        return skill;
    }

    public float GetSkillLevel(SkillType type)
    {
        Skill skill = GetSkill(type);
        return skill == null ? 0f : skill.m_level;
    }

    public List<Skill> GetSkillList() => new List<Skill>(m_skillData.Values);

    public void RaiseSkill(SkillType type, float factor = 1f)
    {
        Skill skill = GetSkill(type);
        if (skill != null && skill.Raise(factor))
        {
            Player player = GetComponent<Player>();
            if (player != null) player.Message(MessageHud.MessageType.TopLeft, "$msg_skillup " + skill.m_level, 0, skill.m_info.m_icon);
        }
    }

    /// <summary>Forgets every skill's progress.</summary>
    public void Clear() => m_skillData.Clear();
}
