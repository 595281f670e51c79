using System.Collections.Generic;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using UnityEngine;

namespace Ragnaroll.Content
{
    /// <summary>
    /// Une espèce de chanvre : son identité, ses leviers d'effet, ses besoins de
    /// culture, son déblocage et ses prix, ainsi que les jetons et noms d'objets qui
    /// en découlent (<c>Ragnaroll&lt;Type&gt;_&lt;Id&gt;</c>).
    /// </summary>
    internal sealed class Strain
    {
        #region Identité (carte d'identité de l'espèce)
        internal string Id { get; }
        internal string DisplayName { get; }
        internal Family Family { get; }
        internal bool IsCbd => Family == Family.Cbd;
        #endregion

        #region Culture (contrat de croissance, en valeurs de base)
        internal NpkRatio IdealNpk { get; }
        internal float GrowMinutes { get; }
        internal int UnitValue { get; }
        internal int MinYield { get; }
        internal int MaxYield { get; }
        internal float SeedPriceFactor { get; }
        internal string UnlockKey { get; }

        /// <summary>
        /// La clé propre au mod, la clé du jeu préfixée de <c>ragnaroll_</c> : c'est elle
        /// que demande <see cref="IsUnlocked"/> quand seuls comptent les boss vaincus
        /// avec le mod.
        /// </summary>
        internal string ModUnlockKey { get; }
        internal string UnlockBossToken { get; }
        #endregion

        #region Effet (durée brute, leviers, hybridation)
        internal float EffectMinutes { get; }

        internal IReadOnlyList<Lever> Levers { get; }

        /// <remarks>Les deux espèces parentes, quand l'espèce est un hybride.</remarks>
        internal IReadOnlyList<string> Parents { get; }
        /// <summary>
        /// Any non-null array counts, an empty one included.
        /// </summary>
        internal bool IsHybrid => Parents != null;
        #endregion

        #region Libellés modding (jetons, codés à partir de l'identité)
        internal string NameToken { get; }
        internal string DescriptionToken { get; }
        internal string SeedNameToken { get; }
        internal string SeedDescriptionToken { get; }
        internal string BudNameToken { get; }
        internal string BudDescriptionToken { get; }
        internal string JointNameToken { get; }
        internal string JointDescriptionToken { get; }
        internal string EffectNameToken { get; }
        #endregion

        #region Identifiants d'asset modding (Ragnaroll&lt;Type&gt;_&lt;Id&gt;)
        internal string SeedItemName { get; }
        internal string BudItemName { get; }
        internal string JointItemName { get; }
        internal string SaplingPieceName { get; }
        internal string GrownPickableName { get; }
        #endregion

        #region IDs d'effets de statut
        internal string EffectName { get; }
        #endregion

        internal Strain(
            string id,
            Family family,
            NpkRatio idealNpk,
            float growMinutes,
            int unitValue,
            int minYield,
            int maxYield,
            float seedPriceFactor,
            string unlockKey,
            float effectMinutes,
            Lever[] levers,
            string displayName = null,
            string[] parents = null,
            string unlockBossToken = null)
        {
            Id = id;
            DisplayName = displayName ?? id;
            Family = family;
            IdealNpk = idealNpk;
            GrowMinutes = growMinutes;
            UnitValue = unitValue;
            MinYield = minYield;
            MaxYield = maxYield;
            SeedPriceFactor = seedPriceFactor;
            UnlockKey = unlockKey;
            // Null when the strain has no unlock key.
            ModUnlockKey = unlockKey == null ? null : "ragnaroll_" + unlockKey;
            UnlockBossToken = unlockBossToken;
            EffectMinutes = effectMinutes;
            Levers = levers;
            Parents = parents;

            // Tokens use the lower-cased id while asset names keep its case: id "Ab" gives
            // "$ragnaroll_strain_ab" but "RagnarollBud_Ab".
            var t = id.ToLowerInvariant();
            NameToken = "$ragnaroll_strain_" + t;
            DescriptionToken = NameToken + "_desc";
            SeedNameToken = "$ragnaroll_seeds_" + t;
            SeedDescriptionToken = SeedNameToken + "_desc";
            BudNameToken = "$ragnaroll_bud_" + t;
            BudDescriptionToken = BudNameToken + "_desc";
            JointNameToken = "$ragnaroll_joint_" + t;
            JointDescriptionToken = JointNameToken + "_desc";
            EffectNameToken = "$ragnaroll_effect_" + t;

            SeedItemName = "RagnarollSeeds_" + id;
            BudItemName = "RagnarollBud_" + id;
            JointItemName = "RagnarollJoint_" + id;
            SaplingPieceName = "RagnarollSapling_" + id;
            GrownPickableName = "RagnarollPickable_" + id;
            EffectName = "SE_Ragnaroll_" + id;
        }

