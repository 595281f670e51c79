/*
 * Drives the pipe item through the player's inventory grid. The tests cover loading buds by
 * dropping a stack on the pipe, emptying it with a move click, smoking a dose, and handing the
 * pipe to a hovered interactable. They also cover the pipe's icon, slot amount, hotbar text and
 * tooltip, how the cheat flag carries over, and the raw custom-data reader. Add places items at
 * exact slots, Click sends left clicks to the player grid, and LoadedPipe combines them into a
 * pick-up-then-drop gesture. The last test calls private PipeIcons helpers by reflection and
 * checks cropping, shrinking and medallion drawing pixel by pixel.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ragnaroll.Content;
using TMPro;
using UnityEngine;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>Issue 11: the pipe, filled, emptied, smoked and shown.</summary>
    public sealed class PipeTests : GameTest
    {
        private const string Bud = "RagnarollBud_MidgardSkunk";

        public PipeTests(GameFixture fixture) : base(fixture)
        {
            // Showing the inventory and running one frame lets the grid build its elements, which
            // Click, GetElement and DragItem all need.
            InventoryGui.instance.Show();
            Frames(1);
        }

        private ItemDrop.ItemData Add(string name, int stack, int x, int y, int quality = 2, bool cheated = false)
        {
            // Places the stack at the given slot with the given quality and cheat flag, so each
            // test controls exactly where items sit.
            return Player.GetInventory().AddItem(name, stack, quality, 0, 0L, "", new Vector2i(x, y), cheated, false, true);
        }

        private static void Click(int x, int y, InventoryGrid.Modifier mod = InventoryGrid.Modifier.Select)
        {
            // Select is a plain left click. Move is the shift-click path, which the tests use to
            // empty the pipe.
            InventoryGui.instance.m_playerGrid.OnLeftClick(new Vector2i(x, y), mod);
        }

        private ItemDrop.ItemData At(int x, int y) => Player.GetInventory().GetItemAt(x, y);

        /// <summary>A pipe at (0, 0) loaded by dropping a stack of buds from (1, 0) on it.</summary>
        private ItemDrop.ItemData LoadedPipe(int buds, string bud = Bud, bool cheated = false, int quality = 2)
        {
            // The first click picks up the buds at (1, 0). The second drops them on the pipe at
            // (0, 0), which takes as many as fit.
            ItemDrop.ItemData pipe = Add(Pipe.ItemName, 1, 0, 0);
            Add(bud, buds, 1, 0, quality, cheated);
            Click(1, 0);
            Click(0, 0);
            return pipe;
        }

        /// <summary>
        /// Localizes the text and strips rich-text tags, so tooltips can be compared as plain text.
        /// </summary>
        private static string Shown(string text) => Regex.Replace(Localization.instance.Localize(text), "<[^>]*>", "");

        [Fact]
        public void BudsDroppedOnThePipeFillItUpToTenOfOneKind()
        {
            // Loading 3 buds of quality 2 empties the source slot and leaves nothing held. Later
            // messages describe quality 2 as common quality.
            ItemDrop.ItemData pipe = LoadedPipe(3);
            Assert.Equal("3 buds put in the pipe", LastMessage(MessageHud.MessageType.TopLeft));
            Assert.Null(At(1, 0));
            Assert.Null(InventoryGui.instance.DragItem);

            // A quality 3 stack is refused because the pipe holds one kind only. The stack stays
            // held on the cursor, and the click on (2, 0) puts it back.
            Add(Bud, 4, 2, 0, 3);
            Click(2, 0);
            Click(0, 0);
            Assert.Equal("The pipe already holds 3 Midgard Skunk buds, common quality", LastMessage(MessageHud.MessageType.Center));
            Assert.Same(At(2, 0), InventoryGui.instance.DragItem);
            Click(2, 0);

            // With 3 already loaded, only 7 of the 9 buds fit under the cap of 10, leaving 2 in
            // the slot. A further drop on the full pipe moves nothing.
            Add(Bud, 9, 3, 0);
            Click(3, 0);
            Click(0, 0);
            Assert.Equal("7 buds put in the pipe", LastMessage(MessageHud.MessageType.TopLeft));
            Assert.Equal(2, At(3, 0).m_stack);
            Assert.Equal(10, Pipe.LoadedCount(pipe));
            Click(3, 0);
            Click(0, 0);
            Assert.Equal("The pipe is full: 10 Midgard Skunk buds, common quality", LastMessage(MessageHud.MessageType.Center));
            Assert.Equal(2, At(3, 0).m_stack);
        }

        [Fact]
        public void ShiftClickEmptiesThePipeUnlessTheInventoryIsFull()
        {
            // Quality 3 buds are loaded so the test can check that the emptied stack keeps its
            // quality.
            ItemDrop.ItemData pipe = LoadedPipe(3, quality: 3);
            // Wood fills slots 1 to 31 of the 8 by 4 grid. With the pipe at slot 0 nothing is
            // free, so emptying is refused and the pipe is unchanged.
            for (int slot = 1; slot < 32; slot++) Add("Wood", 1, slot % 8, slot / 8);
            Click(0, 0, InventoryGrid.Modifier.Move);
            Assert.Equal("Inventory full", LastMessage(MessageHud.MessageType.Center));
            Assert.Equal(3, Pipe.LoadedCount(pipe));

            // Freeing slot (5, 2), which is index 5 + 2 * 8 = 21, gives the three buds exactly one
            // place to go.
            Player.GetInventory().RemoveItem(At(5, 2));
            Click(0, 0, InventoryGrid.Modifier.Move);
            Assert.Equal("3 buds taken out of the pipe", LastMessage(MessageHud.MessageType.TopLeft));
            Assert.Equal((Bud, 3, 3), (At(5, 2).m_dropPrefab.name, At(5, 2).m_stack, At(5, 2).m_quality));
            Assert.Equal(0, Pipe.LoadedCount(pipe));
            Assert.Null(InventoryGui.instance.DragItem);
        }

        [Fact]
        public void UsingThePipeSmokesADoseOrGivesItToTheHoveredObject()
        {
            // Using the pipe applies the strain's smoking effect, fires the eat trigger and spends
            // one bud.
            ItemDrop.ItemData pipe = LoadedPipe(3);
            Player.UseItem(Player.GetInventory(), pipe, true);
            Assert.True(Player.GetSEMan().HaveStatusEffect(Smoking.EffectOf(StrainRegistry.ById("MidgardSkunk")).NameHash()));
            Assert.Equal("eat", Player.GetComponent<ZSyncAnimation>().Triggers.Last());
            Assert.Equal(2, Pipe.LoadedCount(pipe));

            // While Taker is hovered, using hotbar slot 1 hands the pipe to it. This fires the
            // interact trigger and spends no bud.
            var hovered = new GameObject("taker", typeof(Taker));
            try
            {
                Player.StandInSetHover(hovered);
                Player.UseHotbarItem(1);
                Assert.Same(pipe, hovered.GetComponent<Taker>().Taken);
                Assert.Equal("interact", Player.GetComponent<ZSyncAnimation>().Triggers.Last());
                Assert.Equal(2, Pipe.LoadedCount(pipe));
            }
            finally
            {
                // Destroying the hovered object at once means the next hotbar use smokes again
                // instead of giving the pipe away.
                Object.DestroyImmediate(hovered);
            }
            Player.UseHotbarItem(1);
            Assert.Equal(1, Pipe.LoadedCount(pipe));

            // A second pipe that was never loaded refuses use and shows a centre message.
            ItemDrop.ItemData empty = Add(Pipe.ItemName, 1, 4, 0);
            Player.UseItem(Player.GetInventory(), empty, true);
            Assert.Equal("The pipe is empty", LastMessage(MessageHud.MessageType.Center));
        }

        /// <summary>
        /// Records the last item offered to it and always reports that item as taken. Hover text,
        /// hover name and interaction are empty stubs.
        /// </summary>
        private sealed class Taker : MonoBehaviour, Hoverable, Interactable
        {
            public ItemDrop.ItemData Taken;

            public string GetHoverText() => "";
            public string GetHoverName() => "";
            public bool Interact(Humanoid user, bool hold, bool alt) => false;

            public bool UseItem(Humanoid user, ItemDrop.ItemData item)
            {
                Taken = item;
                return true;
            }
        }

        [Fact]
        public void CbdDoseIsRefusedWhileAHealingPotionRuns()
        {
            // Loads two buds of the Meadtonic strain, which the test name calls the CBD dose.
            ItemDrop.ItemData pipe = LoadedPipe(2, "RagnarollBud_Meadtonic");
            // A 60 second status effect in the healthpotion category is added. The dose is then
            // refused while it runs, and the count stays unchanged.
            StatusEffect potion = ScriptableObject.CreateInstance<StatusEffect>();
            potion.name = "Potion_health_medium";
            potion.m_category = "healthpotion";
            potion.m_ttl = 60f;
            Player.GetSEMan().AddStatusEffect(potion);
            Player.UseItem(Player.GetInventory(), pipe, true);
            Assert.Equal("You can't take this now", LastMessage(MessageHud.MessageType.Center));
            Assert.Equal(2, Pipe.LoadedCount(pipe));
        }

        [Fact]
        public void LoadedPipeShowsItsBudCountAndContents()
        {
            // An empty pipe is added first so its icon can be compared with the loaded one.
            ItemDrop.ItemData empty = Add(Pipe.ItemName, 1, 4, 0);
            ItemDrop.ItemData pipe = LoadedPipe(3);
            Frames(1);
            // The loaded icon is named after the strain and keeps the same rect as the empty
            // pipe's icon.
            Sprite icon = pipe.GetIcon();
            Assert.Equal("RagnarollPipeIcon_MidgardSkunk", icon.name);
            Assert.Equal(empty.GetIcon().rect, icon.rect);
            // Reads the slot at (0, 0) in a grid 8 wide. The amount shows loaded count over
            // capacity, and the first hotbar entry shows the same with spaces.
            InventoryElement slot = InventoryGui.instance.m_playerGrid.GetElement(0, 0, 8);
            Assert.True(slot.m_amount.enabled);
            Assert.Equal("3/10", slot.m_amount.text);
            TMP_Text hotbar = Object.FindObjectOfType<HotkeyBar>().transform.GetChild(0).Find("amount").GetComponent<TMP_Text>();
            Assert.True(hotbar.enabled);
            Assert.Equal("3 / 10", hotbar.text);
            // The tooltip names the count, strain and quality, then ends with the emptying hint.
            // An empty pipe shows "empty" in the middle instead.
            Assert.EndsWith("\nContents: 3 Midgard Skunk buds, common quality\nShift+click: empty", Shown(pipe.GetTooltip()));
            Assert.Contains("\nContents: empty\n", Shown(empty.GetTooltip()));
        }

        [Fact]
        public void LastDoseEmptiesThePipeAndItsSlot()
        {
            // Smoking the only bud must clear all custom data, restore the plain pipe icon, and
            // hide the slot amount after one frame.
            ItemDrop.ItemData pipe = LoadedPipe(1);
            Player.UseItem(Player.GetInventory(), pipe, true);
            Frames(1);
            Assert.Empty(pipe.m_customData);
            Assert.Equal("RagnarollPipeIcon", pipe.GetIcon().name);
            Assert.False(InventoryGui.instance.m_playerGrid.GetElement(0, 0, 8).m_amount.enabled);
        }

        [Fact]
        public void CheatFlagGoesFromBudsToThePipeAndBackUnlessBypassed()
        {
            // Cheated buds make the pipe cheated, and emptying the pipe carries the flag back to
            // the buds at (1, 0).
            ItemDrop.ItemData pipe = LoadedPipe(2, cheated: true);
            Assert.True(pipe.m_cheated);
            Click(0, 0, InventoryGrid.Modifier.Move);
            Assert.True(At(1, 0).m_cheated);

            Player.GetInventory().RemoveAll();
            // With cheat checks bypassed, the pipe does not take the flag. The finally block
            // resets the static so that other tests are not affected.
            PlayerProfile.s_bypassCheatChecks = true;
            try
            {
                pipe = LoadedPipe(2, cheated: true);
                Assert.False(pipe.m_cheated);
            }
            finally
            {
                PlayerProfile.s_bypassCheatChecks = false;
            }
        }

        [Fact]
        public void TryReadRefusesMissingUnknownUnparsableAndNonPositiveData()
        {
            // Each fault starts from a valid write of 4 superior buds and then breaks one key. The
            // breaks are a removed count, an unknown strain, an unparsable tier and a zero count.
            ItemDrop.ItemData pipe = Add(Pipe.ItemName, 1, 0, 0);
            Strain skunk = StrainRegistry.ById("MidgardSkunk");
            (string key, string value)[] faults =
            {
                ("ragnaroll_pipe_count", null), ("ragnaroll_pipe_strain", "NoSuchStrain"), ("ragnaroll_pipe_tier", "x"),
                ("ragnaroll_pipe_count", "0"),
            };
            foreach ((string key, string value) in faults)
            {
                Pipe.Write(pipe, skunk, Tier.Superior, 4);
                if (value == null) pipe.m_customData.Remove(key);
                else pipe.m_customData[key] = value;
                // Every fault must make TryRead fail and reset all out values to null, Common and
                // 0.
                Assert.False(Pipe.TryRead(pipe, out Strain strain, out Tier tier, out int count), key + "=" + value);
                Assert.Equal((null, Tier.Common, 0), (strain, tier, count));
            }
            // Data written on a bud rather than a pipe gives a loaded count of 0.
            ItemDrop.ItemData bud = Add(Bud, 1, 1, 0);
            Pipe.Write(bud, skunk, Tier.Common, 4);
            Assert.Equal(0, Pipe.LoadedCount(bud));
        }

        /// <summary>
        /// Invokes a private static PipeIcons method by name and casts the result. A renamed method
        /// or a changed signature fails only at run time.
        /// </summary>
        private static T Call<T>(string name, params object[] args)
        {
            return (T)typeof(PipeIcons).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
        }

        private static Color32[] Pixels(int width, int height, System.Func<int, int, Color32> at)
        {
            // Fills the array row by row at index y * width + x, the same layout the icon helpers
            // receive.
            var pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++) pixels[y * width + x] = at(x, y);
            }
            return pixels;
        }

        [Fact]
        public void IconCropsTheBudToASquareShrinksItByCoverageAndFramesItInAMedallion()
        {
            var red = new Color32(255, 0, 0, 255);
            var clear = new Color32(255, 255, 255, 0);
            // A 4 by 2 drawing, with a faint pixel that does not count, gives a square of 4 centred on it.
            Color32[] drawing = Pixels(6, 4, (x, y) => x >= 1 && x <= 4 && y >= 1 && y <= 2 ? red : x == 5 && y == 3 ? new Color32(0, 0, 0, 8) : clear);
            // Opaque pixels span x 1 to 4 and y 1 to 2, a 4 by 2 box, and the alpha 8 pixel at (5,
            // 3) is ignored. The 4-wide square around rows 1 and 2 fits the 4-row drawing starting
            // at y 0.
            Assert.Equal(new RectInt(1, 0, 4, 4), Call<RectInt>("SquareCrop", drawing, 6, new Rect(0, 0, 6, 4)));
            // A fully transparent drawing gives a crop of width 0.
            Assert.Equal(0, Call<RectInt>("SquareCrop", Pixels(2, 2, (x, y) => clear), 2, new Rect(0, 0, 2, 2)).width);

            // Half covered: the colour of the covered half, half the alpha; past the texture reads as transparent.
            Color32[] half = Pixels(2, 2, (x, y) => x == 0 ? red : new Color32(0, 0, 255, 0));
            // Shrinking 2 by 2 to 1 pixel averages opaque red with transparent blue. The result is
            // red at alpha 128, so the transparent pixel adds alpha but no colour.
            Assert.Equal(new Color32(255, 0, 0, 128), Call<Color32[]>("Shrink", half, 2, 2, new RectInt(0, 0, 2, 2), 1)[0]);
            // A 4 by 4 crop of a 2 by 2 texture is shrunk to 2 by 2. Only the first output pixel
            // lies on the texture and stays red. The other three read beyond it and come out fully
            // transparent.
            Color32[] past = Call<Color32[]>("Shrink", Pixels(2, 2, (x, y) => red), 2, 2, new RectInt(0, 0, 4, 4), 2);
            Assert.Equal(new[] { red, new Color32(0, 0, 0, 0), new Color32(0, 0, 0, 0), new Color32(0, 0, 0, 0) }, past);

            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            texture.SetPixels32(Pixels(2, 2, (x, y) => red));
            texture.Apply();
            Sprite bud = Sprite.Create(texture, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f), 100f);
            // Draws the 2 by 2 red sprite into a 10 by 10 medallion. The centre pixel must be the
            // bud's red, pixel (2, 2) and the left edge of row 5 must match fixed colours, and the
            // corner must be transparent.
            Color32[] medallion = Call<Color32[]>("Medallion", bud, 10, 1, 1);
            Assert.Equal(red, medallion[5 * 10 + 5]);
            Assert.Equal(new Color32(24, 20, 16, 235), medallion[2 * 10 + 2]);
            Assert.Equal(new Color32(196, 168, 110, 255), medallion[5 * 10]);
            Assert.Equal(0, medallion[0].a);
        }
    }
}
