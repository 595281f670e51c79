/*
 * Plants strains with the cultivator and checks the care cycle on the saplings that result. It
 * covers the planter's NPK mix and plant time saved in PlantState, watering when thirsty and
 * pruning once half grown, rain watering, hover texts and the grow-time setting. Care pulls
 * GrowthStartTicks back before PlantedAtTicks, so the gap between them is the time saved; Advance
 * reads that gap in seconds. GardenTest leaves clear ground for the next test by destroying every
 * strain object afterwards.
 */
using System;
using System.Linq;
using Jotunn.Managers;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using UnityEngine;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>A test that plants with the cultivator, then clears the world's strain plants and the ground setting.</summary>
    public abstract class GardenTest : GameTest, IDisposable
    {
        protected GardenTest(GameFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Looked up on each use; MidgardSkunk takes 2400 s to grow and wants two waterings.
        /// </summary>
        private protected static Strain Skunk => StrainRegistry.ById("MidgardSkunk");

        /// <summary>Places the strain's sapling with the cultivator in hand, from one seed given for it.</summary>
        private protected GameObject Sow(Strain strain, Vector3 at)
        {
            Inventory inventory = Player.GetInventory();
            // The cultivator is added and equipped only when none is held, so later sowings reuse
            // it.
            if (inventory.CountItems("$item_cultivator") == 0) Player.EquipItem(inventory.AddItem("Cultivator", 1, 1, 0, 0L, ""));
            inventory.AddItem(strain.SeedItemName, 1, 1, 0, 0L, "");
            // PlacePiece spends the seed just given, so each Sow leaves the seed count as it was
            // before.
            Assert.True(Player.PlacePiece(PrefabManager.Instance.GetPrefab(strain.SaplingPieceName).GetComponent<Piece>(), at, Quaternion.identity));
            return At<Plant>(at).gameObject;
        }

        protected static T At<T>(Vector3 at) where T : Component
        {
            // Only objects exactly at the spot with a valid ZNetView count, which leaves out
            // prefabs; two matches would make SingleOrDefault throw.
            return UnityEngine.Object.FindObjectsOfType<T>().SingleOrDefault(found => found.transform.position == at && found.GetComponent<ZNetView>().IsValid());
        }

        /// <summary>Moves the world clock on, as sleeping does.</summary>
        protected static void Skip(double seconds) => ZNet.instance.SetNetTime(ZNet.instance.GetTimeSeconds() + seconds);

        /// <summary>
        /// Asks the nearest Hoverable on the object or above it, so a child object still reaches
        /// its plant.
        /// </summary>
        protected static string Hover(GameObject go) => go.GetComponentInParent<Hoverable>().GetHoverText();

        /// <summary>
        /// Destroys every networked object that StrainRegistry maps to a strain and sets the ground
        /// back to cultivated. It then runs one frame, so the removals and any errors they raise
        /// happen before the check that StandInEngine caught no exception.
        /// </summary>
        public void Dispose()
        {
            foreach (ZNetView view in UnityEngine.Object.FindObjectsOfType<ZNetView>())
            {
                if (StrainRegistry.FromZNetView(view) != null) ZNetScene.instance.Destroy(view.gameObject);
            }
            Plant.s_standInGroundCultivated = true;
            Frames(1);
            Assert.Empty(StandInEngine.Exceptions);
        }
    }

    /// <summary>Issue 6: planting, tending, rain, the hover texts and the grow time.</summary>
    public sealed class CultivationTests : GardenTest
    {
        public CultivationTests(GameFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void CultivatorPlantsASeedWithThePlantersCurrentMix()
        {
            // The first sapling is sown before the bench mix is set, so it keeps NpkRatio.Neutral.
            GameObject first = Sow(Skunk, new Vector3(100f, 0f, 0f));
            FertilizerBench.Set(Player, Skunk.Id, new NpkRatio(6, 4, 5));
            Player.GetInventory().AddItem(Skunk.SeedItemName, 2, 1, 0, 0L, "");
            GameObject second = Sow(Skunk, new Vector3(102f, 0f, 0f));

            // The two extra seeds remain, because each Sow gives one seed and spends it.
            Assert.Equal(2, Player.GetInventory().CountItems(Skunk.SeedNameToken));
            PlantState state = PlantState.From(second);
            Assert.Equal(Skunk.Id, state.StrainId);
            Assert.Equal(new NpkRatio(6, 4, 5), state.Npk);
            // Planting stamps the network time into PlantedAtTicks and mirrors it in the game's
            // plant-time ZDO value.
            Assert.Equal(ZNet.instance.GetTime().Ticks, state.PlantedAtTicks);
            Assert.Equal(state.PlantedAtTicks, second.GetComponent<ZNetView>().GetZDO().GetLong(ZDOVars.s_plantTime));
            Assert.Equal(NpkRatio.Neutral, PlantState.From(first).Npk);
        }

        [Fact]
        public void TendingWatersWhenThirstyPrunesWhenHalfGrownAndRefusesOtherwise()
        {
            GameObject sapling = Sow(Skunk, new Vector3(100f, 0f, 10f));
            PlantState state = PlantState.From(sapling);
            long planted = state.PlantedAtTicks;
            // Straight after planting no care is due, so interacting does nothing.
            Assert.False(Player.Interact(sapling, false, false));

            // 2400 s to grow, two waterings wanted: thirsty every 2400 × 0.6 / 3 = 480 s.
            Skip(480);
            Assert.True(Player.Interact(sapling, false, false));
            Assert.Equal(1, state.Waterings);
            // One watering saves 2400 × 0.3 / 2 = 360 s, moving GrowthStartTicks that far before
            // planting.
            Assert.Equal(planted - TimeSpan.FromSeconds(360).Ticks, state.GrowthStartTicks);
            Assert.Equal("Midgard Skunk watered", LastMessage(MessageHud.MessageType.TopLeft));
            Assert.NotNull(GameObject.Find("sfx_fermenter_add(Clone)"));
            Assert.NotNull(GameObject.Find("vfx_watersplash_bathtub(Clone)"));
            // Right after watering the plant is neither thirsty nor half grown, so a second use is
            // refused.
            Assert.False(Player.Interact(sapling, false, false));
            Frames(1, 3f);

            Skip(400);
            // At 880 s the growth counted from GrowthStartTicks is 880 + 360 = 1240 s, past half
            // of 2400, so pruning is due; it saves 10 % of 2400 = 240 s more, for 600 s in all.
            Assert.True(Player.Interact(sapling, false, false));
            Assert.True(state.Pruned);
            Assert.Equal(planted - TimeSpan.FromSeconds(600).Ticks, state.GrowthStartTicks);
            Assert.Equal("Midgard Skunk pruned", LastMessage(MessageHud.MessageType.TopLeft));
            Assert.NotNull(GameObject.Find("sfx_build_cultivator(Clone)"));
            Assert.NotNull(GameObject.Find("vfx_bush_leaf_puff(Clone)"));

            Skip(480);
            // By now thirst is due again, but on ground that is not cultivated the care is refused
            // and the watering count stays at 1.
            Plant.s_standInGroundCultivated = false;
            Frames(1);
            Assert.False(Player.Interact(sapling, false, false));
            Assert.Equal(1, state.Waterings);
        }

        [Fact]
        public void RainWatersThirstyHealthySaplingsEveryTenSecondsUnlessTurnedOff()
        {
            PlantState thirsty = PlantState.From(Sow(Skunk, new Vector3(100f, 0f, 20f)));
            Skip(480);
            PlantState fresh = PlantState.From(Sow(Skunk, new Vector3(102f, 0f, 20f)));
            // Ten seconds with no rain water nothing.
            Frames(1, 10f);
            Assert.Equal(0, thirsty.Waterings);

            EnvMan.instance.SetForceEnvironment("Rain");
            // With rain forced, turning the setting off stops the watering; turning it back on
            // waters only the thirsty sapling, not the one sown 480 s later.
            ModConfig.RainWatersCrops.Value = false;
            Frames(1, 10f);
            Assert.Equal(0, thirsty.Waterings);

            ModConfig.RainWatersCrops.Value = true;
            Frames(1, 10f);
            Assert.Equal(1, thirsty.Waterings);
            Assert.Equal(0, fresh.Waterings);
        }

        [Fact]
        public void HoverShowsStageNeedAndTheUseHintForADueCare()
        {
            GameObject sapling = Sow(Skunk, new Vector3(100f, 0f, 30f));
            // Each stage line adds the plant's need and, when care is due, the use hint with its
            // key.
            Assert.Equal("Midgard Skunk ( Healthy )\nYoung sprout, well tended", Hover(sapling));
            Skip(480);
            Assert.Equal("Midgard Skunk ( Healthy )\nYoung sprout, thirsty\n[<color=yellow><b>E</b></color>] Water", Hover(sapling));
            Player.Interact(sapling, false, false);
            Skip(400);
            Assert.EndsWith("\nGrowing well, ready to prune\n[<color=yellow><b>E</b></color>] Prune", Hover(sapling));
            // Uncultivated ground changes the status and drops the use hint, though pruning is
            // still due.
            Plant.s_standInGroundCultivated = false;
            Frames(1);
            Assert.Equal("Midgard Skunk ( Not cultivated )\nGrowing well, ready to prune", Hover(sapling));
            // 1880 s plus the 360 s gained is 2240 s of 2400, which reads as almost ripe, and
            // thirst has come back.
            Skip(1000);
            Assert.EndsWith("\nAlmost ripe, thirsty", Hover(sapling));

            Plant.s_standInGroundCultivated = true;
            // On cultivated ground another 1000 s ripens it; the frame lets the sapling be
            // replaced by its Pickable at the same spot.
            Skip(1000);
            Frames(1);
            Pickable ripe = At<Pickable>(new Vector3(100f, 0f, 30f));
            Assert.Equal("Midgard Skunk\n[<color=yellow><b>E</b></color>] Pick up", Hover(ripe.gameObject));
            // Setting the pollen on the ripe plant's state is enough for the hover to name the
            // pollinator.
            PlantState.From(ripe.gameObject).PollenStrainId = "NottMist";
            Assert.EndsWith("\nPollinated by Nott Mist", Hover(ripe.gameObject));
        }

        [Fact]
        public void GrowTimeSettingReappliesToPrefabsAndPlantedSaplings()
        {
            Vector3 at = new Vector3(100f, 0f, 40f);
            Plant planted = Sow(Skunk, at).GetComponent<Plant>();
            Assert.Equal(2400f, planted.m_growTime);
            // The multiplier reaches both the prefab and the sapling already planted: 2400 × 0.01
            // = 24 s, with a maximum of 1.2 × 24 = 28.8 s.
            ModConfig.GrowTimeMultiplier.Value = 0.01f;
            Plant prefab = PrefabManager.Instance.GetPrefab(Skunk.SaplingPieceName).GetComponent<Plant>();
            Assert.Equal(24f, prefab.m_growTime, 3);
            Assert.Equal(28.8f, prefab.m_growTimeMax, 3);
            Assert.Equal(24f, planted.m_growTime, 3);
            Assert.Equal(28.8f, planted.m_growTimeMax, 3);

            // After 23 s the sapling is still growing; 6 s more passes 28.8 s, and it has become
            // the strain's ripe pickable.
            Frames(1, 23f);
            Assert.NotNull(At<Plant>(at));
            Frames(1, 6f);
            Assert.Null(At<Plant>(at));
            Assert.Equal(Skunk.GrownPickableName, ZNetView.GetPrefabName(At<Pickable>(at).gameObject));
        }

        /// <summary>
        /// The seconds by which GrowthStartTicks lies before PlantedAtTicks, which is the time care
        /// has saved.
        /// </summary>
        private static double Advance(PlantState state) => TimeSpan.FromTicks(state.PlantedAtTicks - state.GrowthStartTicks).TotalSeconds;

        [Fact]
        public void ThirstComesEveryIntervalUntilTheWateringsWantedAreDone()
        {
            ModConfig.CareTimeInfluence.Value = 0f;
            PlantState state = PlantState.From(Sow(Skunk, new Vector3(100f, 0f, 50f)));
            // Without tending's time saving: 2400 / 3 = 800 s.
            Skip(799);
            // 799 s is not yet thirsty and 800 s is; once Waterings reaches the two wanted, thirst
            // no longer comes.
            Assert.False(PlantCare.IsThirsty(state, Skunk));
            Skip(1);
            Assert.True(PlantCare.IsThirsty(state, Skunk));
            state.Waterings = 2;
            Assert.False(PlantCare.IsThirsty(state, Skunk));

            // At influence 1 the interval shrinks back to 480 s, so a watering 479 s ago still
            // counts.
            ModConfig.CareTimeInfluence.Value = 1f;
            state.Waterings = 0;
            state.LastWateredTicks = PlantState.NowTicks - TimeSpan.FromSeconds(479).Ticks;
            Assert.False(PlantCare.IsThirsty(state, Skunk));
        }

        [Fact]
        public void WateringGainsItsShareOfThirtyPercentAndPruningTenOnceHalfGrown()
        {
            // 90 min wants round(4.5) = 4 waterings, 150 min wants 8, capped at 6.
            float z = 60f;
            // Gains per watering: 5400 × 0.3 / 4 = 405 s for Meadtonic and 9000 × 0.3 / 6 = 450 s
            // for OdinCure; z += 2f gives each its own spot.
            foreach ((string id, double gain) in new[] { ("Meadtonic", 5400 * 0.3 / 4), ("OdinCure", 9000 * 0.3 / 6) })
            {
                Strain strain = StrainRegistry.ById(id);
                PlantState watered = PlantState.From(Sow(strain, new Vector3(100f, 0f, z += 2f)));
                PlantCare.Apply(watered, strain, CareAction.Water);
                Assert.Equal(gain, Advance(watered), 3);
            }

            PlantState state = PlantState.From(Sow(Skunk, new Vector3(100f, 0f, 70f)));
            // Waterings is set directly, so no time is saved yet and half growth needs the full
            // 1200 s.
            state.Waterings = 5;
            Skip(1199);
            Assert.Equal(CareAction.None, PlantCare.Pending(state, Skunk));
            Assert.Equal(GrowthStage.Sprout, PlantCare.StageOf(state, Skunk));
            Skip(1);
            Assert.Equal(CareAction.Prune, PlantCare.Pending(state, Skunk));
            ModConfig.CareTimeInfluence.Value = 0.5f;
            // The advance is worked out again from the counts, not added on top: the five
            // waterings and the prune give 480 s, even though the waterings never moved it before.
            PlantCare.Apply(state, Skunk, CareAction.Prune);
            // Waterings beyond the two wanted add nothing: (0.3 + 0.1) × 2400 × 0.5.
            Assert.Equal(480.0, Advance(state), 3);
            Assert.Equal(CareAction.None, PlantCare.Pending(state, Skunk));
            // 1200 s plus the 480 s gained is past the sprout stage, and nothing further is due.
            Assert.Equal(GrowthStage.Growing, PlantCare.StageOf(state, Skunk));
        }

        [Fact]
        public void PlantStateFallsBackOnTheGrowthOriginAndNeutralMix()
        {
            GameObject prefab = PrefabManager.Instance.GetPrefab(Skunk.SaplingPieceName);
            // A prefab has no valid network object and null gives null, so neither yields a
            // PlantState.
            Assert.Null(PlantState.From(prefab));
            Assert.Null(PlantState.From((GameObject)null));

            // A sapling spawned without the cultivator has only the game's plant time.
            GameObject spawned = UnityEngine.Object.Instantiate(prefab, new Vector3(100f, 0f, 80f), Quaternion.identity);
            // The strain id is empty and the mix Neutral, while planted, last-watered and growth
            // start all take the game's plant time.
            PlantState state = PlantState.From(spawned);
            long origin = state.GrowthStartTicks;
            Assert.NotEqual(0L, origin);
            Assert.Equal((string.Empty, NpkRatio.Neutral, origin, origin), (state.StrainId, state.Npk, state.PlantedAtTicks, state.LastWateredTicks));
            // A plant with no strain ignores an advance.
            state.SetGrowthAdvance(100f);
            Assert.Equal(origin, state.GrowthStartTicks);

            PlantState planted = PlantState.From(Sow(Skunk, new Vector3(102f, 0f, 80f)));
            // A negative advance is stopped at zero, leaving growth start equal to the planting
            // time.
            planted.SetGrowthAdvance(-50f);
            Assert.Equal(planted.PlantedAtTicks, planted.GrowthStartTicks);
        }
    }
}
