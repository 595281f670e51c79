/*
 * These tests spawn a fresh Haldor at the world origin for each test, open its store through
 * Player.Interact, and compare the list as "prefab xN: price" strings. Sell adds an item to the
 * player's inventory, sells it through the store and returns the coins it earned. The tests change
 * mod settings, boss kills and trader stock, and check the seed offers and sale prices that
 * follow. Dispose closes both panels and destroys the trader, so the next test starts from a fresh
 * store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Gui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>Issue 5: Haldor's seeds, the bosses' unlocks and the sale of buds.</summary>
    public sealed class TradeTests : GameTest, IDisposable
    {
        private readonly GameObject m_haldor;

        public TradeTests(GameFixture fixture) : base(fixture)
        {
            m_haldor = Spawn("Haldor");
        }

        public void Dispose()
        {
            StoreGui.instance.Hide();
            StrainSheetPanel.Close();
            UnityEngine.Object.Destroy(m_haldor);
            // Unity carries out Destroy only at the end of the frame, so one frame passes before
            // the next test spawns its own trader.
            Frames(1);
        }

        private static GameObject Spawn(string prefab) => UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), Vector3.zero, Quaternion.identity);

        /// <summary>Opens the trader's store as the player does and answers its list as "prefab x stack: price".</summary>
        private List<string> Store(GameObject trader)
        {
            // Interact must succeed, or GetItems would list whatever store the panel last showed.
            Assert.True(Player.Interact(trader, false, false));
            return StoreGui.instance.GetItems().Select(item => item.m_prefab.name + " x" + item.m_stack + ": " + item.m_price).ToList();
        }

        /// <summary>
        /// The "RagnarollSeeds_" prefix keeps the mod's seeds and drops the trader's own stock,
        /// such as Resin.
        /// </summary>
        private static List<string> Seeds(List<string> store) => store.Where(item => item.StartsWith("RagnarollSeeds_")).ToList();

        private int Sell(string prefab, int stack, int quality)
        {
            Inventory inventory = Player.GetInventory();
            int coins = inventory.CountItems("$item_coins");
            ItemDrop.ItemData item = inventory.AddItem(prefab, stack, quality, 0, 0L, "");
            // The store must be open for the sale, because SelectSellItem and OnSellItem work on
            // the panel that is showing.
            Store(m_haldor);
            StoreGui.instance.SelectSellItem(item);
            StoreGui.instance.OnSellItem();
            // The sold stack has to leave the inventory, so the coin difference counts only this
            // one sale.
            Assert.False(inventory.ContainsItem(item));
            return inventory.CountItems("$item_coins") - coins;
        }

        [Fact]
        public void HaldorSellsTheUnlockedLandracesSeeds()
        {
            List<string> store = Store(m_haldor);
            Assert.Contains("Resin x20: 40", store);
            Assert.DoesNotContain(store, item => item.StartsWith("Bronze"));
            Assert.Equal(new[] { "RagnarollSeeds_MidgardSkunk x5: 120", "RagnarollSeeds_NottMist x5: 240" }, Seeds(store));

            ModConfig.SeedBasePrice.Value = 50;
            // The base price of 50 sets MidgardSkunk to 50 and NottMist to 100, keeping the same
            // 1:2 ratio as the 120 and 240 seen above.
            Assert.Equal(new[] { "RagnarollSeeds_MidgardSkunk x5: 50", "RagnarollSeeds_NottMist x5: 100" }, Seeds(Store(m_haldor)));
        }

        [Fact]
        public void SettingsAndTradersDecideTheSeeds()
        {
            ModConfig.StrainsUnlockedByBosses.Value = false;
            List<string> all = Seeds(Store(m_haldor));
            Assert.Equal(8, all.Count);
            // Split(' ')[0] cuts "RagnarollSeeds_X x5: 120" down to its prefab name, so every seed
            // offered can be checked as a non-hybrid strain.
            Assert.All(all, item => Assert.False(StrainRegistry.FromSeed(ObjectDB.instance.GetItemPrefab(item.Split(' ')[0]).GetComponent<ItemDrop>().m_itemData).IsHybrid));

            GameObject other = new GameObject("Hildir", typeof(ZNetView), typeof(Trader));
            // A trader named Hildir with an empty item list stays empty, so it gets none of these
            // seeds.
            Assert.Empty(Store(other));
            UnityEngine.Object.Destroy(other);

            ModConfig.SeedsSoldByTrader.Value = false;
            Assert.Empty(Seeds(Store(m_haldor)));
        }

        [Fact]
        public void AnOfferHaldorHasIsNotAddedTwice()
        {
            m_haldor.GetComponent<Trader>().m_items.Add(new Trader.TradeItem
            {
                m_prefab = ObjectDB.instance.GetItemPrefab("RagnarollSeeds_MidgardSkunk").GetComponent<ItemDrop>(),
                m_stack = 10,
                m_price = 7
            });
            // Haldor's own 10-for-7 offer for MidgardSkunk appears instead of the default
            // 5-for-120 one, not next to it.
            Assert.Equal(new[] { "RagnarollSeeds_MidgardSkunk x10: 7", "RagnarollSeeds_NottMist x5: 240" }, Seeds(Store(m_haldor)));
        }

        [Fact]
        public void BossDeathUnlocksItsStrain()
        {
            GameObject boss = Spawn("Eikthyr");
            boss.GetComponent<Character>().Damage(1000f);
            Frames(1);
            // The killed boss now compares false through Unity's destroyed-object check.
            Assert.False(boss);
            Assert.True(ZoneSystem.instance.GetGlobalKey("ragnaroll_defeated_eikthyr"));
            Assert.Contains("RagnarollSeeds_Yggdrahaze x5: 300", Store(m_haldor));
            Assert.Contains("Bronze x5: 150", Store(m_haldor));
        }

        [Fact]
        public void ABossDyingElsewhereLeavesOnlyTheGamesKey()
        {
            GameObject boss = Spawn("Eikthyr");
            // With the owner set to another peer's UID, the kill counts as happening elsewhere, so
            // only the game's own key is set.
            boss.GetComponent<ZNetView>().GetZDO().SetOwner(ZNet.instance.GetUID() + 1);
            boss.GetComponent<Character>().Damage(1000f);
            Assert.Equal(new[] { "defeated_eikthyr" }, ZoneSystem.instance.GetGlobalKeys());
            Assert.DoesNotContain(Store(m_haldor), item => item.StartsWith("RagnarollSeeds_Yggdrahaze"));

            ModConfig.OnlyBossesDefeatedWithMod.Value = false;
            Assert.Contains(Store(m_haldor), item => item.StartsWith("RagnarollSeeds_Yggdrahaze"));
        }

        [Fact]
        public void BudsSellAtTheirTierPrice()
        {
            Inventory inventory = Player.GetInventory();
            ItemDrop.ItemData seeds = inventory.AddItem("RagnarollSeeds_MidgardSkunk", 1, 1, 0, 0L, "");
            // Three quality-3 buds bring 18 coins, or 6 each, while one quality-1 bud brings 2.
            Assert.Equal(18, Sell("RagnarollBud_MidgardSkunk", 3, 3));
            Assert.Equal(2, Sell("RagnarollBud_MidgardSkunk", 1, 1));

            Player.UseItem(inventory, seeds, true);
            // Using the seeds shows a panel whose range of 2 to 10 coins matches the quality-1
            // price above.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<Text>(), text => text.text == "Bud value: 2 to 10 coins depending on quality");
        }

        [Fact]
        public void OtherItemsSellAtTheirValueAndAreNotRecorded()
        {
            // Three Amber bring 15 coins, and no "ragnaroll.sold" record is written for them.
            Assert.Equal(15, Sell("Amber", 3, 1));
            Assert.False(Player.m_customData.ContainsKey("ragnaroll.sold"));
        }
    }
}
