/*
 * Checks the strain catalogue's ground rules through its public calls: a second registration under
 * a known id, yield and seed price from quality and the yield-influence setting, the NPK mix score
 * and its text parser, and the quality cut-offs of the four tiers.
 */
using System.Reflection;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>Issue 2: the rules the strain catalogue rests on.</summary>
    public sealed class CatalogueTests : GameTest
    {
        public CatalogueTests(GameFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void DuplicateIdIsRefusedAndLogged()
        {
            // Register is private and static, so reflection is the way to feed a clashing entry in
            // directly.
            MethodInfo register = typeof(StrainRegistry).GetMethod("Register", BindingFlags.Static | BindingFlags.NonPublic);
            var twin = new Strain("MidgardSkunk", Family.Sativa, new NpkRatio(1, 1, 1), 10f, 99, 1, 1, 1f, null, 1f, new Lever[0]);
            register.Invoke(null, new object[] { twin });
            // The catalogue keeps 24 strains and the first MidgardSkunk entry, whose UnitValue of
            // 4 survives; the twin only leaves a French line in the log.
            Assert.Equal(24, StrainRegistry.All.Count);
            Assert.Equal(4, StrainRegistry.ById("MidgardSkunk").UnitValue);
            Assert.Contains(Log.Texts, text => text.Contains("« MidgardSkunk » déclarée deux fois"));
        }

        [Fact]
        public void YieldClampsTheQualityAndFollowsItsInfluenceSettingAndASeedCostsAtLeastOneCoin()
        {
            Strain ygg = StrainRegistry.ById("Yggdrahaze");
            // A quality of 2, beyond the usual range, is clamped rather than scaled up, giving
            // Yggdrahaze a yield of 3.
            Assert.Equal(3, ygg.YieldForQuality(2f));
            ModConfig.QualityYieldInfluence.Value = 0f;
            // With the influence set to 0, even full quality gives only 1.
            Assert.Equal(1, ygg.YieldForQuality(1f));
            Assert.Equal(1, StrainRegistry.ById("Fenrisdawg").SeedPrice());
        }

        [Fact]
        public void NpkScoresAndParsing()
        {
            var ideal = new NpkRatio(6, 4, 5);
            Assert.Equal(1f, ideal.ScoreAgainst(ideal));
            Assert.Equal(0f, new NpkRatio(0, 10, 0).ScoreAgainst(new NpkRatio(10, 0, 10)));
            // Mixes that only partly match fall between the extremes: (7,4,5) against (5,5,5)
            // scores about 0.79.
            Assert.InRange(new NpkRatio(7, 4, 5).ScoreAgainst(new NpkRatio(5, 5, 5)), 0.79f, 0.80f);

            Assert.True(NpkRatio.TryParse("6-4-5", out NpkRatio parsed));
            Assert.Equal(ideal, parsed);
            foreach (string bad in new[] { "-1-4-5", "a-4-5" })
            {
                // A negative part or a non-number fails, and the out value is Neutral rather than
                // a partial parse.
                Assert.False(NpkRatio.TryParse(bad, out NpkRatio failed));
                Assert.Equal(NpkRatio.Neutral, failed);
            }
        }

        [Fact]
        public void TierBoundariesBelongToTheHigherTier()
        {
            Assert.Equal(Tier.Poor, Tiers.ForQuality(0.4999f));
            Assert.Equal(Tier.Common, Tiers.ForQuality(0.5f));
            Assert.Equal(Tier.Common, Tiers.ForQuality(0.7999f));
            Assert.Equal(Tier.Superior, Tiers.ForQuality(0.8f));
            Assert.Equal(Tier.Superior, Tiers.ForQuality(0.9499f));
            Assert.Equal(Tier.Legendary, Tiers.ForQuality(0.95f));
            // Out-of-range input still lands in a tier: anything below zero is Poor and NaN is
            // Legendary, while Tiers.Of maps the integer 0 to Poor and 9 to Legendary.
            Assert.Equal(Tier.Poor, Tiers.ForQuality(-3f));
            Assert.Equal(Tier.Legendary, Tiers.ForQuality(float.NaN));
            Assert.Equal(Tier.Poor, Tiers.Of(0));
            Assert.Equal(Tier.Legendary, Tiers.Of(9));
        }
    }
}
