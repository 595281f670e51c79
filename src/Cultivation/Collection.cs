/*
 * Stores a player's cultivation knowledge as flat strings in the player's custom data and parses
 * them back into dictionaries on every call. CrossingJournal keeps pair key → drawn strain id,
 * GrowerJournal keeps a list of trials per strain, and FertilizerBench keeps one dose per strain
 * under its own key. Each writer reads the whole entry, changes it and writes all of it back, so
 * nothing is cached between calls. Collection and CrossingSheet combine that stored state with the
 * strain registry to produce what a view shows.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ragnaroll.Content;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// The three states a strain can be in, at a glance, from the player's own knowledge:
    ///
    ///   Unknown => seed, bud and joint all unseen.
    ///   Seen    => one of them known, but never grown.
    ///   Grown   => on record in the grower's journal.
    /// </summary>
    internal static class Collection
    {
        /// <summary>Whether the player knows any of this strain's three items.</summary>
        internal static bool IsSeen(Player player, Strain strain)
        {
            // Knowing any one of the three materials is enough. A null player or strain counts as
            // unseen.
            return player != null
                && strain != null
                && (player.IsMaterialKnown(strain.SeedNameToken)
                    || player.IsMaterialKnown(strain.BudNameToken)
                    || player.IsMaterialKnown(strain.JointNameToken));
        }

        /// <summary>The three states a glance can show.</summary>
        internal static Discovery Of(Player player, Strain strain, HashSet<string> grownStrains)
        {
            if (player == null || strain == null)
            {
                return Discovery.Unknown;
            }
            // Grown is checked first, so a strain with a recorded trial shows Grown even when the
            // player knows none of its items.
            if (grownStrains.Contains(strain.Id))
            {
                return Discovery.Grown;
            }
            return IsSeen(player, strain) ? Discovery.Seen : Discovery.Unknown;
        }
    }

    /// <summary>
    /// Every pair this player has crossed, and the strain each pair drew, kept in the player's
    /// custom data.
    /// </summary>
    internal static class CrossingJournal
    {
        const string CustomDataKey = "ragnaroll.crosses";

        /// <summary>Remember one cross: the pair that raised it, and the strain it drew (null
        /// when the pair carried no line). True when the pair's result is new.</summary>
        internal static bool Record(Player player, string strainId, string pollenStrainId, Strain hybrid)
        {
            // Nothing is stored without custom data or with either id empty. False then means "not
            // recorded", not "not new".
            if (player?.m_customData == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(strainId) || string.IsNullOrEmpty(pollenStrainId))
            {
                return false;
            }

            var results = ReadAll(player);
            var key = StrainRegistry.PairKey(strainId, pollenStrainId);
            // A pair that drew nothing is stored with an empty value, and ReadAll returns that
            // value as the empty string.
            var value = hybrid?.Id ?? string.Empty;
            // A result is fresh when the pair was never tried, or when it drew something different
            // before. Crossing a pair for the first time gives true. Repeating it with the same
            // result gives false. A change, such as from nothing to a hybrid, gives true and
            // overwrites the old value.
            var fresh = !results.TryGetValue(key, out var previous) || previous != value;
            results[key] = value;
            WriteAll(player, results);

            Log.Debug($"Croisement : {key} -> {(hybrid == null ? "rien" : hybrid.Id)}" +
                $"{(fresh ? ", nouveau" : "")} ({results.Count} paires essayées)");
            return fresh;
        }

        /// <summary>The whole journal: pair key → the strain it drew, or the empty string for a
        /// pair that carried no line.</summary>
        internal static Dictionary<string, string> ReadAll(Player player)
        {
            var results = new Dictionary<string, string>();
            if (player?.m_customData == null)
            {
                return results;
            }
            // The stored form is entries joined by ';', each one key=value.
            if (!player.m_customData.TryGetValue(CustomDataKey, out var packed) || string.IsNullOrEmpty(packed))
            {
                return results;
            }
            foreach (var entry in packed.Split(';'))
            {
                var equals = entry.IndexOf('=');
                // The test equals > 0 drops entries with no '=' or an empty key. The value is
                // everything after the first '=', and a later duplicate key overwrites an earlier
                // one.
                if (equals > 0)
                {
                    results[entry.Substring(0, equals)] = entry.Substring(equals + 1);
                }
            }
            return results;
        }

        /// <summary>
        /// Rebuilds the whole entry from the dictionary. Record has already checked m_customData.
        /// Entry order does not matter, because ReadAll looks values up by key.
        /// </summary>
        static void WriteAll(Player player, Dictionary<string, string> results)
        {
            var builder = new System.Text.StringBuilder();
            foreach (var entry in results)
            {
                if (builder.Length > 0)
                {
                    builder.Append(';');
                }
                builder.Append(entry.Key).Append('=').Append(entry.Value);
            }
            player.m_customData[CustomDataKey] = builder.ToString();
        }
    }

    /// <summary>
    /// The sheet for one parent: every pair that parent has been crossed in by this player,
    /// the partner together with what the pair drew.
    /// </summary>
    internal sealed class CrossingSheet
    {
        internal IReadOnlyList<Trial> Trials { get; }

        CrossingSheet(List<Trial> trials)
        {
            Trials = trials;
        }

        /// <summary>
        /// The loop walks the registry rather than the journal. Journal entries for strains that
        /// are not registered never appear, and partners come out in registry order.
        /// </summary>
        internal static CrossingSheet Build(Player player, Strain strain)
        {
            var trials = new List<Trial>();
            if (player == null || strain == null)
            {
                return new CrossingSheet(trials);
            }

            var results = CrossingJournal.ReadAll(player);
            foreach (var partner in StrainRegistry.All)
            {
                // The strain itself is skipped by reference, so a pair of the strain with itself
                // is never listed.
                if (ReferenceEquals(partner, strain))
                {
                    continue;
                }
                // The lookup key puts this strain's id first. Whether the reversed order reaches
                // the same entry depends on PairKey.
                if (results.TryGetValue(StrainRegistry.PairKey(strain.Id, partner.Id), out var drew))
                {
                    trials.Add(new Trial
                    {
                        Partner = partner,
                        Hybrid = StrainRegistry.ById(drew),
                    });
                }
            }
            return new CrossingSheet(trials);
        }

        internal struct Trial
        {
            /// <summary>The other parent.</summary>
            internal Strain Partner;

            /// <summary>What the pair drew; null when it carried no line.</summary>
            internal Strain Hybrid;
        }
    }

    /// <summary>
    /// The fertilizer bench's persistent setting, kept on the player: one entry per strain.
    /// </summary>
    internal static class FertilizerBench
    {
        const string CustomDataKeyPrefix = "ragnaroll.mix.";

        /// <summary>
        /// Neutral comes back when there is no player data, no strain id, no stored entry, or
        /// stored text that fails to parse. A corrupt entry therefore reads as neutral without any
        /// warning.
        /// </summary>
        internal static NpkRatio Current(Player player, string strainId)
        {
            if (player?.m_customData == null || string.IsNullOrEmpty(strainId))
            {
                return NpkRatio.Neutral;
            }

            var key = CustomDataKeyPrefix + strainId;
            return TryRead(player, key, out var ratio) ? ratio : NpkRatio.Neutral;
        }

        internal static void Set(Player player, string strainId, NpkRatio ratio)
        {
            if (player?.m_customData == null || string.IsNullOrEmpty(strainId))
            {
                return;
            }

            var key = CustomDataKeyPrefix + strainId;
            // The ratio is stored as its own ToString, and TryRead reads it back with
            // NpkRatio.TryParse. Those two formats must stay matched.
            player.m_customData[key] = ratio.ToString();
            Log.Debug($"Dosage d'engrais de « {strainId} » réglé sur {ratio}.");
        }

        static bool TryRead(Player player, string key, out NpkRatio ratio)
        {
            // The ratio is assigned first because, when the key is missing, the && short-circuits
            // and TryParse never runs, yet the out parameter must still hold a value.
            ratio = NpkRatio.Neutral;
            return player.m_customData.TryGetValue(key, out var packed) && NpkRatio.TryParse(packed, out ratio);
        }
    }

    /// <summary>
    /// The grower's memory of his own garden, in the player's custom data. For every strain he
    /// has pressed it keeps each trial: the dose, the score (0..1, see
    /// <see cref="HarvestOutcome.FertilizerScore"/>) and the item count it turned out.
    /// </summary>
    internal static class GrowerJournal
    {
        const string CustomDataKey = "ragnaroll.journal";

        /// <summary>The yield recorded when the count is not known.</summary>
        internal const int UnknownYield = -1;

        /// <summary>One recorded trial.</summary>
        internal readonly struct Attempt
        {
            internal NpkRatio Ratio { get; }
            internal float Score { get; }

            /// <summary>The item count the trial turned out, or <see cref="UnknownYield"/>.</summary>
            internal int Yield { get; }

            internal Attempt(NpkRatio ratio, float score, int yield)
            {
                Ratio = ratio;
                Score = score;
                Yield = yield;
            }
        }

        /// <summary>The lowest and highest known yields.</summary>
        internal readonly struct YieldRange
        {
            internal int Min { get; }
            internal int Max { get; }
            /// <summary>
            /// HasData is set only by the constructor. default(YieldRange) has HasData false and
            /// Min and Max at zero, which is how "no known yield" differs from a real 0..0 range.
            /// </summary>
            internal bool HasData { get; }

            internal YieldRange(int min, int max)
            {
                Min = min;
                Max = max;
                HasData = true;
            }
        }

        /// <summary>Every trial of the strain this player has recorded, in the order recorded.</summary>
        internal static List<Attempt> GetAttempts(Player player, string strainId)
        {
            if (player == null || string.IsNullOrEmpty(strainId))
            {
                return new List<Attempt>();
            }
            // The list is parsed fresh on each call, so a caller can change it without affecting
            // what is stored.
            return ReadAll(player).TryGetValue(strainId, out var attempts) ? attempts : new List<Attempt>();
        }

        /// <summary>Every strain with at least one recorded trial.</summary>
        internal static HashSet<string> GrownStrains(Player player)
        {
            var grown = new HashSet<string>();
            if (player == null)
            {
                return grown;
            }
            foreach (var entry in ReadAll(player))
            {
                // Only strains with at least one parsed trial count. An entry whose records all
                // failed to parse leaves an empty list and is not counted as grown.
                if (entry.Value.Count > 0)
                {
                    grown.Add(entry.Key);
                }
            }
            return grown;
        }

        /// <summary>
        /// One trial: its dose, how cleanly it hit the target, and the item count it
        /// delivered — <see cref="UnknownYield"/> when not known.
        /// </summary>
        internal static void Record(Player player, string strainId, NpkRatio ratio, float score, int yield)
        {
            if (player == null || string.IsNullOrEmpty(strainId))
            {
                return;
            }

            // Reads, appends and writes back the whole journal. Trials are never trimmed, so the
            // stored string grows with every recorded harvest.
            var byStrain = ReadAll(player);
            if (!byStrain.TryGetValue(strainId, out var attempts))
            {
                attempts = new List<Attempt>();
                byStrain[strainId] = attempts;
            }

            attempts.Add(new Attempt(ratio, score, yield));
            WriteAll(player, byStrain);

            Log.Debug($"Journal : {strainId} {ratio} -> {score:P0}, {yield} têtes ({attempts.Count} essais)");
        }

        /// <summary>The range of known yields across a strain's trials; empty when none is known.</summary>
        internal static YieldRange ObservedYieldRange(IList<Attempt> attempts)
        {
            // Yields 4, -1 and 7 skip the -1 and give 4..7. With no known yield, or an empty list,
            // min stays at MaxValue and max at MinValue, so max >= min fails and the default range
            // is returned.
            int min = int.MaxValue, max = int.MinValue;
            foreach (var attempt in attempts)
            {
                if (attempt.Yield <= UnknownYield)
                {
                    continue;
                }
                min = System.Math.Min(min, attempt.Yield);
                max = System.Math.Max(max, attempt.Yield);
            }
            return max >= min ? new YieldRange(min, max) : default;
        }

        /// <summary>The strongest trial: the highest score, the latest one winning a tie.</summary>
        internal static Attempt? Best(IList<Attempt> attempts)
        {
            Attempt? best = null;
            foreach (var attempt in attempts)
            {
                // Using >= lets a later equal score win: scores 0.8, 0.9, 0.9 pick the third
                // trial. An empty list gives null.
                if (best == null || attempt.Score >= best.Value.Score)
                {
                    best = attempt;
                }
            }
            return best;
        }

        /// <summary>A score as a whole percentage, rounding half up.</summary>
        internal static int PercentOf(float score) => Mathf.FloorToInt(score * 100f + 0.5f);

        /// <summary>
        /// Missing data reads as the empty string. ReadAll splits that into one empty entry, which
        /// it then skips.
        /// </summary>
        static string ReadRaw(Player player)
        {
            return player.m_customData != null && player.m_customData.TryGetValue(CustomDataKey, out var value)
                ? value
                : string.Empty;
        }

        static Dictionary<string, List<Attempt>> ReadAll(Player player)
        {
            var byStrain = new Dictionary<string, List<Attempt>>();
            var packed = ReadRaw(player);
            foreach (var entry in packed.Split(';'))
            {
                var equals = entry.IndexOf('=');
                // Entries follow the same key=value rule as the crossing journal. A strain id that
                // appears twice has its trials merged into one list rather than overwritten.
                if (equals <= 0)
                {
                    continue;
                }
                var strainId = entry.Substring(0, equals);
                if (!byStrain.TryGetValue(strainId, out var attempts))
                {
                    attempts = new List<Attempt>();
                    byStrain[strainId] = attempts;
                }
                ParseAttempts(entry.Substring(equals + 1), attempts);
            }
            return byStrain;
        }

        static void ParseAttempts(string packed, List<Attempt> into)
        {
            foreach (var record in packed.Split('|'))
            {
                // Each record has the form ratio:score:yield, and the score is read with the
                // invariant culture to match Pack. A record with only two parts gets UnknownYield.
                // A record with fewer parts, or with a ratio or score that fails to parse, is
                // dropped without any warning.
                var parts = record.Split(':');
                if (parts.Length >= 2
                    && NpkRatio.TryParse(parts[0], out var ratio)
                    && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var score))
                {
                    var yield = UnknownYield;
                    // A failed int.TryParse leaves yield at 0, so it is set back to UnknownYield.
                    // A two-part record keeps the UnknownYield it started with.
                    if (parts.Length >= 3 && !int.TryParse(parts[2], out yield))
                    {
                        yield = UnknownYield;
                    }
                    into.Add(new Attempt(ratio, score, yield));
                }
            }
        }

        static void WriteAll(Player player, Dictionary<string, List<Attempt>> byStrain)
        {
            if (player.m_customData == null)
            {
                return;
            }
            var builder = new System.Text.StringBuilder();
            foreach (var strain in byStrain)
            {
                if (builder.Length > 0)
                {
                    builder.Append(';');
                }
                builder.Append(strain.Key).Append('=');
                // A strain with an empty list is written as "id=", which reads back as an empty
                // list.
                builder.Append(string.Join("|", strain.Value.Select(Pack)));
            }
            player.m_customData[CustomDataKey] = builder.ToString();
        }

        static string Pack(Attempt attempt)
        {
            // The score is written in the invariant culture with at most five decimals, so
            // 0.123456 is stored as "0.12346" and 1 as "1". A stored score can therefore differ
            // slightly from the float that was recorded.
            return $"{attempt.Ratio}:"
                + $"{attempt.Score.ToString("0.#####", CultureInfo.InvariantCulture)}"
                + $":{attempt.Yield}";
        }
    }
}
