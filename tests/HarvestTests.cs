/*
 * Grows rows of strains to ripeness and checks what the ripe plants hold and give. A ripe plant
 * keeps its strain and mix and takes pollen from the nearest other strain. Picking gives tiered
 * buds and seeds, and what a full inventory cannot take is left at the plant. Hybrid seeds are
 * gated by a world key, meshes follow the family, vary by place and are sized by tier, and the
 * grower, crossing and market journals are kept as delimited text in the player's custom data.
 * Harvest messages and the picked plant's removal appear one frame after picking.
 */
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using UnityEngine;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>Issue 7: ripening and cross-pollination, the harvest, the plants' looks and the journals.</summary>
    public sealed class HarvestTests : GardenTest
    {
        public HarvestTests(GameFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Short lookup of a strain by id.
        /// </summary>
        private static Strain S(string id) => StrainRegistry.ById(id);

        /// <summary>Sows each strain 1.5 m east of the one before, from the given place.</summary>
        private Vector3 Row(Vector3 at, params string[] strains)
        {
            // Sowing goes east in 1.5 m steps; the returned spot is the first plant's.
            for (int i = 0; i < strains.Length; i++) Sow(S(strains[i]), at + new Vector3(1.5f * i, 0f, 0f));
            return at;
        }

        /// <summary>Lets every sapling ripen and the ripe plants start.</summary>
        private static void Ripen()
        {
            // 11000 s is past 10800 s, which is OdinCure's 9000 s grow time at the 1.2 maximum
            // factor; the two frames let saplings turn into pickables and let those start.
            Skip(11000);
            Frames(2);
        }

        /// <summary>
        /// Reads the state off the ripe pickable at that exact spot.
        /// </summary>
        private static PlantState Ripe(Vector3 at) => PlantState.From(At<Pickable>(at).gameObject);

        private void Pick(Vector3 at) => Assert.True(Player.Interact(At<Pickable>(at).gameObject, false, false));

        /// <summary>
        /// With the default of -1 the count does not filter by quality, which the seed counts rely
        /// on.
        /// </summary>
        private int Count(string item, int quality = -1) => Player.GetInventory().CountItems(item, quality);

        [Fact]
        public void RipePlantKeepsStrainAndMixAndTakesTheNearestOtherStrainsPollen()
        {
            // The mix is set for MidgardSkunk, so every MidgardSkunk sown below carries (6,4,5).
            FertilizerBench.Set(Player, "MidgardSkunk", new NpkRatio(6, 4, 5));
            Vector3 crossed = Row(new Vector3(200f, 0f, 0f), "MidgardSkunk", "NottMist");
            // LoxRyder sits 1.9 m west of the first plant, farther than NottMist at 1.5 m east, so
            // NottMist is the nearest other strain.
            Sow(S("LoxRyder"), crossed + new Vector3(-1.9f, 0f, 0f));
            Vector3 alone = Row(new Vector3(200f, 0f, 20f), "MidgardSkunk");
            // This NottMist is 2.1 m away, too far to pollinate the lone MidgardSkunk.
            Sow(S("NottMist"), alone + new Vector3(2.1f, 0f, 0f));
            Ripen();

            PlantState skunk = Ripe(crossed);
            Assert.Equal(("MidgardSkunk", new NpkRatio(6, 4, 5), "NottMist"), (skunk.StrainId, skunk.Npk, skunk.PollenStrainId));
            Assert.EndsWith("\nPollinated by Nott Mist", Hover(At<Pickable>(crossed).gameObject));
            // Pollination works both ways: NottMist takes MidgardSkunk's pollen.
            Assert.Equal("MidgardSkunk", Ripe(crossed + new Vector3(1.5f, 0f, 0f)).PollenStrainId);
            Assert.Equal(string.Empty, Ripe(alone).PollenStrainId);
            Assert.DoesNotContain("Pollinated", Hover(At<Pickable>(alone).gameObject));

            // A radius of 0 turns cross-pollination off, even for neighbours 1.5 m apart.
            ModConfig.PollinationRadius.Value = 0f;
            Vector3 off = Row(new Vector3(200f, 0f, 40f), "MidgardSkunk", "NottMist");
            Ripen();
            Assert.Equal(string.Empty, Ripe(off).PollenStrainId);
        }

        [Fact]
        public void PickingGivesTheMixesTierYieldAndSeedsRecordsTheTrialAndSaysSoOnce()
        {
            // The ideal, a middling and an empty mix give buds of quality 4, 3 and 1.
            var mixes = new[] { new NpkRatio(6, 4, 5), new NpkRatio(5, 5, 5), new NpkRatio(0, 0, 0) };
            for (int i = 0; i < mixes.Length; i++)
            {
                FertilizerBench.Set(Player, "MidgardSkunk", mixes[i]);
                Sow(Skunk, new Vector3(220f, 0f, 20f * i));
            }
            Ripen();

            Pick(new Vector3(220f, 0f, 0f));
            // The ideal mix yields 2 buds of quality 4 and 2 seeds, and the journal gets one
            // attempt with score 1 and yield 2.
            Assert.Equal((2, 2), (Count(Skunk.BudNameToken, 4), Count(Skunk.SeedNameToken)));
            GrowerJournal.Attempt trial = GrowerJournal.GetAttempts(Player, Skunk.Id).Single();
            Assert.Equal((new NpkRatio(6, 4, 5), 1f, 2), (trial.Ratio, trial.Score, trial.Yield));
            // The summary is held back a frame, so picks made within one frame can be gathered
            // into a single message.
            Assert.Null(LastMessage(MessageHud.MessageType.Center));
            Frames(1);
            Assert.Equal("Midgard Skunk, legendary quality: 2 buds, 2 seeds", LastMessage(MessageHud.MessageType.Center));
            // One frame on, the picked plant is gone.
            Assert.Null(At<Pickable>(new Vector3(220f, 0f, 0f)));

            Pick(new Vector3(220f, 0f, 20f));
            Pick(new Vector3(220f, 0f, 40f));
            Frames(1);
            // (5,5,5) gives 2 buds of quality 3 and 1 seed, and the empty mix gives 1 bud of
            // quality 1 and no seed; that makes 3 buds and 1 seed, summed into one message for the
            // two plants.
            Assert.Equal((2, 1, 3), (Count(Skunk.BudNameToken, 3), Count(Skunk.BudNameToken, 1), Count(Skunk.SeedNameToken)));
            Assert.Equal("2 plants harvested: 3 buds, 1 seed", LastMessage(MessageHud.MessageType.Center));
            // Every pick adds an attempt, 3 in all.
            Assert.Equal(3, GrowerJournal.GetAttempts(Player, Skunk.Id).Count);
        }

        [Fact]
        public void WhatAFullInventoryCantTakeLiesAtThePlantUntilPickedUp()
        {
            Vector3 at = new Vector3(230f, 0f, 0f);
            FertilizerBench.Set(Player, "MidgardSkunk", new NpkRatio(5, 5, 5));
            Sow(Skunk, at);
            Ripen();
            Inventory inventory = Player.GetInventory();
            inventory.RemoveAll();
            // Slots follow an 8-wide grid, with slot % 8 and slot / 8 giving column and row, so
            // scraps fill every one of the 32 slots except the first.
            for (int slot = 1; slot < 32; slot++) inventory.AddItem("LeatherScraps", 1, 1, 0, 0L, "", new Vector2i(slot % 8, slot / 8), false, false, true);
            // 49 quality-3 buds in the first slot leave room for just one more, as the final count
            // of 50 shows.
            inventory.AddItem(Skunk.BudItemName, 49, 3, 0, 0L, "", new Vector2i(0, 0), false, false, true);

            Pick(at);
            Frames(1);
            Assert.Equal("Midgard Skunk, superior quality: 2 buds, 1 seed", LastMessage(MessageHud.MessageType.Center));
            // One of the 2 buds fits; the other bud and the seed lie at the plant's position as
            // single drops, the bud keeping the harvest's quality.
            Assert.Equal(50, Count(Skunk.BudNameToken, 3));
            ItemDrop bud = UnityEngine.Object.FindObjectsOfType<ItemDrop>().Single(drop => drop.m_itemData.m_shared.m_name == Skunk.BudNameToken);
            ItemDrop seed = UnityEngine.Object.FindObjectsOfType<ItemDrop>().Single(drop => drop.m_itemData.m_shared.m_name == Skunk.SeedNameToken);
            Assert.Equal((at, 1, 3, at, 1), (bud.transform.position, bud.m_itemData.m_stack, bud.m_itemData.m_quality, seed.transform.position, seed.m_itemData.m_stack));

            // One slot freed takes the bud; the seed still finds no room and stays.
            inventory.RemoveItem(inventory.GetItemAt(1, 0));
            // The freed (1,0) slot takes the bud, leaving no room for the seed until (2,0) is
            // freed too.
            Assert.True(Player.Interact(bud.gameObject, false, false));
            Assert.False(Player.Interact(seed.gameObject, false, false));
            inventory.RemoveItem(inventory.GetItemAt(2, 0));
            Assert.True(Player.Interact(seed.gameObject, false, false));
            Frames(1);
            Assert.Equal((51, 1), (Count(Skunk.BudNameToken, 3), Count(Skunk.SeedNameToken)));
            // Once both are picked up, no drop remains in the world.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<ItemDrop>());
        }

        [Fact]
        public void CrossesGiveTheHybridsSeedsOnceUnlockedAndAreJournaled()
        {
            // Four rows: the first cross makes Fenrisdawg, the second needs a world key first, the
            // third is the same pair after the key, and the last pair has no hybrid.
            Vector3 fenris = Row(new Vector3(240f, 0f, 0f), "MidgardSkunk", "NottMist");
            Vector3 locked = Row(new Vector3(240f, 0f, 20f), "Fenrisdawg", "BifrostExpress");
            Vector3 unlocked = Row(new Vector3(240f, 0f, 40f), "Fenrisdawg", "BifrostExpress");
            Vector3 barren = Row(new Vector3(240f, 0f, 60f), "MidgardSkunk", "LoxRyder");
            Ripen();

            Pick(fenris);
            // Only the first plant in each row is picked, so its hybrid seed comes from its
            // neighbour's pollen.
            Assert.Equal(1, Count("$ragnaroll_seeds_fenrisdawg"));
            Assert.Equal("Crossed with Nott Mist: Fenrisdawg", LastMessage(MessageHud.MessageType.TopLeft));
            Pick(locked);
            // The locked cross adds one more Fenrisdawg seed but no hybrid, and it journals the
            // pair with an empty result under the two ids in alphabetical order joined by +.
            Assert.Equal(2, Count("$ragnaroll_seeds_fenrisdawg"));
            Assert.Equal("Crossed with Bifrost Express: this pair awaits the fall of Fader", LastMessage(MessageHud.MessageType.TopLeft));
            Assert.Equal("", CrossingJournal.ReadAll(Player)["BifrostExpress+Fenrisdawg"]);

            Console("devcommands");
            // devcommands must be on for setkey, which unlocks this pair's hybrid.
            Console("setkey ragnaroll_defeated_fader");
            Pick(unlocked);
            Assert.Equal(1, Count("$ragnaroll_seeds_lokihaze"));
            Assert.Equal("Crossed with Bifrost Express: Loki Haze", LastMessage(MessageHud.MessageType.TopLeft));
            Pick(barren);
            Assert.Equal("Crossed with Lox Ryder: nothing came of it", LastMessage(MessageHud.MessageType.TopLeft));
            // The locked pair's empty entry now holds LokiHaze, and the barren pair is kept with
            // an empty result.
            Assert.Equal(new Dictionary<string, string>
            {
                ["MidgardSkunk+NottMist"] = "Fenrisdawg", ["BifrostExpress+Fenrisdawg"] = "LokiHaze", ["LoxRyder+MidgardSkunk"] = "",
            }, CrossingJournal.ReadAll(Player));
        }

        [Fact]
        public void PlantsWearTheirFamilysModelsVariedByPlaceAndSizedByTier()
        {
            GameObject sapling = Sow(Skunk, new Vector3(260f, 0f, 0f));
            // MidgardSkunk is indica and NottMist sativa; passing true also lists the inactive
            // children, so both sprout and grown meshes appear.
            Assert.Equal(new[] { "plant_sprout_indica_0", "plant_sprout_indica_0", "plant_grown_indica_0", "plant_grown_indica_0" },
                sapling.GetComponentsInChildren<MeshFilter>(true).Select(filter => filter.sharedMesh.name));
            Assert.Equal("plant_sprout_sativa_0", Sow(S("NottMist"), new Vector3(260f, 0f, 20f)).GetComponentInChildren<MeshFilter>(true).sharedMesh.name);

            // The empty mix keeps both ripe plants at the same tier, so any difference between
            // them comes from their place alone.
            FertilizerBench.Set(Player, "MidgardSkunk", new NpkRatio(0, 0, 0));
            Vector3 here = new Vector3(260f, 0f, 40f), there = new Vector3(263.7f, 0f, 41.3f);
            Sow(Skunk, here);
            Sow(Skunk, there);
            Ripen();
            Transform poor = At<Pickable>(here).GetComponentInChildren<MeshFilter>().transform;
            (string, Quaternion, Vector3) look = (poor.GetComponent<MeshFilter>().sharedMesh.name, poor.rotation, poor.localScale);
            Assert.StartsWith("plant_ripe_indica_", look.Item1);
            Transform other = At<Pickable>(there).GetComponentInChildren<MeshFilter>().transform;
            Assert.NotEqual(look, (other.GetComponent<MeshFilter>().sharedMesh.name, other.rotation, other.localScale));

            // The zone reloads: the plant comes back from its saved data, looking the same.
            ZDO zdo = At<Pickable>(here).GetComponent<ZNetView>().GetZDO();
            // Only the GameObject is destroyed, not its ZDO, so CreateObject can rebuild the plant
            // from saved data as a zone reload would.
            Object.Destroy(At<Pickable>(here).gameObject);
            Frames(1);
            ZNetScene.instance.CreateObject(zdo);
            Frames(1);
            Transform again = At<Pickable>(here).GetComponentInChildren<MeshFilter>().transform;
            // Rebuilt at the same place from the same data, the plant looks exactly as before.
            Assert.Equal(look, (again.GetComponent<MeshFilter>().sharedMesh.name, again.rotation, again.localScale));

            // ZNetScene.Destroy removes the networked plant so a new one can be sown in the same
            // spot.
            ZNetScene.instance.Destroy(At<Pickable>(here).gameObject);
            FertilizerBench.Set(Player, "MidgardSkunk", new NpkRatio(6, 4, 5));
            Frames(1);
            Sow(Skunk, here);
            Ripen();
            // The ideal mix gives a higher tier, and the higher tier grows a taller plant.
            Assert.True(At<Pickable>(here).GetComponentInChildren<MeshFilter>().transform.localScale.y > look.Item3.y);
        }

        [Fact]
        public void OutcomeFollowsTheWorldsDropRateAndIgnoresUnknownPollen()
        {
            // A grown pickable spawned directly lets the outcome be computed without a harvest.
            PlantState state = PlantState.From(Object.Instantiate(PrefabManager.Instance.GetPrefab(Skunk.GrownPickableName), new Vector3(280f, 0f, 0f), Quaternion.identity));
            state.Npk = new NpkRatio(6, 4, 5);
            state.PollenStrainId = "Nobody";
            HarvestOutcome outcome = HarvestOutcome.Of(state, Skunk);
            // Unknown pollen gives a null Pollen and leaves the plant's own strain for seeds; the
            // ideal mix gives Legendary with 2 buds and 2 seeds.
            Assert.Equal((Tier.Legendary, 2, 2, Skunk, null), (outcome.Tier, outcome.Yield, outcome.Seeds, outcome.SeedStrain, outcome.Pollen));
            // The world's resource rate scales both counts, 2 × 1.5 = 3; the finally block puts it
            // back to 1 for other tests.
            Game.instance.m_resourceRate = 1.5f;
            try
            {
                outcome = HarvestOutcome.Of(state, Skunk);
                Assert.Equal((3, 3), (outcome.Yield, outcome.Seeds));
                // No seeds stay none, where the world's scaling would give at least one.
                state.Npk = new NpkRatio(0, 0, 0);
                Assert.Equal(0, HarvestOutcome.Of(state, Skunk).Seeds);
            }
            finally
            {
                Game.instance.m_resourceRate = 1f;
            }
        }

        private static string[] Trials(IEnumerable<GrowerJournal.Attempt> attempts) =>
            attempts.Select(a => a.Ratio + ":" + a.Score.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + a.Yield).ToArray();

        [Fact]
        public void GrowersJournalRoundTripsAndSkipsMalformedTrials()
        {
            GrowerJournal.Record(Player, "MidgardSkunk", new NpkRatio(6, 4, 5), 1f, 2);
            GrowerJournal.Record(Player, "NottMist", new NpkRatio(3, 8, 6), 0.25f, GrowerJournal.UnknownYield);
            // Entries are separated by ;, trials by |, and each trial is ratio:score:yield;
            // GrowerJournal.UnknownYield is written as -1.
            Assert.Equal("MidgardSkunk=6-4-5:1:2;NottMist=3-8-6:0.25:-1", Player.m_customData["ragnaroll.journal"]);
            Assert.Equal(new[] { "3-8-6:0.25:-1" }, Trials(GrowerJournal.GetAttempts(Player, "NottMist")));

            // Hand-written data: a trial with no ratio or a bad score is dropped, a bad or missing
            // yield becomes -1, and an entry with an empty id or no = is dropped.
            Player.m_customData["ragnaroll.journal"] = "MidgardSkunk=6-4-5:0.5:3|bad|5-5-5:x:1|4-4-4:0.2:y|1-2-3:0.7;=4-4-4:1:1;NottMist=;Yggdrahaze";
            GrowerJournal.Record(Player, "MidgardSkunk", new NpkRatio(9, 9, 9), 0.7f, 1);
            List<GrowerJournal.Attempt> attempts = GrowerJournal.GetAttempts(Player, "MidgardSkunk");
            Assert.Equal(new[] { "6-4-5:0.5:3", "4-4-4:0.2:-1", "1-2-3:0.7:-1", "9-9-9:0.7:1" }, Trials(attempts));
            // Best takes the highest score; on the 0.7 tie it picks the 9-9-9 trial.
            Assert.Equal(new NpkRatio(9, 9, 9), GrowerJournal.Best(attempts).Value.Ratio);
            // The yield range leaves out -1 values, so it spans the known yields 1 to 3; with no
            // trials it has no data.
            Assert.Equal((1, 3), (GrowerJournal.ObservedYieldRange(attempts).Min, GrowerJournal.ObservedYieldRange(attempts).Max));
            Assert.False(GrowerJournal.ObservedYieldRange(new GrowerJournal.Attempt[0]).HasData);
            // Only a strain with trials counts as grown, so the empty NottMist entry is left out.
            Assert.Equal(new[] { "MidgardSkunk" }, GrowerJournal.GrownStrains(Player));
            // Recording rewrites the whole value from what parsed: the bad trials and entries are
            // gone, while NottMist= stays.
            Assert.Equal("MidgardSkunk=6-4-5:0.5:3|4-4-4:0.2:-1|1-2-3:0.7:-1|9-9-9:0.7:1;NottMist=", Player.m_customData["ragnaroll.journal"]);
        }

        [Fact]
        public void CrossingAndMarketJournalsRecordOnceAndReadMalformedDataSafely()
        {
            // A crossing is stored under its ids in alphabetical order, so recording the same pair
            // and result again, either way round, returns false.
            Assert.True(CrossingJournal.Record(Player, "NottMist", "MidgardSkunk", S("Fenrisdawg")));
            Assert.False(CrossingJournal.Record(Player, "MidgardSkunk", "NottMist", S("Fenrisdawg")));
            Assert.True(CrossingJournal.Record(Player, "MidgardSkunk", "LoxRyder", null));
            // An empty partner or a null player records nothing and returns false, while a null
            // hybrid is stored as an empty result.
            Assert.False(CrossingJournal.Record(Player, "MidgardSkunk", "", null));
            Assert.False(CrossingJournal.Record(null, "MidgardSkunk", "NottMist", null));
            Assert.Equal("MidgardSkunk+NottMist=Fenrisdawg;LoxRyder+MidgardSkunk=", Player.m_customData["ragnaroll.crosses"]);
            // Entries with no = or an empty key are skipped on reading.
            Player.m_customData["ragnaroll.crosses"] = "junk;=Fenrisdawg;A+B=C";
            Assert.Equal(new Dictionary<string, string> { ["A+B"] = "C" }, CrossingJournal.ReadAll(Player));

            MarketJournal.Record(Player, "NottMist");
            // A second sale of the same strain is not written again.
            MarketJournal.Record(Player, "NottMist");
            Assert.Equal("NottMist", Player.m_customData["ragnaroll.sold"]);
            Player.m_customData["ragnaroll.sold"] = "MidgardSkunkX;;NottMist";
            // HasSold matches whole ids: MidgardSkunkX does not count as MidgardSkunk, and the
            // empty id is false even with an empty entry in the list.
            Assert.Equal((false, true, false), (MarketJournal.HasSold(Player, "MidgardSkunk"), MarketJournal.HasSold(Player, "NottMist"), MarketJournal.HasSold(Player, "")));
        }

        [Fact]
        public void SheetsAreBuiltFromTheJournals()
        {
            CrossingJournal.Record(Player, "MidgardSkunk", "LoxRyder", null);
            CrossingJournal.Record(Player, "NottMist", "MidgardSkunk", S("Fenrisdawg"));
            CrossingJournal.Record(Player, "Fenrisdawg", "BifrostExpress", S("LokiHaze"));
            // The MidgardSkunk sheet holds only its own crossings, leaving out Fenrisdawg with
            // BifrostExpress, and here lists the one with a hybrid before the barren one.
            Assert.Equal(new[] { "NottMist>Fenrisdawg", "LoxRyder>" },
                CrossingSheet.Build(Player, Skunk).Trials.Select(trial => trial.Partner.Id + ">" + trial.Hybrid?.Id));

            GrowerJournal.Record(Player, "MidgardSkunk", new NpkRatio(6, 4, 5), 0.5f, 3);
            GrowerJournal.Record(Player, "MidgardSkunk", new NpkRatio(5, 5, 5), 0.9f, 1);
            GrowerJournal.Record(Player, "MidgardSkunk", new NpkRatio(6, 4, 5), 0.6f, 2);
            StrainSheet sheet = StrainSheet.Build(Player, Skunk);
            // Trials with the same mix are merged into the latest one, so 6-4-5 shows 0.6:2 and
            // stays first.
            Assert.Equal(new[] { "6-4-5:0.6:2", "5-5-5:0.9:1" }, Trials(sheet.Attempts));
            // The observed yield still spans every recorded trial, including the replaced yield of
            // 3.
            Assert.Equal((1, 3), (sheet.ObservedYield.Min, sheet.ObservedYield.Max));
        }
    }
}
