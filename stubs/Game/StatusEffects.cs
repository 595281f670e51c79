// Stand-in for the game's status effects: StatusEffect with its lifetime, SE_Stats with the
// modifiers and their tooltip lines, SE_Puke, and SEMan, which runs a character's effects
// (added as copies, ticked every frame, removed and stopped once done).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public partial class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_category = "";
    public Sprite m_icon;
    public bool m_hidden;
    public float m_ttl;
    public string m_tooltip = "";
    public EffectList m_startEffects = new EffectList();
    public EffectList m_stopEffects = new EffectList();

    [NonSerialized] public float m_time;
    [NonSerialized] protected Character m_character;
    [NonSerialized] private int m_nameHash;

    public int NameHash()
    {
        if (m_nameHash == 0) m_nameHash = name.GetStableHashCode();
        return m_nameHash;
    }

    /// <summary>A working copy, as the effect manager keeps one per character.</summary>
    public StatusEffect Clone()
    {
        var copy = (StatusEffect)MemberwiseClone();
        copy.m_instanceId = ++s_cloneIds;
        return copy;
    }

    private static int s_cloneIds = 1 << 24;

    public virtual void Setup(Character character)
    {
        m_character = character;
        m_startEffects.Create(character.transform.position, Quaternion.identity, character.transform);
    }

    public virtual void SetLevel(int itemLevel, float skillLevel)
    {
    }

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;

    public virtual void Stop()
    {
        if (m_character != null) m_stopEffects.Create(m_character.transform.position, Quaternion.identity);
    }

    public virtual void ResetTime() => m_time = 0f;

    public virtual string GetTooltipString() => m_tooltip;

    public virtual void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
    {
    }
}

public partial class SE_Stats : StatusEffect
{
    public float m_healthUpFront;
    public float m_healthOverTime;
    public float m_healthOverTimeDuration;
    public float m_healthOverTimeInterval = 5f;
    public float m_staminaUpFront;
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;
    public Skills.SkillType m_raiseSkill;
    public float m_raiseSkillModifier;
    public Skills.SkillType m_modifyAttackSkill;
    public float m_damageModifier = 1f;
    public HitData.DamageTypes m_percentigeDamageModifiers;
    public List<HitData.DamageModPair> m_mods = new List<HitData.DamageModPair>();
    public float m_speedModifier;
    public float m_stealthModifier;
    public float m_noiseModifier;
    public float m_addMaxCarryWeight;
    public float m_fallDamageModifier;
    public float m_timedBlockBonus;
    public float m_attackStaminaUseModifier;
    public float m_blockStaminaUseModifier;
    public float m_dodgeStaminaUseModifier;
    public float m_runStaminaDrainModifier;
    public float m_jumpStaminaUseModifier;
    public float m_swimStaminaUseModifier;
    public float m_swimSpeedModifier;
    public float m_armorMultiplier;
    public float m_staggerModifier;
    public Vector3 m_jumpModifier;

    [NonSerialized] private float m_tickTimer;
    [NonSerialized] private float m_healthPerTick;

    public override void Setup(Character character)
    {
        base.Setup(character);
        // Only health is given at the start in this stub; the game's SE_Stats also restores
        // m_staminaUpFront at once, which here only shows in the tooltip.
        if (m_healthUpFront > 0f) character.Heal(m_healthUpFront);
        if (m_healthOverTime > 0f && m_healthOverTimeInterval > 0f)
        {
            float duration = m_healthOverTimeDuration > 0f ? m_healthOverTimeDuration : m_ttl;
            float ticks = Mathf.Max(1f, duration / m_healthOverTimeInterval);
            m_healthPerTick = m_healthOverTime / ticks;
        }
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (m_healthPerTick <= 0f || m_character == null) return;
        float duration = m_healthOverTimeDuration > 0f ? m_healthOverTimeDuration : m_ttl;
        if (m_time > duration) return;
        m_tickTimer += dt;
        while (m_tickTimer >= m_healthOverTimeInterval)
        {
            m_tickTimer -= m_healthOverTimeInterval;
            m_character.Heal(m_healthPerTick);
        }
    }

    public override void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
    {
        if (m_raiseSkill == Skills.SkillType.None) return;
        if (m_raiseSkill == Skills.SkillType.All || m_raiseSkill == skill) value += m_raiseSkillModifier;
    }

