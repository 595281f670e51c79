using Ragnaroll.Content;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// Soins du pousse — arrosage et taille — et leurs effets sur la croissance.
    /// Le temps total de pousse est donné par le cépage (<see cref="Strain.GrowMinutes"/>) ; les
    /// soins n’en font que rogner une fraction : tous arrosés et taillés, la plante gagne jusqu’à
    /// 40 % de son temps de pousse, modulés par <see cref="ModConfig.CareTimeInfluence"/>.
    /// </summary>
    internal static class PlantCare
    {
        /// <summary>Part du temps de pousse gagnée par l’ensemble des arrosages voulus.</summary>
        private const float WateringShare = 0.3f;

        /// <summary>Part du temps de pousse gagnée en taillant le pousse (une fois par plante).</summary>
        private const float PruningShare = 0.1f;

        /// <summary>Un arrosage par tranche de 20 min de pousse, arrondi : un cépage de
        /// 60 min veut trois arrosages, un de 100 min en veut cinq.</summary>
        private const float MinutesPerWatering = 20f;

        private const int MinWaterings = 1;
        private const int MaxWaterings = 6;

        /// <summary>La taille ne se pratique qu’une fois le plant fait, soit à mi-pousse.</summary>
        private const float PruningUnlock = 0.5f;

        /// <summary>Début de la maturation, en fraction du temps de pousse.</summary>
        private const float RipeningStart = 0.9f;

        /// <summary>Arrosages voulus pour ce cépage : un par tranche (arrondie) de <see cref="MinutesPerWatering"/>.</summary>
        private static int WateringsNeeded(Strain strain)
        {
            // Example: 60 min gives 3 waterings and 100 min gives 5. Under 10 min rounds to 0 and
            // is raised to 1. Long strains are capped at 6.
            return Mathf.Clamp(Mathf.RoundToInt(strain.GrowMinutes / MinutesPerWatering), MinWaterings, MaxWaterings);
        }

        /// <summary>Secondes entre deux arrosages, raccourcies par <see cref="ModConfig.CareTimeInfluence"/>.</summary>
        private static float ThirstIntervalSeconds(Strain strain)
        {
            // Dividing by needed + 1 leaves room for every watering before the end. Example:
            // GrowSeconds 3600, influence 0.5, 3 waterings: 3600 × 0.8 / 4 = 720 s.
            return strain.GrowSeconds() * (1f - 0.4f * ModConfig.CareTimeInfluence.Value)
                   / (WateringsNeeded(strain) + 1);
        }

        /// <summary>
        /// Une action de soin réalisable maintenant, l’arrosage passant avant la taille, ou
        /// <see cref="CareAction.None"/> si la plante n’attend rien.
        /// </summary>
        internal static CareAction Pending(PlantState state, Strain strain)
        {
            // Without state or strain nothing is due, so Apply is never reached with a null state.
            if (state == null || strain == null) return CareAction.None;
            if (IsThirsty(state, strain)) return CareAction.Water;
            if (CanPrune(state, strain)) return CareAction.Prune;
            return CareAction.None;
        }

        /// <summary>Applique un arrosage ou une taille, puis rejoue l’avance de croissance acquise par les soins.</summary>
        internal static void Apply(PlantState state, Strain strain, CareAction action)
        {
            switch (action)
            {
                case CareAction.Water:
                    state.Waterings++;
                    state.LastWateredTicks = PlantState.NowTicks;
                    break;
                case CareAction.Prune:
                    state.Pruned = true;
                    break;
                default:
                    return;
            }

            // La part de croissance acquise est rejouée sur tout le temps de pousse.
            state.SetGrowthAdvance(TotalGainSeconds(state, strain));
        }

        /// <summary>
        /// Fraction du temps total de pousse déjà acquise, 0 (plantation) à 1 (mûr).
        /// </summary>
        private static float Progress(PlantState state, Strain strain)
        {
            long start = state.GrowthStartTicks;
            if (start == 0) return 0f; // plant encore en terre

            // Ticks are converted to seconds before dividing by the grow time. A growth origin
            // moved back by SetGrowthAdvance raises progress at once, and the clamp holds it at 1
            // once mature.
            return Mathf.Clamp01((PlantState.NowTicks - start)
                                 / (float)System.TimeSpan.TicksPerSecond / strain.GrowSeconds());
        }

        /// <summary>Stade d’affichage, selon la fraction de croissance acquise.</summary>
        internal static GrowthStage StageOf(PlantState state, Strain strain)
        {
            float progress = Progress(state, strain);
            if (progress < PruningUnlock) return GrowthStage.Sprout;
            if (progress < RipeningStart) return GrowthStage.Growing;
            return GrowthStage.Ripening;
        }

        /// <summary>
        /// Vrai quand l’arrosage suivant est dû : tous les arrosages voulus ne sont pas faits et
        /// l’intervalle de soif s’est écoulé depuis le dernier.
        /// </summary>
        internal static bool IsThirsty(PlantState state, Strain strain)
        {
            int needed = WateringsNeeded(strain);
            if (state.Waterings >= needed) return false;

            float intervalSeconds = ThirstIntervalSeconds(strain);
            long elapsed = PlantState.NowTicks - state.LastWateredTicks;
            // LastWateredTicks falls back to the planting time, so the first watering is due one
            // interval after planting.
            return elapsed >= (long)(intervalSeconds * System.TimeSpan.TicksPerSecond);
        }

        /// <summary>La taille n’est due qu’une fois le plant fait — passé la mi-pousse.</summary>
        private static bool CanPrune(PlantState state, Strain strain)
        {
            // Pruning happens at most once per plant.
            return !state.Pruned && Progress(state, strain) >= PruningUnlock;
        }

        /// <summary>
        /// Secondes de pousse gagnées par les soins donnés à ce jour : les arrosages rognent ensemble
        /// 30 % du temps total, répartis sur les arrosages voulus, la taille 10 %. Le temps total
        /// vaut <see cref="Strain.GrowSeconds"/>, le gain est modulé par
        /// <see cref="ModConfig.CareTimeInfluence"/>.
        /// </summary>
        private static float TotalGainSeconds(PlantState state, Strain strain)
        {
            int needed = WateringsNeeded(strain);
            // Min ignores waterings beyond those needed. Example: 3 needed, 2 done, pruned: 0.3 ×
            // 2/3 + 0.1 = 0.3.
            float gain = WateringShare * Mathf.Min(state.Waterings, needed) / needed
                       + (state.Pruned ? PruningShare : 0f);
            // This is the whole gain measured from planting, not an increment, so Apply can
            // recompute it after each action without stacking.
            return strain.GrowSeconds() * gain * ModConfig.CareTimeInfluence.Value;
        }
    }
}
