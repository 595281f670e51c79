/*
 * Waters thirsty crops during rain. Tick runs at most once every ten seconds and sweeps only when
 * the rain option is on and the weather is wet; Sweep gives one watering to each healthy, owned
 * plant of a known strain that PlantCare finds thirsty.
 */
using Ragnaroll.Content;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// Pluie : quand elle tombe, toute pousse de cepage en bonne sante qui a soif est arrosee d’office.
    /// </summary>
    internal static class RainWatering
    {
        private const float SweepIntervalSeconds = 10f;

        private static float _nextSweep;

        internal static void Tick()
        {
            if (Time.time < _nextSweep) return;
            // The next sweep is scheduled before the weather check, so dry or disabled periods
            // also wait the full interval.
            _nextSweep = Time.time + SweepIntervalSeconds;

            if (!ModConfig.RainWatersCrops.Value || !EnvMan.IsWet()) return;
            Sweep();
        }

        private static void Sweep()
        {
            int watered = 0;
            foreach (SlowUpdate instance in SlowUpdate.GetAllInstaces())
            {
                if (instance is not Plant plant) continue;

                ZNetView view = plant.GetComponent<ZNetView>();
                Strain strain = StrainRegistry.FromZNetView(view);
                if (strain == null || !view.IsOwner() || plant.GetStatus() != Plant.Status.Healthy) continue;

                PlantState state = PlantState.From(view);
                if (state == null || !PlantCare.IsThirsty(state, strain)) continue;

                // Apply resets the last-watered time to now, so a plant needing more waterings is
                // skipped until its thirst interval passes again.
                PlantCare.Apply(state, strain, CareAction.Water);
                watered++;
            }

            if (watered > 0) Log.Debug($"La pluie a arrosé {watered} pousse(s).");
        }
    }
}
