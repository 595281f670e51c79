/*
 * Drives the mod's console commands through the Console helper and checks both the text they print
 * and what they change on the player: the seed cheat, the saturation reset and its rights check,
 * and the plural picker. It also covers the Language setting. That setting is read from the config
 * file when the plug-in loads, so switching it needs a rewrite of the file and a reload.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>Issue 4: the console commands and the language setting.</summary>
    public sealed class ConsoleTests : GameTest
    {
        public ConsoleTests(GameFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Fetched from Player on each use rather than stored.
        /// </summary>
        private Inventory Inventory => Player.GetInventory();

        [Fact]
        public void SeedsIsACheatGivingEachStrainsSeeds()
        {
            // Before devcommands the cheat is refused and nothing is added.
            Assert.Equal("'ragnaroll_seeds' is a cheat command: enable devcommands first.", Console("ragnaroll_seeds"));
            Assert.Equal(0, Inventory.NrOfItems());

            Console("devcommands");
            // With no argument each strain gets 5 seeds; a count of 1 switches the message to the
            // singular.
            Assert.Equal("Added: 5 seeds of each of the 24 strains.", Console("ragnaroll_seeds"));
            Assert.Equal("Added: 1 seed of each of the 24 strains.", Console("ragnaroll_seeds 1"));
            // The second pack tops up the first one's stacks.
            Assert.Equal(24, Inventory.NrOfItems());
            // The 5 + 1 seeds sit in one stack per strain, and receiving them makes each seed a
            // known material.
            Assert.All(StrainRegistry.All, strain =>
            {
                Assert.Equal(6, Inventory.CountItems(strain.SeedNameToken));
                Assert.True(Player.IsMaterialKnown(strain.SeedNameToken));
            });
        }

        [Fact]
        public void SeedsRefusesACountThatIsNotANumberAboveZero()
        {
            Console("devcommands");
            foreach (string count in new[] { "0", "abc" })
            {
                // The message quotes the rejected text as typed; since nothing was added, the
                // inventory stays empty.
                Assert.Equal("Expected a number of seeds above 0, not \"" + count + "\".", Console("ragnaroll_seeds " + count));
            }
            Assert.Equal(0, Inventory.NrOfItems());
        }

        [Fact]
        public void CountPicksNoneOneOrMany()
        {
            // Zero, one and many each pick their own key from the three given.
            Assert.Equal("no seed", Translations.Count(0, "$ragnaroll_harvest_seeds_none", "$ragnaroll_harvest_seeds_one", "$ragnaroll_harvest_seeds"));
            Assert.Equal("1 seed", Translations.Count(1, "$ragnaroll_harvest_seeds_none", "$ragnaroll_harvest_seeds_one", "$ragnaroll_harvest_seeds"));
            Assert.Equal("4 seeds", Translations.Count(4, "$ragnaroll_harvest_seeds_none", "$ragnaroll_harvest_seeds_one", "$ragnaroll_harvest_seeds"));
            // With no form for none, zero takes the many form.
            Assert.Equal("0 buds", Translations.Count(0, "$ragnaroll_harvest_buds_one", "$ragnaroll_harvest_buds"));
        }

        /// <summary>Smokes a joint of the first strain, which leaves saturation.</summary>
        private void Smoke()
        {
            // The joint of StrainRegistry.All[0] is added and used at once, which must leave an
            // active SaturationEffect for the reset to act on.
            ItemDrop.ItemData joint = Inventory.AddItem(StrainRegistry.All[0].JointItemName, 1, 1, 0, 0, "");
            Player.UseItem(Inventory, joint, true);
            Assert.NotNull(SaturationEffect.Active(Player));
        }

        [Fact]
        public void ClearSaturationEmptiesTheHostsSaturation()
        {
            Smoke();
            Assert.Equal("Saturation emptied.", Console("ragnaroll_clearsaturation"));
            Assert.Null(SaturationEffect.Active(Player));
            // The reset also writes 0 into the player's saved ragnaroll.saturation value, not just
            // the status effect.
            Assert.Equal("0", Player.m_customData["ragnaroll.saturation"]);
        }

        [Fact]
        public void ClearSaturationIsRefusedToAPlainClientOnly()
        {
            Smoke();
            // Clearing this flag makes the caller a plain client, which is refused and keeps its
            // saturation; setting the admin flag then lets the same call through.
            ZNet.s_standInIsServer = false;
            Assert.Equal("Only the host or a server admin can use this command.", Console("ragnaroll_clearsaturation"));
            Assert.NotNull(SaturationEffect.Active(Player));

            ZNet.s_standInIsAdmin = true;
            Assert.Equal("Saturation emptied.", Console("ragnaroll_clearsaturation"));
        }

        /// <summary>Edits Language in the config file and starts the plug-in again, as the game's next start does.</summary>
        private static void Restart(string language)
        {
            string path = Path.Combine(GameFixture.ConfigDirectory, RagnarollPlugin.PluginGuid + ".cfg");
            // The pattern replaces the single word after "Language = ", so only one-word values
            // such as Auto, English or Francais fit.
            File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), @"Language = \w+", "Language = " + language));
            // Unloading the chainloader first lets LoadPluginAgain start the plug-in afresh and
            // read the edited file.
            Chainloader.Unload();
            LoadPluginAgain();
        }

        private static string SeedName()
        {
            // Localizes the MidgardSkunk seed's name token in whatever language is now active.
            return Localization.instance.Localize(ObjectDB.instance.GetItemPrefab("RagnarollSeeds_MidgardSkunk").GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
        }

        [Fact]
        public void LanguageAutoFollowsTheGameAndEnglishOrFrancaisForceIt()
        {
            // The finally block puts the game back to English and the setting back to Auto, so
            // later tests see the usual language even when an assertion fails.
            try
            {
                // Auto follows the game's language: with French set, item names, help lines and
                // command replies all come out in French.
                Localization.instance.SetLanguage("French");
                Restart("Auto");
                Assert.Equal("Graines de Midgard Skunk", SeedName());
                Assert.Contains("ragnaroll_seeds - [nombre] Donne ce nombre de graines (5 par défaut) de chaque variété", Console("help"));
                Console("devcommands");
                Assert.Equal("Ajouté : 1 graine de chacune des 24 variétés.", Console("ragnaroll_seeds 1"));

                // English overrides the game's French, and Francais later overrides the game's
                // English.
                Restart("English");
                Assert.Equal("Midgard Skunk seeds", SeedName());
                Assert.Equal("Saturation emptied.", Console("ragnaroll_clearsaturation"));

                Localization.instance.SetLanguage("English");
                Restart("Francais");
                Assert.Equal("Graines de Midgard Skunk", SeedName());
                Assert.Contains("ragnaroll_clearsaturation - Vide ta saturation, comme une nuit de sommeil (admins seulement)", Console("help"));
            }
            finally
            {
                Localization.instance.SetLanguage("English");
                Restart("Auto");
            }
        }
    }
}
