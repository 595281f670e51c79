using System.Collections.Generic;
using Ragnaroll.Content;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// La fiche d'un cépage, telle qu'elle se présente au joueur : ses essais consignés, l'engrais
    /// qu'il tient, le meilleur acquis, le rendement observé et la trace marchande qu'il a laissée.
    /// Assemblée à l'ouverture de la fiche, à la volée, par <see cref="Build"/>.
    /// </summary>
    internal sealed class StrainSheet
    {
        internal Strain Strain { get; }

        /// <summary>
        /// Les essais de ce pied, le plus récent en tête, un par mélange : le dernier fait foi.
        /// <c>GrowerJournal.GetAttempts</c> rend l'ordre chronologique ; le dédoublonnage en
        /// garde le plus récent.
        /// </summary>
        internal IList<GrowerJournal.Attempt> Attempts { get; }

        /// <summary>Le mélange du dernier essai.</summary>
        internal NpkRatio CurrentMix { get; }

        /// <summary>Le meilleur rapport essayé, s'il y en a (<c>null</c> sinon).</summary>
        internal NpkRatio? BestMix { get; }

        /// <summary>Le rendement observé sur les essais consignés.</summary>
        internal GrowerJournal.YieldRange ObservedYield { get; }

        internal bool IsKnown => Attempts.Count > 0;

        /// <summary>
        /// Le joueur a déjà vendu ce cépage (<c>MarketJournal.HasSold</c>).
        /// </summary>
        internal bool IsSold { get; }

        private StrainSheet(Strain strain, IList<GrowerJournal.Attempt> attempts, NpkRatio currentMix,
                            NpkRatio? bestMix, GrowerJournal.YieldRange observedYield, bool isSold)
        {
            Strain = strain;
            Attempts = attempts;
            CurrentMix = currentMix;
            BestMix = bestMix;
            ObservedYield = observedYield;
            IsSold = isSold;
        }

        /// <summary>Fiche du cépage pour ce joueur.</summary>
        internal static StrainSheet Build(Player player, Strain strain)
        {
            // Best and observed yield are taken from the full chronological list, before reversal
            // and deduplication.
            List<GrowerJournal.Attempt> raw = GrowerJournal.GetAttempts(player, strain?.Id);
            GrowerJournal.Attempt? best = GrowerJournal.Best(raw);
            GrowerJournal.YieldRange observedYield = GrowerJournal.ObservedYieldRange(raw);

            // Reversed in place so the newest come first. DistinctByRatio keeps the first
            // occurrence, which is the latest attempt for each mix.
            raw.Reverse();

            // A null strain passes a null id to every lookup.
            return new StrainSheet(strain, DistinctByRatio(raw), FertilizerBench.Current(player, strain?.Id),
                                   best?.Ratio, observedYield,
                                   MarketJournal.HasSold(player, strain?.Id));
        }

        private static List<GrowerJournal.Attempt> DistinctByRatio(List<GrowerJournal.Attempt> attempts)
        {
            var seen = new HashSet<NpkRatio>();
            var distinct = new List<GrowerJournal.Attempt>(attempts.Count);
            foreach (GrowerJournal.Attempt a in attempts)
            {
                // Equality covers all three components, so two attempts count as the same mix only
                // when N, P and K all match.
                if (seen.Add(a.Ratio)) distinct.Add(a);
            }

            return distinct;
        }
    }
}
