/*
 * Drives a player through smoking strain joints and checks the results: status-effect lengths and
 * power, puffs and a trail at the mouth, saturation minutes saved as text under
 * "ragnaroll.saturation" in the player's custom data, the Tolerance skill, the eyelid overlay and
 * the "Puke" overdose. The helpers place joints with their tier as item quality, press hotbar
 * keys, and find spawned clones by name. Timings are counted in frames, and the figures show 50
 * frames to a second (1500 frames wear off half a minute). ModConfig values set inside a test
 * shape every later step of that test.
 */
using System.Collections.Generic;
using System.Linq;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using UnityEngine;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>Issue 10: smoking joints, saturation and tolerance, the eyelids, and saturation across logins and sleep.</summary>
    public sealed class SmokingTests : GameTest
    {
        public SmokingTests(GameFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Stable hash of the overdose effect's name, so SEMan can be asked whether the player is
        /// vomiting.
        /// </summary>
        private static readonly int PukeHash = "Puke".GetStableHashCode();

        private ItemDrop.ItemData Joint(string id, Tier tier, int amount = 1)
        {
            // The tier goes in as the item's quality, so the tier cast to an int is exactly what
            // the game stores and stacks by.
            return Player.GetInventory().AddItem(StrainRegistry.ById(id).JointItemName, amount, (int)tier, 0, 0L, "");
        }

        /// <summary>
        /// Returns null when the strain's effect isn't running, which the tests check with
        /// Assert.Null.
        /// </summary>
        private StatusEffect Effect(string id) => Player.GetSEMan().GetStatusEffect(StrainRegistry.ById(id).EffectName.GetStableHashCode());

        private static void Hotbar(int slot)
        {
            // Slot 1 maps to Alpha1, the first hotbar slot, which is grid position (0, 0). The
            // frame lets the game handle the key.
            StandInEngine.PressKey(KeyCode.Alpha0 + slot);
            Frames(1);
        }

        private static List<GameObject> Spawned(string prefab)
        {
            // Instantiated prefabs carry Unity's "(Clone)" suffix, so matching on it finds spawned
            // copies and skips the prefab itself.
            return Object.FindObjectsOfType<Transform>().Where(t => t.name == prefab + "(Clone)").Select(t => t.gameObject).ToList();
        }

        /// <summary>
        /// Looks only at the player's direct children, where the smoke trail is parented.
        /// </summary>
        private List<Transform> Trails() => Player.transform.Cast<Transform>().Where(t => t.name == "RagnarollSmokeTrail(Clone)").ToList();

        private void SetTolerance(float level)
        {
            // Reading the level first makes the skills object create the entry if it lacks one, so
            // the Single below finds exactly one entry.
            Player.GetSkills().GetSkillLevel(Tolerance.Type);
            Player.GetSkills().GetSkillList().Single(skill => skill.m_info.m_skill == Tolerance.Type).m_level = level;
        }

        private static float Eyelid()
        {
            Transform overlay = Jotunn.Managers.GUIManager.CustomGUIBack.transform.parent.Find("RagnarollStonedOverlay");
            var top = (RectTransform)overlay.Find("TopBar");
            var bottom = (RectTransform)overlay.Find("BottomBar");
            // The bars must stay mirror images (top's lower anchor is 1 minus bottom's upper
            // anchor), and every read checks this. The result is each bar's share of the screen:
            // 0.5 means the lids meet.
            Assert.Equal(1f - top.anchorMin.y, bottom.anchorMax.y, 4);
            return top.gameObject.activeSelf ? bottom.anchorMax.y : 0f;
        }

        [Fact]
        public void AJointFromTheInventoryStartsItsStrainWithSmokeNotEating()
        {
            // Two legendary joints, so one is left in the slot after smoking.
            Joint("MidgardSkunk", Tier.Legendary, 2);
            var old = Spawned("RagnarollSmokePuff");
            // Baseline count, so the check below proves that smoking spawned no eating sound or
            // effect.
            int eating = Spawned("sfx_eat").Count + Spawned("vfx_eat").Count;
            InventoryGui.instance.Show();
            InventoryGui.instance.m_playerGrid.OnRightClick(new Vector2i(0, 0));
            InventoryGui.instance.Hide();

            Assert.Equal(1, Player.GetInventory().GetItemAt(0, 0).m_stack);
            // Legendary is four times the three-minute common length: 720 seconds.
            Assert.Equal(3f * 60f * 4f, Effect("MidgardSkunk").m_ttl);
            Vector3 mouth = Player.GetHeadPoint() + Player.transform.forward * 0.2f;
            foreach (string prefab in new[] { "RagnarollLightUp", "vfx_Place_wood_pole", "RagnarollSmokePuff" })
            {
                Assert.Contains(Spawned(prefab), go => go.transform.position == mouth);
            }
            Assert.Equal(eating, Spawned("sfx_eat").Count + Spawned("vfx_eat").Count);

            Frames(1);
            Transform trail = Trails().Single();
            // No frame runs between the move and the check, so the trail must follow as the
            // player's child.
            Player.transform.position = new Vector3(5f, 0f, 2f);
            Assert.Equal(Player.GetHeadPoint() + Player.transform.forward * 0.2f, trail.position);

            var puffs = new HashSet<GameObject>();
            for (int i = 0; i < 1000; i++)
            {
                Frames(1);
                // Except(old) drops puffs that already existed, and the set keeps each puff once
                // however many frames it lives.
                puffs.UnionWith(Spawned("RagnarollSmokePuff").Except(old));
            }
            Assert.Equal(2, puffs.Count);
        }

        [Fact]
        public void AnotherJointRestartsItsStrainReplacesAnotherAndCbdStacks()
        {
            // A 100-minute floor keeps saturation below capacity, so none of the three joints
            // below sets off an overdose.
            ModConfig.ToleranceFloorMinutes.Value = 100f;
            Joint("MidgardSkunk", Tier.Common, 2);
            // NottMist at quality 1 (poor) in slot 2 and Meadtonic at quality 4 (legendary) in
            // slot 3, placed at fixed grid positions.
            Player.GetInventory().AddItem(StrainRegistry.ById("NottMist").JointItemName, 1, 1, 0, 0L, "", new Vector2i(1, 0), false, false, true);
            Player.GetInventory().AddItem(StrainRegistry.ById("Meadtonic").JointItemName, 1, 4, 0, 0L, "", new Vector2i(2, 0), false, false, true);

            Hotbar(1);
            Frames(50);
            Transform first = Trails().Single();
            // Smoking the same strain again restarts its effect clock and uses the last joint of
            // the stack.
            Hotbar(1);
            Assert.Null(Player.GetInventory().GetItemAt(0, 0));
            Assert.True(Effect("MidgardSkunk").m_time < 0.05f);
            Frames(1);
            // One frame later the old trail is destroyed (Unity's == null) and a new one has
            // replaced it.
            Assert.True(first == null);
            Transform second = Trails().Single();

            Hotbar(2);
            Assert.Null(Effect("MidgardSkunk"));
            // A different strain replaces the running one: NottMist's four minutes, halved at poor
            // tier, is 120 seconds.
            Assert.Equal(4f * 60f * 0.5f, Effect("NottMist").m_ttl);
            Frames(1);
            Assert.True(second == null);

            float health = Player.GetHealth();
            float level = Tolerance.Level(Player);
            float minutes = SaturationEffect.MinutesOf(Player);
            // The CBD strain stacks with NottMist instead of replacing it. It lasts 120 seconds at
            // any tier, heals 60 × power 4 = 240 at once, and leaves tolerance and saturation as
            // they were.
            Hotbar(3);
            Assert.NotNull(Effect("NottMist"));
            Assert.Equal(2f * 60f, Effect("Meadtonic").m_ttl);
            Assert.Equal(health + 60f * 4f, Player.GetHealth());
            Assert.Equal(level, Tolerance.Level(Player));
            Assert.Equal(minutes, SaturationEffect.MinutesOf(Player), 2);

            // Started outside an intake, the effect heals at power one.
            Player.GetSEMan().RemoveStatusEffect(Effect("Meadtonic").NameHash());
            health = Player.GetHealth();
            // Added directly with no intake open, the effect uses power one and heals 60.
            Player.GetSEMan().AddStatusEffect(Smoking.EffectOf(StrainRegistry.ById("Meadtonic")));
            Assert.Equal(health + 60f, Player.GetHealth());
        }

        [Fact]
        public void EachJointSaturatesAndRaisesToleranceUntilOneTooManyMakesThePlayerVomit()
        {
            Joint("MidgardSkunk", Tier.Common);
            Joint("MidgardSkunk", Tier.Legendary);
            Hotbar(1);
            // One joint adds two saturation minutes, saved as the string "2". Tolerance rises from
            // 0 to level 5.
            Assert.Equal(2f, SaturationEffect.MinutesOf(Player));
            Assert.Equal("2", Player.m_customData["ragnaroll.saturation"]);
            Assert.Equal(5f, Tolerance.Level(Player));

            Frames(1500);
            // 1500 frames are half a minute. At level 5 the wear-off rate is 1 + 9 × 0.05², so 2 −
            // 0.5 × 1.0225 ≈ 1.489 minutes remain.
            float minutes = 2f - 0.5f * (1f + 9f * 0.05f * 0.05f);
            Assert.Equal(minutes, SaturationEffect.MinutesOf(Player), 3);

            // Smoked while saturation still stands near 1.49 minutes, this legendary joint starts
            // an overdose. It adds no saturation or tolerance.
            Hotbar(2);
            Assert.Equal(3f * 60f, Effect("MidgardSkunk").m_ttl);
            Assert.Equal(5f, Tolerance.Level(Player));
            Assert.Equal(minutes, SaturationEffect.MinutesOf(Player), 2);
            Frames(190);
            Assert.NotNull(Effect("MidgardSkunk"));
            // The overdose runs its countdown of about four seconds, then replaces the high with
            // vomiting and empties saturation.
            Frames(20);
            Assert.True(Player.GetSEMan().HaveStatusEffect(PukeHash));
            Assert.Null(Effect("MidgardSkunk"));
            Assert.Equal(0f, SaturationEffect.MinutesOf(Player));
            Assert.Equal("0", Player.m_customData["ragnaroll.saturation"]);
        }

        [Fact]
        public void TheEyelidsCloseWithSaturationShutAtAnOverdoseAndReopen()
        {
            // With eyelids off, the bars stay open while the player is high.
            ModConfig.Eyelids.Value = false;
            Joint("MidgardSkunk", Tier.Common, 2);
            Hotbar(1);
            Frames(100);
            Assert.Equal(0f, Eyelid());
            ModConfig.Eyelids.Value = true;
            ModConfig.ToleranceFloorMinutes.Value = 4f;
            Frames(250);
            // Below capacity the lids close to 0.16 × saturation ÷ capacity.
            Assert.Equal(0.16f * SaturationEffect.RatioOf(Player), Eyelid(), 3);

            ModConfig.ToleranceFloorMinutes.Value = 1f;
            Frames(250);
            // Past capacity they close 0.04 further per capacity unit over. The window is uneven:
            // 0.002 below the target and 0.016 above it.
            float beyond = 0.16f + 0.04f * (SaturationEffect.RatioOf(Player) - 1f);
            Assert.InRange(Eyelid(), beyond - 0.002f, beyond + 0.016f);

            Hotbar(1);
            Frames(150);
            // Three seconds into the overdose the lids are fully shut.
            Assert.Equal(0.5f, Eyelid());
            Frames(110);
            Assert.True(Player.GetSEMan().HaveStatusEffect(PukeHash));
            Frames(240);
            // After vomiting, the lids reopen in a straight line over a span of 12. Here the lids
            // are near halfway, with a ±0.1 window.
            Assert.InRange(Eyelid(), 0.5f * (1f - 6.1f / 12f), 0.5f * (1f - 5.9f / 12f));
            Frames(400);
            Assert.Equal(0f, Eyelid());

            Object.DestroyImmediate(Player.gameObject);
            Frames(1);
            // Once the player is destroyed, the overlay reads fully open.
            Assert.Equal(0f, Eyelid());
        }

        [Fact]
        public void SaturationComesBackAtLoginAndANightsSleepEmptiesIt()
        {
            Joint("MidgardSkunk", Tier.Common);
            Hotbar(1);
            // A fresh player spawned from the same custom data gets its saturation back from the
            // saved string.
            Player player = StandIn.Host.SpawnPlayer(Player.m_customData);
            Assert.Equal(2f, SaturationEffect.MinutesOf(player));

            // Moves the clock to 100 seconds before the next multiple of 1800 seconds, so the bed
            // interaction below succeeds.
            ZNet.instance.SetNetTime(System.Math.Ceiling(ZNet.instance.GetTimeSeconds() / 1800.0) * 1800.0 + 1700.0);
            GameObject bed = Object.Instantiate(ZNetScene.instance.GetPrefab("bed"));
            Assert.True(player.Interact(bed, false, false));
            Frames(1);
            // The first frame in bed keeps saturation. The second frame clears it and saves "0".
            Assert.True(SaturationEffect.MinutesOf(player) > 1.9f);
            Frames(1);
            Assert.Equal(0f, SaturationEffect.MinutesOf(player));
            Assert.Equal("0", player.m_customData["ragnaroll.saturation"]);
            Object.Destroy(bed);
        }

        [Fact]
        public void EffectSecondsAndPowerFollowTheTierButCbdKeepsItsDuration()
        {
            Strain skunk = StrainRegistry.ById("MidgardSkunk");
            Strain mead = StrainRegistry.ById("Meadtonic");
            Tier[] tiers = { Tier.Poor, Tier.Common, Tier.Superior, Tier.Legendary };
            // A skunk joint's length doubles with each tier from three minutes at common, and its
            // power stays 1.
            Assert.Equal(new[] { 90f, 180f, 360f, 720f }, tiers.Select(skunk.EffectSeconds));
            Assert.Equal(new[] { 1f, 1f, 1f, 1f }, tiers.Select(skunk.PowerFor));
            Assert.Equal(new[] { 120f, 120f, 120f, 120f }, tiers.Select(mead.EffectSeconds));
            // The CBD strain has a fixed 120 seconds, and its power goes from 0.5 to 4.
            Assert.Equal(new[] { 0.5f, 1f, 2f, 4f }, tiers.Select(mead.PowerFor));
            // The duration multiplier scales both strains, the fixed CBD length too: 720 becomes
            // 360 and 120 becomes 60.
            ModConfig.EffectDurationMultiplier.Value = 0.5f;
            Assert.Equal(360f, skunk.EffectSeconds(Tier.Legendary));
            Assert.Equal(60f, mead.EffectSeconds(Tier.Legendary));
        }

        [Fact]
        public void AMasteredToleranceCountsTheIntakeButNoLongerSaturates()
        {
            SetTolerance(100f);
            Strain skunk = StrainRegistry.ById("MidgardSkunk");
            // Begin opens an intake and End closes it. The flags are read from the returned Intake
            // after End.
            Smoking.Intake mastered = Smoking.Begin(Player, skunk, Tier.Common, Smoking.EffectOf(skunk));
            Smoking.End();
            Assert.True(mastered.Counts && !mastered.Saturates && !mastered.Vomits);
        }

        [Fact]
        public void ToleranceWidensCapacitySpeedsWearOffAndRaisesLevelByLevel()
        {
            Assert.Equal(1f, Tolerance.CapacityMinutes(Player));
            Assert.Equal(1f, Tolerance.WearOffRate(Player));
            SetTolerance(50f);
            // At level 50 capacity is 1 + 29 × 0.25 = 8.25 minutes, and wear-off is 1 + 9 × 0.25 =
            // 3.25.
            Assert.Equal(1f + 29f * 0.25f, Tolerance.CapacityMinutes(Player));
            Assert.Equal(1f + 9f * 0.25f, Tolerance.WearOffRate(Player));
            ModConfig.ToleranceFloorMinutes.Value = 5f;
            ModConfig.ToleranceCeilingMinutes.Value = 2f;
            ModConfig.ToleranceCeilingWearOff.Value = 1f;
            // A ceiling below the floor leaves capacity at the floor. A ceiling wear-off of 1
            // keeps the rate at 1.
            Assert.Equal(5f, Tolerance.CapacityMinutes(Player));
            Assert.Equal(1f, Tolerance.WearOffRate(Player));
            ModConfig.ToleranceCeilingWearOff.Value = 10f;
            SaturationEffect.AddBud(Player);
            Frames(1800);
            // 1800 frames are 36 seconds: 0.6 × 3.25 = 1.95 minutes worn off, leaving 0.05.
            Assert.Equal(2f - 36f / 60f * 3.25f, SaturationEffect.MinutesOf(Player), 2);
            Frames(400);
            // Eight more seconds wear off the rest. The effect ends and "0" is saved.
            Assert.Null(SaturationEffect.Active(Player));
            Assert.Equal("0", Player.m_customData["ragnaroll.saturation"]);

            SetTolerance(0f);
            Tolerance.Raise(Player);
            Skills.Skill skill = Player.GetSkills().GetSkillList().Single(s => s.m_info.m_skill == Tolerance.Type);
            Assert.Equal(5f, skill.m_level);
            // One raise from level 0 lands on level 5, with about 3.398 carried in the
            // accumulator.
            Assert.Equal(20f - 16.602f, skill.m_accumulator, 2);
            ModConfig.ToleranceGainRate.Value = 0f;
            Tolerance.Raise(Player);
            Assert.Equal(5f, skill.m_level);
            ModConfig.ToleranceGainRate.Value = 1f;
            var wisdom = ScriptableObject.CreateInstance<SE_Stats>();
            wisdom.name = "Wisdom";
            wisdom.m_raiseSkill = Skills.SkillType.All;
            wisdom.m_raiseSkillModifier = 1f;
            Player.GetSEMan().AddStatusEffect(wisdom);
            SetTolerance(0f);
            skill.m_accumulator = 0f;
            Tolerance.Raise(Player);
            // A status effect that raises all skills with modifier 1 makes the same raise from 0
            // reach level 7, not 5.
            Assert.Equal(7f, skill.m_level);
            SetTolerance(99f);
            skill.m_accumulator = 490f;
            Tolerance.Raise(Player);
            // At level 99 with 490 accumulated, a raise stops at 100 with nothing left over. A
            // further raise changes nothing.
            Assert.Equal((100f, 0f), (skill.m_level, skill.m_accumulator));
            Tolerance.Raise(Player);
            Assert.Equal((100f, 0f), (skill.m_level, skill.m_accumulator));
        }

        [Fact]
        public void AnOverdoseCountsDownOnceAndClearingCancelsIt()
        {
            SaturationEffect.Overdose(Player);
            // With no saturation, an overdose starts vomiting at once.
            Assert.True(Player.GetSEMan().RemoveStatusEffect(PukeHash));

            SaturationEffect.AddBud(Player);
            SaturationEffect.Overdose(Player);
            Frames(100);
            SaturationEffect.Overdose(Player);
            // A second Overdose call doesn't restart the countdown: 100 frames give 2 seconds
            // elapsed.
            Assert.Equal(2f, SaturationEffect.OverdoseElapsedOf(Player), 1);
            Frames(105);
            // At 4.1 seconds the countdown has ended in vomiting and emptied saturation.
            Assert.True(Player.GetSEMan().RemoveStatusEffect(PukeHash));
            Assert.Equal(0f, SaturationEffect.MinutesOf(Player));

            SaturationEffect.AddBud(Player);
            SaturationEffect.Overdose(Player);
            Frames(100);
            Console("ragnaroll_clearsaturation");
            // Clearing saturation from the console cancels the countdown (elapsed −1), so no
            // vomiting follows.
            Assert.Equal(-1f, SaturationEffect.OverdoseElapsedOf(Player));
            Frames(250);
            Assert.False(Player.GetSEMan().HaveStatusEffect(PukeHash));
        }

        [Fact]
        public void LeverTooltipsReadAtTheTier()
        {
            var text = new System.Text.StringBuilder();
            // Power 1 to 2 turns 0.5 into a "+50% to +100%" range. At 1 to 1.001 the two ends
            // print as one value.
            Lever.HealthRegen(0.5f).AppendTooltipRange(text, 1f, 2f);
            Lever.StaminaRegen(0.5f).AppendTooltipRange(text, 1f, 1.001f);
            Lever.CarryWeight(-150f).AppendTooltip(text);
            // Stagger prints −25% unchanged at power 4. Heal over time scales: 100 × 1.5 = 150.
            Lever.Stagger(0.25f).AppendTooltip(text, 4f);
            Lever.HealOverTime(100f, 20f).AppendTooltip(text, 1.5f);
            Assert.Equal("$se_healthregen: <color=orange>+50% $ragnaroll_to +100%</color>\n"
                + "$se_staminaregen: <color=orange>+50%</color>\n"
                + "$se_max_carryweight: <color=orange>-150</color>\n"
                + "$se_stagger: <color=orange>-25%</color>\n"
                + "$ragnaroll_stat_heal_over_time: <color=orange>150 $ragnaroll_over 20s</color>\n", text.ToString());

            // A poor skunk joint ends its tooltip with 90 seconds, shown as 1m 30s. A legendary
            // Meadtonic heals 240 upfront and lasts 2m.
            Assert.EndsWith("$inventory_damage: <color=orange>+10%</color>\n$item_movement_modifier: <color=orange>-10%</color>\n"
                + "$se_ttl: <color=orange>1m 30s</color>\n", Joint("MidgardSkunk", Tier.Poor).GetTooltip());
            Assert.EndsWith("$se_health_upfront: <color=orange>240</color>\n$se_ttl: <color=orange>2m</color>\n",
                Joint("Meadtonic", Tier.Legendary).GetTooltip());
        }
    }
}
