using UnityEngine;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// Rapport d’engrais N–P–K : azote (croissance du feuillage), phosphore (floraison et
    /// reproduction), potassium (quantité récoltée et transport des réserves).
    /// </summary>
    internal readonly struct NpkRatio : System.IEquatable<NpkRatio>
    {
        internal const int MinValue = 0, MaxValue = 10;

        internal int N { get; }
        internal int P { get; }
        internal int K { get; }

        internal NpkRatio(int n, int p, int k)
        {
            // Clamping here keeps every ratio, parsed ones included, within 0..10 per component,
            // so the deviation in ScoreAgainst never exceeds 30.
            N = Mathf.Clamp(n, MinValue, MaxValue);
            P = Mathf.Clamp(p, MinValue, MaxValue);
            K = Mathf.Clamp(k, MinValue, MaxValue);
        }

        /// <summary>Rapport moyen, ni éliminatoire ni optimal.</summary>
        internal static NpkRatio Neutral => new(5, 5, 5);

        /// <summary>
        /// Qualité du rapport pour un besoin donné, entre <c>0..1</c>. Courbure acceptée :
        /// <c>w = (1 − d/M)²·²</c>, avec <c>d</c> L1 sur les 30 unités du simplexe, <c>M = 30</c>.
        /// </summary>
        internal float ScoreAgainst(NpkRatio ideal)
        {
            float deviation = Mathf.Abs(N - ideal.N)
                              + Mathf.Abs(P - ideal.P)
                              + Mathf.Abs(K - ideal.K);
            const float maxDeviation = (MaxValue - MinValue) * 3f;
            // Example: ideal 5-5-5 against 7-4-5 gives d = 3, 1 − 3/30 = 0.9, and 0.9^2.2 ≈ 0.79.
            // Identical ratios score 1; d = 30 scores 0.
            return Mathf.Clamp01(Mathf.Pow(1f - Mathf.Clamp01(deviation / maxDeviation), 2.2f));
        }

        /// <summary>Format « N-P-K » pour la sauvegarde.</summary>
        public override string ToString() => $"{N}-{P}-{K}";

        /// <summary>Libellé affiché, du côté des rôles du rapport.</summary>
        internal string ToLabel() => $"N{N} P{P} K{K}";

        /// <summary>Lit un rapport au format « N-P-K » (format inverse de <see cref="ToString"/>).</summary>
        internal static bool TryParse(string value, out NpkRatio ratio)
        {
            // Every failure path leaves ratio at Neutral, so callers can use it without checking
            // the result.
            ratio = Neutral;
            if (string.IsNullOrEmpty(value)) return false;

            // A leading minus sign adds an extra part, so a negative component fails the
            // three-part check instead of parsing.
            string[] parts = value.Split('-');
            if (parts.Length != 3
                || !int.TryParse(parts[0], out int n)
                || !int.TryParse(parts[1], out int p)
                || !int.TryParse(parts[2], out int k))
                return false;

            ratio = new NpkRatio(n, p, k);
            return true;
        }

        public bool Equals(NpkRatio other) => N == other.N && P == other.P && K == other.K;
        public override bool Equals(object obj) => obj is NpkRatio other && Equals(other);
        /// <summary>
        /// Uses the same three components as Equals, which the HashSet in StrainSheet relies on to
        /// deduplicate mixes.
        /// </summary>
        public override int GetHashCode() => (N * 31 + P) * 31 + K;
    }
}
