/*
 * Tests rolling joints in the inventory grid. Dropping rolling papers on buds, or buds on papers,
 * starts a timed roll shown by a progress fill over the papers' icon. After three seconds the buds
 * become joints at their own quality, using one paper per bud. Other tests cover stacks that
 * change during the roll, a full inventory, cancelling by clicking or selling, the rule of one
 * roll at a time, and discovering and crafting the papers and pipe at a workbench. Progress finds
 * the fill image by name under a slot icon and returns null once no roll shows there.
 */
using System.Linq;
using Ragnaroll.Content;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>Issue 9: rolling joints in the inventory, and the recipes of the papers and the pipe.</summary>
    public sealed class RollingTests : GameTest
    {
        private const string Bud = "RagnarollBud_MidgardSkunk";
        private const string Joint = "RagnarollJoint_MidgardSkunk";

        public RollingTests(GameFixture fixture) : base(fixture)
        {
            InventoryGui.instance.Show();
            Frames(1);
        }

        private ItemDrop.ItemData Add(string name, int stack, int x, int y, int quality = 2)
        {
            return Player.GetInventory().AddItem(name, stack, quality, 0, 0L, "", new Vector2i(x, y), false, false, true);
        }

        /// <summary>Picks up the stack at the first slot and drops it on the second.</summary>
        private static void Drag(int fromX, int fromY, int toX, int toY)
        {
            InventoryGui.instance.m_playerGrid.OnLeftClick(new Vector2i(fromX, fromY));
            InventoryGui.instance.m_playerGrid.OnLeftClick(new Vector2i(toX, toY));
        }

        private ItemDrop.ItemData At(int x, int y) => Player.GetInventory().GetItemAt(x, y);

        private static Image Progress(int x, int y)
        {
            Transform fill = InventoryGui.instance.m_playerGrid.GetElement(x, y, 8).m_icon.transform.Find("RagnarollRollProgress");
            return fill == null ? null : fill.GetComponent<Image>();
        }

        [Fact]
        public void PapersDroppedOnBudsRollJointsOverThreeSeconds()
        {
            // Three quality 3 buds sit at (0, 0) and ten papers at (1, 0). Dropping the papers on
            // the buds starts the roll, leaves both stacks untouched and leaves nothing held.
            Add(Bud, 3, 0, 0, 3);
            Add(RollingPapers.ItemName, 10, 1, 0);
            Drag(1, 0, 0, 0);
            Assert.Null(InventoryGui.instance.DragItem);
            Assert.Equal(3, At(0, 0).m_stack);

            // Halfway through the three seconds, the fill over the papers is at 0.5 with alpha
            // 0.85.
            StandIn.Host.RunSeconds(1.5f);
            Assert.Equal(0.5f, Progress(1, 0).fillAmount, 2);
            Assert.Equal(0.85f, Progress(1, 0).color.a, 3);

            // Just past three seconds in total, the buds are replaced in place by 3 joints at
            // quality 3 and 3 papers are spent. A message and the workbench craft sound play, and
            // the fill is removed.
            StandIn.Host.RunSeconds(1.52f);
            Assert.Equal(Joint, At(0, 0).m_dropPrefab.name);
            Assert.Equal((3, 3), (At(0, 0).m_stack, At(0, 0).m_quality));
            Assert.Equal(7, At(1, 0).m_stack);
            Assert.Equal(0, Player.GetInventory().CountItems("$ragnaroll_bud_midgardskunk"));
            Assert.Equal("3 joints rolled", LastMessage(MessageHud.MessageType.TopLeft));
            Assert.Contains(Object.FindObjectsOfType<ZSFX>(), sfx => sfx.name == "sfx_gui_craftitem_workbench_end(Clone)");
            Assert.Null(Progress(1, 0));
        }

        [Fact]
        public void BudsDroppedOnPapersRollAtTheirOwnTierIntoTheirSlot()
        {
            // An existing quality 2 joint stack at (2, 0) is left alone. The quality 1 bud rolls
            // into its own slot as a separate quality 1 joint, using one of the 5 papers.
            Add(Joint, 4, 2, 0, 2);
            Add(Bud, 1, 0, 0, 1);
            Add(RollingPapers.ItemName, 5, 1, 0);
            Drag(0, 0, 1, 0);
            StandIn.Host.RunSeconds(3.02f);

            Assert.Equal((1, 1), (At(0, 0).m_stack, At(0, 0).m_quality));
            Assert.Equal((4, 2), (At(2, 0).m_stack, At(2, 0).m_quality));
            Assert.Equal(4, At(1, 0).m_stack);
            Assert.Equal("1 joint rolled", LastMessage(MessageHud.MessageType.TopLeft));
        }

        [Fact]
        public void StacksThatShrinkRollFewerAndFullInventoryRollsNone()
        {
            Add(Bud, 8, 0, 0);
            Add(RollingPapers.ItemName, 10, 1, 0);
            Drag(1, 0, 0, 0);
            // Removing 3 of the 8 buds mid-roll means only the remaining 5 are rolled, spending 5
            // papers.
            Player.GetInventory().RemoveItem(At(0, 0), 3);
            StandIn.Host.RunSeconds(3.02f);
            Assert.Equal((Joint, 5), (At(0, 0).m_dropPrefab.name, At(0, 0).m_stack));
            Assert.Equal(5, At(1, 0).m_stack);

            // Papers topped up during the roll leave neither stack used up, and no slot is free.
            Player.GetInventory().RemoveAll();
            Add(Bud, 10, 0, 0);
            Add(RollingPapers.ItemName, 5, 1, 0);
            Add(RollingPapers.ItemName, 50, 2, 0);
            // Wood fills slots 3 to 31. With the buds and two paper stacks, all 32 slots are
            // taken.
            for (int slot = 3; slot < 32; slot++) Add("Wood", 1, slot % 8, slot / 8);
            Drag(1, 0, 0, 0);
            // Dropping the 50 papers on the rolling stack leaves 50 at (1, 0) and 5 at (2, 0), as
            // the final asserts show.
            Drag(2, 0, 1, 0);
            StandIn.Host.RunSeconds(3.02f);
            Assert.Equal("Inventory full", LastMessage(MessageHud.MessageType.Center));
            Assert.Equal((10, 50, 5), (At(0, 0).m_stack, At(1, 0).m_stack, At(2, 0).m_stack));
        }

        [Fact]
        public void ClickOnThePapersOrBudsLeavingCancelAndOneRollRunsAtATime()
        {
            // Sets up two bud-and-paper pairs. The first drag starts a roll. The second is not
            // started while that roll runs, leaving the papers from (3, 0) held until the next
            // click puts them back.
            Add(Bud, 3, 0, 0);
            Add(RollingPapers.ItemName, 10, 1, 0);
            Add(Bud, 3, 2, 0);
            Add(RollingPapers.ItemName, 10, 3, 0);
            Drag(1, 0, 0, 0);
            Drag(3, 0, 2, 0);
            Assert.Same(At(3, 0), InventoryGui.instance.DragItem);
            InventoryGui.instance.m_playerGrid.OnLeftClick(new Vector2i(3, 0));

            Frames(10);
            Assert.NotNull(Progress(1, 0));
            // Clicking the papers of the running roll cancels it and leaves nothing held, so no
            // joint exists even after the full time.
            InventoryGui.instance.m_playerGrid.OnLeftClick(new Vector2i(1, 0));
            Assert.Null(InventoryGui.instance.DragItem);
            StandIn.Host.RunSeconds(3.02f);
            Assert.Null(Progress(1, 0));
            Assert.Equal(0, Player.GetInventory().CountItems("$ragnaroll_joint_midgardskunk"));

            Drag(3, 0, 2, 0);
            Frames(10);
            // Selling the buds of a newly started roll through the store cancels it as well, and
            // its 10 papers stay untouched.
            StoreGui.instance.SelectSellItem(At(2, 0));
            StoreGui.instance.OnSellItem();
            StandIn.Host.RunSeconds(3.02f);
            Assert.Equal(0, Player.GetInventory().CountItems("$ragnaroll_joint_midgardskunk"));
            Assert.Equal(10, At(3, 0).m_stack);
        }

        [Fact]
        public void PapersAndPipeAreDiscoveredWithABudThenCraftedAtTheWorkbench()
        {
            // The workbench instance supplies the crafting station and is destroyed in the finally
            // block.
            GameObject bench = Object.Instantiate(ZNetScene.instance.GetPrefab("piece_workbench"));
            try
            {
                CraftingStation station = bench.GetComponent<CraftingStation>();
                Player.SetCraftingStation(station);
                string[] materials = { "Wood", "Resin", "FineWood", "Bronze" };
                for (int i = 0; i < materials.Length; i++) Add(materials[i], 10, 4 + i, 3);
                // Seeds and a joint alone leave both recipes unknown, and crafting the papers then
                // yields nothing.
                Add("RagnarollSeeds_MidgardSkunk", 1, 0, 3);
                Add(Joint, 1, 1, 3);
                Assert.False(Player.IsRecipeKnown(RollingPapers.NameToken));
                Assert.False(Player.IsRecipeKnown(Pipe.NameToken));
                InventoryGui.instance.StandInCraft(RollingPapers.Recipe);
                Assert.Equal(0, Player.GetInventory().CountItems(RollingPapers.NameToken));

                // Adding a bud makes both recipes known. The papers craft as 10 for one wood and
                // one resin, but the pipe is not made at the bare bench.
                Add(Bud, 1, 2, 3);
                Assert.True(Player.IsRecipeKnown(RollingPapers.NameToken));
                Assert.True(Player.IsRecipeKnown(Pipe.NameToken));
                InventoryGui.instance.StandInCraft(RollingPapers.Recipe);
                InventoryGui.instance.StandInCraft(Pipe.Recipe);
                Assert.Equal(10, Player.GetInventory().CountItems(RollingPapers.NameToken));
                Assert.Equal((9, 9), (Player.GetInventory().CountItems("$item_wood"), Player.GetInventory().CountItems("$item_resin")));
                Assert.Equal(0, Player.GetInventory().CountItems(Pipe.NameToken));

                // With one extension on the station, the pipe crafts and takes 5 fine wood and 1
                // bronze.
                station.m_extensions = 1;
                InventoryGui.instance.StandInCraft(Pipe.Recipe);
                Assert.Equal(1, Player.GetInventory().CountItems(Pipe.NameToken));
                Assert.Equal((5, 9), (Player.GetInventory().CountItems("$item_finewood"), Player.GetInventory().CountItems("$item_bronze")));
            }
            finally
            {
                Object.DestroyImmediate(bench);
            }
        }
    }
}
