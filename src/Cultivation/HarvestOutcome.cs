/*
 * Turns a plant's final state into harvest numbers. The fertilizer score compares the plant's NPK
 * with the strain's ideal, and the tier and bud yield follow from that score, while the seed count
 * follows from the tier. Pollen, when present, selects a cross: an unlocked cross supplies the
 * seeds, and a locked one is only reported. Both counts then pass through the world's drop
 * scaling.
 */
using Jotunn.Managers;
using Ragnaroll.Content;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// What a harvested plant hands the player: its fertilizer score and tier, the buds and
    /// seeds it yields, and the pollen that crossed it.
    /// </summary>
    internal readonly struct HarvestOutcome
    {
        internal float FertilizerScore { get; }
        internal Tier Tier { get; }
        internal int Yield { get; }
        internal int Seeds { get; }

        /// <summary>The strain the returned seeds belong to: the cross when it is unlocked,
        /// otherwise the plant's own strain.</summary>
        internal Strain SeedStrain { get; }

        /// <summary>The strain whose pollen crossed the plant, or null.</summary>
        internal Strain Pollen { get; }

        /// <summary>The cross the pair drew when that cross is still locked; null in every
        /// other case.</summary>
        internal Strain LockedHybrid { get; }

        HarvestOutcome(float fertilizerScore, Tier tier, int yield, int seeds, Strain seedStrain, Strain pollen, Strain lockedHybrid)
        {
            FertilizerScore = fertilizerScore;
            Tier = tier;
            Yield = yield;
            Seeds = seeds;
            SeedStrain = seedStrain;
            Pollen = pollen;
            LockedHybrid = lockedHybrid;
        }

        internal static HarvestOutcome Of(PlantState state, Strain strain)
        {
            var quality = state.Npk.ScoreAgainst(strain.IdealNpk);
            var pollen = StrainRegistry.ById(state.PollenStrainId);
            var hybrid = pollen != null ? StrainRegistry.CrossOf(strain.Id, pollen.Id) : null;
            // There are three cases. With no cross, the seeds are the plant's own and LockedHybrid
            // is null. With a locked cross, the seeds are still the plant's own and LockedHybrid
            // is set. With an unlocked cross, the seeds are the hybrid's and LockedHybrid is null.
            var lockedHybrid = hybrid != null && !hybrid.IsUnlocked() ? hybrid : null;
            var seedStrain = lockedHybrid == null && hybrid != null ? hybrid : strain;
            var tier = Tiers.ForQuality(quality);

            return new HarvestOutcome(
                quality,
                tier,
                ScaledToWorld(strain.BudItemName, strain.YieldForQuality(quality)),
                ScaledToWorld(seedStrain.SeedItemName, Tiers.SeedsReturned(tier)),
                seedStrain,
                pollen,
                lockedHybrid);
        }

        /// <summary>The amount after the world's drop scaling, when a game and the prefab exist.</summary>
        static int ScaledToWorld(string prefabName, int amount)
        {
            // Counts of zero or less are left unscaled, as they are when no game is running or the
            // prefab is missing.
            if (amount <= 0 || Game.instance == null)
            {
                return amount;
            }
            var prefab = PrefabManager.Instance.GetPrefab(prefabName);
            return prefab != null ? Game.instance.ScaleDrops(prefab, amount) : amount;
        }
    }
}
