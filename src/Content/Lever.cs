/*
 * Lever holds one buff effect as a kind and a number, plus a damage-modifier list for resistances
 * or a duration for heal over time, and it can only be built through the static factories. Apply
 * writes that effect into an SE_Stats. The regen and healing kinds go through Scale at power one,
 * so a later Scale call with another power rewrites just those fields. The tooltip methods write
 * one token-labelled, orange-coloured line per lever into a StringBuilder, using the invariant
 * culture so the digits do not vary with the player's locale.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Ragnaroll.Cultivation;
using UnityEngine;

namespace Ragnaroll.Content
{
    /// <summary>
    /// One of the effects a buff can have, and how it reads on a tooltip. <c>Scale</c> applies a
    /// power to the amounts that take one: health and stamina regen and healing. Everything else
    /// is set as it stands.
    /// </summary>
    internal sealed class Lever
    {
        /// <summary>
        /// The kind decides which SE_Stats field Apply writes and which label the tooltip line
        /// uses. Only Resistance and HealOverTime read anything beyond the single float.
        /// </summary>
        private enum Kind
        {
            Damage, Speed, Resistance, Stealth, Noise,
            HealthRegen, StaminaRegen, RunStamina, Armor,
            Chop, Pierce, Stagger, EitrRegen, DodgeStamina,
            InstantHeal, Experience, CarryWeight,
            FallDamage, Parry, AttackStamina, BlockStamina, Pickaxe, StaminaUpFront,
            Jump, JumpStamina, SwimSpeed, SwimStamina, HealOverTime,
        }

        private readonly Kind _kind;
        private readonly float _value;
        /// <summary>
        /// Set only by the Resistance factory and null for every other kind; Apply and AppendFixed
        /// read it only in their Resistance cases.
        /// </summary>
        private readonly List<HitData.DamageModPair> _resistance;
        /// <summary>
        /// Set only by HealOverTime and zero otherwise; both the effect's duration and the
        /// tooltip's "over" suffix come from it.
        /// </summary>
        private readonly float _seconds;

        /// <summary>
        /// The constructor is private, so each lever's fields are fixed by exactly one factory and
        /// never change afterwards.
        /// </summary>
        private Lever(Kind kind, float value, List<HitData.DamageModPair> resistance = null, float seconds = 0f)
        {
            _kind = kind;
            _value = value;
            _resistance = resistance;
            _seconds = seconds;
        }

        /// <summary>
        /// The fraction is a bonus, not a multiplier: Apply stores 1 + fraction, so Damage(0.1f)
        /// writes a damage modifier of 1.1.
        /// </summary>
        internal static Lever Damage(float fraction) { return new Lever(Kind.Damage, fraction); }
        internal static Lever Speed(float fraction) { return new Lever(Kind.Speed, fraction); }
        /// <summary>
        /// The float value is left at zero because a resistance carries its whole effect in the
        /// one-pair list.
        /// </summary>
        internal static Lever Resistance(HitData.DamageType type, HitData.DamageModifier modifier)
        {
            return new Lever(Kind.Resistance, 0f, new List<HitData.DamageModPair>
            {
                new HitData.DamageModPair { m_type = type, m_modifier = modifier },
            });
        }
        /// <summary>
        /// Apply writes this negated while the tooltip shows it as given, so Stealth(0.2f) stores
        /// -0.2 and reads +20%.
        /// </summary>
        internal static Lever Stealth(float fraction) { return new Lever(Kind.Stealth, fraction); }
        internal static Lever Noise(float fraction) { return new Lever(Kind.Noise, fraction); }
        internal static Lever HealthRegen(float fraction) { return new Lever(Kind.HealthRegen, fraction); }
        internal static Lever StaminaRegen(float fraction) { return new Lever(Kind.StaminaRegen, fraction); }

        /// <summary>Stamina spent while running: negative makes a sprint last longer.</summary>
        internal static Lever RunStamina(float fraction) { return new Lever(Kind.RunStamina, fraction); }

        /// <summary>How tough the character is to hurt: a multiplier on armor.</summary>
        internal static Lever Armor(float fraction) { return new Lever(Kind.Armor, fraction); }

        /// <summary>Chopping damage.</summary>
        internal static Lever Chop(float fraction) { return new Lever(Kind.Chop, fraction); }
        internal static Lever Pierce(float fraction) { return new Lever(Kind.Pierce, fraction); }
        /// <summary>
        /// The tooltip shows this negated while Apply stores it as given.
        /// </summary>
        internal static Lever Stagger(float fraction) { return new Lever(Kind.Stagger, fraction); }
        /// <summary>
        /// Like Damage, this is stored as 1 + fraction, so 0.25 becomes a regen multiplier of 1.25.
        /// </summary>
        internal static Lever EitrRegen(float fraction) { return new Lever(Kind.EitrRegen, fraction); }
        internal static Lever DodgeStamina(float fraction) { return new Lever(Kind.DodgeStamina, fraction); }

        /// <summary>Health back the moment the buff takes.</summary>
        internal static Lever InstantHeal(float points) { return new Lever(Kind.InstantHeal, points); }

        /// <summary>How quickly every skill on the character rises.</summary>
        internal static Lever Experience(float fraction) { return new Lever(Kind.Experience, fraction); }

        /// <summary>How much more than normal the character may carry.</summary>
        internal static Lever CarryWeight(float weight) { return new Lever(Kind.CarryWeight, weight); }

        /// <summary>In general: the character takes more or less fall damage. Negative is better.</summary>
        internal static Lever FallDamage(float fraction) { return new Lever(Kind.FallDamage, fraction); }

        /// <summary>The bonus for a perfectly timed block.</summary>
        internal static Lever Parry(float fraction) { return new Lever(Kind.Parry, fraction); }

        /// <summary>What an attack spends in stamina; negative is cheaper.</summary>
        internal static Lever AttackStamina(float fraction) { return new Lever(Kind.AttackStamina, fraction); }

        /// <summary>What absorbing a blow spends in stamina; negative is cheaper.</summary>
        internal static Lever BlockStamina(float fraction) { return new Lever(Kind.BlockStamina, fraction); }

        /// <summary>Health restored over the given seconds, a tick each second.</summary>
        internal static Lever HealOverTime(float points, float seconds) { return new Lever(Kind.HealOverTime, points, seconds: seconds); }

        internal static Lever Pickaxe(float fraction) { return new Lever(Kind.Pickaxe, fraction); }

        /// <summary>Stamina the moment the buff takes.</summary>
        internal static Lever StaminaUpFront(float points) { return new Lever(Kind.StaminaUpFront, points); }
        internal static Lever Jump(float fraction) { return new Lever(Kind.Jump, fraction); }
        internal static Lever JumpStamina(float fraction) { return new Lever(Kind.JumpStamina, fraction); }
        internal static Lever SwimSpeed(float fraction) { return new Lever(Kind.SwimSpeed, fraction); }
        internal static Lever SwimStamina(float fraction) { return new Lever(Kind.SwimStamina, fraction); }

        /// <summary>
        /// Apply writes only the fields of its own kind. Two levers of the same kind on one effect
        /// leave the later value, except Resistance, whose pairs accumulate.
        /// </summary>
        internal void Apply(SE_Stats effect)
        {
            switch (_kind)
            {
                case Kind.Damage:
                    // The skill selector and the multiplier are always set together for a damage
                    // lever.
                    effect.m_modifyAttackSkill = Skills.SkillType.All;
                    effect.m_damageModifier = 1f + _value;
                    break;
                case Kind.Speed:
                    effect.m_speedModifier = _value;
                    break;
                case Kind.Resistance:
                    // AddRange appends, so applying the same resistance lever twice to one effect
                    // lists its pair twice.
                    effect.m_mods.AddRange(_resistance);
                    break;
                case Kind.Stealth:
                    // The sign flips here but not in AppendFixed.
                    effect.m_stealthModifier = -_value;
                    break;
                case Kind.Noise:
                    effect.m_noiseModifier = _value;
                    break;
                case Kind.HealthRegen:
                case Kind.StaminaRegen:
                    // The regen multipliers are written only by Scale, so Apply and a later Scale
                    // call with another power never disagree on the formula.
                    Scale(effect, 1f);
                    break;
                case Kind.Experience:
                    effect.m_raiseSkill = Skills.SkillType.All;
                    effect.m_raiseSkillModifier = _value;
                    break;
                case Kind.CarryWeight:
                    effect.m_addMaxCarryWeight = _value;
                    break;
                case Kind.FallDamage:
                    effect.m_fallDamageModifier = _value;
                    break;
                case Kind.Parry:
                    effect.m_timedBlockBonus = _value;
                    break;
                case Kind.AttackStamina:
                    effect.m_attackStaminaUseModifier = _value;
                    break;
                case Kind.BlockStamina:
                    effect.m_blockStaminaUseModifier = _value;
                    break;
                case Kind.Pickaxe:
                    // The percentage damage modifiers take the raw fraction, not 1 + fraction as
                    // Damage and EitrRegen do.
                    effect.m_percentigeDamageModifiers.m_pickaxe = _value;
                    break;
                case Kind.RunStamina:
                    effect.m_runStaminaDrainModifier = _value;
                    break;
                case Kind.Armor:
                    effect.m_armorMultiplier = _value;
                    break;
                case Kind.Chop:
                    effect.m_percentigeDamageModifiers.m_chop = _value;
                    break;
                case Kind.Pierce:
                    effect.m_percentigeDamageModifiers.m_pierce = _value;
                    break;
                case Kind.Stagger:
                    effect.m_staggerModifier = _value;
                    break;
                case Kind.EitrRegen:
                    effect.m_eitrRegenMultiplier = 1f + _value;
                    break;
                case Kind.DodgeStamina:
                    effect.m_dodgeStaminaUseModifier = _value;
                    break;
                case Kind.StaminaUpFront:
                    effect.m_staminaUpFront = _value;
                    break;
                case Kind.Jump:
                    // Only the vertical component carries the value; x and z stay zero.
                    effect.m_jumpModifier = new Vector3(0f, _value, 0f);
                    break;
                case Kind.JumpStamina:
                    effect.m_jumpStaminaUseModifier = _value;
                    break;
                case Kind.SwimSpeed:
                    effect.m_swimSpeedModifier = _value;
                    break;
                case Kind.SwimStamina:
                    effect.m_swimStaminaUseModifier = _value;
                    break;
                case Kind.HealOverTime:
                    // For example, HealOverTime(30f, 10f) gives a 10-second duration, ticks every
                    // second, and takes its 30-point total from Scale below.
                    effect.m_healthOverTimeDuration = _seconds;
                    effect.m_healthOverTimeInterval = 1f;
                    Scale(effect, 1f);
                    break;
                // The instant heal's amount is set by Scale at power one, as regen is.
                case Kind.InstantHeal:
                    Scale(effect, 1f);
                    break;
            }
        }

        /// <summary>Apply the lever scaled by <paramref name="power"/>: only regen and healing read it.</summary>
        internal void Scale(SE_Stats effect, float power)
        {
            // Kinds with no case here write nothing, so calling Scale on a fixed lever has no
            // effect. For example, HealthRegen(0.5f) at power 2 writes 1 + 0.5 × 2 = 2, and
            // InstantHeal(20f) at power 1.5 writes 30.
            switch (_kind)
            {
                case Kind.HealthRegen:
                    effect.m_healthRegenMultiplier = 1f + _value * power;
                    break;
                case Kind.StaminaRegen:
                    effect.m_staminaRegenMultiplier = 1f + _value * power;
                    break;
                case Kind.InstantHeal:
                    effect.m_healthUpFront = _value * power;
                    break;
                case Kind.HealOverTime:
                    effect.m_healthOverTime = _value * power;
                    break;
            }
        }

        /// <summary>
        /// With one power both ends are equal, so each scaled figure prints once.
        /// </summary>
        internal void AppendTooltip(StringBuilder text, float power = 1f)
        {
            AppendTooltipRange(text, power, power);
        }

        /// <summary>
        /// The same line, but across a range of powers: the scaled figures show their low and
        /// high ends, while fixed stats read the same at any power.
        /// </summary>
        internal void AppendTooltipRange(StringBuilder text, float low, float high)
        {
            // The comparison is exact float equality. Nearly equal powers still pass a high
            // figure, which AppendRange drops if it formats the same as the low one.
            bool same = high == low;
            switch (_kind)
            {
                case Kind.InstantHeal:
                    // For example, InstantHeal(20f) from power 1 to 1.5 writes
                    // "$se_health_upfront: <color=orange>20 $ragnaroll_to 30</color>" and a
                    // newline. From 1 to 1.02 both ends round to "20", so it prints once.
                    AppendRange(text, "$se_health_upfront", Points(_value * low), same ? null : Points(_value * high));
                    break;
                case Kind.HealthRegen:
                    AppendRange(text, "$se_healthregen", Percent(_value * low), same ? null : Percent(_value * high));
                    break;
                case Kind.StaminaRegen:
                    AppendRange(text, "$se_staminaregen", Percent(_value * low), same ? null : Percent(_value * high));
                    break;
                case Kind.HealOverTime:
                    // The "over" suffix follows the high figure, inside the colour tag.
                    AppendRange(text, "$ragnaroll_stat_heal_over_time", Points(_value * low), same ? null : Points(_value * high), OverSeconds());
                    break;
                default:
                    // Fixed kinds ignore low and high entirely and read the same at any power.
                    AppendFixed(text);
                    break;
            }
        }

        /// <summary>
        /// Only reached from the default case, so the four scaled kinds never arrive here and have
        /// no case.
        /// </summary>
        private void AppendFixed(StringBuilder text)
        {
            switch (_kind)
            {
                case Kind.Damage:
                    AppendPercent(text, "$inventory_damage", _value);
                    break;
                case Kind.Speed:
                    AppendPercent(text, "$item_movement_modifier", _value);
                    break;
                case Kind.Stealth:
                    AppendPercent(text, "$se_sneakmod", _value);
                    break;
                case Kind.Noise:
                    AppendPercent(text, "$se_noisemod", _value);
                    break;
                case Kind.RunStamina:
                    AppendPercent(text, "$se_runstamina", _value);
                    break;
                case Kind.Armor:
                    AppendPercent(text, "$item_armor", _value);
                    break;
                case Kind.Chop:
                    AppendPercent(text, "$inventory_chop", _value);
                    break;
                case Kind.Pierce:
                    AppendPercent(text, "$inventory_pierce", _value);
                    break;
                case Kind.Stagger:
                    // Negated for display, so a negative stagger value reads as a positive
                    // percentage.
                    AppendPercent(text, "$se_stagger", -_value);
                    break;
                case Kind.EitrRegen:
                    AppendPercent(text, "$se_eitrregen", _value);
                    break;
                case Kind.DodgeStamina:
                    AppendPercent(text, "$se_dodgestamina", _value);
                    break;
                case Kind.Experience:
                    AppendPercent(text, "$ragnaroll_stat_experience", _value);
                    break;
                case Kind.FallDamage:
                    AppendPercent(text, "$item_falldamage", _value);
                    break;
                case Kind.Parry:
                    AppendPercent(text, "$item_parrybonus", _value);
                    break;
                case Kind.AttackStamina:
                    AppendPercent(text, "$se_attackstamina", _value);
                    break;
                case Kind.BlockStamina:
                    AppendPercent(text, "$se_blockstamina", _value);
                    break;
                case Kind.Pickaxe:
                    AppendPercent(text, "$inventory_pickaxe", _value);
                    break;
                case Kind.Jump:
                    AppendPercent(text, "$se_jumpheight", _value);
                    break;
                case Kind.JumpStamina:
                    AppendPercent(text, "$se_jumpstamina", _value);
                    break;
                case Kind.SwimSpeed:
                    AppendPercent(text, "$item_swimspeed_modifier", _value);
                    break;
                case Kind.SwimStamina:
                    AppendPercent(text, "$se_swimstamina", _value);
                    break;
                case Kind.StaminaUpFront:
                    // Up-front stamina shows as rounded points with no sign, unlike carry weight
                    // below.
                    text.Append("$se_stamina_upfront: <color=orange>").Append(Points(_value)).Append("</color>\n");
                    break;
                case Kind.CarryWeight:
                    // The "+0;-0" format rounds to a whole number and always shows a sign: 150
                    // reads "+150", and zero falls into the first section as "+0".
                    text.Append("$se_max_carryweight: <color=orange>").Append(_value.ToString("+0;-0", CultureInfo.InvariantCulture)).Append("</color>\n");
                    break;
                case Kind.Resistance:
                    // Any leading newlines of the game's string are trimmed so the resistance
                    // starts on this line, and one newline is added to end it like the other
                    // lines.
                    text.Append(SE_Stats.GetDamageModifiersTooltipString(_resistance).TrimStart('\n')).Append('\n');
                    break;
            }
        }

        private string OverSeconds()
        {
            // Trailing whitespace of the duration string is trimmed so the closing colour tag
            // follows it directly.
            return " $ragnaroll_over " + ItemDrop.ItemData.GetDurationString(_seconds).TrimEnd();
        }

        private static void AppendRange(StringBuilder text, string labelToken, string low, string high, string suffix = "")
        {
            text.Append(labelToken).Append(": <color=orange>").Append(low);
            // The range appears only when a high figure was passed and its text differs from the
            // low one; otherwise the line shows a single figure.
            if (high != null && high != low) text.Append(" $ragnaroll_to ").Append(high);
            text.Append(suffix).Append("</color>\n");
        }

        /// <summary>
        /// Mathf.RoundToInt returns the even integer on a tie, so 12.5 prints as "12" and 13.5 as
        /// "14".
        /// </summary>
        private static string Points(float value) { return Mathf.RoundToInt(value).ToString(CultureInfo.InvariantCulture); }

        /// <summary>
        /// The result of PercentOf is printed as a whole number with an explicit sign and then "%".
        /// </summary>
        private static string Percent(float value) { return GrowerJournal.PercentOf(value).ToString("+0;-0", CultureInfo.InvariantCulture) + "%"; }

        private static void AppendPercent(StringBuilder text, string labelToken, float value)
        {
            text.Append(labelToken).Append(": <color=orange>").Append(Percent(value)).Append("</color>\n");
        }
    }
}