    /// <summary>One line per modifier the effect carries, as the game lists them.</summary>
    public override string GetTooltipString()
    {
        // Only a handful of modifiers get a line in this stub; the game's tooltip also covers
        // stamina use, carry weight, skill raise, stealth, noise and the other fields.
        var text = new StringBuilder(m_tooltip);
        if (text.Length > 0) text.Append('\n');
        if (m_healthUpFront > 0f) text.AppendFormat(CultureInfo.InvariantCulture, "$se_health_upfront: <color=orange>{0:0}</color>\n", m_healthUpFront);
        if (m_staminaUpFront > 0f) text.AppendFormat(CultureInfo.InvariantCulture, "$se_stamina_upfront: <color=orange>{0:0}</color>\n", m_staminaUpFront);
        if (m_healthRegenMultiplier != 1f) text.AppendFormat(CultureInfo.InvariantCulture, "$se_healthregen: <color=orange>{0:+0;-0}%</color>\n", (m_healthRegenMultiplier - 1f) * 100f);
        if (m_staminaRegenMultiplier != 1f) text.AppendFormat(CultureInfo.InvariantCulture, "$se_staminaregen: <color=orange>{0:+0;-0}%</color>\n", (m_staminaRegenMultiplier - 1f) * 100f);
        if (m_speedModifier != 0f) text.AppendFormat(CultureInfo.InvariantCulture, "$item_movement_modifier: <color=orange>{0:+0;-0}%</color>\n", m_speedModifier * 100f);
        if (m_mods.Count > 0) text.Append(GetDamageModifiersTooltipString(m_mods)).Append('\n');
        return text.ToString();
    }

    /// <summary>A line per damage modifier, each starting with a newline.</summary>
    public static string GetDamageModifiersTooltipString(List<HitData.DamageModPair> mods)
    {
        var text = new StringBuilder();
        foreach (HitData.DamageModPair mod in mods)
        {
            if (mod.m_modifier == HitData.DamageModifier.Normal || mod.m_modifier == HitData.DamageModifier.Ignore) continue;
            text.Append("\n$inventory_dmgmod: <color=orange>$inventory_" + mod.m_modifier.ToString().ToLowerInvariant()
                + "</color> VS <color=orange>$inventory_" + mod.m_type.ToString().ToLowerInvariant() + "</color>");
        }
        return text.ToString();
    }
}

/// <summary>Vomiting: the stomach is emptied.</summary>
public partial class SE_Puke : SE_Stats
{
}

/// <summary>A character's active effects.</summary>
public partial class SEMan
{
    private readonly Character m_character;
    /// <summary>
    /// The view is kept but never used in this stub, while the game's SEMan shares a character's
    /// effects with other clients through it.
    /// </summary>
    private readonly ZNetView m_nview;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
        m_nview = nview;
    }

    /// <summary>
    /// A running effect of the same name only has its time reset (when asked); otherwise a copy
    /// starts, set up for the character and given the item's level.
    /// </summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short variant = 0)
    {
        if (statusEffect == null) return null;
        StatusEffect running = GetStatusEffect(statusEffect.NameHash());
        if (running != null)
        {
            if (resetTime) running.ResetTime();
            return running;
        }
        StatusEffect copy = statusEffect.Clone();
        m_statusEffects.Add(copy);
        copy.Setup(m_character);
        if (itemLevel > 0) copy.SetLevel(itemLevel, skillLevel);
        return copy;
    }

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        StatusEffect template = ObjectDB.instance == null ? null : ObjectDB.instance.GetStatusEffect(nameHash);
        return template == null ? null : AddStatusEffect(template, resetTime, itemLevel, skillLevel);
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        for (int i = 0; i < m_statusEffects.Count; i++)
        {
            StatusEffect effect = m_statusEffects[i];
            if (effect.NameHash() != nameHash) continue;
            m_statusEffects.RemoveAt(i);
            effect.Stop();
            return true;
        }
        return false;
    }

    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;

    public bool HaveStatusEffect(string name) => HaveStatusEffect(name.GetStableHashCode());

    public bool HaveStatusEffectCategory(string category)
    {
        if (string.IsNullOrEmpty(category)) return false;
        foreach (StatusEffect effect in m_statusEffects)
        {
            if (effect.m_category == category) return true;
        }
        return false;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect effect in m_statusEffects)
        {
            if (effect.NameHash() == nameHash) return effect;
        }
        return null;
    }

    public void ModifyRaiseSkill(Skills.SkillType skill, ref float multiplier)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyRaiseSkill(skill, ref multiplier);
    }

    /// <summary>Each effect ticks; those done are removed and stopped.</summary>
    public void Update(float dt)
    {
        foreach (StatusEffect effect in m_statusEffects.ToArray())
        {
            if (!m_statusEffects.Contains(effect)) continue;
            effect.UpdateStatusEffect(dt);
        }
        foreach (StatusEffect effect in m_statusEffects.ToArray())
        {
            if (!effect.IsDone()) continue;
            m_statusEffects.Remove(effect);
            effect.Stop();
        }
    }
}
