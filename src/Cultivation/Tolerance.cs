using Jotunn.Configs;
using Jotunn.Managers;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// « Tolérance » : compétence du joueur qui élargit sa capacité de saturation et accélère
    /// son estompement. Elle monte à chaque bourgeon consommé.
    /// </summary>
    internal static class Tolerance
    {
        private const string SkillId = "ragnaroll.tolerance";

        /// <summary>Points d’XP de la compétence donnés par bourgeon.</summary>
        private const float PointsPerBud = 20f;

        /// <summary>Marge de franchissement du niveau.</summary>
        private const float LevelUpMargin = 0.001f;

        internal static Skills.SkillType Type { get; private set; } = Skills.SkillType.None;

        /// <param name="icon">Sprite de l’icone, fourni par l’appelant (charge une seule fois pour toutes).</param>
        internal static void Register(Sprite icon)
        {
            Type = SkillManager.Instance.AddSkill(new SkillConfig
            {
                Identifier = SkillId,
                Name = "$ragnaroll_skill_tolerance",
                Description = "$ragnaroll_skill_tolerance_desc",
                Icon = icon,
                IncreaseStep = 1f
            });
        }

        /// <summary>0–100.</summary>
        internal static float Level(Player player)
        {
            // Reads 0 while the skill is unregistered or the player is missing.
            return player == null || Type == Skills.SkillType.None ? 0f : player.GetSkillLevel(Type);
        }

        /// <summary>
        /// Courbe commune aux bonus par tolérance : carré du niveau rapporté à 100.
        /// w(0) = 0, w(100) = 1.
        /// </summary>
        private static float Curve(Player player)
        {
            float x = Mathf.Clamp01(Level(player) / 100f);
            // Example: level 50 gives 0.5² = 0.25.
            return x * x;
        }

        /// <summary>Vrai au niveau 100.</summary>
        internal static bool IsMastered(Player player)
        {
            return Level(player) >= 100f;
        }

        /// <summary>
        /// Capacité de saturation du joueur, en minutes : du plancher au plafond configurés,
        /// selon la courbe de la compétence.
        /// </summary>
        internal static float CapacityMinutes(Player player)
        {
            float floor = ModConfig.ToleranceFloorMinutes.Value;
            float ceiling = Mathf.Max(floor, ModConfig.ToleranceCeilingMinutes.Value);
            // Example: floor 10, ceiling 30, level 50: 10 + 20 × 0.25 = 15. A ceiling below the
            // floor is raised to the floor.
            return floor + (ceiling - floor) * Curve(player);
        }

        /// <summary>
        /// Multiplicateur du rythme auquel la saturation s’estompe : de 1 au plafond configuré,
        /// selon la courbe de la compétence.
        /// </summary>
        internal static float WearOffRate(Player player)
        {
            float ceiling = Mathf.Max(1f, ModConfig.ToleranceCeilingWearOff.Value);
            // A configured ceiling below 1 counts as 1, so tolerance never slows the wear-off.
            return 1f + (ceiling - 1f) * Curve(player);
        }

        /// <summary>
        /// Donne à la compétence les points d’un bourgeon, niveau par niveau, jusqu’au niveau 100.
        /// </summary>
        internal static void Raise(Player player)
        {
            if (player == null || Type == Skills.SkillType.None) return;

            Skills.Skill skill = SkillOf(player);
            if (skill == null) return;

            // Reproduit le multiplicateur de `Humanoid.RaiseSkill` : modificateurs des effets actifs,
            // pas de la compétence et taux de gain du jeu.
            float mult = 1f;
            player.GetSEMan().ModifyRaiseSkill(Type, ref mult);
            mult *= skill.m_info.m_increseStep * Game.m_skillGainRate;
            if (mult <= 0f) return;

            // The budget is in points after the multiplier. It is divided back by mult whenever it
            // is passed to RaiseSkill.
            float budget = PointsPerBud * ModConfig.ToleranceGainRate.Value * mult;

            // `RaiseSkill` reçoit des points avant multiplicateur : chaque niveau est franchi d’un
            // tenant, et le surplus passe au suivant. Le compteur de passes borne la boucle.
            for (int raisesLeft = 100; budget > 0f && skill.m_level < 100f && raisesLeft > 0; raisesLeft--)
            {
                // Points still missing to the next level. The threshold is expressed in the same
                // post-multiplier units.
                float missing = Mathf.Max(0f, NextLevelRequirement(skill.m_level) - skill.m_accumulator);
                if (budget < missing)
                {
                    player.RaiseSkill(Type, budget / mult);
                    break;
                }

                float before = skill.m_level;
                // The 0.1% margin pushes the accumulator past the threshold despite float
                // rounding.
                player.RaiseSkill(Type, missing * (1f + LevelUpMargin) / mult);

                // Le niveau n'a pas avancé : on s'arrête plutôt que de vider le budget dans le vide.
                if (skill.m_level <= before) break;
                budget -= missing;
            }
        }

        private static float NextLevelRequirement(float level)
        {
            // Example: level 0 needs 1^1.5 × 0.5 + 0.5 = 1 point. Level 3 needs 4^1.5 × 0.5 + 0.5
            // = 4.5.
            return Mathf.Pow(Mathf.Floor(level + 1f), 1.5f) * 0.5f + 0.5f;
        }

        private static Skills.Skill SkillOf(Player player)
        {
            Skills skills = player.GetSkills();
            if (skills == null) return null;

            // `GetSkillLevel` amorce la compétence chez le joueur avant la recherche dans la liste.
            skills.GetSkillLevel(Type);

            foreach (Skills.Skill skill in skills.GetSkillList())
            {
                if (skill.m_info.m_skill == Type) return skill;
            }

            return null;
        }
    }
}
