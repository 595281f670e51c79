/*
 * Checks how a bud or joint's tier shows: quality 3 and 4 swap in an icon stamped with one or two
 * HUD-coloured stars and hide the quality digit, tooltips name the tier and price by it, and
 * stacks of different tiers don't mix, so room is counted per tier. TierStars.Build tints an
 * outline and a fill and lays the fill over the outline, Stamp places copies on a copy of the
 * icon, and Count gives stars per tier. Tiers.RoomIn sums free space in empty slots and in
 * matching stacks.
 */
using Ragnaroll.Content;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>Issue 12: what a tier shows, its icon with stars, its tooltip and its room in the inventory.</summary>
    public sealed class TierTests : GameTest
    {
        private const string Bud = "RagnarollBud_MidgardSkunk";
        private static readonly Color32 Clear = new Color32(0, 0, 0, 0);
        private static readonly Color32 Red = new Color32(255, 0, 0, 255);

        public TierTests(GameFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void BudAndJointSlotsShowTheirTierAsStarsInsteadOfTheDigit()
        {
            Inventory inventory = Player.GetInventory();
            var buds = new ItemDrop.ItemData[5];
            for (int quality = 1; quality <= 4; quality++)
            {
                // Qualities 1 to 4 go to slots x 1 to 4 of row 0. Index 0 of the array stays
                // unused.
                buds[quality] = inventory.AddItem(Bud, 1, quality, 0, 0L, "", new Vector2i(quality, 0), false, false, true);
            }
            ItemDrop.ItemData joint = inventory.AddItem("RagnarollJoint_MidgardSkunk", 1, 3, 0, 0L, "", new Vector2i(0, 1), false, false, true);
            InventoryGui.instance.Show();
            Frames(1);
            InventoryGrid grid = InventoryGui.instance.m_playerGrid;
            InventoryGui.instance.Hide();

            Sprite plain = buds[1].m_shared.m_icons[0];
            // Poor and common share the plain icon. Superior gets its own starred one.
            Assert.Same(plain, buds[2].GetIcon());
            Assert.Equal("icon_bud_MidgardSkunk_tier3", buds[3].GetIcon().name);
            for (int quality = 1; quality <= 4; quality++)
            {
                Assert.Same(buds[quality].GetIcon(), grid.GetElement(quality, 0, 8).m_icon.sprite);
                Assert.False(grid.GetElement(quality, 0, 8).m_quality.enabled);
            }
            // A joint is starred like a bud, from its strain's own joint icon.
            Assert.Equal("icon_joint_MidgardSkunk_tier3", joint.GetIcon().name);
            Assert.Same(joint.GetIcon(), grid.GetElement(0, 1, 8).m_icon.sprite);
            Assert.False(grid.GetElement(0, 1, 8).m_quality.enabled);

            // The stars are the HUD's: its fill tint at their centres (x 56), its outline tint at their tips.
            Transform star = EnemyHud.instance.m_baseHud.transform.Find("level_2/star");
            Color32 outline = star.GetComponent<Image>().color;
            Color32 fill = star.Find("star (1)").GetComponent<Image>().color;
            Color32[] basePixels = plain.texture.GetPixels32();
            Color32[] superior = Read(buds[3].GetIcon());
            Color32[] legendary = Read(buds[4].GetIcon());
            // Pixels are indexed row × 64 + x. The one star of superior is filled at row 37 and
            // outlined at row 30, and row 25 keeps the base colour. Legendary's second star also
            // fills row 25.
            Assert.Equal(fill, superior[37 * 64 + 56]);
            Assert.Equal(outline, superior[30 * 64 + 56]);
            Assert.Equal(basePixels[25 * 64 + 56], superior[25 * 64 + 56]);
            Assert.Equal(fill, legendary[25 * 64 + 56]);
            Assert.Equal(fill, legendary[37 * 64 + 56]);
            for (int i = 0; i < basePixels.Length; i++)
            {
                // The first star covers x 49 to 63 and rows 30 to 44. Superior changes nothing
                // outside that area.
                bool inStar = i % 64 >= 49 && i / 64 >= 30 && i / 64 < 45;
                if (!inStar) Assert.Equal(basePixels[i], superior[i]);
            }
        }

        /// <summary>Reads an unreadable icon as the mod reads the HUD's star: blitted, then read back.</summary>
        private static Color32[] Read(Sprite sprite)
        {
            // The icon can't be read directly, so it is blitted at scale one and offset zero to a
            // render texture and read back from there. Afterwards the active target is reset.
            Assert.False(sprite.texture.isReadable);
            RenderTexture target = new RenderTexture(64, 64, 0);
            Graphics.Blit(sprite.texture, target, Vector2.one, Vector2.zero);
            RenderTexture.active = target;
            var readback = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            readback.ReadPixels(new Rect(0, 0, 64, 64), 0, 0);
            RenderTexture.active = null;
            return readback.GetPixels32();
        }

        [Fact]
        public void TooltipsNameTheTierAndPriceBudsByIt()
        {
            Inventory inventory = Player.GetInventory();
            ItemDrop.ItemData bud = inventory.AddItem(Bud, 3, 3, 0, 0L, "", false, false);
            ItemDrop.ItemData joint = inventory.AddItem("RagnarollJoint_MidgardSkunk", 2, 4, 0, 0L, "", false, false);

            string tip = Localization.instance.Localize(bud.GetTooltip());
            Assert.Contains("Quality: <color=orange>superior</color>", tip);
            // Three superior buds at 6 each make 18 in total. Superior skunk lasts 360 seconds,
            // shown as 6m.
            Assert.Contains(": <color=orange>6 (18 total)</color>", tip);
            Assert.Contains("<color=orange>6m</color>", tip);

            string jointTip = joint.GetTooltip();
            Assert.Contains("$item_quality: <color=orange>$ragnaroll_tier_legendary</color>", jointTip);
            // Read unlocalized, the joint's tooltip shows tokens. Legendary lasts 720 seconds,
            // shown as 12m.
            Assert.Contains("<color=orange>12m</color>", jointTip);
        }

        [Fact]
        public void AFullInventoryOfCommonBudsRefusesASuperiorOne()
        {
            Inventory inventory = Player.GetInventory();
            // Fills 32 stacks of 50 common buds, two short of full.
            Assert.NotNull(inventory.AddItem(Bud, 32 * 50 - 2, 2, 0, 0L, "", false, false));
            ItemDrop.ItemData superior = ObjectDB.instance.GetItemPrefab(Bud).GetComponent<ItemDrop>().m_itemData.Clone();
            superior.m_quality = 3;

            // With no empty slot and every stack common, a superior bud has no room.
            Assert.False(inventory.CanAddItem(superior, 1));
            Assert.Null(inventory.AddItem(Bud, 1, 3, 0, 0L, "", false, false));
            Assert.NotNull(inventory.AddItem(Bud, 1, 2, 0, 0L, "", false, false));
            Assert.NotNull(inventory.AddItem(Bud, 1, 2, 0, 0L, "", false, false));
            // The two missing commons fit. A third doesn't.
            Assert.Null(inventory.AddItem(Bud, 1, 2, 0, 0L, "", false, false));
            Assert.Equal(32 * 50, inventory.CountItems("$ragnaroll_bud_midgardskunk", 2));

            // With an empty slot and a common stack lacking one, 51 superior buds are refused whole.
            inventory.RemoveAll();
            inventory.AddItem(Bud, 31 * 50 - 1, 2, 0, 0L, "", false, false);
            // 31 common stacks, one lacking a bud, plus one empty slot: superior room is 50, so 51
            // are refused whole.
            Assert.Null(inventory.AddItem(Bud, 51, 3, 0, 0L, "", false, false));
            Assert.Equal(0, inventory.CountItems("$ragnaroll_bud_midgardskunk", 3));
            Assert.NotNull(inventory.AddItem(Bud, 50, 3, 0, 0L, "", false, false));
        }

        [Fact]
        public void StarsAreTintedAndCompositedOverTheIcon()
        {
            var outline = new Color32[15 * 15];
            var fill = new Color32[12 * 12];
            for (int i = 0; i < outline.Length; i++) outline[i] = new Color32(255, 128, 255, 255);
            for (int i = 0; i < fill.Length; i++) fill[i] = i == 0 ? Clear : new Color32(255, 255, 255, 128);
            Color32[] star = TierStars.Build(outline, new Color32(200, 128, 50, 255), fill, new Color32(0, 0, 255, 255));

            // The outline is multiplied by its tint: 128 × 128 / 255 gives 64 green.
            Assert.Equal(new Color32(200, 64, 50, 255), star[0]);
            // The fill sits 1 px in; its transparent pixel leaves the outline, its half-opaque ones blend.
            Assert.Equal(new Color32(200, 64, 50, 255), star[1 * 15 + 1]);
            // Half-opaque fill tinted blue over (200, 64, 50): each channel keeps 127/255 of the
            // outline, and blue adds 128, so the result is (99, 31, 152) after truncation.
            Assert.Equal(new Color32(99, 31, 152, 255), star[1 * 15 + 2]);
            // Pixel (13, 13) lies past the 12-pixel fill, so the outline shows.
            Assert.Equal(new Color32(200, 64, 50, 255), star[13 * 15 + 13]);

            var icon = new Color32[64 * 64];
            for (int i = 0; i < icon.Length; i++) icon[i] = Red;
            var opaque = new Color32[15 * 15];
            for (int i = 0; i < opaque.Length; i++) opaque[i] = new Color32(0, 0, 255, 255);
            // Zero stars return the icon unchanged.
            Assert.Equal(icon, TierStars.Stamp(icon, 64, 64, opaque, 0));
            Assert.Equal(225, Blue(TierStars.Stamp(icon, 64, 64, opaque, 1), 64, 49, 30));
            // The second star sits 12 rows above the first, at y 18 to 44, and the two overlap by
            // three rows: 15 × 27 blue pixels.
            Assert.Equal(15 * 27, Blue(TierStars.Stamp(icon, 64, 64, opaque, 2), 64, 49, 18));
            // Stamp works on a copy: the input icon stays red.
            Assert.All(icon, pixel => Assert.Equal(Red, pixel));
            // On a narrower icon the star is clipped at the edge.
            Assert.Equal(3 * 15, Blue(TierStars.Stamp(new Color32[52 * 64], 52, 64, opaque, 1), 52, 49, 30));

            Assert.Equal(new[] { 0, 0, 1, 2 }, new[] { TierStars.Count(Tier.Poor), TierStars.Count(Tier.Common), TierStars.Count(Tier.Superior), TierStars.Count(Tier.Legendary) });
        }

        /// <summary>Blue pixels, all of them at or beyond (x0, y0).</summary>
        private static int Blue(Color32[] pixels, int width, int x0, int y0)
        {
            int count = 0;
            for (int i = 0; i < pixels.Length; i++)
            {
                // Only pixels with full blue are counted. Each one must lie inside the region.
                if (pixels[i].b != 255) continue;
                Assert.True(i % width >= x0 && i / width >= y0);
                count++;
            }
            return count;
        }

        [Fact]
        public void RoomCountsOnlyStacksOfTheSameNameTierAndWorldLevel()
        {
            var inventory = new Inventory("test", null, 4, 1);
            // Four empty slots of 50 give 200.
            Assert.Equal(200, Tiers.RoomIn(inventory, "$bud", 2, 0, 50));
            inventory.GetAllItems().Add(Stack("$bud", 2, 0, 30, 0));
            inventory.GetAllItems().Add(Stack("$bud", 3, 0, 10, 1));
            inventory.GetAllItems().Add(Stack("$bud", 2, 1, 10, 2));
            // For common buds at world level 0, the empty slot gives 50 and the 30-bud stack 20. A
            // different tier or world level counts as no match.
            Assert.Equal(50 + 20, Tiers.RoomIn(inventory, "$bud", 2, 0, 50));
            Assert.Equal(50 + 40, Tiers.RoomIn(inventory, "$bud", 3, 0, 50));
            Assert.Equal(50 + 40, Tiers.RoomIn(inventory, "$bud", 2, 1, 50));
            Assert.Equal(50, Tiers.RoomIn(inventory, "$joint", 2, 0, 50));
            // A stack over the limit adds nothing and takes nothing away.
            inventory.GetAllItems()[0].m_stack = 60;
            // A stack of 60 against a limit of 50 adds no room and doesn't lower the total.
            Assert.Equal(50, Tiers.RoomIn(inventory, "$bud", 2, 0, 50));
        }

        private static ItemDrop.ItemData Stack(string name, int quality, int worldLevel, int stack, int x)
        {
            var item = new ItemDrop.ItemData { m_quality = quality, m_worldLevel = worldLevel, m_stack = stack, m_gridPos = new Vector2i(x, 0) };
            item.m_shared.m_name = name;
            // The limit of 50 is what RoomIn reads as each stack's maximum.
            item.m_shared.m_maxStackSize = 50;
            return item;
        }
    }
}
