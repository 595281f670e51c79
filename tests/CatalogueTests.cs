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

        private static ItemDrop.ItemData Item(string prefab) => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData;

        [Fact]
        public void RegistryResolvesEachIndexAndPair()
        {
            Strain skunk = StrainRegistry.ById("MidgardSkunk");
            Assert.Same(skunk, StrainRegistry.FromSeed(Item(skunk.SeedItemName)));
            Assert.Same(skunk, StrainRegistry.FromBud(Item(skunk.BudItemName)));
            Assert.Same(skunk, StrainRegistry.FromJoint(Item(skunk.JointItemName)));
            Assert.Null(StrainRegistry.FromBud(Item(skunk.SeedItemName)));
            Assert.Null(StrainRegistry.FromSeed(Item("CarrotSeeds")));
            Assert.Same(skunk, StrainRegistry.FromZdo(new ZDO(skunk.GrownPickableName.GetStableHashCode(), 1L)));
            Assert.Same(skunk, StrainRegistry.FromZdo(new ZDO(skunk.SaplingPieceName.GetStableHashCode(), 1L)));
            Assert.Null(StrainRegistry.FromZdo(new ZDO("sapling_carrot".GetStableHashCode(), 1L)));
            Assert.Same(StrainRegistry.ById("Yggdrahaze"), StrainRegistry.FromUnlockKey("Defeated_Eikthyr"));

            Assert.Equal("MidgardSkunk+NottMist", StrainRegistry.PairKey("NottMist", "MidgardSkunk"));
            Assert.Equal(StrainRegistry.PairKey("MidgardSkunk", "NottMist"), StrainRegistry.PairKey("NottMist", "MidgardSkunk"));
            Assert.Equal("Fenrisdawg", StrainRegistry.CrossOf("NottMist", "MidgardSkunk").Id);
            Assert.Null(StrainRegistry.CrossOf("MidgardSkunk", "LoxRyder"));
            Assert.Null(StrainRegistry.CrossOf(null, "NottMist"));
        }

        [Fact]
        public void DuplicateIdIsRefusedAndLogged()
        {
            MethodInfo register = typeof(StrainRegistry).GetMethod("Register", BindingFlags.Static | BindingFlags.NonPublic);
            var twin = new Strain("MidgardSkunk", Family.Sativa, new NpkRatio(1, 1, 1), 10f, 99, 1, 1, 1f, null, 1f, new Lever[0]);
            register.Invoke(null, new object[] { twin });
            Assert.Equal(24, StrainRegistry.All.Count);
            Assert.Equal(4, StrainRegistry.ById("MidgardSkunk").UnitValue);
            Assert.Contains(Log.Texts, text => text.Contains("« MidgardSkunk » déclarée deux fois"));
        }

        [Fact]
        public void StrainUnlocksByKeyOrSetting()
        {
            Strain ygg = StrainRegistry.ById("Yggdrahaze");
            Assert.True(StrainRegistry.ById("MidgardSkunk").IsUnlocked());
            Assert.False(ygg.IsUnlocked());
            ZoneSystem.instance.SetGlobalKey("defeated_eikthyr");
            Assert.False(ygg.IsUnlocked());
            ModConfig.OnlyBossesDefeatedWithMod.Value = false;
            Assert.True(ygg.IsUnlocked());
            ModConfig.OnlyBossesDefeatedWithMod.Value = true;
            ZoneSystem.instance.SetGlobalKey("ragnaroll_defeated_eikthyr");
            Assert.True(ygg.IsUnlocked());
            ZoneSystem.instance.ResetGlobalKeys();
            ModConfig.StrainsUnlockedByBosses.Value = false;
            Assert.True(ygg.IsUnlocked());
        }

        [Fact]
        public void YieldPricesAndDurations()
        {
            Strain ygg = StrainRegistry.ById("Yggdrahaze");
            Assert.Equal(1, ygg.YieldForQuality(0f));
            Assert.Equal(2, ygg.YieldForQuality(0.5f));
            Assert.Equal(3, ygg.YieldForQuality(2f));
            ModConfig.QualityYieldInfluence.Value = 0f;
            Assert.Equal(1, ygg.YieldForQuality(1f));

            Strain skunk = StrainRegistry.ById("MidgardSkunk");
            Assert.Equal(2, skunk.PriceForTier(Tier.Poor));
            Assert.Equal(4, skunk.PriceForTier(Tier.Common));
            Assert.Equal(6, skunk.PriceForTier(Tier.Superior));
            Assert.Equal(10, skunk.PriceForTier(Tier.Legendary));
            Assert.Equal(120, skunk.SeedPrice());
            Assert.Equal(240, StrainRegistry.ById("NottMist").SeedPrice());
            ModConfig.SeedBasePrice.Value = 1;
            Assert.Equal(1, StrainRegistry.ById("Fenrisdawg").SeedPrice());

            Assert.Equal(90f, skunk.EffectSeconds(Tier.Poor));
            Assert.Equal(720f, skunk.EffectSeconds(Tier.Legendary));
            Assert.Equal(1f, skunk.PowerFor(Tier.Legendary));
            Strain cbd = StrainRegistry.ById("Meadtonic");
            Assert.Equal(120f, cbd.EffectSeconds(Tier.Legendary));
            Assert.Equal(0.5f, cbd.PowerFor(Tier.Poor));
            Assert.Equal(4f, cbd.PowerFor(Tier.Legendary));
            ModConfig.EffectDurationMultiplier.Value = 0.5f;
            Assert.Equal(60f, cbd.EffectSeconds(Tier.Poor));
        }

        [Fact]
        public void NpkScoresAndParsing()
        {
            var ideal = new NpkRatio(6, 4, 5);
            Assert.Equal(1f, ideal.ScoreAgainst(ideal));
            Assert.Equal(0f, new NpkRatio(0, 10, 0).ScoreAgainst(new NpkRatio(10, 0, 10)));
            Assert.InRange(new NpkRatio(7, 4, 5).ScoreAgainst(new NpkRatio(5, 5, 5)), 0.79f, 0.80f);

            Assert.True(NpkRatio.TryParse("6-4-5", out NpkRatio parsed));
            Assert.Equal(ideal, parsed);
            foreach (string bad in new[] { null, "", "6-4", "6-4-5-1", "-1-4-5", "a-4-5" })
            {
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
            Assert.Equal(Tier.Poor, Tiers.ForQuality(-3f));
            Assert.Equal(Tier.Legendary, Tiers.ForQuality(float.NaN));
            Assert.Equal(Tier.Poor, Tiers.Of(0));
            Assert.Equal(Tier.Legendary, Tiers.Of(9));
        }
    }
}
