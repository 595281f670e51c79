/*
 * Opens the strain sheet by right-clicking strain seeds in the inventory screen and pressing Info,
 * then works its Info, Nutrition, Crosses and Collection tabs. GrowerJournal and MarketJournal
 * records fill the figures, and FertilizerBench and the player's custom data show which mix was
 * saved. The constructor shows the inventory before each test, and Dispose closes the skills
 * dialog and the inventory, so each test starts with the sheet closed. The sheet is found by its
 * canvas name, so a null Sheet means it is closed.
 */
using System;
using System.Linq;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>Issue 8: the strain sheet and the collection, opened from the inventory screen.</summary>
    public sealed class StrainSheetTests : GameTest, IDisposable
    {
        /// <summary>
        /// Every test here works on this strain.
        /// </summary>
        private static readonly Strain Skunk = StrainRegistry.ById("MidgardSkunk");

        public StrainSheetTests(GameFixture fixture) : base(fixture)
        {
            // The sheet opens only from the inventory screen, so the inventory is shown first.
            InventoryGui.instance.Show();
        }

        public void Dispose()
        {
            // Both dialogs are closed and a frame runs, so no sheet carries over into the next
            // test.
            InventoryGui.instance.m_skillsDialog.OnClose();
            InventoryGui.instance.Hide();
            Frames(1);
        }

        private static GameObject Sheet => GameObject.Find("RagnarollSheetCanvas");

        /// <summary>
        /// The sheet's first child is the panel whose size and drag position the tests check.
        /// </summary>
        private static RectTransform Root => (RectTransform)Sheet.transform.GetChild(0);

        /// <summary>
        /// Inactive texts are included, in hierarchy order, so the index-based checks depend on the
        /// sheet's layout order.
        /// </summary>
        private static string[] Texts() => Sheet.GetComponentsInChildren<Text>(true).Select(text => text.text).ToArray();

        private static Slider Slider(string letter) => Sheet.GetComponentsInChildren<Slider>(true).Single(s => s.name == "RagnarollSlider_" + letter);

        /// <summary>Clicks the sheet's button captioned so, then lets a frame run.</summary>
        private static void Click(string caption)
        {
            // Matches on both TMP and legacy Text captions. First throws if no button carries the
            // caption.
            Sheet.GetComponentsInChildren<Button>(true).First(button =>
                button.GetComponentInChildren<TMP_Text>(true)?.text == caption
                || button.GetComponentInChildren<Text>(true)?.text == caption).onClick.Invoke();
            Frames(1);
        }

        private ItemDrop.ItemData Give(string prefab)
        {
            // Three seeds at quality 1. The frame lets the game take in the new stack.
            ItemDrop.ItemData item = Player.GetInventory().AddItem(prefab, 3, 1, 0, 0L, "");
            Frames(1);
            return item;
        }

        /// <summary>A right click on the strain's seeds in the inventory screen, then the Info tab.</summary>
        private void Open(Strain strain)
        {
            // Reuses seeds already held, so Open adds no second stack.
            ItemDrop.ItemData seeds = Player.GetInventory().GetAllItems().Find(item => item.m_shared.m_name == strain.SeedNameToken)
                ?? Give(strain.SeedItemName);
            InventoryGui.instance.m_playerGrid.OnRightClick(seeds.m_gridPos);
            Frames(1);
            Click("Info");
        }

        [Fact]
        public void SeedsUsedFromInventoryOpenTheSheet()
        {
            Give(StrainRegistry.ById("NottMist").SeedItemName);
            Open(Skunk);
            // Opening the sheet uses no seed: the stack stays at 3.
            Assert.Equal(3, Player.GetInventory().CountItems(Skunk.SeedNameToken));
            // The sheet's panel takes the size of the skills dialog's panel.
            Assert.Equal(((RectTransform)InventoryGui.instance.m_skillsDialog.transform.GetChild(0)).sizeDelta, Root.sizeDelta);
            Assert.Equal(new[] { "Midgard Skunk", "Indica, a body effect.", Translations.Get(Skunk.NameToken + "_lore"),
                "Grow time: Unknown", "Bud value: Unknown", "Harvested so far: Unknown", "Best mix so far: Unknown",
                "Effect: Unknown", "Close" }, Texts());

            Click("Nutrition");
            Slider("N").value = 8f;
            // Moving a slider updates its number label at once. The mix is saved only on pointer
            // up.
            Assert.Equal(new[] { "N", "8", "P", "5", "K", "5" }, Texts().Skip(4).Take(6));
            Slider("N").GetComponent<IPointerUpHandler>().OnPointerUp(new PointerEventData(null));
            Assert.Equal(new NpkRatio(8, 5, 5), FertilizerBench.Current(Player, Skunk.Id));
            Assert.Contains("Nothing grown yet.", Texts());

            Click("Crosses");
            Assert.Contains("No cross tried yet.", Texts());

            Click("Collection");
            // Two strains are discovered because two kinds of strain seed are held. Every strain
            // gets a slot, but only discovered ones get an icon, tinted off-white while ungrown.
            Assert.Contains("2 strains discovered out of 24, none grown", Texts());
            Assert.True(Sheet.GetComponentsInChildren<Image>(true).Count(image => image.name == "RagnarollCollectionSlot") >= 24);
            Image[] icons = Sheet.GetComponentsInChildren<Image>(true).Where(image => image.name == "RagnarollCollectionIcon").ToArray();
            Assert.Equal(2, icons.Length);
            Assert.All(icons, icon => Assert.NotEqual(Color.white, icon.color));
            // The second icon opens NottMist's sheet.
            icons[1].GetComponentInParent<Button>().onClick.Invoke();
            Frames(1);
            Assert.Contains("Nott Mist", Texts());
            Assert.Contains("No cross tried yet.", Texts());

            Click("Close");
            Assert.Null(Sheet);
        }

        [Fact]
        public void OnlyStrainSeedsFromTheInventoryScreenOpenTheSheet()
        {
            ItemDrop.ItemData seeds = Give(Skunk.SeedItemName);
            Player.UseHotbarItem(1);
            Frames(1);
            Assert.Null(Sheet);
            // Using strain seeds from the hotbar is refused, and the sheet stays closed.
            Assert.Equal("You can't use that here", LastMessage(MessageHud.MessageType.Center));

            MessageHud.instance.m_shown.Clear();
            ItemDrop.ItemData carrots = Give("CarrotSeeds");
            InventoryGui.instance.m_playerGrid.OnRightClick(carrots.m_gridPos);
            Frames(1);
            Assert.Null(Sheet);
            Assert.Equal("You can't use that here", LastMessage(MessageHud.MessageType.Center));
            // Neither refused use took a seed.
            Assert.Equal(3, seeds.m_stack);
        }

        [Fact]
        public void GrownStrainShowsItsFiguresAndSoldOneItsValue()
        {
            // Two harvests: mix, quality score, buds.
            GrowerJournal.Record(Player, Skunk.Id, new NpkRatio(7, 4, 5), 0.6f, 3);
            GrowerJournal.Record(Player, Skunk.Id, new NpkRatio(6, 5, 5), 0.9f, 5);
            Open(Skunk);
            string[] texts = Texts();
            // The harvest range spans 3 to 5. The best mix is the one with the higher score, 0.9.
            // Bud value stays unknown until a sale is recorded.
            Assert.Equal(new[] { $"Grow time: {Mathf.RoundToInt(Skunk.GrowSeconds() / 60f)} min", "Bud value: Unknown",
                "Harvested so far: 3 to 5 buds", "Best mix so far: N6 P5 K5", Translations.Get(Skunk.EffectNameToken) }, texts.Skip(3).Take(5));
            Assert.Contains(texts, text => text.StartsWith("Duration: <color=orange>"));
            // Nine fixed texts, then one line per lever plus the duration line.
            Assert.Equal(Skunk.Levers.Count + 1, texts.Length - 9);

            MarketJournal.Record(Player, Skunk.Id);
            // Clicking Info again redraws the tab with the sale.
            Click("Info");
            Assert.Contains($"Bud value: {Skunk.PriceForTier(Tier.Poor)} to {Skunk.PriceForTier(Tier.Legendary)} coins depending on quality", Texts());

            Click("Collection");
            // Only the skunk's seeds were given, so one strain is discovered, and it has been
            // grown, so its icon is white.
            Assert.Contains("1 strain discovered out of 24, 1 grown", Texts());
            Assert.Equal(Color.white, Sheet.GetComponentsInChildren<Image>(true).Single(image => image.name == "RagnarollCollectionIcon").color);
        }

        [Fact]
        public void MixIsStoredOnlyWhenChangedAndTheLogOverflows()
        {
            // Eight harvests, N0 to N7, then N7 again.
            for (int n = 0; n <= 7; n++) GrowerJournal.Record(Player, Skunk.Id, new NpkRatio(n, 5, 5), 0.5f, 2);
            GrowerJournal.Record(Player, Skunk.Id, new NpkRatio(7, 5, 5), 0.5f, 2);
            Open(Skunk);
            Click("Nutrition");
            string[] rows = Texts().Where(text => text.Contains("(quality +")).ToArray();
            // The log shows six rows, newest first, and marks the overflow with "...".
            Assert.Equal(6, rows.Length);
            Assert.StartsWith("N7 P5 K5", rows[0]);
            Assert.Contains("...", Texts());

            // Deselecting an unchanged slider writes no mix key.
            Slider("K").GetComponent<IDeselectHandler>().OnDeselect(new BaseEventData(null));
            Assert.False(Player.m_customData.ContainsKey("ragnaroll.mix." + Skunk.Id));
            Slider("K").value = 2f;
            Click("Close");
            // Closing saves the changed mix, the 5-5-5 start with K at 2.
            Assert.Equal(new NpkRatio(5, 5, 2), FertilizerBench.Current(Player, Skunk.Id));
        }

        [Fact]
        public void SheetClosesWithTheGameAndKeepsItsPlace()
        {
            Open(Skunk);
            Root.anchoredPosition = new Vector2(40f, -12f);
            Click("Crosses");
            // A drag position survives switching tabs.
            Assert.Equal(new Vector2(40f, -12f), Root.anchoredPosition);
            StandInEngine.PressKey(KeyCode.Escape);
            Frames(1);
            Assert.Null(Sheet);

            Open(Skunk);
            // After a close, the sheet reopens at the centre.
            Assert.Equal(Vector2.zero, Root.anchoredPosition);
            InventoryGui.instance.Hide();
            Frames(1);
            Assert.Null(Sheet);

            InventoryGui.instance.Show();
            InventoryGui.instance.OnOpenSkills();
            Open(Skunk);
            Frames(1);
            InventoryGui.instance.m_skillsDialog.OnClose();
            Frames(1);
            // Closing the skills dialog leaves the sheet open. Opening skills closes the sheet.
            Assert.NotNull(Sheet);
            InventoryGui.instance.OnOpenSkills();
            Frames(1);
            Assert.Null(Sheet);

            InventoryGui.instance.m_skillsDialog.OnClose();
            Open(Skunk);
            // Death closes the sheet.
            Player.Damage(1000f);
            Frames(1);
            Assert.Null(Sheet);
        }
    }
}