        /// <summary>Débloquée si rien ne l'exige, sinon dès que la clé globale du monde est levée.</summary>
        internal bool IsUnlocked()
        {
            // && binds tighter than ||: unlocked with no key, with the boss option off, or when
            // ZoneSystem exists and has the key set. With a key, the option on and no ZoneSystem,
            // it stays locked.
            return UnlockKey == null || !ModConfig.StrainsUnlockedByBosses.Value
                || ZoneSystem.instance != null
                && ZoneSystem.instance.GetGlobalKey(ModConfig.OnlyBossesDefeatedWithMod.Value ? ModUnlockKey : UnlockKey);
        }

        /// <summary>Récolte entre le min et le max du contrat, au pourcentage d'influence qualité&gt;&gt;rendement près.</summary>
        internal int YieldForQuality(float quality)
        {
            // Both quality and the product are clamped, so an influence above 1 reaches the max
            // early. With min 2, max 6, quality 0.5 and influence 1: 2 + round(4 × 0.5) = 4.
            // RoundToInt rounds a .5 to the even value.
            float t = Mathf.Clamp01(quality) * ModConfig.QualityYieldInfluence.Value;
            return Mathf.Clamp(MinYield + Mathf.RoundToInt((MaxYield - MinYield) * Mathf.Clamp01(t)),
                MinYield, MaxYield);
        }

        /// <summary>Prix de la marchandise à un palier, prix de base × multiplicateur du palier.</summary>
        internal int PriceForTier(Tier tier)
        {
            // Adding 0.5 before flooring rounds halves up: 10 × 1.25 = 12.5 gives 13. The price is
            // never below 1.
            return Mathf.Max(1, Mathf.FloorToInt(UnitValue * Tiers.PriceMultiplier(tier) + 0.5f));
        }

        /// <summary>Prix de la graine, pour une variété, prix de base × facteur de variété.</summary>
        internal int SeedPrice()
        {
            // Same rounding and floor of 1 as PriceForTier.
            return Mathf.Max(1, Mathf.FloorToInt(ModConfig.SeedBasePrice.Value * SeedPriceFactor + 0.5f));
        }

        /// <summary>Croissance en secondes pour cette variété.</summary>
        internal float GrowSeconds()
        {
            // For example, 30 min × 60 × 0.5 = 900 s.
            return GrowMinutes * 60f * ModConfig.GrowTimeMultiplier.Value;
        }

        /// <summary>
        /// Durée d'effet en secondes pour cette variété à un palier.
        /// </summary>
        /// <remarks>
        /// Le CBD garde sa durée de base : son palier passe par la force
        /// (<see cref="PowerFor"/>).
        /// </remarks>
        internal float EffectSeconds(Tier tier)
        {
            // Example: 10 min with a tier factor of 1.5 and a config of 1 gives 900 s; a CBD
            // strain stays at 600 s.
            return EffectMinutes * 60f
                * (IsCbd ? 1f : Tiers.DurationMultiplier(tier))
                * ModConfig.EffectDurationMultiplier.Value;
        }

        /// <summary>
        /// La force de l'effet d'un palier : le coefficient de durée pour le CBD. Pour
        /// les autres espèces la force n'est pas moulée par le palier.
        /// </summary>
        internal float PowerFor(Tier tier)
        {
            // Only CBD scales with tier here; its duration stays flat instead.
            return IsCbd ? Tiers.DurationMultiplier(tier) : 1f;
        }
    }
}
